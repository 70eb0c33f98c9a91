using MigrationSupport;

namespace telroRia
{
    public static class tellaNorMakeKey
    {
        public static Microsoft.VisualBasic.Collection VarKeys = new Microsoft.VisualBasic.Collection();

        /// <summary>
        /// Heap sort over a 1-based VB Collection that returns a new collection in ascending order
        /// by ToDbl value. The input collection is left unchanged, and an empty input gives an
        /// empty collection.
        /// </summary>
        public static Microsoft.VisualBasic.Collection SortCollection_col(Microsoft.VisualBasic.Collection c)
        {
            Microsoft.VisualBasic.Collection SortCollection_col = null;
            // array containing the array positions of the collection values
            int[] Index = null;
            Microsoft.VisualBasic.Collection NewCollection = new Microsoft.VisualBasic.Collection();
            int i = 0;
            int j = 0;
            int n = 0;

            n = c.Count;

            if (n == 0)
            {
                // we sort an empty collection
                SortCollection_col = new Microsoft.VisualBasic.Collection();
            }
            else
            {
                // initialising the array that contains the array positions of the collection value
                Index = new int[n];
                for (i = 0; i <= n - 1; i++)
                {
                    // Positions are stored 1-based because Collection indexing starts at 1, so
                    // Index[0] refers to c[1].
                    Index[i] = i + 1;
                }
                // ordering the array
                for (i = n / 2 - 1; i >= 0; i += -1)
                {
                    // Builds a max-heap by sifting down every node that has a child, starting from
                    // the last parent (n/2 - 1) and working back to the root.
                    Heapify(c, Index, i, n);
                }
                for (j = n; j >= 2; j += -1)
                {
                    // Moves the current maximum to the end of the unsorted part, then restores the
                    // heap on the remaining j - 1 entries. This leaves Index in ascending order.
                    Exchange(Index, 0, j - 1);
                    Heapify(c, Index, 0, j - 1);
                }
                // adding the sorted array to the collection
                for (i = 0; i <= n - 1; i++)
                {
                    NewCollection.Add(c[Index[i]]);
                }
                // getting the new, sorted collection
                SortCollection_col = NewCollection;
            }
            NewCollection = null;
            Index = null;
            return SortCollection_col;
        }
        // Heapify using arrays
        private static bool Heapify(Microsoft.VisualBasic.Collection c, int[] Index, int i1, int n)
        {

            int m = 0;
            int j = 0;
            int k = 0;

            // determine the output of the collection
            // the array Index contains the collection member that are not in their proper position yet
            m = n / 2;
            j = i1;
            k = 2 * j + 1;
            while (j < m)
            {
                // Picks the larger of the two children, so the parent can be swapped with it
                // without breaking the heap rule.
                if (k + 1 < n)
                {
                    if (c[Index[k]].ToDbl() < c[Index[k + 1]].ToDbl())
                        k++;
                }
                // Stops as soon as the parent is not smaller than its larger child, because the
                // subtree below is already a heap.
                if (c[Index[j]].ToDbl() >= c[Index[k]].ToDbl())
                    break;
                Exchange(Index, j, k);
                j = k;
                k = 2 * k + 1;
            }
            return false;
        }
        private static bool Exchange(int[] Index, int i, int j)
        {
            int N = 0;
            N = Index[i];
            Index[i] = Index[j];
            Index[j] = N;
            return false;
        }

        /// <summary>
        /// Sorts objects by Prop, taken either from the object's Properties collection or read
        /// directly from the object. The sort is numeric only when every value is numeric;
        /// otherwise the values are passed to SortCollection_col2. Reverse gives descending order.
        /// </summary>
        public static Microsoft.VisualBasic.Collection SortObjectCollection_col(Microsoft.VisualBasic.Collection Col, string Prop, string KeyByProp = "", bool IsInPropertiesCol = false, string FallbackProp = "", bool FallbackIsInPropertiesCol = false, bool Reverse = false)
        {
            Microsoft.VisualBasic.Collection SortObjectCollection_col = null;

            // sorts the objects within a collection by a certaqin property
            // if KeyByProp is filled with a property name, the output collection will contain the objects
            // with this property as key
            Microsoft.VisualBasic.Collection NewCol = new Microsoft.VisualBasic.Collection();
            Microsoft.VisualBasic.Collection PosCol = new Microsoft.VisualBasic.Collection();
            // to contain the sorted numbers
            Microsoft.VisualBasic.Collection SortedKeyCol = null;
            object TObj = null;
            bool BOnlyNum = false;
            string Key = "";
            int i = 0;

            if (Col.Count == 0)
            {
                SortObjectCollection_col = new Microsoft.VisualBasic.Collection();
                return SortObjectCollection_col;
            }
            BOnlyNum = true;
            // Create a new collection keyed by the sort value
            for (i = 1; i <= Col.Count; i++)
            {
                TObj = Col[i];
                string ConvertTextVal_str = "";
                if (IsInPropertiesCol)
                {
                    // When Prop is missing from Properties and no FallbackProp is given, the sort
                    // value stays an empty string.
                    if (QUAVEZACollections.ItemExist_bln((Microsoft.VisualBasic.Collection)((dynamic)TObj).Properties, Prop))
                    {
                        ConvertTextVal_str = ((object)((dynamic)TObj).Properties[Prop]).ToStr();
                    }
                    else
                    {
                        if (FallbackProp != "")
                        {
                            if (FallbackIsInPropertiesCol)
                            {
                                ConvertTextVal_str = ((object)((dynamic)TObj).Properties[FallbackProp]).ToStr();
                            }
                            else
                            {
                                ConvertTextVal_str = MigrationSupport.Utils.CallByName(TObj, FallbackProp, MigrationSupport.Utils.CallType.Get).ToStr();
                            }
                        }
                    }
                }
                else
                {
                    if (TObj is Microsoft.VisualBasic.Collection)
                    {
                        ConvertTextVal_str = ((Microsoft.VisualBasic.Collection)TObj)[Prop].ToStr();
                    }
                    else
                    {
                        ConvertTextVal_str = MigrationSupport.Utils.CallByName(TObj, Prop, MigrationSupport.Utils.CallType.Get).ToStr();
                    }
                }
                // Check if all sort values are numeric
                if (BOnlyNum)
                {
                    bool isNum_bln = false;
                    // A single non-numeric value switches the whole set away from the numeric
                    // sort.
                    if (eVSMCalc.IsNumericUS_bln(ConvertTextVal_str, ref isNum_bln) == false)
                    {
                        BOnlyNum = false;
                    }
                }
                // adding objects to a collection, with the sort value as Key
                Key = QUAVEZAText.CStrSS(ConvertTextVal_str);
                // Keys must be unique in a Collection, so repeated values are lengthened without
                // changing their number. For example, "5" becomes "5.0", and a third "5" becomes
                // "5.00". Each object keeps its own entry in PosCol.
                while (QUAVEZACollections.ItemExist_bln(NewCol, Key))
                {
                    if (Key.InStr(".", 1, System.StringComparison.CurrentCultureIgnoreCase) == 0)
                        Key += ".";
                    Key += "0";
                }
                NewCol.Add(Key, Key);
                // PosCol maps the unique sort key back to its object, so the sorted keys can be
                // turned back into objects.
                PosCol.Add(TObj, Key);
            }
            // Sort the new collection
            if (BOnlyNum)
            {
                SortedKeyCol = SortNumericCollection_col(NewCol);
            }
            else
            {
                SortedKeyCol = SortCollection_col2(NewCol);
            }
            //' Create the output collection, adding the original objects with the new order
            Microsoft.VisualBasic.Collection OutCol = new Microsoft.VisualBasic.Collection();
            object SortedKey = null;
            int SC = 0;
            int EC = 0, IA = 0;
            if (Reverse)
            {
                SC = SortedKeyCol.Count;
                EC = 1;
                IA = -1;
            }
            else
            {
                SC = 1;
                EC = SortedKeyCol.Count;
                IA = 1;
            }
            // A single loop handles both directions. It walks from 1 up to Count, or from Count
            // down to 1 when Reverse is set.
            for (i = SC; IA > 0 ? i <= EC : i >= EC; i += IA)
            {
                SortedKey = SortedKeyCol[i];
                // if we pave a property name to pass, swe use it as key in the output collection
                if (KeyByProp == "")
                {
                    OutCol.Add(PosCol[SortedKey]);
                }
                else
                {
                    TObj = PosCol[SortedKey.ToStr()];
                    if (TObj is Microsoft.VisualBasic.Collection)
                    {
                        Key = ((Microsoft.VisualBasic.Collection)TObj)[KeyByProp].ToStr();
                    }
                    else
                    {
                        Key = MigrationSupport.Utils.CallByName(TObj, KeyByProp, MigrationSupport.Utils.CallType.Get).ToStr();
                    }
                    QUAVEZACollections.AddItemToCollection(OutCol, TObj, Key);
                }
            }
            SortObjectCollection_col = OutCol;

            OutCol = null;
            TObj = null;
            SortedKeyCol = null;
            PosCol = null;
            NewCol = null;
            return SortObjectCollection_col;
        }

        // this function created to deal with Strings 
        // where there's a Double/Integer type check....

        public static Microsoft.VisualBasic.Collection SortCollection_col2(Microsoft.VisualBasic.Collection InCol, bool KeyByValue = false, bool NumericStrings = false) // the "Val" is also the key for the new collection of sorted data
        {
            Microsoft.VisualBasic.Collection SortCollection_col2 = null;
            Microsoft.VisualBasic.Collection OutCol = new Microsoft.VisualBasic.Collection();
            Microsoft.VisualBasic.Collection TmpCol = new Microsoft.VisualBasic.Collection();
            QUAVEZACollections.PutCollectionItemsInAnotherCollection(InCol, TmpCol);
            int MinIndex = 0;
            string MinVal = "";
            // Sorts a collection containing numbers
            while (TmpCol.Count > 0)
            {
                // getting the lowest value
                MinIndex = 0;
                int i = 0;
                i = 0;
                foreach (object V in TmpCol)
                {
                    i++;
                    if (NumericStrings)
                    {
                        if ((eVSMCalc.UserStrValue(V.ToStr())) < (eVSMCalc.UserStrValue(MinVal)) || MinIndex == 0)
                        {
                            MinIndex = i;
                            MinVal = V.ToStr();
                        }
                    }
                    else
                    {
                        // The strict < keeps the earliest item among equal values, so ties come
                        // out in input order.
                        if (V.ToDbl() < MinVal.ToDbl() || MinIndex == 0)
                        {
                            MinIndex = i;
                            MinVal = V.ToStr();
                        }
                    }
                }
                // adding the lowest value to the collection
                if (KeyByValue)
                    OutCol.Add(MinVal, MinVal.ToStr());
                else
                    OutCol.Add(MinVal);
                // getting rid of the lowest value in the original collection
                TmpCol.Remove(MinIndex);
            }
            SortCollection_col2 = OutCol;
            TmpCol = null;
            OutCol = null;
            return SortCollection_col2;
        }

        // sorts a collection with all items consisting of strings (that represent Long or Integer numbers)

        public static Microsoft.VisualBasic.Collection SortNumericCollection_col(Microsoft.VisualBasic.Collection InCol, bool KeyByValue = false)
        {
            Microsoft.VisualBasic.Collection SortNumericCollection_col = null;
            int i = 0;
            Microsoft.VisualBasic.Collection NewCol = new Microsoft.VisualBasic.Collection();
            Microsoft.VisualBasic.Collection PosCol = new Microsoft.VisualBasic.Collection();
            i = 0;
            foreach (object V in InCol)
            {
                i++;
                string ConvertVal = "";
                // The fixed width gives every value 18 integer digits and 5 decimals. For example,
                // 12.5 becomes "000000000000000012.50000".
                ConvertVal = MigrationSupport.Utils.Format(V, "000000000000000000.00000");

                while (QUAVEZACollections.ItemExist_bln(NewCol, ConvertVal))
                {
                    // A duplicate gets a trailing "0". This keeps the key unique without changing
                    // its numeric value.
                    ConvertVal += "0";
                }
                NewCol.Add(ConvertVal, ConvertVal);
                // Stores the item's 1-based position in InCol under its key, so the item can be
                // fetched again after sorting.
                PosCol.Add(i, ConvertVal);
            }
            Microsoft.VisualBasic.Collection SortedCol = null;
            SortedCol = QUAVEZAMath.HeapSortCollection_col(NewCol, null);
            Microsoft.VisualBasic.Collection OutCol = new Microsoft.VisualBasic.Collection();
            // adding the original objects in the correct order into a new collection
            foreach (object P in SortedCol)
            {
                if (KeyByValue)
                {
                    OutCol.Add(InCol[PosCol[P.ToStr()].ToInt()], InCol[PosCol[P.ToStr()].ToInt()].ToStr());
                }
                else
                {
                    OutCol.Add(InCol[PosCol[P.ToStr()].ToInt()]);
                }
            }
            SortNumericCollection_col = OutCol;
            OutCol = null;
            SortedCol = null;
            PosCol = null;
            NewCol = null;
            return SortNumericCollection_col;
        }
    }
}
