/*
 * Holds three static helper classes for Microsoft.VisualBasic Collection objects. One turns a node
 * graph into a list of shape paths, one splits and joins unit strings around a slash, and one
 * holds general collection helpers. The path builder relies on the helpers: it uses ItemExist_bln
 * for membership tests, AddItemToCollection in first-value-wins mode for per-node bookkeeping, and
 * NewCollection_col for one-shape paths. ItemsExist_bln is built on
 * PutCollectionItemsInAnotherCollection. Many methods return false whatever happens and hand back
 * their results through ref parameters or through collections the caller passes in.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.VisualBasic;
using MigrationSupport;

namespace telroRia
{
    public static class eVSMTagSequence
    {
        /// <summary>
        /// Appends one collection of shapes per start-to-end path to Paths, and optionally a
        /// parallel collection of nodes per path to PathsNodes. Each node gets a "PathNumbers" set
        /// naming the paths that cross it. A non-null UntaggedVisIsARowShps turns on a second pass
        /// that adds isolated nodes as single-shape paths. If the graph has a loop, it shows a
        /// warning and adds nothing.
        /// </summary>
        public static bool BuildAllPathsFromGraphObj(clsSimpleGraph GraphObj, Collection Paths, Collection UntaggedVisIsARowShps = null, Collection PathsNodes = null)
        {
            QUAVEZACustomProperty.SetCallPhase("Activity graph circular ref check", bSetVisio: true);
            Collection NodesInLoop = new Collection();
            if (GraphObj.CheckForCircRefs_bln(NodesInLoop, "Tag ", " is connected to itself in a loop with tag sequence arrows", "tagtext"))
            {
                // Only the first entry of the loop report is shown, and its Message and
                // PrimaryObject are resolved at run time through dynamic.
                QUAVEZAError.ShowWarning(((object)((dynamic)NodesInLoop[1]).Message).ToStr(), (object)((dynamic)NodesInLoop[1]).PrimaryObject);
            }
            else
            {
                QUAVEZACustomProperty.SetCallPhase("Populate paths for each node", bSetVisio: true);
                // This must run before the downstreamPaths property is read in the start-node loop
                // below.
                GraphObj.PopulatePathsToEnds();
                Collection StartNodes = new Collection();
                Collection EndNodes = new Collection();
                GraphObj.GetStartNodes(StartNodes);
                GraphObj.GetEndNodes(EndNodes);
                Collection OnePath = null;
                Collection OnePathsNodes = null;
                clsSimpleNode node = null;
                bool UsesExprEngine = false;
                int PathNum = 0;
                Collection currPath = null;
                clsSimpleNode qNode = null;
                foreach (clsSimpleNode NodeLoop in GraphObj.Nodes)
                {
                    node = NodeLoop;
                    // Every node gets an empty keyed "PathNumbers" collection, which the path loops
                    // below index without a check. One node with "eshape" sets UsesExprEngine.
                    eVSMNVUHideShow.AddKeyedProperty(node.Properties, new Collection(), "PathNumbers", true, false);
                    if (QUAVEZACollections.ItemExist_bln(node.Properties, "eshape"))
                    {
                        UsesExprEngine = true;
                    }
                }
                QUAVEZACustomProperty.SetCallPhase("Populate discrete paths from start nodes", bSetVisio: true);
                foreach (clsSimpleNode NodeLoop in StartNodes)
                {
                    node = NodeLoop;
                    // A start node that is also an end node has no path of its own here; nodes
                    // with neither neighbour are picked up by the isolated-node pass instead.
                    if (QUAVEZACollections.ItemExist_bln(EndNodes, node.ID))
                        continue;
                    // Each entry of downstreamPaths is a collection of the nodes that follow this
                    // start node, in order, and each entry becomes one path.
                    foreach (Collection pathLoop in (Collection)node.Properties["downstreamPaths"])
                    {
                        currPath = pathLoop;
                        // PathNum starts at 1 and is shared with the isolated-node pass. For
                        // example, two start nodes with 2 and 1 paths give numbers 1, 2 and 3, and
                        // the next isolated node gets 4.
                        PathNum++;
                        OnePath = new Collection();
                        OnePathsNodes = new Collection();
                        // Once any node carries "eshape", every path takes the eShape property of
                        // each node rather than its Shape. Indexing the Collection with a key that
                        // is not there raises an error, so each node on a path needs that
                        // property.
                        if (UsesExprEngine)
                        {
                            OnePath.Add(node.Properties["eShape"]);
                        }
                        else
                        {
                            OnePath.Add(node.Shape);
                        }
                        // The start node goes in first, keyed by ID; AddAndIgnoreErrors keeps the
                        // first entry if an ID repeats.
                        QUAVEZACollections.AddItemToCollection(OnePathsNodes, node, node.ID, false, true);
                        // The number string is both value and key, so a node crossed by paths 1
                        // and 3 holds "1" and "3" once each.
                        QUAVEZACollections.AddItemToCollection((Collection)node.Properties["PathNumbers"], PathNum.ToStr(), PathNum.ToStr(), false, true);
                        foreach (clsSimpleNode qNodeLoop in currPath)
                        {
                            qNode = qNodeLoop;
                            QUAVEZACollections.AddItemToCollection((Collection)qNode.Properties["PathNumbers"], PathNum.ToStr(), PathNum.ToStr(), false, true);
                            if (UsesExprEngine)
                            {
                                OnePath.Add(qNode.Properties["eShape"]);
                            }
                            else
                            {
                                OnePath.Add(qNode.Shape);
                            }
                            QUAVEZACollections.AddItemToCollection(OnePathsNodes, qNode, qNode.ID, false, true);
                        }
                        // Paths and PathsNodes grow in step, so when PathsNodes is given, the same
                        // index in both describes the same path.
                        Paths.Add(OnePath);
                        if (PathsNodes != null)
                        {
                            PathsNodes.Add(OnePathsNodes);
                        }
                    }
                }
                if (UntaggedVisIsARowShps != null)
                {
                    foreach (clsSimpleNode NodeLoop in GraphObj.Nodes)
                    {
                        node = NodeLoop;
                        // Only nodes with no upstream and no downstream links get a path here.
                        if (node.Upstream.Count != 0 || node.DownStream.Count != 0)
                            continue;
                        if (!QUAVEZACollections.ItemExist_bln(node.Properties, "IsFilter"))
                        {
                            PathNum++;
                            QUAVEZACollections.AddItemToCollection((Collection)node.Properties["PathNumbers"], PathNum.ToStr(), PathNum.ToStr(), false, true);
                            // These single-shape paths always use Shape, even when UsesExprEngine
                            // is set.
                            Paths.Add(QUAVEZACollections.NewCollection_col(node.Shape));
                            if (PathsNodes != null)
                            {
                                PathsNodes.Add(new Collection());
                                // The Collection is 1-based, so index Count is the node collection
                                // just added above.
                                QUAVEZACollections.AddItemToCollection((Collection)PathsNodes[PathsNodes.Count], node, node.ID, false, true);
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
    public static class eVSMUnitFractions
    {
        /// <summary>
        /// Splits at the first "/" only. With "kg/h", InStr gives 3, Left(2) gives "kg" and Right(4
        /// - 3) gives "h". With "a/b/c", the result is "a" and "b/c". Without a slash, InStr gives
        /// 0, the whole string becomes the numerator and the denominator is the literal "none".
        /// </summary>
        public static bool BreakExcelUnit(ref string Numerator, ref string Denominator, string Displaystr)
        {
            string divideloc = "";
            divideloc = Displaystr.InStr("/", 1, StringComparison.CurrentCultureIgnoreCase).ToStr();
            if (divideloc.ToInt() == 0)
            {
                Numerator = Displaystr;
                Denominator = "none";
            }
            else
            {
                Numerator = Displaystr.Left(divideloc.ToInt() - 1);
                Denominator = Displaystr.Right(Displaystr.Len() - divideloc.ToInt());
            }

            return false;
        }

        /// <summary>
        /// Reverses BreakExcelUnit: a denominator of "none", in any letter case, yields the bare
        /// numerator, so "kg" and "none" round-trip to "kg".
        /// </summary>
        public static bool MakeExcelUnit(string Numerator, string Denominator, ref string Displaystr)
        {
            if (Denominator.LCase() == Strings.LCase("none"))
            {
                Displaystr = Numerator;
            }
            else
            {
                Displaystr = Numerator + "/" + Denominator;
            }

            return false;
        }
    }
    public static class QUAVEZACollections
    {
        /// <summary>
        /// Falls back to DefaultVal only when it is non-null, so null cannot serve as a default; a
        /// missing key with no default raises global error 5 and leaves item null.
        /// </summary>
        public static object GetCollectionItem_vnt(this Collection nC, string Key, object DefaultVal = null)
        {
            object item = null;
            if (ItemExist_bln(nC, Key))
                item = nC[Key];
            else if (DefaultVal != null)
                item = DefaultVal;
            else
                Utils.RaiseGlobalException(5, string.Empty, "Keyed item does not exist in collection. Key: " + Key.ToStr());
            return item;
        }
        /// <summary>
        /// Copies Keys into Missing, keyed by their own string values with duplicates collapsed,
        /// then removes each key found in InCol. It walks from Count down to 1 so a removal never
        /// shifts an index still to be visited. In all-keys mode the result is true when nothing is
        /// missing. Otherwise it is true when Missing ended shorter than Keys. With empty Keys, the
        /// first mode gives true and the second gives false, since 0 &lt; 0 fails.
        /// </summary>
        public static bool ItemsExist_bln(Collection InCol, Collection Keys, ref Collection Missing, bool CheckIfAnyItemExists)
        {
            bool rtn = false;
            Missing = new Collection();
            PutCollectionItemsInAnotherCollection(Keys, Missing, "item", true);
            string Key = "";
            int k = 0;
            for (k = Missing.Count; !(k < 1); k += -1)
            {
                Key = Missing[k].ToStr();
                if (ItemExist_bln(InCol, Key))
                    Missing.Remove(k);
            }

            if (!CheckIfAnyItemExists)
                rtn = Missing.Count == 0;
            else
                rtn = Missing.Count < Keys.Count;
            return rtn;
        }

        /// <summary>
        /// A key that is absent is skipped without error; the return value is always false.
        /// </summary>
        public static bool RemoveItemFromCollection(Collection nC, string Key)
        {
            if (ItemExist_bln(nC, Key))
                nC.Remove(Key);
            return false;
        }

        /// <summary>
        /// Checks for Key first. When Key is present without WarnIfExists, the method returns at
        /// once; with WarnIfExists it shows a message box and still yields true. When the key is
        /// absent and ValueCheck is given, it scans the values instead. An object ValueCheck is
        /// compared with Equals. Any other ValueCheck is compared as text against non-object items
        /// only, with letter case mattering. Bill.g_bRunOK is set to true on every call.
        /// </summary>
        public static bool ItemExist_blnS(Collection nC, string Key, bool WarnIfExists = false, string WarningStr = "", object ValueCheck = null, int ValueCheckIdx = 0)
        {
            bool rtn = false;
            object NCItem = null;
            Bill.g_bRunOK = true;
            if (nC.Contains(Key))
            {
                rtn = true;
                if (WarnIfExists)
                    QUAVEZAWindowUtils.Msgbox(WarningStr + " :" + Key, Utils.MsgBoxStyle.OkOnly, "", "", 0, DialogResult.OK);
                else
                    return true;
            }
            else if (ValueCheck != null && nC != null)
            {
                if (Utils.IsObject(ValueCheck))
                {
                    ValueCheckIdx = 1;
                    foreach (object nCItemLoop in nC)
                    {
                        NCItem = nCItemLoop;
                        if (NCItem.Equals(ValueCheck))
                        {
                            rtn = true;
                            break;
                        }

                        ValueCheckIdx += 1;
                    }
                }
                else
                {
                    ValueCheckIdx = 1;
                    foreach (object nCItemLoop in nC)
                    {
                        if (!Utils.IsObject(nCItemLoop))
                            if (nCItemLoop.ToStr() == ValueCheck.ToStr())
                            {
                                rtn = true;
                                break;
                            }

                        ValueCheckIdx += 1;
                    }
                }
            }

            NCItem = null;
            return rtn;
        }

        public static bool ItemExist_bln(this Collection nC, string Key)
        {
            return nC.Contains(Key);
        }

        /// <summary>
        /// The key is turned to its string form first, so 5 and "5" test the same key.
        /// </summary>
        public static bool ItemExist_bln(this Collection nC, object Key)
        {
            return nC.Contains(Key.ToStr());
        }

        /// <summary>
        /// Works like ItemExist_blnS, but the text comparison ignores letter case, and
        /// ValueCheckIdx comes back to the caller. It is the 1-based position of the match, or
        /// Count + 1 when nothing matched. For example, values "A" and "b" with ValueCheck "B" give
        /// true and index 2. Object items are skipped in the text scan but still counted, so the
        /// index stays in line with positions.
        /// </summary>
        public static bool ItemExist_bln(Collection nC, object Key, bool WarnIfExists, string WarningStr, ref string ValueCheck, ref int ValueCheckIdx)
        {
            bool rtn = false;
            Bill.g_bRunOK = true;
            string IKey = "";
            object NCItem = null;
            IKey = Key.ToStr();
            if (nC.Contains(IKey))
            {
                rtn = true;
                if (WarnIfExists)
                    QUAVEZAWindowUtils.Msgbox(WarningStr + " :" + IKey, Utils.MsgBoxStyle.OkOnly, "", "", 0, DialogResult.OK);
            }
            else if (ValueCheck != null && nC != null)
            {
                if (Utils.IsObject(ValueCheck))
                {
                    ValueCheckIdx = 1;
                    foreach (object nCItemLoop in nC)
                    {
                        NCItem = nCItemLoop;
                        if (NCItem.Equals(ValueCheck))
                        {
                            rtn = true;
                            break;
                        }

                        ValueCheckIdx += 1;
                    }
                }
                else
                {
                    ValueCheckIdx = 1;
                    foreach (object nCItemLoop in nC)
                    {
                        if (!Utils.IsObject(nCItemLoop))
                            if (nCItemLoop.ToStr().LCase() == ValueCheck.LCase())
                            {
                                rtn = true;
                                break;
                            }

                        ValueCheckIdx += 1;
                    }
                }
            }

            NCItem = null;
            return rtn;
        }

        public static bool AddItemToCollection(this Collection nC, object Item, string Key, bool BreakOnDuplicate = false, bool AddAndIgnoreErrors = false)
        {
            // With AddAndIgnoreErrors set, an item whose key is already there is not added, so the
            // first value for a key wins. Otherwise, unless BreakOnDuplicate is set, the existing
            // item is replaced, so the last value for a key wins.
            if (AddAndIgnoreErrors)
            {
                if (!nC.Exists_bln(Key))
                    nC.Add(Item, Key);
            }
            else
            {
                if (!BreakOnDuplicate)
                    if (nC.Exists_bln(Key))
                        nC.Remove(Key);
                // A replaced item is removed and added again, so it moves to the end of the
                // collection. With BreakOnDuplicate set and the key present, Collection.Add raises
                // its duplicate-key error.
                nC.Add(Item, Key);
            }

            return false;
        }

        /// <summary>
        /// Sum is reset to 0 first, so an empty collection gives 0; each entry is added after
        /// conversion with ToDbl.
        /// </summary>
        public static bool GetSumOfCollectionEntries(Collection Col, ref double Sum)
        {
            Sum = 0d;
            foreach (object ColLoop in Col)
                Sum += ColLoop.ToDbl();
            return false;
        }

        /// <summary>
        /// Builds an unkeyed collection holding the arguments in the order given.
        /// </summary>
        public static Collection NewCollection_col(params object[] Items)
        {
            Collection rtn = null;
            Collection tNewCol = new Collection();
            foreach (object ItemLoop in Items)
                tNewCol.Add(ItemLoop);
            rtn = tNewCol;
            tNewCol = null;
            return rtn;
        }

        /// <summary>
        /// Each argument is keyed by its string form; two arguments with the same string form make
        /// Collection.Add raise a duplicate-key error.
        /// </summary>
        public static Collection NewCollectionKeyByV_col(params object[] Items)
        {
            Collection rtn = null;
            Collection tNewCol = new Collection();
            foreach (object ItemLoop in Items)
                tNewCol.Add(ItemLoop, ItemLoop.ToStr());
            rtn = tNewCol;
            tNewCol = null;
            return rtn;
        }

        /// <summary>
        /// Arguments alternate between a value and its key: odd positions hold values and even
        /// positions hold keys. For example, (false, 5, "a", "x", "b") gives a→5 and b→"x". A
        /// trailing value with no key after it is dropped. In the plain mode, a repeated key
        /// replaces the earlier value through AddItemToCollection.
        /// </summary>
        public static Collection NewCollectionVKPairs_col(bool AsKeyedProps, params object[] Items)
        {
            Collection rtn = null;
            Collection tNewCol = new Collection();
            int i = 0;
            object Value = null;
            string Key = "";
            foreach (object ItemLoop in Items)
            {
                i++;
                if (QUAVEZAMath.IsOdd_bln(i))
                {
                    if (Utils.IsObject(ItemLoop))
                        Value = ItemLoop;
                    else
                        Value = ItemLoop;
                }
                else
                {
                    Key = ItemLoop.ToStr();
                    if (AsKeyedProps)
                        eVSMNVUHideShow.AddKeyedProperty(tNewCol, Value, Key, true, false);
                    else
                        AddItemToCollection(tNewCol, Value, Key);
                }
            }

            rtn = tNewCol;
            return rtn;
        }

        /// <summary>
        /// For each source item, the value added is the item itself when PropName is "item", in any
        /// case. Otherwise it is the PropName entry of a Collection item or the PropName property
        /// of any other object. A non-empty KeyProp keys the entry the same way; with DoDupCheck
        /// the older entry is removed, so the last one wins.
        /// </summary>
        public static bool PutCollectionItemsInAnotherCollectionFromProp(object SrcCol, Collection DestCol, string PropName, string KeyProp = "", bool DoDupCheck = false)
        {
            foreach (object Item in (Collection)SrcCol)
            {
                string KeyStr = "";
                object ItemToAdd = null;
                if (PropName.LikeInsensitive("item"))
                {
                    if (Utils.IsObject(Item))
                        ItemToAdd = Item;
                    else
                        ItemToAdd = Item;
                }
                else
                {
                    if (Item.GetType().Name.LikeInsensitive("collection"))
                    {
                        if (Utils.IsObject((object)((dynamic)Item)[PropName]))
                            ItemToAdd = (object)((dynamic)Item)[PropName];
                        else
                            ItemToAdd = (object)((dynamic)Item)[PropName];
                    }
                    else
                    {
                        if (Utils.IsObject(Utils.CallByName(Item, PropName, Utils.CallType.Get)))
                            ItemToAdd = Utils.CallByName(Item, PropName, Utils.CallType.Get);
                        else
                            ItemToAdd = Utils.CallByName(Item, PropName, Utils.CallType.Get);
                    }
                }

                if (KeyProp != "")
                {
                    if (Item.GetType().Name.LikeInsensitive("collection"))
                    {
                        KeyStr = ((object)((dynamic)Item)[KeyProp]).ToStr();
                    }
                    else
                        Utils.ResumeNext(() =>
                                             {
                                                 KeyStr = Utils.CallByName(Item, KeyProp, Utils.CallType.Get).ToStr();
                                                 if (GlobalException.Instance.Number != 0 && ItemToAdd != null)
                                                     KeyStr = Utils.CallByName(ItemToAdd, KeyProp, Utils.CallType.Get).ToStr();
                                             });


                    if (DoDupCheck)
                        if (ItemExist_bln(DestCol, KeyStr))
                            DestCol.Remove(KeyStr);
                    DestCol.Add(ItemToAdd, KeyStr);
                }
                else
                {
                    DestCol.Add(ItemToAdd);
                }
            }

            return false;
        }

        /// <summary>
        /// Copies items unkeyed when KeyProp is empty. A KeyProp of "item" keys each entry by the
        /// CStrSS text of the item; any other KeyProp reads that entry or property from the item.
        /// With AddPropNotItem, the value read is stored instead of the item. Here DoDupCheck keeps
        /// the first entry for a key, unlike PutCollectionItemsInAnotherCollectionFromProp, where
        /// the last one wins.
        /// </summary>
        public static bool PutCollectionItemsInAnotherCollection(object SrcCol, Collection DestCol, string KeyProp = "", bool DoDupCheck = false, bool AddPropNotItem = false, bool AddAsKeyedProp = false)
        {
            foreach (object Item in (Collection)SrcCol)
            {
                if (KeyProp == "")
                {
                    DestCol.Add(Item);
                }
                else
                {
                    object ItemToAdd = null;
                    string KeyStr = "";
                    if (KeyProp.LikeInsensitive("item"))
                    {
                        KeyStr = QUAVEZAText.CStrSS(Item);
                    }
                    else
                    {
                        if (!Item.GetType().Name.LikeInsensitive("collection"))
                            KeyStr = Utils.CallByName(Item, KeyProp, Utils.CallType.Get).ToStr();
                        else
                            KeyStr = ((object)((dynamic)Item)[KeyProp]).ToStr();
                    }

                    if (AddPropNotItem)
                    {
                        if (!Item.GetType().Name.LikeInsensitive("collection"))
                            ItemToAdd = Utils.CallByName(Item, KeyProp, Utils.CallType.Get);
                        else
                            ItemToAdd = (object)((dynamic)Item)[KeyProp];
                    }
                    else
                    {
                        if (Utils.IsObject(Item))
                            ItemToAdd = Item;
                        else
                            ItemToAdd = Item;
                    }

                    if (DoDupCheck)
                    {
                        if (!ItemExist_bln(DestCol, KeyStr))
                        {
                            if (!AddPropNotItem)
                            {
                                if (!AddAsKeyedProp)
                                    DestCol.Add(ItemToAdd, KeyStr);
                                else
                                    eVSMNVUHideShow.AddKeyedProperty(DestCol, ItemToAdd, KeyStr, true, false);
                            }
                            else
                            {
                                if (!AddAsKeyedProp)
                                    DestCol.Add(ItemToAdd, KeyStr);
                                else
                                    eVSMNVUHideShow.AddKeyedProperty(DestCol, ItemToAdd, KeyStr, true, false);
                            }
                        }
                    }
                    else
                    {
                        if (!AddPropNotItem)
                        {
                            if (!AddAsKeyedProp)
                                DestCol.Add(ItemToAdd, KeyStr);
                            else
                                eVSMNVUHideShow.AddKeyedProperty(DestCol, ItemToAdd, KeyStr, true, false);
                        }
                        else
                        {
                            // Without DoDupCheck, AddPropNotItem always stores through
                            // AddKeyedProperty, whatever AddAsKeyedProp says.
                            eVSMNVUHideShow.AddKeyedProperty(DestCol, ItemToAdd, KeyStr, true, false);
                        }
                    }
                }
            }

            return false;
        }
    }
}
