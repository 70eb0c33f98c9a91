/*
 * Keeps a running count of objects per type name in a static collection, and records the
 * call-stack entries that created or destroyed them. Each entry in gObjectCounts is a Collection
 * keyed by type name that holds "type", "count", "creators" and "destroyers". IncrementObjectCount
 * reads the shared QUAVEZACustomProperty.CallStack. A positive increment records a creator and a
 * zero or negative increment records a destroyer. The count is updated either way.
 */
using MigrationSupport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using telroRia;

namespace telroRia
{
    public static class MOD_Test
    {
        public static clsDebug DebugO = new clsDebug();
		/// <summary>
		/// Keyed by ObjectType, so each type name has one entry for the lifetime of the process and
		/// counts build up across calls.
		/// </summary>
		private static Collection gObjectCounts = new Collection();
		/// <summary>
		/// Callstack is automatically inserted so to know the proceedures and where the action is called.
		/// </summary>
		/// <param name="ObjectType"></param>
		/// <param name="IncrementValue"></param>
		/// <param name="UseFullCallStack">Track the entire call stack of object creation, not just the last item of it.</param>
		/// <returns></returns>
		public static bool IncrementObjectCount(string ObjectType, int IncrementValue, bool UseFullCallStack = false)
        {
            Collection ObjectCount = null; // each item - individual objects, count how many time each is incremented.
                                           // items in the collection are a collection of
                                           // named members: "type","count","creators","destroyers"
            string Creator; string Destroyer;
            Creator = "";
            Destroyer = "";
            {
                // Creators and destroyers are only recorded when the call stack holds at least two
                // entries; with fewer, just the count changes.
                if (!(QUAVEZACustomProperty.CallStack.Count < 2))
                {
                    if (IncrementValue > 0)
                    {
                        string UniqueCreator = "";
                        if (!UseFullCallStack)
                        {
                            // Without the full stack, only the single stack entry at index Count -
                            // 1 is stored as the creator name.
                            Creator = QUAVEZACustomProperty.CallStack[QUAVEZACustomProperty.CallStack.Count - 1].ToStr(); // ignore this call proc, and last call proc
                        }
                        else
                        {
                            // Builds a "|"-joined path of the distinct stack entries in stack
                            // order, keeping each first occurrence; a stack A, B, A, C gives
                            // "A|B|C".
                            var UniqueFromHereOn = new Collection();
                            foreach (var CallStackItem in QUAVEZACustomProperty.CallStack)
                            {
                                if (!QUAVEZACollections.ItemExist_bln(UniqueFromHereOn, CallStackItem))
                                {
                                    UniqueCreator += (UniqueCreator != "" ? "|" : "") + CallStackItem.ToStr();
                                    UniqueFromHereOn.Add(CallStackItem, CallStackItem.ToStr(), null, null);
                                }
                            }
                            Creator = UniqueCreator;
                        }
                    }
                    else
                    {
                        // ignore this call proc, and last call proc
                        Destroyer = QUAVEZACustomProperty.CallStack[QUAVEZACustomProperty.CallStack.Count - 1].ToStr();
                    }
                }
                // A first sighting creates the four-item entry, and the increment value becomes
                // the starting count, so a first call with -1 starts the count at -1.
                if (!QUAVEZACollections.ItemExist_bln(gObjectCounts, ObjectType))
                {
                    // new object type
                    ObjectCount = new Collection();
                    ObjectCount.Add(ObjectType, "type", null, null);
                    ObjectCount.Add(IncrementValue, "count", null, null);
                    ObjectCount.Add(new Collection(), "creators", null, null);
                    ObjectCount.Add(new Collection(), "destroyers", null, null);

                    // Only non-empty names are stored. The name is both value and key, so a later
                    // duplicate is skipped by the existence checks in the else branch.
                    if (Creator.LCase() != ("").LCase())
                        ((Collection)ObjectCount["creators"]).Add(Creator, Creator, null, null);

                    if (Destroyer.LCase() != ("").LCase())
                        ((Collection)ObjectCount["destroyers"]).Add(Destroyer, Destroyer, null, null);
                    gObjectCounts.Add(ObjectCount, ObjectType, null, null);
                }
                else
                {
                    ObjectCount = (Collection)gObjectCounts[ObjectType];
                    int curCount = 0;
                    curCount = ((ObjectCount)["count"]).ToInt();
                    curCount = curCount + IncrementValue;
                    // The count item is replaced by removing it and adding it again under the same
                    // key, instead of writing to it in place.
                    ObjectCount.Remove("count");
                    ObjectCount.Add(curCount, "count", null, null);
                    if (Creator.LCase() != ("").LCase())
                    {
                        if (!QUAVEZACollections.ItemExist_bln(((Collection)ObjectCount["creators"]), Creator))
                            ((Collection)ObjectCount["creators"]).Add(Creator, Creator, null, null);
                    }

                    if (Destroyer.LCase() != ("").LCase())
                    {
                        if (!QUAVEZACollections.ItemExist_bln(((Collection)ObjectCount["destroyers"]), Destroyer))
                            ((Collection)ObjectCount["destroyers"]).Add(Destroyer, Destroyer, null, null);
                    }
                }
            }
            ObjectCount = null;
            // The result is false whatever was recorded.
            return false;
        }


    }
}
