/*
 * Decides which products get folded into one merge product per set, based on each product's share
 * of customer demand across a map, and then builds those merge products. ApplyMixDemandMerge runs
 * in stages. It sums each product's demand over customer and child end centers and turns each
 * product's sum into a share of the total. It then marks every must-merge product, plus enough
 * small mergeable ones to reach a cutoff, and groups the marked products by their main set.
 * CreateMergeProducts gathers products that carry a merge flag by main set, creates or reuses one
 * "_M" product for each set, and attaches it to that set through AddProductToSet. Products and
 * sets are VB Collections keyed by the property names that NewProductObj sets up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;

namespace telroRia
{
    public static class tellaNorMixedModel
        {
        /// <summary>
        /// Results come back through the ref parameters, which are reset first. MergesBySetID maps
        /// a group id to the products chosen for merging, OutDemandByProduct lists one demand
        /// summary per product, and TotalDemand is the demand summed over every matching center.
        /// The work runs in four stages: collect demand per product, summarise per set center,
        /// choose merges, then order the summaries and accumulate percentages.
        /// </summary>
        public static bool ApplyMixDemandMerge(clseMap MapObj, Collection ProductData, Collection SetCenters, 
            ref Collection MergesBySetID, ref Collection OutDemandByProduct, ref double TotalDemand,
            string OutUnit, string OutDUnit, double OverrideCutoff = -1.0, bool SortByWouldMerge = false)
        {
            MergesBySetID = new Collection();
            OutDemandByProduct = new Collection();
            TotalDemand = 0.0;
            Collection cVars = null;
            Collection cProdDemands = new Collection(); // demand data for all products
            Collection cDemand = null;
            Collection cProducts = null;
            cVars = MapObj.NUMCurrSet;
            // Only tags whose master name matches customer center, or the Child*End Center
            // pattern, contribute demand. LikeString with CompareMethod.Text ignores case, and *
            // matches any run of characters.
            foreach (clseTag currentTag in MapObj.Tags)
                {
                if (Operators.LikeString(currentTag.QuickMasterName, "customer center", CompareMethod.Text) || Operators.LikeString(currentTag.QuickMasterName, "Child*End Center", CompareMethod.Text))
                    {
                    // Customer Demand is used only when the map's NUMNameCol holds it. Child tags
                    // always switch to DT Demand, so for any other tag the name stays empty when
                    // Customer Demand is absent.
                    string sDemandVar = "";
                    if (QUAVEZACollections.ItemExist_bln((Collection)cVars["NUMNameCol"], "Customer Demand"))
                        {
                        sDemandVar = "Customer Demand";
                        }
                    if (Operators.LikeString(currentTag.QuickMasterName, "Child*", CompareMethod.Text))
                        sDemandVar = "DT Demand";
                    clseNVU nuo;
                    double dValue;
                    // When the chosen name appears in NUMEqnCol, the product paths and the map are
                    // stored on ProductData under product-paths and map-for-path-transfer, and
                    // then an ArgumentException naming the variable is raised.
                    if (QUAVEZACollections.ItemExist_bln((Collection)cVars["NUMEqnCol"], sDemandVar))
                        {
                        eVSMNVUHideShow.AddKeyedProperty(ProductData, MapObj.ProductPaths, "product-paths", true, false);
                        eVSMNVUHideShow.AddKeyedProperty(ProductData, MapObj, "map-for-path-transfer", true, false);
                        throw new ArgumentException("Demand Var invalid for this map: " + sDemandVar);
                        }
                    nuo = null;
                    nuo = (clseNVU)currentTag.Data[sDemandVar];
                    dValue = 0.0;
                    foreach (object objProd in ((Collection)ProductData["products"]))
                        {
                        cProducts = (Collection)objProd;
                        // Each product that passes through this center adds one entry, except
                        // products flagged is-a-merge. This means merge products built by
                        // CreateMergeProducts never add to the totals.
                        if (currentTag.DoesProductGoThroughCenter_bln(Conversions.ToString(cProducts["id"])) && !Conversions.ToBoolean(cProducts["is-a-merge"]))
                            {
                            object objValue = dValue;
                            bool bWarn = false;
                            string sErr = string.Empty;
                            string sTrace = string.Empty;
                            bool bSum = false;
                            nuo.GetValueForProduct(Conversions.ToString(cProducts["id"]), ref objValue, ref bWarn, true, string.Empty, ref sErr, ref sTrace, true, ref bSum);
                            dValue = Conversions.ToDouble(objValue);
                            // When OutUnit is empty, the first variable's units become the target
                            // units for the rest of this call, so every value added to TotalDemand
                            // shares one unit.
                            if (OutUnit == "")
                                {
                                OutUnit = nuo.Unit;
                                OutDUnit = nuo.DUnit;
                                }
                            MapObj.UnitsGraph.ConvertUnit(ref dValue, nuo.Unit, OutUnit);
                            MapObj.UnitsGraph.ConvertDUnit(ref dValue, nuo.DUnit, OutDUnit);
                            // cProdDemands keeps one list per product id, with one value per
                            // matching center. For example, a product with 30 at one center and 10
                            // at another ends with {30, 10}.
                            if (!QUAVEZACollections.ItemExist_bln(cProdDemands, Conversions.ToString(cProducts["id"])))
                                {
                                cProdDemands.Add(new Collection(), Conversions.ToString(cProducts["id"]), null, null);
                                }
                            ((Collection)cProdDemands[Conversions.ToString(cProducts["id"])]).Add(dValue);
                            TotalDemand += dValue;
                            }
                        }
                    }
                }
            cProducts = null;
            double dPercent = 0.0;

            Collection cProductDemandsDetail = new Collection();
            // Only set centers whose group-id exists in ProductData groups are summarised, and
            // within them only products that recorded demand above get a summary entry.
            foreach (clseTag currentSetCenterTag in SetCenters)
                {
                if (QUAVEZACollections.ItemExist_bln((Collection)ProductData["groups"], (string)currentSetCenterTag.Properties["group-id"]))
                    {
                    cProducts = (Collection)((Collection)ProductData["groups"])[Conversions.ToString(currentSetCenterTag.Properties["group-id"])];
                    object objProductID = null;
                    foreach (object objProductID_lv_iterator in (Collection)cProducts["productids"])
                        {
                        objProductID = objProductID_lv_iterator;
                        cDemand = (Collection)((Collection)ProductData["products"])[Conversions.ToString(objProductID)];
                        if (QUAVEZACollections.ItemExist_bln(cProdDemands, (string)objProductID))
                            {
                            double total = 0.0;
                            QUAVEZACollections.GetSumOfCollectionEntries((Collection)cProdDemands[Conversions.ToString(objProductID)], ref total);
                            // The percent is a fraction of the overall total: 40 out of a
                            // TotalDemand of 200 gives 0.2. A zero total gives 0 instead of
                            // dividing by zero.
                            if (TotalDemand > 0.0)
                                {
                                dPercent = total / TotalDemand;
                                }
                            else
                                {
                                dPercent = 0.0;
                                }
                            Collection cSummary = null;
                            cSummary = new Collection();
                            eVSMNVUHideShow.AddKeyedProperty(cSummary, total, "demand-sum", true, false);
                            eVSMNVUHideShow.AddKeyedProperty(cSummary, dPercent, "demand-percent", true, false);
                            eVSMNVUHideShow.AddKeyedProperty(cSummary, objProductID, "product-id", true, false);
                            eVSMNVUHideShow.AddKeyedProperty(cSummary, cDemand["name"], "name", true, false);
                            eVSMNVUHideShow.AddKeyedProperty(cSummary, cDemand, "product", true, false);
                            cProductDemandsDetail.Add(cSummary, null, null, null);
                            }
                        }
                    }
                }
            Collection cProductDemands = new Collection();
            // Summaries are ordered by tellaNorMakeKey.SortObjectCollection_col on demand-sum,
            // with product-id also passed. Both merge loops below depend on this order, and the
            // second one walks it from the last entry back to the first.
            cProductDemands = tellaNorMakeKey.SortObjectCollection_col(cProductDemandsDetail, "demand-sum", "product-id", false, "",
                false, true);
            double dMergePerCum = 0.0;
            int i = 0;
            double dCutoff = 0.0;
            Collection cSortedByWouldMerge = new Collection();
            // A negative OverrideCutoff, such as the default -1, falls back to the mergeperc
            // setting. Either value is a percentage, so 15 becomes a cutoff of 0.15 to compare
            // against the fractional demand percents.
            if (OverrideCutoff >= 0.0)
                {
                dCutoff = OverrideCutoff;
                }
            else
                {
                dCutoff = Conversions.ToDouble(ProductData["mergeperc"]);
                }
            dCutoff /= 100.0;
            // find all must-merge products
            for (i = 1; i <= cProductDemands.Count; i++)
                {
                cDemand = (Collection)(((Collection)cProductDemands[i])["product"]); // current product object
                // Must-merge products are merged whatever the cutoff, yet their percent still
                // counts toward dMergePerCum, which shrinks the room left for optional merges.
                // Every other entry is first marked not merged, and the next loop may flip it.
                if (Conversions.ToBoolean(cDemand["must-merge"]))
                    {
                    dPercent = Conversions.ToDouble(((Collection)cProductDemands[i])["demand-percent"]); // demand percent for product-center
                    // Merges are grouped under the id stored in the product's main set group, so a
                    // must-merge product needs a main set that exists in ProductData groups.
                    cProducts = (Collection)((Collection)ProductData["groups"])[Conversions.ToString(cDemand["main set"])];
                    if (!QUAVEZACollections.ItemExist_bln(MergesBySetID, (string)cProducts["id"]))
                        {
                        MergesBySetID.Add(new Collection(), Conversions.ToString(cProducts["id"]), null, null);
                        }
                    eVSMNVUHideShow.AddKeyedProperty((Collection)cProductDemands[i], true, "merged", true, false); // we are evaluating it now, so mark it as merged
                    QUAVEZACollections.AddItemToCollection((Collection)MergesBySetID[Conversions.ToString(cProducts["id"])], cDemand, Conversions.ToString(cDemand["id"]), false, false);
                    dMergePerCum += dPercent;
                    eVSMNVUHideShow.AddKeyedProperty(cDemand, true, "would-be-merged", true, false);
                    }
                else
                    {
                    eVSMNVUHideShow.AddKeyedProperty((Collection)cProductDemands[i], false, "merged", true, false);
                    eVSMNVUHideShow.AddKeyedProperty(cDemand, false, "would-be-merged", true, false);
                    }
                }
            // Optional merges are taken walking from the last sorted entry back to the first. A
            // product is considered only while the cumulative percent stays under the cutoff by
            // more than 0.0001 and the product is mergeable.
            for (i = cProductDemands.Count; i >= 1; i--)
                {
                cDemand = (Collection)(((Collection)cProductDemands[i])["product"]); // current product object
                if (!QUAVEZAText.CBoolU(Conversions.ToString(cDemand["must-merge"])))
                    {
                    if (dCutoff - dMergePerCum > .0001 && QUAVEZAText.CBoolU(Conversions.ToString(cDemand["mergeable"])))
                        {
                        dPercent = Conversions.ToDouble(((Collection)cProductDemands[i])["demand-percent"]);
                        // A product is accepted if adding it keeps the total below the cutoff, or
                        // reaches the cutoff as judged by eVSMCalc.CompareDbl_bln with 3; a
                        // rejected product does not end the walk. For example, with a cutoff of
                        // 0.10 after must-merges of 0.04: 0.05 fits (total 0.09), 0.03 is rejected
                        // (0.12 would exceed it), and a later 0.005 still fits (0.095).
                        if ((dCutoff - (dMergePerCum + dPercent) > .0001) || eVSMCalc.CompareDbl_bln(dCutoff, dMergePerCum + dPercent, 3))
                            {
                            cProducts = (Collection)((Collection)ProductData["groups"])[Conversions.ToString(cDemand["main set"])];
                            if (!QUAVEZACollections.ItemExist_bln(MergesBySetID, (string)cProducts["id"]))
                                {
                                MergesBySetID.Add(new Collection(), Conversions.ToString(cProducts["id"]), null, null);
                                }
                            eVSMNVUHideShow.AddKeyedProperty((Collection)cProductDemands[i], true, "merged", true, false);
                            QUAVEZACollections.AddItemToCollection((Collection)MergesBySetID[Conversions.ToString(cProducts["id"])], cDemand, Conversions.ToString(cDemand["id"]), false, false);
                            dMergePerCum += dPercent;
                            eVSMNVUHideShow.AddKeyedProperty(cDemand, true, "would-be-merged", true, false);
                            }
                        else
                            {
                            eVSMNVUHideShow.AddKeyedProperty((Collection)cProductDemands[i], false, "merged", true, false);
                            eVSMNVUHideShow.AddKeyedProperty(cDemand, false, "would-be-merged", true, false);
                            }
                        }
                    else
                        {
                        eVSMNVUHideShow.AddKeyedProperty((Collection)cProductDemands[i], false, "merged", true, false);
                        eVSMNVUHideShow.AddKeyedProperty(cDemand, false, "would-be-merged", true, false);
                        }
                    }
                }
            OutDemandByProduct = new Collection();
            foreach (Collection item in cProductDemands)
                {
                cDemand = item;
                bool mergedProp = false;
                // SortByWouldMerge selects the summary's merged flag set above; otherwise the
                // product object's own merged property decides where the entry goes.
                if (SortByWouldMerge)
                    {
                    mergedProp = Conversions.ToBoolean(cDemand["merged"]);
                    }
                else
                    {
                    mergedProp = Conversions.ToBoolean(((Collection)cDemand["product"])["merged"]);
                    }

                // Unmerged summaries are added keyed by product-id. A VB Collection throws on a
                // duplicate key, so each product must appear in only one set center's group.
                if (!mergedProp)
                    {
                    OutDemandByProduct.Add(cDemand, Conversions.ToString(cDemand["product-id"]), null, null);
                    }
                else
                    {
                    cSortedByWouldMerge.Add(cDemand, null, null, null);
                    }
                }

            QUAVEZACollections.PutCollectionItemsInAnotherCollection(cSortedByWouldMerge, OutDemandByProduct, "product-id", false, false, false); // place merged at the end of the list
            double dCumDemandPercent = 0.0;
            // The cumulative percent is built from the end of the list, so each entry holds its
            // own percent plus the percents of all entries after it. Percents 0.5, 0.3, 0.2 give
            // 1.0, 0.5, 0.2.
            for (i = OutDemandByProduct.Count; i >= 1; i += -1)
                {
                cDemand = (Collection)(((Collection)OutDemandByProduct[i])["product"]); // current product
                dPercent = Conversions.ToDouble(((Collection)OutDemandByProduct[i])["demand-percent"]); // current product percent demand
                dCumDemandPercent += dPercent;
                eVSMNVUHideShow.AddKeyedProperty((Collection)OutDemandByProduct[i], dCumDemandPercent, "cumulative-demand-percent", true, false);
                }
            return default;
            }

        /// <summary>
        /// Builds a product as a keyed Collection of its properties. groupids and props start as
        /// fresh empty collections, and main set stays empty until AddProductToSet assigns one.
        /// </summary>
        public static Collection NewProductObj(string Name = "", string ID = "", string Description = "", bool CanMerge = true, bool IsMerged = false, bool IsAMergeProduct = false, bool MustMerge = false)
        {
            Collection cProduct = new Collection();
            eVSMNVUHideShow.AddKeyedProperty(cProduct, Name, "name", true, false);
            eVSMNVUHideShow.AddKeyedProperty(cProduct, ID, "id", true, false);
            eVSMNVUHideShow.AddKeyedProperty(cProduct, Description, "description", true, false);
            eVSMNVUHideShow.AddKeyedProperty(cProduct, new Collection(), "groupids", true, false);
            eVSMNVUHideShow.AddKeyedProperty(cProduct, CanMerge, "mergeable", true, false);
            eVSMNVUHideShow.AddKeyedProperty(cProduct, MustMerge, "must-merge", true, false);
            eVSMNVUHideShow.AddKeyedProperty(cProduct, IsMerged, "merged", true, false);
            eVSMNVUHideShow.AddKeyedProperty(cProduct, IsAMergeProduct, "is-a-merge", true, false);
            eVSMNVUHideShow.AddKeyedProperty(cProduct, "", "main set", true, false);
            eVSMNVUHideShow.AddKeyedProperty(cProduct, new Collection(), "props", true, false);
            return cProduct;
        }

        /// <summary>
        /// Links a product and a set both ways. The set id goes into the product's groupids only
        /// once, and the product id goes into the set's productids. Any entry for the product in
        /// removed-products is dropped, and the set becomes the product's main set, so the last set
        /// a product is added to wins. Both collections must already carry the keys read here. The
        /// method always returns true.
        /// </summary>
        public static bool AddProductToSet(ref Collection setObj, ref Collection product)
        {
            if (!QUAVEZACollections.ItemExist_bln((Collection)product["groupids"], (string)setObj["id"]))
            {
                QUAVEZACollections.AddItemToCollection((Collection)product["groupids"], (string)setObj["id"], (string)setObj["id"], false, false);
            }              
            QUAVEZACollections.AddItemToCollection((Collection)setObj["productids"], (string)product["id"], (string)product["id"], false, false);
            Collection cProductList = (Collection)setObj["removed-products"];
            if (QUAVEZACollections.ItemExist_bln(cProductList, (string)product["id"]))
                cProductList.Remove((string)product["id"]);
            eVSMNVUHideShow.AddKeyedProperty(product, setObj["id"], "main set", true, false);
            return true;
        }
        /// <summary>
        /// mergeProp names the flag that selects products and defaults to merged; passing
        /// would-be-merged uses the flags ApplyMixDemandMerge writes. mergeProducts receives each
        /// set's merge product keyed by its id, and the method returns true once it finishes.
        /// </summary>
        public static bool CreateMergeProducts(Collection productData, out Collection mergeProducts, string mergeProp = "merged")
        {
            mergeProducts = new Collection();
            Collection cProductSource = (Collection)productData["products"];
            Collection cMergesBySet = new Collection();
            Collection cMergedProducts;
            int i = 1;
            Collection cProduct;
            // The first pass groups flagged products that have a main set under that set, keyed by
            // product id. Merge products appended later are not part of this scan, because it
            // finishes before any are added.
            while (i <= cProductSource.Count)
            {
                cProduct = (Collection)cProductSource[i];
                if (Conversions.ToBoolean(cProduct[mergeProp]) && (string)cProduct["main set"] != "")
                {
                    if (!QUAVEZACollections.ItemExist_bln(cMergesBySet, (string)cProduct["main set"]))
                    {
                        cMergesBySet.Add(new Collection(), (string)cProduct["main set"], null, null);
                    }
                    cMergedProducts = (Collection)cMergesBySet[(string)cProduct["main set"]];
                    cMergedProducts.Add(cProduct, (string)cProduct["id"], null, null);
                }
                i++;
            }
            int k = 1;
            while (k <= cMergesBySet.Count)
            {
                cMergedProducts = (Collection)cMergesBySet[k];
                // Every group holds at least one product, so its first product supplies the set id
                // the whole group shares.
                string setID = (string)((Collection)cMergedProducts[1])["main set"];
                Collection cNewProduct;
                // There is one merge product per set, with the set id plus _M as its id; for
                // example, set S2 gives id S2_M named S2_Merge. It is created not mergeable and
                // flagged is-a-merge. If one already exists, it is reused and given the new
                // merged-products list.
                if (!QUAVEZACollections.ItemExist_bln(cProductSource, setID + "_M"))
                {
                    cNewProduct = NewProductObj(setID + "_Merge", setID + "_M", "Products merged to consolidate lower demand for set " + setID, false, false, true, false);
                    QUAVEZACollections.AddItemToCollection(cProductSource, cNewProduct, (string)cNewProduct["id"], false, false);
                }
                else 
                { 
                    cNewProduct = (Collection)cProductSource[setID + "_M"]; 
                }
                eVSMNVUHideShow.AddKeyedProperty(cNewProduct, cMergedProducts, "merged-products", true, false);
                eVSMNVUHideShow.AddKeyedProperty(cNewProduct, setID, "main set", true, false);
                QUAVEZACollections.AddItemToCollection(mergeProducts, cNewProduct, (string)cNewProduct["id"], false, false);
                // now add this product to the correct set
                if (!String.IsNullOrEmpty(setID))
                {
                    Collection cGroups = (Collection)productData["groups"];
                    Collection cCurrentSet = (Collection)cGroups[setID];
                    AddProductToSet(ref cCurrentSet, ref cNewProduct);
                }
                k++;
            }
            return true;
        }

        /// <summary>
        /// The member has the explicit value 1, so the enum's default value of 0 matches no named
        /// member.
        /// </summary>
        public enum SimulationError
        {
            NotEnoughPartForWithdrawal = 1
        }

        }
}
