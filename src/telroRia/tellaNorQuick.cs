/*
 * Reads a map description from an XML file, rebuilds it as an in-memory clseMap, solves it and
 * writes the solved map back out as XML. ISolveMapFromXMLFile loads the file and turns it into a
 * keyed Collection. ISolveMapFromXML builds and solves the map from that collection and serializes
 * the result. PopulateMapFromXML does the building: map properties, product data, tags with their
 * values and observations, the arrow rows that link tags, unit conversions and NUM sets. When no
 * debugger is attached, solve failures are recorded as map properties instead of being thrown.
 */
using System;
using MigrationSupport;
using MSXML2;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;

namespace telroRia
{
    /// <summary>
    /// Has no fields; state passes between the three methods through arguments, ref parameters and
    /// the map object itself.
    /// </summary>
    static public class tellaNorQuick
    {
        /// <summary>
        /// Entry point for a file-to-file solve. If the XML file fails to load, no output or trace
        /// file is written and no error is raised.
        /// </summary>
        public static bool ISolveMapFromXMLFile(string XMLFile, string SolvedMapXMLPath, bool exportSolveTrace = false)
        {
            bool triggeredWarning = false;
            bool prevFullSolveTrace = false;
            // The global trace flag is saved and set here, then put back after the solve, even
            // one that throws, so this call does not change later solves.
            prevFullSolveTrace = eVSMCalc.gFullSolveTrace;
            eVSMCalc.gFullSolveTrace = exportSolveTrace;
            // MSXML's load returns false on a missing or malformed file instead of throwing, and
            // the check below relies on that.
            DOMDocument mapXML = new DOMDocument();
            clseMap MapObj = null;

            try
            {
                if (mapXML.load(XMLFile) == true)
                {
                    Collection obj = new Collection();
                    // Turns the DOM into nested keyed Collections; ISolveMapFromXML expects the
                    // map data under the 'map' key of this result.
                    eVSMNVUHideShow.GetKeyedCollectionFromXML(mapXML, ref obj);
                    DOMDocument SolvedMapXML = null;
                    // SolvedMapXML and MapObj are filled through ref. The save below needs
                    // SolvedMapXML to be set, and ISolveMapFromXML sets it on every path that
                    // returns normally.
                    ISolveMapFromXML(obj, ref SolvedMapXML, ref MapObj);
                    SolvedMapXML.save(SolvedMapXMLPath);
                    // The trace is written before the finally block restores the flag, so it
                    // reflects the solve run with exportSolveTrace on. Its path joins the output's
                    // folder and bare file name with no separator added, then appends
                    // '-trace.txt'.
                    if (exportSolveTrace)
                        tellaNorNameUnitEqns.DumpFullSolveTrace(MapObj, QUAVEZAFileUtil.GetFileFolder_str(SolvedMapXMLPath) + QUAVEZAFileUtil.GetFileNameOnly_str(SolvedMapXMLPath, false) + "-trace.txt", false);
                }
            }
            finally
            {
                eVSMCalc.gFullSolveTrace = prevFullSolveTrace;
            }

            // Runs only when no exception escaped the try block; a throw from load, the solve or
            // save skips this release.
            QUAVEZAWindowUtils.CallDeallocate(MapObj);
            return triggeredWarning;
        }

        /// <summary>
        /// Builds the map from XMLObj['map'], solves it and serializes the result into
        /// SolvedMapXML, and also hands back the live map through OutMapObj. Parse warnings from
        /// PopulateMapFromXML go into a throwaway collection and are not returned. Always returns
        /// false; the solve outcome is reported only through properties inside the output.
        /// </summary>
        public static bool ISolveMapFromXML(Collection XMLObj, ref DOMDocument SolvedMapXML, ref clseMap OutMapObj)
        {
            int time1 = 0;
            // GetTickCount gives milliseconds; the three Debug.WriteLine timings (populate, solve,
            // serialize) print only in builds where DEBUG is defined.
            time1 = Declares_64bit.GetTickCount();

            // If PopulateMapFromXML returns early because 'tags' or 'name' is missing, it leaves
            // this empty map in place, so the solve and output below still run on an empty map.
            clseMap Map = new clseMap();
            PopulateMapFromXML((Collection)XMLObj["map"], new Collection(), ref Map);
            System.Diagnostics.Debug.WriteLine("Pop - " + (Declares_64bit.GetTickCount() - time1).ToStr());
            time1 = Declares_64bit.GetTickCount();
            Map.NoUpdateVisio = true;

            // With a debugger attached, the solve runs unguarded so an exception stops in the
            // debugger. Otherwise exceptions are caught and stored on the map, which keeps this
            // call from throwing and carries the failure into the returned XML.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                try
                {

                    if (Map.JSONSolveNoVisio() == false)
                    {
                        // A false result from the solve is flagged the same way as an exception,
                        // but without the error detail keys.
                        eVSMNVUHideShow.AddKeyedProperty(Map.Properties, true, "solve-failed");
                    }
                }
                catch (Exception ex)
                {
                    // Four keys record the failure: 'solve-failed', the message, the HResult and
                    // the stack trace.
                    eVSMNVUHideShow.AddKeyedProperty(Map.Properties, true, "solve-failed");
                    eVSMNVUHideShow.AddKeyedProperty(Map.Properties, ex.Message, "solve-error");
                    eVSMNVUHideShow.AddKeyedProperty(Map.Properties, ex.HResult, "solve-error-num");
                    eVSMNVUHideShow.AddKeyedProperty(Map.Properties, ex.StackTrace.ToString(), "solve-trace");
                }
            }
            else
            {
                if (Map.JSONSolveNoVisio() == false)
                {
                    eVSMNVUHideShow.AddKeyedProperty(Map.Properties, true, "solve-failed");
                }
            }

            System.Diagnostics.Debug.WriteLine("Solve - " + (Declares_64bit.GetTickCount() - time1).ToStr());
            time1 = Declares_64bit.GetTickCount();

            SolvedMapXML = new DOMDocument();
            Collection outputCol = new Collection();
            // The collection filled here is what gets serialized under the root name 'Map'.
            Map.ToKeyedCollection(outputCol, true, true);
            DOMDocument xmlSolveResults = new DOMDocument();
            // Writes into xmlSolveResults through ref; the DOM created just above for SolvedMapXML
            // is then replaced by this one.
            eVSMNVUHideShow.SerializeCollectionWithKeysToXML(outputCol, ref xmlSolveResults, "Map", QUAVEZACollections.NewCollectionKeyByV_col("id"), null);
            SolvedMapXML = xmlSolveResults;
            // The caller receives the same map object whose data was serialized, which lets the
            // file entry point dump its trace from it.
            OutMapObj = Map;
            System.Diagnostics.Debug.WriteLine("Save output- " + (Declares_64bit.GetTickCount() - time1));
            return false;
        }

        /// <summary>
        /// Builds a clseMap from the keyed collection of one map. Several sub-collections of XMLCol
        /// are changed in place: 'keys' and 'id' entries are removed, and 'tags' or 'unit-edges'
        /// may be replaced. XMLCol therefore no longer matches the original input afterwards.
        /// Missing 'tags' or 'name' adds a warning and returns before OutMapObj is assigned. A tag
        /// missing a required key adds a warning and that tag is skipped. A null Errors is replaced
        /// by a local collection, so the caller then never sees the warnings.
        /// </summary>
        public static bool PopulateMapFromXML(Collection XMLCol, Collection Errors, ref clseMap OutMapObj)
        {
            bool triggeredWarning = false;

            if (Errors == null)
            {
                Errors = new Collection();
            }

            clseMap Map = new clseMap();
            int sampleRows = 10;
            double ymin = 0;

            double width = 1500;
            double height = 1000;
            double posyFactor = 1;

            // yBase is the vertical offset subtracted from each tag's raw y, and 0 when missing.
            // width and height default to 1500 and 1000; height also drives the y flip below.
            ymin = eVSMCalc.UserStrValue(QUAVEZACollections.GetCollectionItem_vnt(XMLCol, "yBase", 0).ToStr());
            width = QUAVEZACollections.GetCollectionItem_vnt(XMLCol, "width", 1500).ToDbl();
            height = QUAVEZACollections.GetCollectionItem_vnt(XMLCol, "height", 1000).ToDbl();
            posyFactor = height;

            eVSMNVUHideShow.AddKeyedProperty(Map.Properties, width, "width");
            eVSMNVUHideShow.AddKeyedProperty(Map.Properties, height, "height");
            // Defaults to 'base' when the key is absent. An explicit empty value leaves the map
            // without a stencil name and changes how tag types are applied further down.
            string stencil = QUAVEZACollections.GetCollectionItem_vnt(XMLCol, "stencil", "base").ToStr();
            if (stencil != "")
            {
                eVSMNVUHideShow.AddKeyedProperty(Map.Properties, stencil, "quick-stencil-name");
            }

            eVSMNVUHideShow.AddKeyedProperty(Map.Properties, QUAVEZACollections.GetCollectionItem_vnt(XMLCol, "name", ""), "name");


            // Local conversion graph, used only to bring tag observations into their NVU's unit.
            // It knows sec, min and hr, with 1/60 on each step, passed as text. Edges from the
            // input's 'unit-edges' go into Map.UnitsGraph later and are not consulted for
            // observations.
            clsUnitGraph convGraph = new clsUnitGraph();
            convGraph.AddConversion("sec", "min", (1.0 / 60).ToStr(), true);
            convGraph.AddConversion("min", "hr", (1.0 / 60).ToStr(), true);

            int current = 0;
            current = 0;

            string errorStr = "";
            Collection required;
            required = new Collection();

            // ItemsExist_bln fills required with the names it could not find. A required.Count
            // above 1 picks 'properties' in the warning, otherwise 'property'.
            if (QUAVEZACollections.ItemsExist_bln(XMLCol, QUAVEZACollections.NewCollection_col(new[] { "tags", "name" }), ref required, false) == false)
            {
                QUAVEZACustomProperty.Col2Str(required, ref errorStr, ",");
                Errors.Add(QUAVEZAError.NewWarningObj_wrn("Missing " + errorStr + " propert" + (required.Count > 1 ? "ies" : "y") + " found in json string", 1, "tellaNorQuick", "DrawMapFromJSON", null, "", null));
                return triggeredWarning;
            }

            // A products element that reads as a String (an empty element) is treated like an
            // absent one. Both 'products' and 'groups' then get an empty collection with an empty
            // 'keys' list, so the product loops below run zero times.
            if (XMLCol.Exists_bln("products") == true)
            {
                if (XMLCol["products"].GetType().Name != "String")
                {
                    // Products and their sets are taken over as collections, and their 'id'
                    // entries are removed so that only product entries and the 'keys' list remain.
                    // This branch expects 'product-sets' to be present whenever 'products' is.
                    eVSMNVUHideShow.AddKeyedProperty(Map.ProductData, XMLCol["products"], "products");
                    QUAVEZACollections.RemoveItemFromCollection((Collection)Map.ProductData["products"], "id");
                    QUAVEZACollections.RemoveItemFromCollection((Collection)((Collection)Map.ProductData["products"])["keys"], "id");

                    eVSMNVUHideShow.AddKeyedProperty(Map.ProductData, XMLCol["product-sets"], "groups");
                    QUAVEZACollections.RemoveItemFromCollection((Collection)((Collection)Map.ProductData["groups"])["keys"], "id");
                    QUAVEZACollections.RemoveItemFromCollection((Collection)Map.ProductData["groups"], "id");
                }
                else
                {
                    eVSMNVUHideShow.AddKeyedProperty(Map.ProductData, new Collection(), "products");
                    eVSMNVUHideShow.AddKeyedProperty(Map.ProductData, new Collection(), "groups");
                    QUAVEZACollections.AddItemToCollection((Collection)Map.ProductData["products"], new Collection(), "keys");
                    QUAVEZACollections.AddItemToCollection((Collection)Map.ProductData["groups"], new Collection(), "keys");
                }
            }
            else
            {
                eVSMNVUHideShow.AddKeyedProperty(Map.ProductData, new Collection(), "products");
                eVSMNVUHideShow.AddKeyedProperty(Map.ProductData, new Collection(), "groups");
                QUAVEZACollections.AddItemToCollection((Collection)Map.ProductData["products"], new Collection(), "keys");
                QUAVEZACollections.AddItemToCollection((Collection)Map.ProductData["groups"], new Collection(), "keys");
            }

            Collection prod = null;
            object prodguid = null;
            Collection groups = (Collection)Map.ProductData["groups"];

            // 'keys' lists the entry keys. Each group is stamped with its own key as 'id' and
            // given an empty 'productids' list, which the product loop fills. Groups must be
            // prepared first because each product looks up its group by key.
            foreach (string key in (Collection)groups["keys"])
            {
                Collection groupCol = (Collection)groups[key];
                eVSMNVUHideShow.AddKeyedProperty(groupCol, key, "id");
                eVSMNVUHideShow.AddKeyedProperty(groupCol, new Collection(), "productids");
            }

            // Each product's 'main-set' is renamed to 'main set', its key becomes its 'id', and
            // the id is added to that set's 'productids'. Example: product key P1 with main-set G2
            // ends with id 'P1' and main set 'G2', and G2's productids holds 'P1' under key 'P1'.
            // main-set must name an existing group key.
            foreach (object key in (Collection)((Collection)Map.ProductData["products"])["keys"])
            {
                prodguid = key;
                prod = (Collection)((Collection)Map.ProductData["products"])[prodguid];
                eVSMNVUHideShow.AddKeyedProperty(prod, prod["main-set"], "main set");
                prod.Remove("main-set");
                eVSMNVUHideShow.AddKeyedProperty(prod, prodguid.ToStr(), "id");
                Collection mainSet = (Collection)((Collection)Map.ProductData["groups"])[prod["main set"]];
                QUAVEZACollections.AddItemToCollection((Collection)mainSet["productids"], prod["id"].ToStr(), prod["id"].ToStr());
            }
            // 'keys' is removed only after both loops, because they iterate it. Afterwards a
            // foreach over products or groups sees only the entries themselves, which the
            // product-set loop near the end depends on.
            QUAVEZACollections.RemoveItemFromCollection((Collection)Map.ProductData["products"], "keys");
            QUAVEZACollections.RemoveItemFromCollection((Collection)Map.ProductData["groups"], "keys");
            // mergeperc is stored as read, or as '0' when absent.
            eVSMNVUHideShow.AddKeyedProperty(Map.ProductData, QUAVEZACollections.GetCollectionItem_vnt(XMLCol, "mergeperc", "0"), "mergeperc");

            // Strips the 'keys' and 'id' entries so the two tag loops cast only tag collections.
            // An empty tags element (read as a String) becomes an empty collection.
            if (XMLCol["tags"].GetType().Name != "String")
            {
                QUAVEZACollections.RemoveItemFromCollection((Collection)XMLCol["tags"], "keys");
                QUAVEZACollections.RemoveItemFromCollection((Collection)XMLCol["tags"], "id");
            }
            else
            {
                QUAVEZACollections.RemoveItemFromCollection(XMLCol, "tags");
                eVSMNVUHideShow.AddKeyedProperty(XMLCol, new Collection(), "tags");
            }

            Collection tagObj = null;
            // CreateMap indexes every created tag, and later every arrow row, by name. The link
            // pass uses it to resolve names and to detect arrows that already exist.
            Collection CreateMap = new Collection();
            foreach (Collection tag in (Collection)XMLCol["tags"])
            {
                tagObj = tag;
                // current is 1-based and also counts skipped tags, so the number in a warning
                // matches the tag's position in the input.
                current++;
                required = new Collection();
                // A tag missing any of these five keys gets a warning and is left out of both
                // Map.Tags and CreateMap.
                QUAVEZACollections.ItemsExist_bln(tagObj, QUAVEZACollections.NewCollection_col(new[] { "row-text", "guid", "type", "x", "y" }), ref required, false);
                if (required.Count > 0)
                {
                    QUAVEZACustomProperty.Col2Str(required, ref errorStr, ", ");
                    Errors.Add(QUAVEZAError.NewWarningObj_wrn("Missing " + errorStr + " propert" + (required.Count > 1 ? "ies" : "y") + " found in tag json string (" + current.ToStr() + ")", 1, "tellaNorQuick", "DrawMapFromJSON", null, "", null));
                    continue;
                }

                clseTag TempMapTag = new clseTag();
                TempMapTag.Parent = Map;
                TempMapTag.TagText = tagObj["tag-text"].ToStr();
                TempMapTag.IsARowText = tagObj["row-text"].ToStr();
                TempMapTag.IsAllPaths = QUAVEZAText.CBoolU(tagObj["is-all-paths"].ToStr());
                TempMapTag.IsPipeArrow = QUAVEZAText.CBoolU(tagObj["is-pipe-arrow"].ToStr());
                TempMapTag.IsTagSeqArrow = QUAVEZAText.CBoolU(tagObj["is-tag-seq-arrow"].ToStr());
                // A tag flagged as a pipe or sequence arrow counts as a calculation arrow, which
                // excludes it from the link pass below.
                TempMapTag.IsCalcArrow = TempMapTag.IsPipeArrow || TempMapTag.IsTagSeqArrow;

                object path = null;
                // 'paths' arrives either as a list, added item by item and keyed by its own text,
                // or as a single range string. ParsePathsRange turns that string into a new
                // collection that replaces Paths.
                if (tagObj["paths"].IsObject() == true)
                {
                    foreach (object p in (Collection)tagObj["paths"])
                    {
                        path = p;
                        QUAVEZACollections.AddItemToCollection(TempMapTag.Paths, path.ToStr(), path.ToStr());
                    }
                }
                else
                {
                    string tempPathString = "";
                    tempPathString = tagObj["paths"].ToStr();
                    Collection pathsCol = null;
                    tellaNorPathManager.ParsePathsRange(tempPathString, ref pathsCol);
                    TempMapTag.Paths = pathsCol;

                }
                double x = 0;
                double y = 0;

                // Raw values are in hundredths, so x = raw x * 0.01. For y the height factors
                // cancel, leaving (raw y - yBase) * 0.01, which is then flipped against height.
                // Example: height 1000, yBase 0 and raw y 20000 give 200 and then 800; raw x 35000
                // gives 350. A height of 0 makes the result NaN.
                x = tagObj["x"].ToDbl() * 0.01;
                y = (height * ((tagObj["y"].ToDbl() - ymin) * 0.01 / height)).ToDbl();
                y = height - y;


                // The raw input x and y are written first, under the same keys that receive the
                // scaled values below. Which value remains depends on how AddKeyedProperty handles
                // an existing key.
                eVSMNVUHideShow.AddKeyedProperty(TempMapTag.Properties, tagObj["x"], "x");
                eVSMNVUHideShow.AddKeyedProperty(TempMapTag.Properties, tagObj["y"], "y");


                // 'white' in any letter case becomes 'RGB(255,255,255)'; any other fill text is
                // stored as given under 'rgb-fill'. Without a 'fill' key no colour property is
                // added.
                if (tagObj.ItemExist_bln("fill") == true)
                {
                    string rgbfill = "";
                    rgbfill = tagObj["fill"].ToStr();
                    if (rgbfill.LikeInsensitive("white") == true)
                    {
                        rgbfill = "RGB(255,255,255)";
                    }
                    else if (rgbfill.LikeInsensitive("[#]*") == true && rgbfill.Len() == 7)
                    {
                    }
                    eVSMNVUHideShow.AddKeyedProperty(TempMapTag.Properties, rgbfill, "rgb-fill");
                }


                eVSMNVUHideShow.AddKeyedProperty(TempMapTag.Properties, x, "x");
                eVSMNVUHideShow.AddKeyedProperty(TempMapTag.Properties, y, "y");

                // The input guid is kept as 'web-id'; xy-is-top-left is written as false for every
                // tag built here.
                eVSMNVUHideShow.AddKeyedProperty(TempMapTag.Properties, tagObj["guid"], "web-id");
                eVSMNVUHideShow.AddKeyedProperty(TempMapTag.Properties, false, "xy-is-top-left");

                // When a stencil name is set, the tag's type becomes its quick master name
                // directly. The stencil name is 'base' unless the input gives another name or an
                // empty one.
                if (tagObj["type"].ToStr() != "" && stencil != "")
                {
                    TempMapTag.QuickMasterName = tagObj["type"].ToStr();
                }

                else if (tagObj["type"].ToStr() != "")
                {
                    string checkMasterName = "";
                    checkMasterName = tagObj["type"].ToStr();
                    if (checkMasterName.LikeInsensitive("* Center") == true)
                    {
                        checkMasterName = checkMasterName.Left(checkMasterName.InStr(" ", 1, System.StringComparison.CurrentCultureIgnoreCase) - 1);
                        if (stencil.LikeInsensitive("base") == true)
                        {
                            TempMapTag.QuickMasterName = tagObj["type"].ToStr();
                        }
                    }
                }


                // Product ids listed on a tag are keyed by their own text; a value that is not a
                // list leaves ProductIDs as it is.
                object productID = null;
                if (tagObj["products"].IsObject() == true)
                {
                    foreach (object p in (Collection)tagObj["products"])
                    {
                        productID = p;
                        QUAVEZACollections.AddItemToCollection(TempMapTag.ProductIDs, productID.ToStr(), productID.ToStr());
                    }
                }

                // NVUs follow the same pattern: 'keys' and 'id' are stripped, then each remaining
                // entry is one name/value/unit record. NewNVU creates it on this tag and returns
                // it through TempNVU.
                if (tagObj["nvus"].IsObject() == true)
                {
                    QUAVEZACollections.RemoveItemFromCollection((Collection)tagObj["nvus"], "keys");
                    QUAVEZACollections.RemoveItemFromCollection((Collection)tagObj["nvus"], "id");
                    Collection nvuObj = null;
                    foreach (object nvu in (Collection)tagObj["nvus"])
                    {
                        clseNVU TempNVU = null;
                        nvuObj = (Collection)nvu;
                        Map.NewNVU(nvuObj["name"].ToStr(), nvuObj["value"].ToStr(), nvuObj["unit"].ToStr(), (nvuObj["dunit"].ToStr()), TempMapTag, ref TempNVU, "");
                        // Values read from input are marked as not calculated. Each NVU is added
                        // to the tag's Data, keyed by its name, at the end of this loop.
                        TempNVU.Calculated = false;
                        TempNVU.IsHidden = nvuObj["is-hidden"].ToBool();

                        object observation = null;

                        if (nvuObj.ItemExist_bln("observations") == true)
                        {
                            foreach (object vobs in (Collection)nvuObj["observations"])
                            {
                                observation = vobs;
                                string val = "";
                                string unit = "";
                                string dunit = "";
                                // Each observation is text that is parsed into value, unit and
                                // dunit. The value is converted only when convGraph links its unit
                                // to the NVU's unit, such as sec to min. Otherwise it goes into
                                // RandomSamples as parsed, whatever its unit.
                                QUAVEZAText.ParseNVUText2(observation.ToStr(), ref val, ref unit, ref dunit);
                                double newval = 0;
                                newval = eVSMCalc.UserStrValue(val);
                                if (convGraph.AreUnitsConnected_bln(unit, TempNVU.Unit) == true)
                                {
                                    convGraph.ConvertUnit(ref newval, unit, TempNVU.Unit);
                                }
                                TempNVU.RandomSamples.Add(newval);
                            }
                        }
                        if (nvuObj.ItemExist_bln("product-values") == true)
                        {
                            if (nvuObj["product-values"].IsObject() == true)
                            {
                                QUAVEZACollections.RemoveItemFromCollection((Collection)nvuObj["product-values"], "keys");
                                QUAVEZACollections.RemoveItemFromCollection((Collection)nvuObj["product-values"], "id");
                                // Per-product values replace the NVU's distribution with a
                                // multi-list named 'productlist'. It holds one value per product
                                // id, and 'multi-product-default' becomes its default.
                                TempNVU.Distribution = new clsDistribution();
                                TempNVU.Distribution.IsMultiList = true;
                                TempNVU.Distribution.Name = "productlist";

                                Collection productValue = null;
                                foreach (object productValueItem in (Collection)nvuObj["product-values"])
                                {
                                    productValue = (Collection)productValueItem;
                                    TempNVU.Distribution.SetValueForProduct(productValue["product"].ToStr(), productValue["value"].ToStr());
                                }
                                TempNVU.Distribution.ListVaryDefault = nvuObj["multi-product-default"].ToStr();
                            }
                        }
                        QUAVEZACollections.AddItemToCollection(TempMapTag.Data, TempNVU, TempNVU.Name);

                    }
                }
                // TagText is set again from 'tag-text' just before keying. The tag is stored in
                // Map.Tags and CreateMap under that text, so tag names must be unique for lookups
                // to find the right tag.
                TempMapTag.TagText = tagObj["tag-text"].ToStr();
                sampleRows += 10;
                QUAVEZACollections.AddItemToCollection(Map.Tags, TempMapTag, TempMapTag.TagText);
                QUAVEZACollections.AddItemToCollection(CreateMap, TempMapTag, tagObj["tag-text"].ToStr());

            }
            clseTag tag2 = null;
            // Second pass: links are resolved only now, once every valid tag is in CreateMap, so a
            // tag may name tags that appear later in the input. Names not found in CreateMap are
            // ignored without a warning, and arrow tags themselves never get links.
            foreach (Collection tag in (Collection)XMLCol["tags"])
            {
                tagObj = tag;
                clseTag TempMapTag = (clseTag)CreateMap[tagObj["tag-text"]];
                clseTag fake = null;
                // Each downstream link records both directions on the two tags and runs through an
                // arrow row keyed 'up_down'. Example: A listing B creates or reuses arrow 'A_B',
                // with A upstream and B downstream. That arrow becomes A's downstream arrow row
                // and B's upstream arrow row.
                if (tagObj["downstream-tags"].IsObject() == true && TempMapTag.IsCalcArrow == false)
                {
                    foreach (string downTag in (Collection)tagObj["downstream-tags"])
                    {
                        if (CreateMap.ItemExist_bln(downTag) == true)
                        {
                            tag2 = (clseTag)CreateMap[downTag];
                            tag2.UpstreamTags.AddItemToCollection(TempMapTag, TempMapTag.TagText);
                            TempMapTag.DownstreamTags.AddItemToCollection(tag2, tag2.TagText);
                            // The arrow row between two tags is keyed "up_down", so an input that
                            // lists the same link from both ends (downstream on one tag, upstream
                            // on the other) reuses one arrow: new arrows go into CreateMap too.
                            if (CreateMap.ItemExist_bln(TempMapTag.TagText + "_" + tag2.TagText) == false)
                            {
                                fake = new clseTag();
                                fake.IsCalcArrow = true;
                                fake.IsTagSeqArrow = true;
                                fake.TagText = TempMapTag.TagText + "_" + tag2.TagText;
                                fake.Parent = Map;
                                QUAVEZACollections.AddItemToCollection(Map.Tags, fake, fake.TagText);
                                QUAVEZACollections.AddItemToCollection(CreateMap, fake, fake.TagText);
                            }
                            else
                            {
                                fake = (clseTag)CreateMap[TempMapTag.TagText + "_" + tag2.TagText];
                            }
                            fake.UpstreamTags.AddItemToCollection(TempMapTag, TempMapTag.TagText);
                            fake.DownstreamTags.AddItemToCollection(tag2, tag2.TagText);
                            TempMapTag.DownstreamArrowRows.AddItemToCollection(fake, fake.TagText);
                            tag2.UpstreamArrowRows.AddItemToCollection(fake, fake.TagText);
                        }
                    }
                }
                // Mirror of the downstream case. B listing A upstream produces the same key 'A_B',
                // so it meets the arrow made from A's side, whichever tag is processed first.
                if (tagObj["upstream-tags"].IsObject() == true && TempMapTag.IsCalcArrow == false)
                {
                    foreach (string upTag in (Collection)tagObj["upstream-tags"])
                    {
                        if (CreateMap.ItemExist_bln(upTag) == true)
                        {
                            tag2 = (clseTag)CreateMap[upTag];
                            TempMapTag.UpstreamTags.AddItemToCollection(tag2, tag2.TagText);
                            tag2.DownstreamTags.AddItemToCollection(TempMapTag, TempMapTag.TagText);
                            if (CreateMap.ItemExist_bln(tag2.TagText + "_" + TempMapTag.TagText) == false)
                            {
                                fake = new clseTag();
                                fake.IsCalcArrow = true;
                                fake.TagText = tag2.TagText + "_" + TempMapTag.TagText;
                                QUAVEZACollections.AddItemToCollection(Map.Tags, fake, fake.TagText);
                                QUAVEZACollections.AddItemToCollection(CreateMap, fake, fake.TagText);
                                fake.IsCalcArrow = true;
                                fake.IsTagSeqArrow = true;
                                fake.Parent = Map;
                            }
                            else
                            {
                                fake = (clseTag)CreateMap[tag2.TagText + "_" + TempMapTag.TagText];
                            }

                            fake.UpstreamTags.AddItemToCollection(tag2, tag2.TagText);
                            fake.DownstreamTags.AddItemToCollection(TempMapTag, TempMapTag.TagText);
                            TempMapTag.UpstreamArrowRows.AddItemToCollection(fake, fake.TagText);
                            tag2.DownstreamArrowRows.AddItemToCollection(fake, fake.TagText);
                        }
                    }
                }
                // Pipe links use separate tag and row lists but share the 'up_down' key space with
                // sequence arrows. When a pair is linked both ways, the later pass reuses the
                // arrow already made, so that arrow keeps the flags of whichever link created it.
                if (tagObj["downstream-pipe-tags"].IsObject() == true && TempMapTag.IsCalcArrow == false)
                {
                    foreach (string downTag in (Collection)tagObj["downstream-pipe-tags"])
                    {
                        if (CreateMap.ItemExist_bln(downTag) == true)
                        {
                            tag2 = (clseTag)CreateMap[downTag];
                            TempMapTag.DownstreamPipeTags.AddItemToCollection(tag2, tag2.TagText);
                            tag2.UpstreamPipeTags.AddItemToCollection(TempMapTag, TempMapTag.TagText);
                            if (CreateMap.ItemExist_bln(TempMapTag.TagText + "_" + tag2.TagText) == false)
                            {
                                fake = new clseTag();
                                fake.IsCalcArrow = true;
                                fake.IsPipeArrow = true;
                                fake.TagText = TempMapTag.TagText + "_" + tag2.TagText;
                                QUAVEZACollections.AddItemToCollection(Map.Tags, fake, fake.TagText);
                                QUAVEZACollections.AddItemToCollection(CreateMap, fake, fake.TagText);
                                fake.Parent = Map;

                            }
                            else
                            {
                                fake = (clseTag)CreateMap[TempMapTag.TagText + "_" + tag2.TagText];
                            }
                            fake.UpstreamPipeTags.AddItemToCollection(TempMapTag, TempMapTag.TagText);
                            fake.DownstreamPipeTags.AddItemToCollection(tag2, tag2.TagText);
                            TempMapTag.DownstreamPipeRows.AddItemToCollection(fake, fake.TagText);
                            tag2.UpstreamPipeRows.AddItemToCollection(fake, fake.TagText);
                        }
                    }
                }
                // Mirror of the downstream pipe case, for tags listed as upstream pipes.
                if (tagObj["upstream-pipe-tags"].IsObject() == true && TempMapTag.IsCalcArrow == false)
                {
                    foreach (string upTag in (Collection)tagObj["upstream-pipe-tags"])
                    {
                        if (CreateMap.ItemExist_bln(upTag) == true)
                        {
                            tag2 = (clseTag)CreateMap[upTag];
                            TempMapTag.UpstreamPipeTags.AddItemToCollection(tag2, tag2.TagText);
                            tag2.DownstreamPipeTags.AddItemToCollection(TempMapTag, TempMapTag.TagText);
                            if (CreateMap.ItemExist_bln(tag2.TagText + "_" + TempMapTag.TagText) == false)
                            {
                                fake = new clseTag();
                                fake.IsCalcArrow = true;
                                fake.IsPipeArrow = true;
                                fake.TagText = tag2.TagText + "_" + TempMapTag.TagText;
                                QUAVEZACollections.AddItemToCollection(Map.Tags, fake, fake.TagText);
                                QUAVEZACollections.AddItemToCollection(CreateMap, fake, fake.TagText);
                                fake.Parent = Map;
                            }
                            else
                            {
                                fake = (clseTag)CreateMap[tag2.TagText + "_" + TempMapTag.TagText];
                            }
                            fake.UpstreamPipeTags.AddItemToCollection(tag2, tag2.TagText);
                            fake.DownstreamPipeTags.AddItemToCollection(TempMapTag, TempMapTag.TagText);
                            TempMapTag.UpstreamPipeRows.AddItemToCollection(fake, fake.TagText);
                            tag2.DownstreamPipeRows.AddItemToCollection(fake, fake.TagText);
                        }
                    }
                }
            }
            // Runs after all tags exist. A product set's 'product-center' given as a tag name is
            // replaced by the tag object from Map.Tags. Unknown names, and values that are already
            // objects, are left as they are.
            foreach (Collection productSet in (Collection)Map.ProductData["groups"])
            {
                if (productSet.ItemExist_bln("product-center") == true)
                {
                    if (productSet["product-center"].IsObject() == false)
                    {
                        string temptag = "";
                        temptag = productSet["product-center"].ToStr();
                        if (Map.Tags.ItemExist_bln(temptag) == true)
                        {
                            eVSMNVUHideShow.AddKeyedProperty(productSet, Map.Tags[temptag], "product-center");
                        }
                    }
                }
            }

            Collection currEdge = null;
            // No unit-edges element, or an empty one (read as a string), gives no edges.
            if (XMLCol.ItemExist_bln("unit-edges") == false || XMLCol["unit-edges"].IsObject() == false)
                eVSMNVUHideShow.AddKeyedProperty(XMLCol, new Collection(), "unit-edges");
            // Each input edge either updates the value of an existing edge between the same two
            // units or adds a new conversion; values stay as the text read.
            QUAVEZACollections.RemoveItemFromCollection((Collection)XMLCol["unit-edges"], "keys");
            QUAVEZACollections.RemoveItemFromCollection((Collection)XMLCol["unit-edges"], "id");
            foreach (object edge in (Collection)XMLCol["unit-edges"])
            {
                currEdge = (Collection)edge;
                clsUnitEdge uEdgeObj = null;
                if (Map.UnitsGraph.EdgeExists_bln(currEdge["from-unit"].ToStr(), currEdge["to-unit"].ToStr(), ref uEdgeObj) == true)
                {
                    uEdgeObj.Value = currEdge["value"].ToStr();
                }
                else
                {
                    Map.UnitsGraph.AddConversion(currEdge["from-unit"].ToStr(), currEdge["to-unit"].ToStr(), currEdge["value"].ToStr(), true);
                }
            }
            // The NUM collection is taken over by reference as the map's current set. Its three
            // sub-collections NUMNameCol, NUMUnitCol and NUMEqnCol must exist, and each loses its
            // 'keys', 'id' and 'name' entries.
            if (XMLCol.ItemExist_bln("NUM") == true)
            {
                Map.NUMCurrSet = (Collection)XMLCol["NUM"];
                QUAVEZACollections.RemoveItemFromCollection((Collection)Map.NUMCurrSet["NUMNameCol"], "keys");
                QUAVEZACollections.RemoveItemFromCollection((Collection)Map.NUMCurrSet["NUMNameCol"], "id");
                QUAVEZACollections.RemoveItemFromCollection((Collection)Map.NUMCurrSet["NUMNameCol"], "name");
                QUAVEZACollections.RemoveItemFromCollection((Collection)Map.NUMCurrSet["NUMUnitCol"], "keys");
                QUAVEZACollections.RemoveItemFromCollection((Collection)Map.NUMCurrSet["NUMUnitCol"], "id");
                QUAVEZACollections.RemoveItemFromCollection((Collection)Map.NUMCurrSet["NUMUnitCol"], "name");
                QUAVEZACollections.RemoveItemFromCollection((Collection)Map.NUMCurrSet["NUMEqnCol"], "keys");
                QUAVEZACollections.RemoveItemFromCollection((Collection)Map.NUMCurrSet["NUMEqnCol"], "id");
                QUAVEZACollections.RemoveItemFromCollection((Collection)Map.NUMCurrSet["NUMEqnCol"], "name");
            }
            // Called only after tags, links, product data and unit edges are all loaded.
            Map.PopulateProductsByPath();
            // OutMapObj is assigned only here, so the early return leaves the caller's map
            // untouched.
            OutMapObj = Map;

            return triggeredWarning;
        }
    }
}
