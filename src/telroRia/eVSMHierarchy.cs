/*
 * Links pages of a map hierarchy by creating virtual aggregation links between them. For every NVU
 * in every tag of the map, the NVU's owner data is checked for a "Child Page" or "Parent Page"
 * entry, and that name is resolved to a page map through PageScope. For items named "DT …", an
 * aggregation target is added to the item, and the same aggregation name is registered as a data
 * source on the matching "DS …" NVUs of the other page, so the two pages share one link key.
 */
using Microsoft.VisualBasic;
using MigrationSupport;
using System;
using System.Linq;

namespace telroRia
{
    public static class eVSMHierarchy
    {
        public static bool BuildVirtualSourceTargetLinksForHierarchy(clseMap MapObj, Collection PageScope)
        {

            // Build hierarchy of the input map page, based on it's hierarchy data


            clseName SourcePageName = null;

            // Build From Source with aggregation for each source destination NVU
            string _AggregationName = "";
            foreach (clseTag tag in MapObj.Tags)
            {
                foreach (clseNVU HierarchyNVU in tag.Data)
                {
                    // ... Create virtual source to the "Child Page" map page
                    bool _IsParentPage;
                    // Both flags are reset for each NVU, so a page found for one item never
                    // carries over to the next.
                    _IsParentPage = false;
                    clseMap _WorkPage = null;

                    if (QUAVEZACollections.ItemExist_bln(HierarchyNVU.Parent.Data, "Child Page"))
                    {
                        clseMap _ChildPageMap;
                        _IsParentPage = false;
                        // The trimmed entry value is the PageScope key; Collection keys ignore
                        // case, so "child page" matches the "Child Page" entry checked above.
                        _ChildPageMap = (clseMap)PageScope[((object)((dynamic)HierarchyNVU.Parent.Data["child page"]).Value).ToStr().TrimB()];
                        _WorkPage = _ChildPageMap;
                    }
                    // This test runs after the "Child Page" one, so when the owner names both, the
                    // parent page wins.
                    if (QUAVEZACollections.ItemExist_bln(HierarchyNVU.Parent.Data, "Parent Page"))
                    {
                        clseMap _ParentPageMap;
                        _IsParentPage = true;
                        _ParentPageMap = (clseMap)PageScope[((object)((dynamic)HierarchyNVU.Parent.Data["parent page"]).Value).ToStr().TrimB()];
                        _WorkPage = _ParentPageMap;
                    }


                    // A DT item whose owner names neither a child nor a parent page has no page to
                    // link to.
                    if (HierarchyNVU.Name.LikeInsensitive("DT *") && _WorkPage != null)
                    {
                        if (_IsParentPage)
                        {
                            SourcePageName = (clseName)_WorkPage.Names["Child Page"];

                            Collection _NVUsWithValue;
                            _NVUsWithValue = new Collection();
                            // Gathers the parent page's "Child Page" NVUs whose value is this
                            // map's page name, which are the rows that point back here.
                            SourcePageName.GetNVUsWithValue(((dynamic)MapObj.Page).Name, _NVUsWithValue);
                            // Child-to-parent name: with this page "A", parent "B" and the suffix
                            // that Mid(4) yields from the DT name, it reads "CP_A_to_B_" plus that
                            // suffix.
                            _AggregationName = "CP_" + ((dynamic)MapObj.Page).Name + "_to_" + ((object)((dynamic)_WorkPage.Page).Name).ToStr() + "_" + HierarchyNVU.Name.Mid(4);

                         
                            // The target is keyed by its aggregation name and carries "PathBased"
                            // and "SUM" pairs, so that sources with the same name feed a summed
                            // target.
                            QUAVEZACollections.AddItemToCollection(HierarchyNVU.DataTargets, QUAVEZACollections.NewCollectionVKPairs_col(true, _AggregationName, "ID", false, "PathBased", "SUM", "TargetAggregateFunc"), _AggregationName, false, false);
                            foreach (clseNVU _SourceNVU in _NVUsWithValue)
                            {
                                string _DataSourceName;
                                _DataSourceName = "DS " + HierarchyNVU.Name.Mid(4);
                                // A pointing row gets the link only if its owner holds the DS item
                                // with the DT item's suffix.
                                if (QUAVEZACollections.ItemExist_bln(_SourceNVU.Parent.Data, _DataSourceName))
                                {
                                    QUAVEZACollections.AddItemToCollection((Collection)((dynamic)_SourceNVU.Parent.Data[_DataSourceName]).DataSources, _AggregationName, _AggregationName, false, false);
                                }
                            }
                        }
                        else
                        {

                            // On a child page, every NVU under the name "DS " plus the DT suffix
                            // becomes a source.
                            SourcePageName = (clseName)_WorkPage.Names["DS " + HierarchyNVU.Name.Mid(4)];

                            _AggregationName = "PC_" + ((object)((dynamic)_WorkPage.Page).Name).ToStr() + "_to_" + ((dynamic)MapObj.Page).Name + "_" + HierarchyNVU.Name.Mid(4);
                            QUAVEZACollections.AddItemToCollection(HierarchyNVU.DataTargets, QUAVEZACollections.NewCollectionVKPairs_col(true, _AggregationName, "ID", false, "PathBased", "SUM", "TargetAggregateFunc"), _AggregationName, false, false);

                            foreach (clseNVU _SourceNVU in SourcePageName.NVUs)
                            {
                                QUAVEZACollections.AddItemToCollection(_SourceNVU.DataSources, _AggregationName, _AggregationName, false, false);
                            }
                        }
                    }

                    if (HierarchyNVU.Name.LikeInsensitive("DS *"))
                    {
                        if (_WorkPage == null)
                        {
                            if (((object)((dynamic)MapObj.Names["parent page"]).NVUs.Count).ToInt() > 0)
                            {
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
    
}
