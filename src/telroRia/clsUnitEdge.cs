/*
 * Represents a valued link between two unit nodes, optionally drawn by a shape.
 * UpdateValueFromDataSources recomputes Value for each entry in Targets by collecting values that
 * other maps tie to the target's ID. It wraps them in one aggregate formula and evaluates it, and
 * a positive result becomes Value and the shape's text. Class_Terminate drops the references to
 * the shape and both unit nodes.
 */
using MigrationSupport;
using Microsoft.VisualBasic;
using System;
using System.Linq;


namespace telroRia
{
    public class clsUnitEdge : IDisposable
    {
        public string Value = "";
        public object Shape = null;
        public clsUnitNode FromUnit = null;
        public clsUnitNode ToUnit = null;
        public bool Visited = false;
        public bool Visible = false;
        /// <summary>
        /// Each item is a Collection read through the keys "ID" and "TargetAggregateFunc".
        /// </summary>
        public Collection Targets = new Collection();
        public Collection Sources = new Collection();
        public Collection SourceShapes = new Collection();
        public Collection TargetShapes = new Collection();

        /// <summary>
        /// Targets are handled in order, and each one with a positive result overwrites Value, so
        /// the last such target decides the final Value; always returns false.
        /// </summary>
        public bool UpdateValueFromDataSources(clseMap ForMap, Collection OtherMaps)
        {

            //12/30/18 - The main map must always be a slave-mix map.
            var OtherMapsExtCol = new Collection();
            QUAVEZACollections.PutCollectionItemsInAnotherCollection(OtherMaps, OtherMapsExtCol);
            Collection Target = null;
            Collection UnitConvValues = null;
            clseMap OtherMap = null;
            clseName OtherMapName = null;
            clseNVU OtherMapName_NVU = null;
            clsUnitEdge OtherMapEdge = null;
            var UnitConvNVU = new clseNVU();
            foreach (Collection tempLoopVar_Target in Targets)
            {
                Target = tempLoopVar_Target;
                string TargetID = "";
                TargetID = SystemExtensions.ToStr(Target["ID"]);

                QUAVEZACustomProperty.SetCallPhase("Getting source values for target " + TargetID, true);

                //12/30/18 - Set the known values for any target which is dependent
                //upon the unitconv

                //12/30/18 - go thru all other downstream maps, and look for sources which link to our targets
                UnitConvValues = new Collection();
                foreach (clseMap tempLoopVar_OtherMap in OtherMapsExtCol)
                {
                    OtherMap = tempLoopVar_OtherMap;
                    foreach (clseName tempLoopVar_OtherMapName in OtherMap.Names)
                    {
                        OtherMapName = tempLoopVar_OtherMapName;
                        foreach (clseNVU tempLoopVar_OtherMapName_NVU in OtherMapName.NVUs)
                        {
                            OtherMapName_NVU = tempLoopVar_OtherMapName_NVU;
                            // An NVU counts when its DataSources has the target ID as a key. Only
                            // when it does not is each source compared with LikeInsensitive, and
                            // every match adds the value again, so two matching entries add it
                            // twice.
                            if (QUAVEZACollections.ItemExist_bln(OtherMapName_NVU.DataSources, TargetID))
                            {
                                UnitConvValues.Add(OtherMapName_NVU.Value);
                            }
                            else
                            {
                                // in case the source aws cased differently
                                foreach (object tempLoopVar_ in OtherMapName_NVU.DataSources)
                                {
                                    if (SystemExtensions.LikeInsensitive(SystemExtensions.ToStr(tempLoopVar_), TargetID))
                                        UnitConvValues.Add(OtherMapName_NVU.Value);
                                }
                            }
                        }
                    }

                    // Edges in other maps' unit graphs also contribute when their Sources has the
                    // target ID as a key.
                    foreach (clsUnitEdge tempLoopVar_OtherMapEdge in OtherMap.UnitsGraph.Edges)
                    {
                        OtherMapEdge = tempLoopVar_OtherMapEdge;
                        if (QUAVEZACollections.ItemExist_bln(OtherMapEdge.Sources, TargetID))
                        {
                            UnitConvValues.Add(OtherMapEdge.Value);
                        }
                    }
                }

                // With no values found, this target leaves Value and the shape unchanged.
                if (UnitConvValues.Count > 0)
                {
                    QUAVEZACustomProperty.SetCallPhase("Getting converter value from " + UnitConvValues.Count + " sources", true);

                    string Evaluation = "";
                    foreach (object tempLoopVar_Value in UnitConvValues)
                    {
                        // Each value passes through eVSMCalc.UserStrValue and QUAVEZAText.CStrSS
                        // and is joined with commas, so values x and y with TargetAggregateFunc
                        // SUM give SUM(x,y).
                        Evaluation = Evaluation + (Evaluation != "" ? "," : "") + QUAVEZAText.CStrSS(eVSMCalc.UserStrValue(SystemExtensions.ToStr(tempLoopVar_Value)));
                    }

                    double ThisEvaluation = 0;
                    ThisEvaluation = UnitConvNVU.EvaluateExcelFormula_dbl(SystemExtensions.ToStr(Target["TargetAggregateFunc"]) + "(" + Evaluation + ")", false);
                    // Zero or negative results are ignored, leaving the earlier Value and shape
                    // text in place.
                    if (ThisEvaluation > 0)
                    {
                        Value = QUAVEZAText.CStrSS(ThisEvaluation);
                        // Shape is late-bound, so its Text is set through dynamic.
                        if (!Equals(Shape, null))
                            ((dynamic)Shape).Text = Value;
                    }
                }
            }

            UnitConvNVU = null;
            OtherMapEdge = null;
            OtherMapName_NVU = null;
            OtherMapName = null;
            OtherMap = null;
            UnitConvValues = null;
            Target = null;
            OtherMapsExtCol = null;
            return false;
        }

        #region Standard dispose stuff

        private bool _disposed = false; // To detect redundant calls

        public clsUnitEdge()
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

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            {
                Class_Terminate();
            }

            _disposed = true;
        }

        /// <summary>
        /// Clears the shape and both unit node references; being public, it can also be called
        /// outside Dispose.
        /// </summary>
        public void Class_Terminate()
        {
            Shape = null;
            FromUnit = null;
            ToUnit = null;
        }

        #endregion
    }
}
