/*
 * Converts between a collection of path numbers and a compact comma-separated text where runs of
 * consecutive numbers appear as first:last. ShortenPathsRange builds that text from the caller's
 * collection and also removes from it the entries that fail its check; ParsePathsRange expands
 * such text back into a new collection keyed by each number's text. Both methods report through
 * their ref parameter and return false whenever they return.
 */
using System;
using MigrationSupport;

namespace telroRia
{
    public static class tellaNorPathManager
    {
        public static bool ShortenPathsRange(Microsoft.VisualBasic.Collection Paths, ref string PathsRange)
        {
            PathsRange = "";
            int value = 0;
            string s = "";
            string[] array = null;
            int UBound = 0;
            int i = 0;
            int j = 0;
            Microsoft.VisualBasic.Collection c = null;
            string p = "";
            Microsoft.VisualBasic.Collection n = null;
            // An empty collection leaves PathsRange as the empty string.
            if (Paths.Count == 0)
            {
                return false;
            }
            value = 0;
            s = "";
            // Filling starts at slot 0. The slots left unused at the end join as commas, which
            // are stripped below.
            array = new string[Paths.Count + 1];
            UBound = 0;
            UBound = Paths.Count;
            j = 0;
            i = 0;
            c = null;
            p = "";
            // n gathers the 1-based indices of entries that fail the check, and c holds the run
            // currently being built.
            n = new Microsoft.VisualBasic.Collection();
            c = new Microsoft.VisualBasic.Collection();
            i = 1;
            do
            {
                s = Paths[i].ToStr();
                if (QUAVEZAText.LikeStr_bln(s.GetTypeName(), "string", false) || eVSMCalc.UserStrValue(s) > 0)
                {
                    bool lv_alreadydone = false;
                    lv_alreadydone = false;
                    // A run grows only when this number is exactly one more than the previous one
                    // and the previous one is positive. For "1","2","3","5", items 2 and 3 join
                    // the run begun by "1", and "5" breaks it.
                    if (s.ToInt() == value + 1 && value > 0)
                    {
                        c.Add(s);
                        lv_alreadydone = true;
                    }
                    if (!lv_alreadydone)
                    {
                        // A break flushes the pending run into the next array slot. On the last
                        // item the item itself is written too, because no later pass will flush
                        // it.
                        if (c.Count > 0 | i == Paths.Count)
                        {
                            if (c.Count > 0)
                            {
                                if (c.Count > 1)
                                {
                                    p = c[1].ToStr() + ":" + c[c.Count].ToStr();
                                }
                                else
                                {
                                    p = c[1].ToStr();
                                }
                                array[j] = p;
                                j = j + 1;
                            }
                            if (i == Paths.Count)
                            {
                                array[j] = s;
                                j = j + 1;
                            }
                        }
                        // The breaking item starts a new run, so a lone number is still emitted
                        // when the next break or the end flushes it.
                        c = new Microsoft.VisualBasic.Collection();
                        c.Add(s);
                    }
                    else
                    {
                        // When the final item extends the run, the run is flushed here, since the
                        // loop ends after this pass.
                        if (i == Paths.Count)
                        {
                            if (lv_alreadydone)
                            {
                                p = c[1].ToStr() + ":" + c[c.Count].ToStr();
                            }
                            else
                            {
                                p = c[1].ToStr();
                            }
                            array[j] = p;
                            j = j + 1;
                        }
                    }
                }
                else
                {
                    n.Add(i);
                }
                // An empty entry resets value to 0, so the entry after it cannot continue a run.
                if (s != "")
                {
                    value = s.ToInt();
                }
                else
                {
                    value = 0;
                }
                i = i + 1;
            }
            while (i <= UBound);
            i = n.Count;
            // Removal goes from the highest index down, so earlier removals don't shift the
            // indices still to be removed.
            while (i >= 1)
            {
                Paths.Remove(n[i].ToInt());
                i += -1;
            }
            PathsRange = string.Join(",", array);
            int x = 0;
            // For "1","2","3","5", j is 2 and the array has 5 slots, so the join gives "1:3,5,,,".
            // x is 3, and trimming 3 characters leaves "1:3,5".
            x = Paths.Count - j + 1;
            if (x > 0 && Paths.Count > j) { PathsRange = PathsRange.Left(PathsRange.Len() - x); }
            // This catches leftover commas when removals made Paths.Count smaller than the slot
            // count, so x comes out too small.
            while (PathsRange.EndsWith(","))
            {
                PathsRange = PathsRange.Left(PathsRange.Len() - 1);
            }
            n = null;
            c = null;
            return false;
        }

        public static bool ParsePathsRange(string PathsRange, ref Microsoft.VisualBasic.Collection Paths)
        {
            Paths = new Microsoft.VisualBasic.Collection();
            string[] PathItems = null;
            PathItems = SystemExtensions.Split(PathsRange, ",");
            int iLoop = 0;
            for (iLoop = PathItems.GetLowerBound(0); iLoop <= PathItems.GetUpperBound(0); iLoop++)
            {
                string PathItem = "";
                PathItem = PathItems[iLoop];
                int p = 0;
                // InStr is 1-based, so Left(p - 1) is the text before the colon and Right(Len - p)
                // is the text after it.
                p = PathItem.InStr(":", 1, StringComparison.CurrentCultureIgnoreCase);
                if (p > 0)
                {
                    int i = 0;
                    int j = 0;
                    i = PathItem.Left(p - 1).ToInt();
                    j = PathItem.Right(PathItem.Len() - p).ToInt();
                    int k = 0;
                    // The range is inclusive, and a first bound greater than the last adds
                    // nothing.
                    for (k = i; k <= j; k++)
                    {
                        // Keys are the numbers' text, so input such as "1:3,2" adds key "2" twice,
                        // which a VB Collection rejects with an ArgumentException.
                        Paths.Add(k.ToStr(), k.ToStr());
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(PathItem))
                    {
                        Paths.Add(PathItem, PathItem);
                    }
                }
            }
            return false;
        }
    }
}
