/*
 * Represents one named variable and its instances (clseNVU objects in NVUs). It tallies the units
 * those instances use, picks the unit to report in Excel, applies an optional keyed equation to
 * every instance and checks the instances for circular references. LogUnitUse fills the unit
 * tallies, and SelectExcelUnitToUse reads them to set ExcelUnit and ExcelDUnit.
 * ApplyEquationToInstances copies those Excel units onto instances when no equation applies, so
 * unit selection should run before it. Most methods return false whatever happens; their real
 * results are left in fields or ref parameters.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.ObjectModel;
using MigrationSupport;
using static MigrationSupport.SystemExtensions;

namespace telroRia
{
    using static QUAVEZACollections;
    using static QUAVEZAText;
    using static eVSMCalc;

    public class clseName
    {
        public string Name = "";
        public string NameProper = "";
        public string Alias = "";
        public string guid = "";
        public Collection NVUs = new Collection();
        public int Column = 0;
        public clseMap Parent = null;
        /// <summary>
        /// Keyed by unit text, each entry is a Collection holding one copy of the unit per logged
        /// use, so that entry's Count is the use tally.
        /// </summary>
        public Collection UnitsInUse = new Collection();
        public Collection DUnitsInUse = new Collection();
        public string DefaultUnit = "";
        public string DefaultDUnit = "";
        public string ExcelUnit = "";
        public string ExcelDUnit = "";
        /// <summary>
        /// Keyed collection read for NUMEOnOff, NUMEID, NUMEName, NUMEUnit, NUMEDUnit and NUMERHS;
        /// ApplyEquationToInstances resets an empty one to null.
        /// </summary>
        public Collection Equation = null;
        public string EquationStr = "";
        /// <summary>
        /// This, not Equation, is what each instance receives when the equation is switched on.
        /// </summary>
        public Collection EquationParsed = null;
        public string NumberFormat = "";
        public Collection NUMParameters = new Collection();
        public Collection Precedents = new Collection();
        public Collection Dependents = new Collection();
        public bool Used = false;
        public bool EqnHasSystemName = false;
        public bool SystemNameFlagSet = false;
        public Collection Properties = new Collection();
        public clseName()
        {
            Class_Initialize();
        }

        private void Class_Initialize()
        {
            NumberFormat = "0.00";
            // NUMParameters starts with one empty sub-collection under the key "keys".
            NUMParameters.Add(new Collection(), "keys");
        }
        //Sets a flag if the equation references system names
        public bool SetSystemNameFlag()
        {
            // The return value is always true; callers learn the answer from EqnHasSystemName,
            // which this method only sets to true and leaves unchanged when no name matches.
            bool SetSystemNameFlag = true;
            SystemNameFlagSet = true; //Required for both True and False results
            string SN = "";
            int i = 0;
            for (i = 1; i <= SystemNames().Count; i++)
            {
                SN = SystemExtensions.ToStr(SystemNames()[i]);
                // This is a case-insensitive substring test, so a system name found inside a
                // longer word in EquationStr also counts as a match.
                if (SystemExtensions.InStr(EquationStr, SN, 1, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    EqnHasSystemName = true;
                    return SetSystemNameFlag;
                }
            }


            return SetSystemNameFlag;
        }


        /// <summary>
        /// The NVUs parameter hides the field: matches from this.NVUs are added to the caller's
        /// collection, keyed by ID, and Value is used as a case-insensitive Like pattern.
        /// </summary>
        public bool GetNVUsWithValue(string Value, Collection NVUs)
        {
            //The purpose of this function is to help find the location of the variable.

            foreach (clseNVU theNVU in this.NVUs)
            {
                if (theNVU.Value.LikeInsensitive(Value))
                {
                    QUAVEZACollections.AddItemToCollection(NVUs, theNVU, theNVU.ID());
                }

            }
            return false;
        }

        public bool LogUnitUse(string TheUnit, bool IsDenom = false)
        {
            Collection UnitsInUse = null;
            // Picks which tally to update. For example, logging "kg" three times leaves
            // UnitsInUse["kg"] with three entries, a count of 3.
            if (IsDenom)
            {
                UnitsInUse = DUnitsInUse;
            }
            else
            {
                UnitsInUse = this.UnitsInUse;
            }

            if (!QUAVEZACollections.ItemExist_bln(UnitsInUse, TheUnit))
            {
                UnitsInUse.Add(new Collection(),  TheUnit);
            }

            ((dynamic)UnitsInUse[TheUnit]).Add(TheUnit);

            UnitsInUse = null;
            return false;
        }

        public bool ApplyEquationToInstances(ref bool NoErrors)
        {
            //The purpose of this function is to 
            //apply the variable's equation to each of its instances
            string NUMEUnit = "";
            string NUMEDUnit = "";
            Collection NEquationParsed = null;
            bool SkipInstances = false;
            // Nothing below sets NoErrors back to false.
            NoErrors = true;

            if (Equation != null)
            {
                // An empty equation is treated the same as having no equation.
                if (Equation.Count == 0)
                {
                    Equation = null;
                }
            }

            if (Equation != null)
            {
                // Any value other than ON, in any case, skips every instance, so their
                // RenderedEquation and formula units stay as they were.
                if (SystemExtensions.ToStr(Equation["NUMEOnOff"]).LCase() != "ON".LCase())
                {
                    SkipInstances = true;
                }
                else
                {
                    string NUMEID = "";
                    NUMEID = SystemExtensions.ToStr(Equation["NUMEID"]);
                    string NUMEName = "";
                    NUMEName = SystemExtensions.ToStr(Equation["NUMEName"]);
                    string NUMENameClean = "";
                    NUMENameClean = Lclear_str(NUMEName);
                    NUMEUnit = SystemExtensions.ToStr(Equation["NUMEUnit"]);
                    NUMEUnit = Lclear_str(NUMEUnit);
                    NUMEDUnit = Lclear_str(SystemExtensions.ToStr(Equation["NUMEDUnit"]));
                    string NRHS = "";
                    NRHS = SystemExtensions.ToStr(Equation["NUMERHS"]);
                    NEquationParsed = new Collection();
                    NEquationParsed = EquationParsed;
                }
            }

            clseNVU NVU = null;
            if (!SkipInstances)
            {
                // When Equation is null, NEquationParsed stays null, and each instance gets null
                // together with the Excel units.
                foreach (clseNVU iteratorNVU in NVUs)
                {
                    NVU = iteratorNVU;
                    // The rendered equation is cleared before each apply, so results from an
                    // earlier run do not build up.
                    NVU.RenderedEquation = new Collection();
                    bool ReqEqNotApplied = false;
                    ReqEqNotApplied = false;
                    NVU.ApplyEquation(NEquationParsed, ref ReqEqNotApplied);
                    // Instances that report ReqEqNotApplied keep their previous FormulaUnit and
                    // FormulaDUnit.
                    if (!ReqEqNotApplied)
                    {
                        if (NEquationParsed == null)
                        {
                            NVU.FormulaUnit = ExcelUnit;
                            NVU.FormulaDUnit = ExcelDUnit;
                        }
                        else
                        {
                            NVU.FormulaUnit = NUMEUnit;
                            NVU.FormulaDUnit = NUMEDUnit;
                        }
                    }
                }
            }

            NVU = null;
            NEquationParsed = null;
            return false;
        }

        public bool SelectExcelUnitToUse()
        {
            //When multiple units are used for a UME, we need to select a Unit 
            //that can be overridden within the model and reported in Excel.
            //The rules for selection are:
            //1) If DefaultUnit is used, return it
            //2) Otherwise return the most commonly used unit

            Collection ThisUnit = null;
            int HowManyTimes = 0;
            // With no logged uses, both units fall back to the defaults.
            if (UnitsInUse.Count == 0)
            {
                ExcelUnit = DefaultUnit;
                ExcelDUnit = DefaultDUnit;
            }
            else
            {

                // A default unit that appears in the tally wins even when another unit is used
                // more often.
                if (QUAVEZACollections.ItemExist_bln(UnitsInUse, DefaultUnit))
                {
                    ExcelUnit = DefaultUnit;
                }
                else
                {
                    string NewExcelUnit = "";
                    HowManyTimes = 0;
                    foreach (Collection unitsInUse in UnitsInUse)
                    {
                        ThisUnit = unitsInUse;
                        // Because the test is strictly greater, ties go to the unit met first;
                        // with kg and lb both at 3, whichever was logged first is kept.
                        // ThisUnit[1] is the unit text itself, since every entry repeats it.
                        if (ThisUnit.Count > HowManyTimes)
                        {
                            HowManyTimes = ThisUnit.Count;
                            NewExcelUnit = SystemExtensions.ToStr(ThisUnit[1]);
                        }
                    }

                    ExcelUnit = NewExcelUnit;
                }

                // The denominator falls back to "none", which stays when DUnitsInUse is empty.
                ExcelDUnit = "none";
                // The denominator is chosen separately with the same rule: default if present,
                // otherwise the most used unit.
                if (QUAVEZACollections.ItemExist_bln(DUnitsInUse, DefaultDUnit))
                {
                    ExcelDUnit = DefaultDUnit;
                }
                else
                {
                    HowManyTimes = 0;
                    string NewExcelUnit = ExcelDUnit;
                    foreach (Collection dUnitsInUse in DUnitsInUse)
                    {
                        ThisUnit = dUnitsInUse;
                        if (ThisUnit.Count > HowManyTimes)
                        {
                            HowManyTimes = ThisUnit.Count;
                            NewExcelUnit = SystemExtensions.ToStr(ThisUnit[1]);
                        }
                    }

                    ExcelDUnit = NewExcelUnit;
                }

            }

            ThisUnit = null;
            return false;
        }

        /// <summary>
        /// For each instance and each of its precedents, asks that instance whether the precedent
        /// shows up in its own dependents; a hit means a cycle and records the instance in ForNVU.
        /// </summary>
        public bool CheckNVUsForCircularReference(ref bool Found, ref clseNVU ForNVU, Collection RefPath = null)
        {
            if (RefPath == null)
            {
                RefPath = new Collection();
            }
            //Checks to see if the instances of variables have circular references
            clseNVU NVU = null;
            int counter = 0;

            clseNVU rPrecedent = null;
            foreach (clseNVU iteratorNVU in NVUs)
            {
                NVU = iteratorNVU;
                counter = counter + 1;
                foreach (clseNVU rPrecedent1 in NVU.Precedents)
                {
                    rPrecedent = rPrecedent1;
                    // Progress messages are sent only for variables with more than 50 instances.
                    if (NVUs.Count > 50 )
                    {
                        Parent.RaiseProgressUpdate("Checking " + Name + " Precedent " + SystemExtensions.ToStr(counter) + " of " + SystemExtensions.ToStr(NVUs.Count));
                    }
                    // A fresh path is made for every precedent, so a RefPath passed in by the
                    // caller is never used for the search.
                    RefPath = new Collection();
                    NVU.FindVariableInDependents(rPrecedent, ref Found, true, RefPath);
                    if (Found)
                    {
                        ForNVU = NVU;
                        // This leaves only the precedent loop; the outer loop goes on with later
                        // instances.
                        break;
                    }

                }
            }

            rPrecedent = null;
            NVU = null;
            return false;
        }

        public bool IsCalculated_bln()
        {
            bool IsCalculated_bln = false;
            if (Equation != null)
            {
                // A missing NUMEOnOff key reads as "OFF"; the pattern has no wildcards, so only
                // "on" in any case counts as calculated.
                IsCalculated_bln = SystemExtensions.ToStr(Equation.GetCollectionItem_vnt("NUMEOnOff", "OFF")).LikeInsensitive("ON");
            }
            else
            {
                IsCalculated_bln = false;
            }

            return IsCalculated_bln;
        }

    }

}
