/*
 * Stores units as nodes and conversion factors as edges, then finds the factor between any two
 * units by walking the graph. AddConversion links two nodes through one edge listed on both nodes,
 * so a search can cross it forwards, multiplying by its value, or backwards, dividing by it.
 * GetUnitConversion clears every edge's Visited flag and then runs the recursive
 * GetConversionValue, optionally caching results by a "From_To" key. ConvertUnit and ConvertDUnit
 * apply that factor to a value and warn when no path exists. GetConnectedNodes and
 * AreUnitsConnected_bln use the same Visited flags to list everything reachable from a unit, so
 * one search must finish before another starts.
 */
using System;
using System.Linq;
using Microsoft.VisualBasic;

namespace telroRia
{
    public class clsUnitGraph : IDisposable
    {
        private bool _disposed = false;
        /// <summary>
        /// Maps each unit's lowercase name to its clsUnitNode. GetUnitNode adds entries, so lookups
        /// made through it also grow this collection.
        /// </summary>
        public Microsoft.VisualBasic.Collection Units = new Microsoft.VisualBasic.Collection();
        /// <summary>
        /// Holds every edge in the graph, keyed by the two end names joined with an underscore in
        /// the direction given to AddConversion, for example "h_min". Searches reset and set each
        /// edge's Visited flag.
        /// </summary>
        public Microsoft.VisualBasic.Collection Edges = new Microsoft.VisualBasic.Collection();
        /// <summary>
        /// When true, AreUnitsConnected_bln and GetUnitConversion store each answer under its key
        /// and return it on later calls instead of searching again.
        /// </summary>
        public bool CacheConnnectedUnits = false;
        /// <summary>
        /// Holds connection answers keyed by "Unit1_Unit2" as passed, so "a_b" and "b_a" are
        /// separate entries.
        /// </summary>
        private Microsoft.VisualBasic.Collection ConnectedUnitsCache = new Microsoft.VisualBasic.Collection();
        /// <summary>
        /// This cache and the next three are parallel: one "From_To" key holds the path text, edge
        /// path, factor and found flag of one GetUnitConversion result.
        /// </summary>
        private Microsoft.VisualBasic.Collection UnitConvStrCache = new Microsoft.VisualBasic.Collection();
        private Microsoft.VisualBasic.Collection UnitConvPathCache = new Microsoft.VisualBasic.Collection();
        private Microsoft.VisualBasic.Collection UnitConvValCache = new Microsoft.VisualBasic.Collection();
        private Microsoft.VisualBasic.Collection UnitConvFoundCache = new Microsoft.VisualBasic.Collection();
        public Microsoft.VisualBasic.Collection Properties = new Microsoft.VisualBasic.Collection();

        public clsUnitGraph()
        {
            Class_Initialize();
        }

        private void Class_Initialize()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs the teardown only on the first call, and only when called through Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Class_Terminate();
                }
                _disposed = true;
            }
        }

        private void Class_Terminate()
        {
            clsUnitEdge Edge = null;
            // Lets each edge do its own teardown before the graph drops its collections.
            // Afterwards Units and Edges are null and the graph cannot be used.
            foreach (clsUnitEdge Edge_loopVariable in Edges)
            {
                Edge = Edge_loopVariable;
                Edge.Class_Terminate();
            }
            Units = null;
            Edge = null;
            Edges = null;
        }

        ///'********************************************************************
        ///' description:      Add a conversion between two units
        ///'********************************************************************
        public bool AddConversion(string FromUnit, string ToUnit, string Value, bool Visible = true)
        {
            var Edge = default(clsUnitEdge);
            var FromUnitNode = default(clsUnitNode);
            var ToUnitNode = default(clsUnitNode);

            // An edge that already matches both ends only gets its value replaced; its Visible
            // flag stays as it was.
            if (EdgeExists_bln(FromUnit, ToUnit, ref Edge))
            {
                Edge.Value = Value;
            }
            else
            {
                ///If the edge does not exist, we must create a new edge.
                ///First, create an instance of the edge node
                Edge = new clsUnitEdge();

                ///Set the forward and backward unit reference
                GetUnitNode(FromUnit, ref FromUnitNode);
                // Both calls create a node for any name not yet in Units, so adding a conversion
                // also registers its units.
                GetUnitNode(ToUnit, ref ToUnitNode);

                ///set the nodes and edges so that it can go both ways
                Edge.FromUnit = FromUnitNode;
                Edge.ToUnit = ToUnitNode;
                // Listing the edge on both nodes is what lets the searches walk it from either
                // end.
                FromUnitNode.Edges.Add(Edge);
                ToUnitNode.Edges.Add((Edge));

                ///Now all that is left is to set its value and set the reference.
                Edge.Value = Value;
                Edge.Visible = Visible;
                

                // The key is built from the stored node names, which keep the case first used for
                // each unit, not from the arguments.
                Edges.Add((Edge), Edge.FromUnit.Unit + "_" + Edge.ToUnit.Unit);
            }

            Edge = null;
            FromUnitNode = null;
            ToUnitNode = null;
            // Returns false on both paths; the only result is the changed graph.
            return false;

        }
		/// <summary>
		/// Matches each end with QUAVEZAText.LikeStr_bln and returns the first edge found. Edge is left
		/// as passed when nothing matches.
		/// </summary>
		public bool EdgeExists_bln(string FromUnit, string ToUnit, ref clsUnitEdge Edge)
		{
			bool functionReturnValue = false;
			functionReturnValue = false;
			clsUnitEdge Template = null;
			Template = null;
			foreach (clsUnitEdge Template_loopVariable in Edges) {
				Template = Template_loopVariable;
				if (QUAVEZAText.LikeStr_bln(Template.FromUnit.Unit, FromUnit) && QUAVEZAText.LikeStr_bln(Template.ToUnit.Unit, ToUnit)) {
					Edge = Template;
					functionReturnValue = true;
					break;
				}
			}
			Template = null;
			return functionReturnValue;
		}
		////'********************************************************************
		////' description:      Converts a unit value from unit to another unit.
		////'********************************************************************
        public bool ConvertUnit(ref double Value, string FromUnit, string ToUnit, object AssocShape = null, string AuxErrorText = "")
        {
            bool functionReturnValue = false;

            double Conversion = 0;
            bool Found = false;

            // Names that LikeStr_bln matches count as the same unit and leave Value untouched.
            if (QUAVEZAText.LikeStr_bln(FromUnit, ToUnit))
            {
                return functionReturnValue;
            }
            GetUnitConversion(FromUnit, ToUnit, ref Conversion, ref Found);
            if (Found)
            {
                // Example: with an edge from h to min of value 60, converting 2 from h to min
                // gives 2 * 60 = 120.
                Value = Value * Conversion;
            }

            else
            {
                // With no path, Value is left as passed and a warning is shown. It is attached to
                // AssocShape when one is given, with AuxErrorText on a new line when that text is
                // not empty.
                if (AssocShape == null)
                {
                    QUAVEZAError.ShowWarningNoShape("Incompatible units: " + FromUnit + ", " + ToUnit, "", "", false, "Exiting the Function", MigrationSupport.Utils.MsgBoxStyle.Exclamation, "eVSM Warning", "Problem");
                }
                else
                {
                    QUAVEZAError.ShowWarning("Incompatible units: " + FromUnit + ", " + ToUnit + (AuxErrorText != "" ? "\r" : "") + AuxErrorText, AssocShape);
                }
                return functionReturnValue;
            }
            return functionReturnValue;
        }
		////'********************************************************************
		////' description:      Converts a value between two time units using reverse conversion factors
		////'********************************************************************
		public bool ConvertDUnit(ref double Value, string FromUnit, string ToUnit, bool LenientTimeUnits = false, object AssocShape = null, string AuxErrorText = "")

		{
            
			bool functionReturnValue = false;
            if (QUAVEZAText.LikeStr_bln(FromUnit, ToUnit))
            {
                return functionReturnValue;
            }
            double Conversion = 0;
			bool Found = false;
			clsUnitNode FoundUnitNode = null;
			////Recognize different time units even if the time unit is not found to exist
			if (LenientTimeUnits) {
				if (!UnitExists_bln(FromUnit)) {
					string UnitName = string.Empty;
					GetUnitNodeForCommonUnitName(FromUnit, ref FoundUnitNode, ref UnitName);
					if (FoundUnitNode != null) {
						FromUnit = FoundUnitNode.Unit;
					}
				}
				if (!UnitExists_bln(ToUnit)) {
					string UnitName = string.Empty;
					GetUnitNodeForCommonUnitName(ToUnit, ref FoundUnitNode, ref UnitName);
					if (FoundUnitNode != null) {
						ToUnit = FoundUnitNode.Unit;
					}
				}
			}
			GetUnitConversion(FromUnit, ToUnit, ref Conversion, ref Found);
			if (Found) {
				// Divides by the factor instead of multiplying: with h to min at 60, converting
				// 120 from h to min gives 120 * (1/60) = 2.
				Value = Value * (1 / Conversion);
			} else {
				if (AssocShape == null) {
					QUAVEZAError.ShowWarningNoShape("Incompatible units: " + FromUnit + ", " + ToUnit, "", "", false, "Exiting the Function", MigrationSupport.Utils.MsgBoxStyle.Exclamation, "eVSM Warning", "Problem");
				} else {
					QUAVEZAError.ShowWarning("Incompatible units: " + FromUnit + ", " + ToUnit + (AuxErrorText != "" ? "\r" : "") + AuxErrorText, AssocShape);
				}
				return functionReturnValue;
			}
			return functionReturnValue;
		}
		////'********************************************************************
		////' description:      Returns the forward conversion from one unit to another
		////'********************************************************************
        public bool GetUnitConversion(string FromUnit, string ToUnit, ref double Conversion, ref bool Found, Microsoft.VisualBasic.Collection Path = null, string PathStr = "", bool IgnoreUnfilledErr = false)
        {
            string CacheKey;
            clsUnitNode FromUnitNode = null;
            clsUnitNode ToUnitNode = null;
            clsUnitEdge Edge = null;

            // Matching names give a factor of 1 without touching the graph or the caches.
            if (QUAVEZAText.LikeStr_bln(FromUnit, ToUnit))
            {
                Found = true;
                Conversion = 1;
                PathStr = "1";
            }
            else
            {
                CacheKey = "";

                // Direction matters in the key, so "s_h" and "h_s" are cached separately.
                CacheKey = FromUnit + "_" + ToUnit;
                if (CacheConnnectedUnits)
                {

                    if (QUAVEZACollections.ItemExist_bln(UnitConvPathCache, CacheKey))
                    {
                        Conversion = (Convert.ToDouble(UnitConvValCache[CacheKey]));
                        // The cached path is null when the first caller passed no Path, hence the
                        // null check before copying edges into the caller's collection.
                        if (Path != null && UnitConvPathCache[CacheKey] != null)
                            QUAVEZACollections.PutCollectionItemsInAnotherCollection(UnitConvPathCache[CacheKey], Path);
                        PathStr = ((string)UnitConvStrCache[CacheKey]);
                        Found = ((bool)UnitConvFoundCache[CacheKey]);
                        return false;
                    }
                }

				// Unknown names become new, unconnected nodes here; the search then finds no edge.
				GetUnitNode(FromUnit, ref FromUnitNode);
				GetUnitNode(ToUnit, ref ToUnitNode);

                // GetConversionValue skips edges marked Visited, so flags left by an earlier
                // search must be cleared first.
                foreach (clsUnitEdge Edge_loopVariable in Edges)
                {
                    Edge = Edge_loopVariable;
                    Edge.Visited = false;
                }
                // The search multiplies into Conversion and appends to PathStr, so both start from
                // the neutral 1.
                Found = false;
                Conversion = 1;
                PathStr = "1";

                GetConversionValue(FromUnitNode, ToUnitNode, ref Conversion, ref Found, Path, ref PathStr, IgnoreUnfilledErr);

                // Not-found results are stored too, so a repeated failing query returns Found
                // false without searching.
                if (CacheConnnectedUnits)
                {
                    UnitConvValCache.Add((Conversion), CacheKey);
                    UnitConvPathCache.Add((Path), CacheKey);
                    UnitConvStrCache.Add((PathStr), CacheKey);
                    UnitConvFoundCache.Add((Found), CacheKey);
                }


            }

            Edge = null;
            ToUnitNode = null;
            FromUnitNode = null;

            return default;
        }
		public bool GetUnitNode(string Unit, ref clsUnitNode Node, bool CreateIfNotFound = true)
		{
			// Looks the node up by its lowercase name. A miss creates a node holding the name in
			// its given case, unless CreateIfNotFound is false, in which case Node is left as
			// passed. Always returns false.
			if (QUAVEZACollections.ItemExist_bln(Units, Unit.ToLower())) {
				Node = (clsUnitNode)Units[Unit.ToLower()];
			} else if (CreateIfNotFound) {
				Node = new clsUnitNode();
				Node.Unit = Unit;
				Units.Add(Node, Unit.ToLower());
			}
			return false;
		}
        public bool AreUnitsConnected_bln(string Unit1, string Unit2)
        {
			bool functionReturnValue = false;
			functionReturnValue = false;


            var UnitCol = new Microsoft.VisualBasic.Collection();
            if (CacheConnnectedUnits)
            {

                // The first query for this ordered pair searches and stores the answer; later
                // queries read it.
                if (!QUAVEZACollections.ItemExist_bln(ConnectedUnitsCache, Unit1 + "_" + Unit2))
                {
                    GetConnectedNodes(Unit1, UnitCol, false);
                    // A unit counts as connected to itself even with no edges. GetConnectedNodes
                    // also puts an unknown Unit1 into the list under its own name.
                    bool b = QUAVEZACollections.ItemExist_bln(UnitCol, Unit2) || Unit1.ToLower() == Unit2.ToLower();
                    ConnectedUnitsCache.Add(b, Unit1 + "_" + Unit2);
                    functionReturnValue = b;
                }
                else
                {
                    functionReturnValue = Convert.ToBoolean(ConnectedUnitsCache[Unit1 + "_" + Unit2]);
                }

            }
            else
            {

                GetConnectedNodes(Unit1, UnitCol, false);
                functionReturnValue = QUAVEZACollections.ItemExist_bln(UnitCol, Unit2) || Unit1.ToLower() == Unit2.ToLower();
            }


            UnitCol = null;
            return functionReturnValue;
        }
		////'********************************************************************
		////' description:      Get the connected units given a given unit, returns them
		////'                   in a given collection as either a string or clsUnitNode object
		////'********************************************************************
		public bool GetConnectedNodes(string FromUnitStr, Microsoft.VisualBasic.Collection CoUnitsStr, bool ReturnOnlyConnected = false, bool ReturnNodeObjs = false)
		{
			clsUnitNode FromUnitNode = null;
			clsUnitEdge Edge = null;
			Microsoft.VisualBasic.Collection RetCollectionStr = new Microsoft.VisualBasic.Collection();
			clsUnitNode ToUnitStrNode = null;

			// An unknown start unit has nothing reachable. Unless ReturnOnlyConnected is set, only
			// the name itself, or a fresh detached node, is added.
			if (QUAVEZACollections.ItemExist_bln(Units, FromUnitStr.ToLower()) == false) {
				if (QUAVEZACollections.ItemExist_bln(CoUnitsStr, FromUnitStr) == false && ReturnOnlyConnected == false) {
					if (ReturnNodeObjs) {
						CoUnitsStr.Add(new clsUnitNode { Unit = FromUnitStr }, FromUnitStr.ToLower());
					} else {
						CoUnitsStr.Add(FromUnitStr, FromUnitStr.ToLower());
					}
				}
			} else {
				// GetConnectedUnitNodes walks only unvisited edges, so the flags are cleared once
				// here rather than in its recursive calls.
				foreach (clsUnitEdge Edge_loopVariable in Edges) {
					Edge = Edge_loopVariable;
					Edge.Visited = false;
				}

				FromUnitNode = (clsUnitNode)Units[FromUnitStr.ToLower()];
				// Seeding the list with the start node keeps the walk from adding it again when an
				// edge leads back to it.
				RetCollectionStr.Add(FromUnitNode, FromUnitNode.Unit);

				////If there are edges then recursively go through the unit graph and find all the units.
				GetConnectedUnitNodes(FromUnitNode, ref RetCollectionStr);
				foreach (clsUnitNode ToUnitStrNode_loopVariable in RetCollectionStr) {
					ToUnitStrNode = ToUnitStrNode_loopVariable;
					// The caller's collection is added to, not cleared, and names already present
					// are skipped, so the results of several calls can be merged.
					if (QUAVEZACollections.ItemExist_bln(CoUnitsStr, ToUnitStrNode.Unit) == false) {
						if (ReturnNodeObjs) {
							CoUnitsStr.Add(ToUnitStrNode, ToUnitStrNode.Unit.ToLower());
						} else {
							CoUnitsStr.Add(ToUnitStrNode.Unit, ToUnitStrNode.Unit.ToLower());
						}
					}
				}
			}

			Edge = null;
			ToUnitStrNode = null;
			FromUnitNode = null;
			RetCollectionStr = null;
			return false;

		}
		////'********************************************************************
		////' description:      Recursive function to find the connected nodes
		////'********************************************************************
		private bool GetConnectedUnitNodes(clsUnitNode FromUnit, ref Microsoft.VisualBasic.Collection UnitsCol, bool ResetVisitedFlags = false)
		{
			bool functionReturnValue = false;
			clsUnitNode ToUnitTerm = null;
			clsUnitEdge Edge = null;

			////' Go throug all the edges and setup the state for each edge.
			if (ResetVisitedFlags) {
				foreach (clsUnitEdge Edge_loopVariable in Edges) {
					Edge = Edge_loopVariable;
					Edge.Visited = false;
				}
			}
			// Walks depth-first. Each edge is marked visited before use, and a node is added and
			// expanded only the first time it is reached, so cycles end.
			foreach (clsUnitEdge Edge_loopVariable in FromUnit.Edges) {
				Edge = Edge_loopVariable;
				////' If we have already visited this node then continue on to the next edge
				if (!Edge.Visited) {
					Edge.Visited = true;
					////If this node is the "from" node of the edge then take the node in the "to" direction
					if (Edge.FromUnit.Equals(FromUnit)) {
						ToUnitTerm = Edge.ToUnit;
					} else {
						ToUnitTerm = Edge.FromUnit;
					}
					if (QUAVEZACollections.ItemExist_bln(UnitsCol, ToUnitTerm.Unit) == false) {
						UnitsCol.Add(ToUnitTerm, ToUnitTerm.Unit);
						GetConnectedUnitNodes(ToUnitTerm, ref UnitsCol);
					}
				}
			}
			ToUnitTerm = null;
			Edge = null;
			return functionReturnValue;
		}
		////'********************************************************************
		////' description:      Given a unit graph and two units recursively find
		////'                   the path that converts between the two
		////'********************************************************************
        private bool GetConversionValue(clsUnitNode FromUnit, clsUnitNode ToUnit, ref double Conversion, ref bool Found, Microsoft.VisualBasic.Collection Path, ref string PathStr, bool IgnoreUnfilledErr = false)
        {
          
            bool functionReturnValue = false;
            
            
            // Without a caller collection, the edges are gathered into a local one and then
            // dropped.
            if (Path == null)
            Path = new Microsoft.VisualBasic.Collection();
            clsUnitEdge Edge = null;
			// First pass: looks only for an unvisited edge that links this node directly to the
			// target, without marking anything.
			foreach (clsUnitEdge Edge_loopVariable in FromUnit.Edges) {
				   Edge = Edge_loopVariable;
				if (!Edge.Visited)
				{
					if (Edge.FromUnit.Equals(FromUnit))
					{
						if (Edge.ToUnit.Equals(ToUnit))
						{

							Found = true;
							bool IsNum = false;




							// A non-numeric edge value stops the search with Found false and a
							// warning, unless IgnoreUnfilledErr is set.
							if ((!(eVSMCalc.IsNumericUS_bln(Edge.Value, ref IsNum))) & (!IgnoreUnfilledErr))
							{

								if (Edge.Shape == null)
								{
									QUAVEZAError.ShowWarningNoShape("Non-numeric converter value found for " + Edge.FromUnit.Unit + " to " + Edge.ToUnit.Unit, "", "", false, "Exiting the Function", MigrationSupport.Utils.MsgBoxStyle.Exclamation, "eVSM Warning", "Problem");
								}
								else
								{
									QUAVEZAError.ShowWarning("Non-numeric converter value found for " + Edge.FromUnit.Unit + " to " + Edge.ToUnit.Unit, Edge.Shape);

								}

								Found = false;
								return functionReturnValue;
							}
							PathStr = PathStr + "*" + Convert.ToString(eVSMCalc.UserStrValue(Edge.Value));
							Conversion = Conversion * eVSMCalc.UserStrValue(Edge.Value);
							Path.Add(Edge);
							return functionReturnValue;
						}
					}
					else
					{
						if (Edge.FromUnit.Equals(ToUnit))
						{
							Found = true;
							bool IsNum = false;

							if ((!(eVSMCalc.IsNumericUS_bln(Edge.Value, ref IsNum))) & (!IgnoreUnfilledErr))
							{
								if (Edge.Shape == null)
								{
									QUAVEZAError.ShowWarningNoShape("Non-numeric converter value found for " + Edge.FromUnit.Unit + " to " + Edge.ToUnit.Unit, "", "", false, "Exiting the Function", MigrationSupport.Utils.MsgBoxStyle.Exclamation, "eVSM Warning", "Problem");
								}
								else
								{
									QUAVEZAError.ShowWarning("Non-numeric converter value found for " + Edge.FromUnit.Unit + " to " + Edge.ToUnit.Unit, Edge.Shape, null, "", null);
								}
								Found = false;
								return functionReturnValue;
							}


							// This edge is stored from the target to this node, so it is crossed
							// backwards and its value divides. A zero value gives a factor of 0
							// instead of a division.
							if (eVSMCalc.UserStrValue(Edge.Value) != 0)
							{
								Conversion = Conversion / eVSMCalc.UserStrValue(Edge.Value);
							}
							else
							{
								Conversion = 0;
							}

							PathStr = PathStr + "/" + Convert.ToString(eVSMCalc.UserStrValue(Edge.Value));
							Path.Add(Edge);
							return functionReturnValue;
						}
					}
				}
			}
			// Second pass: with no direct edge, recurses through each unvisited neighbour until
			// one branch finds the target. Edges are marked before recursing and are not unmarked
			// on failure, so each edge is tried at most once per search.
			foreach (clsUnitEdge Edge_loopVariable in FromUnit.Edges) {
				Edge = Edge_loopVariable;

				if (!Edge.Visited)
				{
					double NestedConv = 0;
					NestedConv = 1;
					Edge.Visited = true;
					////'If recursive call to GetUnitConversion fails, then try remaining edges.
					if (Edge.FromUnit.Equals(FromUnit))
					{
						GetConversionValue(Edge.ToUnit, ToUnit, ref NestedConv, ref Found, Path, ref PathStr, IgnoreUnfilledErr);
						if (Found)
						{
							bool IsNum = false;

							if ((!(eVSMCalc.IsNumericUS_bln(Edge.Value, ref IsNum))) & (!IgnoreUnfilledErr))
							{

								if (Edge.Shape == null)
								{
									QUAVEZAError.ShowWarningNoShape("Non-numeric converter value found for " + Edge.FromUnit.Unit + " to " + Edge.ToUnit.Unit, "", "", false, "Exiting the Function", MigrationSupport.Utils.MsgBoxStyle.Exclamation, "eVSM Warning", "Problem");
								}
								else
								{
									QUAVEZAError.ShowWarning("Non-numeric converter value found for " + Edge.FromUnit.Unit + " to " + Edge.ToUnit.Unit, Edge.Shape, null, "", null);
								}
								Found = false;
								break;
							}
							// Edge crossed forwards, so multiply. Example with h to min 60 and min
							// to s 60, from h to s: the nested call returns 60 with PathStr
							// "1*60", then this gives 1 * 60 * 60 = 3600 and "(1*60)*60".
							Conversion = Conversion * NestedConv * eVSMCalc.UserStrValue(Edge.Value);
							PathStr = "(" + PathStr + ")*" + Convert.ToString(eVSMCalc.UserStrValue(Edge.Value));
							Path.Add(Edge);
							break;
						}
					}
					else
					{
						GetConversionValue(Edge.FromUnit, ToUnit, ref NestedConv, ref Found, Path, ref PathStr, IgnoreUnfilledErr);
						if (Found)
						{
							bool IsNum = false;

							if ((!(eVSMCalc.IsNumericUS_bln(Edge.Value, ref IsNum))) & (!IgnoreUnfilledErr))
							{
								if (Edge.Shape == null)
								{
									QUAVEZAError.ShowWarningNoShape("Non-numeric converter value found for " + Edge.FromUnit.Unit + " to " + Edge.ToUnit.Unit, "", "", false, "Exiting the Function", MigrationSupport.Utils.MsgBoxStyle.Exclamation, "eVSM Warning", "Problem");
								}
								else
								{
									QUAVEZAError.ShowWarning("Non-numeric converter value found for " + Edge.FromUnit.Unit + " to " + Edge.ToUnit.Unit, Edge.Shape, null, "", null);
								}
								Found = false;
								break;
							}
							// Edge crossed backwards. Example with the same edges, from s to h:
							// the nested call from min returns 1/60 with PathStr "1/60", then this
							// gives (1/60) / 1 / 60 = 1/3600 and "(1/60)/60".
							Conversion = NestedConv / Conversion / eVSMCalc.UserStrValue(Edge.Value);
							PathStr = "(" + PathStr + ")/" + Convert.ToString(eVSMCalc.UserStrValue(Edge.Value));
							// Edges are appended after the nested call returns, so Path lists them
							// from the target end back towards the start.
							Path.Add(Edge);
							break;
						}
					}
				}
			}
			Edge = null;

			return functionReturnValue;

		}
		////'********************************************************************
		////' description:      Gets the common unit
		////'********************************************************************
		public bool GetUnitNodeForCommonUnitName(string UnitName, ref clsUnitNode Node, ref string MatchedName)
		{
			Node = null;
			Microsoft.VisualBasic.Collection CommonNames = null;
			Microsoft.VisualBasic.Collection SimilarUnits = null;

			////First check to see if the we find a unit with the exact name.
			if (QUAVEZACollections.ItemExist_bln(Units, UnitName) && !string.Equals(UnitName, "m", StringComparison.OrdinalIgnoreCase)) {
				Node = (clsUnitNode)Units[UnitName];
				MatchedName = Node.Unit;
			} else {
				SimilarUnits = new Microsoft.VisualBasic.Collection();
				SimilarUnits.Add(QUAVEZACollections.NewCollectionKeyByV_col("s", "Sec", "Secs", "Second", "Seconds", (char)34));
				SimilarUnits.Add(QUAVEZACollections.NewCollectionKeyByV_col("m", "Min", "Mins", "Minute", "Minutes", "'"));
				SimilarUnits.Add(QUAVEZACollections.NewCollectionKeyByV_col("h", "Hr", "Hrs", "Hour", "Hours"));
				SimilarUnits.Add(QUAVEZACollections.NewCollectionKeyByV_col("d", "Day", "Days"));
				SimilarUnits.Add(QUAVEZACollections.NewCollectionKeyByV_col("w", "Wk", "Week", "Wks", "Weeks"));
				SimilarUnits.Add(QUAVEZACollections.NewCollectionKeyByV_col("Mth", "Month", "Months"));
				SimilarUnits.Add(QUAVEZACollections.NewCollectionKeyByV_col("y", "Yr", "Year", "Years"));
				SimilarUnits.Add(QUAVEZACollections.NewCollectionKeyByV_col("item", "unit", "pc", "piece"));

				////Now check to see if there is something close by
				foreach (Microsoft.VisualBasic.Collection CommonNames_loopVariable in SimilarUnits) {
					CommonNames = CommonNames_loopVariable;

					// Every member of each group containing the name is looked up in Units. Each
					// hit overwrites Node and MatchedName, so the last hit is returned. With no
					// hit, Node stays null and MatchedName keeps its value.
					if (QUAVEZACollections.ItemExist_bln(CommonNames, UnitName))
					{
						foreach (var VarKey in CommonNames)
						{

							if (QUAVEZACollections.ItemExist_bln(Units, VarKey))
							{
								Node = (clsUnitNode)(Units[Convert.ToString(VarKey)]);
								MatchedName = Node.Unit;
							}
						}
					}
				}
			}

			SimilarUnits = null;
			CommonNames = null;
			return  false;

		}
		////'********************************************************************
		////' description:      Unit search - to check if the unit exists (this may be an overkill)
		////'********************************************************************
		public bool UnitExists_bln(string Unit)
		{
			bool functionReturnValue = false;
			functionReturnValue = false;
			// Looks up Units by key, using the name as passed.
			functionReturnValue = QUAVEZACollections.ItemExist_bln(Units, Unit);
			return functionReturnValue;
		}
		////'********************************************************************
		////' description:      Allows this object to be deallocated when using the
		////'                   The graph's GetUnitConversion function and then discarded - otherwise
		////'                   we will get a memory leak.
		////'********************************************************************
		public bool Deallocate()
		{


			// Breaks the links between nodes and edges in both directions. Afterwards node Edges
			// and edge ends are null, so no search may run on this graph again.
			foreach (clsUnitNode UnitNode in Units)
			{
				UnitNode.Edges = null;
			}
			foreach (clsUnitEdge Edge in Edges)
			{
				Edge.FromUnit = null;
				Edge.ToUnit = null;
			}

			return default;
		}
	}
}
