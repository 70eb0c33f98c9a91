/*
 * Computes the value of one named variable that belongs to a tag in a model. ApplyEquation first
 * turns parsed equation terms into RenderedEquation entries by finding the matching variables on
 * related tags, and links them both ways through Precedents and Dependents. Calculate then solves
 * uncalculated precedents, and BuildEquation turns the terms into an expression string. Calculate
 * checks units and either evaluates that string with a shared math parser or renders it as a
 * spreadsheet formula in RenderedEquationForExcel. Per-product values come from a multi-list
 * Distribution through GetValueForProduct, and the model's ActiveProduct chooses the product in
 * play. Visited flags, warning lists and circular-reference records live on the owning model and
 * are shared by every instance, so ApplyEquation must run before Calculate.
 */
using System;
using MigrationSupport;
using Collection = Microsoft.VisualBasic.Collection;

namespace telroRia
{
    /// <summary>
    /// Instances are linked in both directions: Precedents holds the variables this equation reads
    /// and Dependents holds those that read it. Both are keyed by guid, so guid must be set, and
    /// must differ between instances, before ApplyEquation links anything.
    /// </summary>
    public class clseNVU : IDisposable
    {
        /// <summary>
        /// Excel version threshold compared with model.ExcelVersNum. Above it, the plain ","
        /// separator and CStrSS number text are used. At or below it, model.ExcelArgSep and ToStr
        /// are used.
        /// </summary>
        private const int XLIntChangeVers = 10;

        /// <summary>
        /// Result of BuildEquation as read by Calculate. Complete goes on to unit checks and
        /// evaluation. Skip makes Calculate store a fallback value through ApplySkippedValue. Abort
        /// makes Calculate return without setting Calculated.
        /// </summary>
        private enum EquationOutcome
        {
            Complete,
            Abort,
            Skip
        }

        private bool _disposed;
        /// <summary>
        /// Set when the value comes from an equation, a system variable or a product lookup. The
        /// CalculatedValue getter reads it: a variable with no precedents and this flag clear
        /// returns its parsed Value and ignores the stored number.
        /// </summary>
        public bool AutoCalculated;
        /// <summary>
        /// Marks the variable as solved in the current pass. CalculatePrecedents keeps looping
        /// until no uncalculated precedent remains to start, and BuildEquation returns Abort when
        /// this is already set.
        /// </summary>
        public bool Calculated;
        /// <summary>
        /// True when the result is text rather than a number. BuildEquation sets it when a term's
        /// unit is "txt" with dunit "none", and Calculate sets or clears it depending on how the
        /// equation was evaluated.
        /// </summary>
        public bool IsStringCalculation;
        private bool m_bVisited;
        /// <summary>
        /// Backing store for CalculatedValue. The getter only returns it when the variable has
        /// precedents or is auto-calculated, and is not skipped.
        /// </summary>
        private double m_dCalculatedValue;
        public clseName NameObj;
        /// <summary>
        /// Raised when a value was read from the distribution for the active product, or when a
        /// multi-product input found a product entry.
        /// </summary>
        public bool NeedUpdateDistribution;
        public clseTag Parent;
        /// <summary>
        /// Set together with Calculated when an equation is skipped or halted by a stop shape.
        /// While it is set, the CalculatedValue getter returns the parsed Value instead of the
        /// stored number.
        /// </summary>
        public bool Skipped;
        /// <summary>
        /// One parser shared by every instance and created on first use in CalculateString. Each
        /// evaluation overwrites its Expression before reading the result.
        /// </summary>
        public static Welriria.MathParser.MathParser GMathParser;
        public Collection AllGluedOnShps = new Collection();
        public string CalculationError = "";
        public string CalculationErrorLongDesc = "";
        public Collection DataSources = new Collection();
        public Collection DataSourceShps = new Collection();
        public Collection DataTargets = new Collection();
        public Collection DataTargetShps = new Collection();
        /// <summary>
        /// When not null, ApplyEquation builds a single aggregate term from these sources instead
        /// of reading an equation. It is indexed by each data target's integer ID.
        /// </summary>
        public Collection DataTargetSourceNVUs = null;
        public Collection Dependents = new Collection();
        /// <summary>
        /// Keyed by product id. When BuildEquation runs with a ForProduct value, each term variable
        /// is replaced by its entry here, and a variable without an entry is left out.
        /// </summary>
        public Collection DetailData = new Collection();
        /// <summary>
        /// Holds per-product values as ListItems keyed by product name, plus ListVaryDefault. Every
        /// multi-product method returns early when this is null or its IsMultiList is false.
        /// </summary>
        public clsDistribution Distribution = null;
        public string DUnit = "";
        public string ExcelDestSheetName = "";
        public string FormulaDUnit = "";
        public string FormulaUnit = "";
        public Collection Gadgets = new Collection();
        public string guid = "";
        public bool HasStopShape = false;
        /// <summary>
        /// Only matters when a value should be left out of output; nothing in this class fills it.
        /// </summary>
        public Collection HiddenDataCol = null;
        public bool IsHidden = false;
        public bool IsTempVar = false;
        public string Name = "";
        public string OrigValue = "";
        public string OrigValuePerc = "";
        public Collection PathFilters = new Collection();
        /// <summary>
        /// When not empty, each term variable that has a Distribution is replaced by a sample at
        /// this percentile. The percentile is clamped into the range 0.001 to 99.999.
        /// </summary>
        public string PercentileForEqn = "";
        public Collection Precedents = new Collection();
        public Collection Properties = new Collection();
        public clseQuickMaster QuickMaster = null;
        public object RandomSampleOutputShape = null;
        public Collection RandomSamples = new Collection();
        /// <summary>
        /// Ordered list of term collections. Function terms carry "tags", "functionname", "varname"
        /// and optional unit and conversion keys. Other terms carry their raw text under "STRING".
        /// BuildEquation rewrites this list through GroupLoopTerms before reading it.
        /// </summary>
        public Collection RenderedEquation = new Collection();
        /// <summary>
        /// Output of the last calculation, as formula text in Excel mode or as number or text
        /// otherwise. GroupLoop terms in BuildEquation join these strings from temporary copies.
        /// </summary>
        public string RenderedEquationForExcel = "";
        public Collection TagFilters = new Collection();
        /// <summary>
        /// Trace log of each solve step. Class_Initialize points its Parent back to this instance.
        /// </summary>
        public clseNVULog TraceCol = new clseNVULog();
        public object TraceShp = null;
        public string Unit = "";
        public Collection UnitTests = new Collection();
        public Collection UnitTestsStr = new Collection();
        /// <summary>
        /// Raw user text for the variable. It is parsed by eVSMCalc.UserStrValue wherever a number
        /// is needed, and it is overwritten for system variables, text equations and percent
        /// conversion.
        /// </summary>
        public string Value = "";

        public clseNVU()
        {
            Class_Initialize();
        }

        /// <summary>
        /// For an input, meaning no precedents and not auto-calculated, the getter parses Value on
        /// every read, so the setter has no visible effect. For example, Value "12.5" reads as 12.5
        /// even after CalculatedValue = 3 has been assigned.
        /// </summary>
        public double CalculatedValue
        {
            get
            {
                if (Precedents.Count == 0 && !AutoCalculated)
                    return eVSMCalc.UserStrValue(Value);
                // A skipped variable also falls back to its parsed text. A calculated, unskipped
                // variable returns whatever the setter last stored.
                return Skipped ? eVSMCalc.UserStrValue(Value) : m_dCalculatedValue;
            }
            set => m_dCalculatedValue = value;
        }

        public object Shape
        {
            get { return null; }
        }

        /// <summary>
        /// Setting the flag to true also registers this variable in the model's VisitedNVUs, keyed
        /// by guid, so the model can reset it later. Setting it to false only clears the local
        /// flag.
        /// </summary>
        public bool Visited
        {
            get => m_bVisited;
            set
            {
                m_bVisited = value;
                // Registration only happens on a true assignment with a parent. A parent tag
                // without a model only trips a debug assertion.
                if (Parent != null && value)
                {
                    if (Parent.Parent != null)
                        QUAVEZACollections.AddItemToCollection(Parent.Parent.VisitedNVUs, this, guid, false, false);
                    else
                        MOD_Test.DebugO.Assert(false);
                }
            }
        }

        /// <summary>
        /// Standard dispose pattern. Dispose(true) runs Class_Terminate once, and no finalizer work
        /// is left afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Fills Value from the parent tag's structure for names listed in eVSMCalc.SystemNames(),
        /// then stores it as an auto-calculated value. Names are matched in lower case. It returns
        /// false on every path. A name not in the list returns before anything changes, and "disp
        /// duration" returns with Value untouched. For example, "arrows_in" on a tag with three
        /// upstream arrow rows gives Value "3" and CalculatedValue 3.
        /// </summary>
        public bool FillSystemVar()
        {
            if (!QUAVEZACollections.ItemExist_bln(eVSMCalc.SystemNames(), Name))
                return false;

            switch (SystemExtensions.LCase(Name))
            {
                case "isarowtext":
                    Value = Parent.IsARowText;
                    break;
                case "disp duration":
                    return false;
                case "num_paths":
                    Value = SystemExtensions.ToStr(Parent.Paths.Count);
                    break;
                case "arrows_in":
                    Value = SystemExtensions.ToStr(Parent.UpstreamArrowRows.Count);
                    break;
                case "arrows_out":
                    Value = SystemExtensions.ToStr(Parent.DownstreamArrowRows.Count);
                    break;
                case "pipes_in":
                    Value = SystemExtensions.ToStr(Parent.UpstreamPipeRows.Count);
                    break;
                case "pipes_out":
                    Value = SystemExtensions.ToStr(Parent.DownstreamPipeRows.Count);
                    break;
                case "arrow_b_id":
                    Value = FirstTagId(Parent.UpstreamTags);
                    break;
                case "arrow_e_id":
                    Value = FirstTagId(Parent.DownstreamTags);
                    break;
                case "pipe_b_id":
                    Value = FirstTagId(Parent.UpstreamPipeTags);
                    break;
                case "pipe_e_id":
                    Value = FirstTagId(Parent.DownstreamPipeTags);
                    break;
            }

            // Every system name that does not return early reaches this tail, including listed
            // names with no case. Those keep their existing Value but are still marked
            // auto-calculated.
            CalculatedValue = eVSMCalc.UserStrValue(Value);
            AutoCalculated = true;
            RenderedEquationForExcel = Value;
            return false;
        }

        /// <summary>
        /// Builds an id from the TagText of the first tag, with a dot after its first character.
        /// For example, "P12" becomes "P.12", and a one-character text "A" becomes "A.". An empty
        /// collection gives "".
        /// </summary>
        private static string FirstTagId(Collection tags)
        {
            if (tags.Count == 0)
                return "";
            // Collection indexes start at 1, so this is the first tag in the list.
            object tagText = ((dynamic)tags[1]).TagText;
            string text = SystemExtensions.ToStr(tagText);
            return SystemExtensions.Left(text, 1) + "." + SystemExtensions.Right(text, SystemExtensions.Len(text) - 1);
        }

        private void AddTrace(string text)
        {
            TraceCol.Add(text, "");
        }

        /// <summary>
        /// Needs both Parent and Parent.Parent to be set. The warning goes into the model's current
        /// critical warning list with severity 0, under the class name and the given procedure
        /// name.
        /// </summary>
        private void AddCriticalWarning(string message, string procedure, object shape)
        {
            Parent.Parent.CurrSynchCriticalWarnings.Add(QUAVEZAError.NewWarningObj_wrn(message, 0, "clseNVU", procedure, shape, "", null));
        }

        /// <summary>
        /// Solves this variable. It returns false on every path, so callers read the outcome from
        /// Calculated, Skipped, CalculatedValue and RenderedEquationForExcel. ToExcel renders a
        /// formula instead of a number. IgnoreUncalculatedPrec skips solving precedents and lets
        /// BuildEquation use terms that are still uncalculated. ForProduct makes each term resolve
        /// to its DetailData entry for that product.
        /// </summary>
        public bool Calculate(bool ToExcel = false, string SheetName = "", bool IgnoreUncalculatedPrec = false, string ForProduct = "")
        {
            string equation = "";
            double termValue = 0d;
            clseNVU termNVU = null;
            bool usedDefault = false;
            bool isTextEquation = false;

            // Every hyphen in the sheet name becomes an underscore before it is stored. For
            // example, "Line-1" is stored as "Line_1".
            SheetName = SystemExtensions.ReplaceStr(SheetName, "-", "_", 1, -1, StringComparison.CurrentCulture);
            ExcelDestSheetName = SheetName;

            // A system variable that is already calculated only re-reads its Value. This check
            // runs before Visited is set, so such a variable never registers as visited here.
            if (QUAVEZACollections.ItemExist_blnS(eVSMCalc.SystemNames(), Name, false, "", null, 0) && Calculated)
            {
                CalculatedValue = eVSMCalc.UserStrValue(Value);
                Calculated = true;
                return false;
            }

            // Visited is set before precedents are solved, so a chain that comes back to this
            // variable finds it visited and is reported as circular instead of recursing.
            Visited = true;
            var model = Parent.Parent;

            // A tag that is switched off counts as calculated without any change to its value. Its
            // dependents therefore stop waiting for it, and CalculatePrecedents skips off
            // precedents altogether.
            if (Parent.Off)
            {
                Calculated = true;
                if (model.ActiveProduct != null)
                    AddTrace("Exiting solve for " + ID(false) + " because parent tag is OFF - Active Product: " + SystemExtensions.ToStr(model.ActiveProduct["id"]) + " - " + SystemExtensions.ToStr(model.ActiveProduct["name"]));
                else
                    AddTrace("Exiting solve for " + ID(false) + " because parent tag is OFF");
                return false;
            }

            // False means long-chain mode stopped the solve or a circular path was recorded. The
            // variable stays uncalculated and no equation is built.
            if (!IgnoreUncalculatedPrec && !CalculatePrecedents(ToExcel, SheetName))
                return false;

            AddTrace(" ");
            AddTrace("Starting calculation for " + ID(false));
            AddTrace(NameObj.EquationStr);
            if (model.ActiveProduct != null)
                AddTrace("Active Product: " + SystemExtensions.ToStr(model.ActiveProduct["Id"]));

            // Merged-product shortcut. It needs a QuickMaster on the parent, a multi-product
            // calculation, a merge rule property on that QuickMaster, an active product flagged
            // "is-a-merge", and no "no-merge" property on the model. The rule key replaces spaces
            // and %, *, + and - with underscores, so "Lead Time" looks for "Lead_Time_mergerule".
            bool useMergedValue = false;
            if (Parent.QuickMaster != null
                && IsMultiProductCalc_bln(false)
                && QUAVEZACollections.ItemExist_blnS(Parent.QuickMaster.Properties, eVSMCalc.ReplaceMult_str(Name, "_", new object[] { " ", "%", "*", "+", "-" }) + "_mergerule", false, "", null, 0)
                && model.ActiveProduct != null
                && !QUAVEZACollections.ItemExist_blnS(model.Properties, "no-merge", false, "", null, 0)
                && SystemExtensions.ToBool(model.ActiveProduct["is-a-merge"]))
            {
                AddTrace("Calculating an IsAMerge product");
                AddTrace("The Merge rule has been applied, so will use the merged value as the calculated value");
                object mergedValue = null;
                bool mergedFound = false;
                string parsedUnit = string.Empty;
                string parsedDUnit = string.Empty;
                bool mergedDefault = false;
                // ReturnDefaultIfNotFound is false, so only a real, non-empty entry for the
                // product counts. Without one, mergedFound stays false and the normal equation is
                // built instead.
                GetValueForProduct(SystemExtensions.ToStr(model.ActiveProduct["id"]), ref mergedValue, ref mergedFound, true, string.Empty, ref parsedUnit, ref parsedDUnit, false, ref mergedDefault);
                if (mergedFound)
                {
                    // The merged text becomes the whole equation and is evaluated like any built
                    // equation below.
                    equation = SystemExtensions.ToStr(mergedValue);
                    useMergedValue = true;
                }
            }

            if (!useMergedValue)
            {
                // termValue and termNVU come back holding the last term variable BuildEquation
                // handled. The stop-shape branch and ApplySkippedValue read them later.
                EquationOutcome outcome = BuildEquation(ToExcel, SheetName, IgnoreUncalculatedPrec, ForProduct, ref equation, ref termValue, ref termNVU, ref usedDefault, ref isTextEquation);
                if (outcome == EquationOutcome.Skip)
                {
                    ApplySkippedValue(ToExcel, termValue, ref usedDefault);
                    return false;
                }
                if (outcome == EquationOutcome.Abort)
                    return false;
            }

            // Replaces the <xlsep> placeholder. It becomes "," when evaluating here or for Excel
            // versions above XLIntChangeVers, and model.ExcelArgSep otherwise.
            bool plainSeparator = !ToExcel || model.ExcelVersNum > XLIntChangeVers;
            equation = SystemExtensions.ReplaceStr(equation, "<xlsep>", plainSeparator ? "," : model.ExcelArgSep, 1, -1, StringComparison.CurrentCulture);

            // An empty equation can still be answered from a base variable's per-product list. A
            // dotted name such as "Cost.P1" uses base "Cost" and product "P1". An undotted name
            // uses its own name as the base and the active product's id.
            bool nameHasDot = SystemExtensions.InStr(Name, ".", 1, StringComparison.CurrentCultureIgnoreCase) > 0;
            if (equation == "" && (nameHasDot || model.ActiveProduct != null))
            {
                string baseName = nameHasDot
                    ? SystemExtensions.Left(Name, SystemExtensions.InStr(Name, ".", 1, StringComparison.CurrentCultureIgnoreCase) - 1)
                    : Name;
                // The base name must be known to the model and also be present as data on this
                // same tag. Otherwise the code falls through to the normal path with an empty
                // equation.
                if (QUAVEZACollections.ItemExist_blnS(model.Names, baseName, false, "", null, 0) && QUAVEZACollections.ItemExist_blnS(Parent.Data, baseName, false, "", null, 0))
                {
                    var baseNVU = (clseNVU)Parent.Data[baseName];
                    if (baseNVU.IsMultiProductCalc_bln(true))
                    {
                        string productId = "";
                        if (model.ActiveProduct != null)
                            productId = SystemExtensions.ToStr(model.ActiveProduct["id"]);
                        // The text after the first dot takes precedence over the active product
                        // id.
                        if (nameHasDot)
                            productId = SystemExtensions.Mid(Name, SystemExtensions.InStr(Name, ".", 1, StringComparison.CurrentCultureIgnoreCase) + 1);

                        object productValue = "";
                        bool productFound = false;
                        string parsedUnit = string.Empty;
                        string parsedDUnit = string.Empty;
                        bool productDefault = false;
                        baseNVU.GetValueForProduct(productId, ref productValue, ref productFound, true, string.Empty, ref parsedUnit, ref parsedDUnit, false, ref productDefault);
                        string productText = SystemExtensions.ToStr(productValue);

                        if (productFound)
                        {
                            // A percent target divides the stored product value by 100. For
                            // example, a product entry "25" on a "%" variable gives 0.25.
                            termValue = eVSMCalc.UserStrValue(productText) / (SystemExtensions.LCase(Unit) == "%" ? 100 : 1);
                            RenderedEquationForExcel = productText;
                        }
                        else
                        {
                            // When the product has no entry, the base's list default is used both
                            // as the number and as the rendered text.
                            termValue = eVSMCalc.UserStrValue(baseNVU.Distribution.ListVaryDefault);
                            RenderedEquationForExcel = baseNVU.Distribution.ListVaryDefault;
                        }

                        // Unit pairs that are not connected end the solve with Calculated still
                        // false. The value is converted from the base's units to this variable's
                        // units, unit first and then dunit.
                        if (!model.UnitsGraph.AreUnitsConnected_bln(baseNVU.Unit, Unit))
                            return false;
                        model.UnitsGraph.ConvertUnit(ref termValue, baseNVU.Unit, Unit, null, "");
                        if (!model.UnitsGraph.AreUnitsConnected_bln(baseNVU.DUnit, DUnit))
                            return false;
                        model.UnitsGraph.ConvertDUnit(ref termValue, baseNVU.DUnit, DUnit, false, null, "");

                        CalculatedValue = termValue;
                        // Only a dotted name becomes auto-calculated. An undotted one with no
                        // precedents keeps reading its parsed Value through the getter.
                        AutoCalculated = nameHasDot;
                        Calculated = true;
                        // NeedUpdateDistribution is raised only for a multi-product input with an
                        // active product whose entry was found.
                        if (IsMultiProductInput_bln() && model.ActiveProduct != null && productFound)
                        {
                            if (SystemExtensions.LCase(Unit) == "%")
                                termValue *= 100d;
                            NeedUpdateDistribution = true;
                        }
                        return false;
                    }
                }
            }

            AddTrace("Final Eqn for Eval:" + equation);

            // A stop shape halts the equation: the variable is marked calculated and skipped.
            // Skipped is set first, so the CalculatedValue reads below go through the getter's
            // skipped branch and yield the parsed Value.
            if (HasStopShape)
            {
                AddTrace("NVU has Stop Shape:Stopping Calculation");
                Calculated = true;
                Skipped = true;
                if (model.ActiveProduct == null)
                {
                    CalculatedValue = eVSMCalc.UserStrValue(Value);
                }
                else
                {
                    object productValue = termValue;
                    bool productFound = false;
                    string parsedUnit = string.Empty;
                    string parsedDUnit = string.Empty;
                    // With an active product this reads from termNVU, the last term variable
                    // BuildEquation visited; with none (a merged value was used) nothing is read.
                    // productValue starts as that term's value and stays so when the product has
                    // no entry.
                    termNVU?.GetValueForProduct(SystemExtensions.ToStr(model.ActiveProduct["id"]), ref productValue, ref productFound, true, string.Empty, ref parsedUnit, ref parsedDUnit, true, ref usedDefault);
                    CalculatedValue = termValue;
                }

                // For Excel, the number is converted from the variable's units to the name's Excel
                // unit and dunit before it is rendered.
                if (ToExcel)
                {
                    double excelValue = CalculatedValue;
                    model.UnitsGraph.ConvertUnit(ref excelValue, Unit, NameObj.ExcelUnit, null, "");
                    model.UnitsGraph.ConvertDUnit(ref excelValue, DUnit, NameObj.ExcelDUnit, false, null, "");
                    RenderedEquationForExcel = QUAVEZAText.CStrSS(excelValue);
                }
                else
                {
                    RenderedEquationForExcel = QUAVEZAText.CStrSS(CalculatedValue);
                }
                return false;
            }

            // A built equation must have its formula unit and dunit connected to the variable's
            // units. Otherwise a warning offers an "AddAUnitConverter" action with both units
            // keyed as unit1 and unit2, and the solve stops uncalculated.
            if (equation != "")
            {
                if (!model.UnitsGraph.AreUnitsConnected_bln(FormulaUnit, Unit))
                {
                    AddTrace("Incompatible units: FormulaUnit:=" + FormulaUnit + " target unit:=" + Unit);
                    var unitInfo = new Collection();
                    eVSMNVUHideShow.AddKeyedProperty(unitInfo, FormulaUnit, "unit1", true, false);
                    eVSMNVUHideShow.AddKeyedProperty(unitInfo, Unit, "unit2", true, false);
                    QUAVEZAError.ShowWarning("Unit converter needed between units: " + FormulaUnit + " & " + Unit + " for equation " + Name, ShapeDisp_shp(), null, "AddAUnitConverter", unitInfo);
                    return false;
                }
                if (!model.UnitsGraph.AreUnitsConnected_bln(FormulaDUnit, DUnit))
                {
                    AddTrace("Incompatible d units: FormulaDUnit:=" + FormulaDUnit + " target dunit:=" + DUnit);
                    var unitInfo = new Collection();
                    eVSMNVUHideShow.AddKeyedProperty(unitInfo, FormulaDUnit, "unit1", true, false);
                    eVSMNVUHideShow.AddKeyedProperty(unitInfo, DUnit, "unit2", true, false);
                    QUAVEZAError.ShowWarning("Unit converter needed between units: " + FormulaDUnit + " & " + DUnit + " for equation " + Name, ShapeDisp_shp(), null, "AddAUnitConverter", unitInfo);
                    return false;
                }
            }

            if (!ToExcel)
            {
                if (equation != "")
                {
                    // Evaluates numerically unless the equation is text and the unit matches
                    // "txt". A text equation on a non-txt unit is still sent to the parser.
                    if (!isTextEquation || !QUAVEZAText.LikeStr_bln(Unit, "txt", false))
                    {
                        double result = EvaluateExcelFormula_dbl(equation, false);
                        // NaN and infinity both become 0 and record a short CalculationError
                        // ("NaN" or "Inf"). That 0 is still converted and stored as the value.
                        if (double.IsNaN(result))
                        {
                            result = 0d;
                            CalculationError = "NaN";
                        }
                        else if (double.IsInfinity(result))
                        {
                            result = 0d;
                            CalculationError = "Inf";
                        }
                        // A cleared global Bill.g_bRunOK ends the solve here, before any value is
                        // stored.
                        if (!Bill.g_bRunOK)
                            return false;
                        // The parser result is in the formula's units, so it is converted into the
                        // variable's unit and then its dunit.
                        model.UnitsGraph.ConvertUnit(ref result, FormulaUnit, Unit, null, "");
                        model.UnitsGraph.ConvertDUnit(ref result, FormulaDUnit, DUnit, false, null, "");
                        CalculatedValue = result;
                        AutoCalculated = true;
                        IsStringCalculation = false;
                        RenderedEquationForExcel = SystemExtensions.ToStr(result);
                        // MakeJSONCol reads "final-equation" and "eqn-unit" back from Properties.
                        // eqn-unit is written as unit and dunit joined by "/".
                        eVSMNVUHideShow.AddKeyedProperty(Properties, equation, "final-equation", true, false);
                        eVSMNVUHideShow.AddKeyedProperty(Properties, FormulaUnit + "/" + FormulaDUnit, "eqn-unit", true, false);
                        AddTrace("eval value:" + SystemExtensions.ToStr(result));
                    }
                    else
                    {
                        // Text path: the equation string itself becomes Value and the rendered
                        // output, with no evaluation.
                        AutoCalculated = true;
                        RenderedEquationForExcel = equation;
                        Value = equation;
                        IsStringCalculation = true;
                        AddTrace("treating eqn as a string, final value: " + Value);
                    }
                    eVSMNVUHideShow.AddKeyedProperty(Properties, equation, "equation-string", true, false);
                }
            }
            else if (equation != "")
            {
                eVSMNVUHideShow.AddKeyedProperty(Properties, equation, "equation-string", true, false);
                if (!QUAVEZAText.LikeStr_bln(FormulaUnit, NameObj.ExcelUnit, false))
                {
                    if (!model.UnitsGraph.AreUnitsConnected_bln(FormulaUnit, NameObj.ExcelUnit))
                    {
                        QUAVEZAError.ShowWarning("Formula " + Name + " unit '" + FormulaUnit + "' is not connected to the Excel unit '" + NameObj.ExcelUnit + "'\r\rIf these units can be connected by units converters, then add a unit converter and try again.  If the units cannot be connected by unit converter, contact support@vendor.example and include a copy of this map, if possible.", ShapeDisp_shp(), null, "", null);
                        return false;
                    }
                    var converter = (clsUnitConv)model.ExcelUnitConverters[FormulaUnit + "_" + NameObj.ExcelUnit];
                    equation = "(" + equation + ")*" + converter.Name;
                }
                if (!QUAVEZAText.LikeStr_bln(FormulaDUnit, NameObj.ExcelDUnit, false))
                {
                    if (!model.UnitsGraph.AreUnitsConnected_bln(FormulaDUnit, NameObj.ExcelDUnit))
                    {
                        QUAVEZAError.ShowWarning("Formula " + Name + " d unit '" + FormulaDUnit + "' is not connected to the Excel d unit '" + NameObj.ExcelDUnit + "'\r\rIf these units can be connected by units converters, then add a unit converter and try again.  If the units cannot be connected by unit converter, contact support@vendor.example and include a copy of this map, if possible.", ShapeDisp_shp(), null, "", null);
                        return false;
                    }
                    var converter = (clsUnitConv)model.ExcelUnitConverters[FormulaDUnit + "_" + NameObj.ExcelDUnit];
                    // The dunit factor is applied as a reciprocal, so the same K would give
                    // "(...)*(1/K)".
                    equation = "(" + equation + ")*(1/" + converter.Name + ")";
                }
                RenderedEquationForExcel = equation;
            }
            else
            {
                bool isNumeric = false;
                if (eVSMCalc.IsNumericUS_bln(Value, ref isNumeric) && !QUAVEZAText.LikeStr_bln(Unit, "txt", false))
                {
                    double excelValue = eVSMCalc.UserStrValue(Value);
                    if (!QUAVEZAText.LikeStr_bln(Unit, NameObj.ExcelUnit, false))
                    {
                        if (!model.UnitsGraph.AreUnitsConnected_bln(Unit, NameObj.ExcelUnit))
                        {
                            if (!IsVirtualNVU_bln())
                                AddCriticalWarning("Units converter required for " + Unit + " to " + NameObj.ExcelUnit, "Calculate", Shape);
                            else
                                AddCriticalWarning("Units converter required for hidden " + Name + " NVU " + Unit + " to " + NameObj.ExcelUnit, "Calculate", Parent.IsARowShp);
                            return false;
                        }
                        model.UnitsGraph.ConvertUnit(ref excelValue, Unit, NameObj.ExcelUnit, null, "");
                    }
                    if (!QUAVEZAText.LikeStr_bln(DUnit, NameObj.ExcelDUnit, false))
                    {
                        if (!model.UnitsGraph.AreUnitsConnected_bln(DUnit, NameObj.ExcelDUnit))
                        {
                            AddCriticalWarning("Units converter required for " + DUnit + " to " + NameObj.ExcelDUnit, "Calculate", Shape);
                            return false;
                        }
                        model.UnitsGraph.ConvertDUnit(ref excelValue, DUnit, NameObj.ExcelDUnit, false, null, "");
                    }
                    // Newer Excel versions get CStrSS number text, and older ones get ToStr.
                    RenderedEquationForExcel = model.ExcelVersNum > XLIntChangeVers ? QUAVEZAText.CStrSS(excelValue) : SystemExtensions.ToStr(excelValue);
                }
                else
                {
                    RenderedEquationForExcel = Value;
                }
            }

            // A trace shape on a variable without an equation is reported only when the model has
            // no product data. The solve then stops before Calculated is set.
            if (TraceShp != null && NameObj.Equation == null && model.ProductData.Count == 0)
            {
                QUAVEZAError.ShowWarning("Data shape has an equation trace attached to it, but the data shape does not have an equation.  Delete the trace shape, or set a managed equation for the data shape", ShapeDisp_shp(), null, "", null);
                return false;
            }

            // Only the normal path reaches this point. Every earlier return except the off-tag,
            // stop-shape and dotted-product exits leaves Calculated false.
            Calculated = true;
            return false;
        }

        /// <summary>
        /// Solves every uncalculated, not-off precedent other than this variable itself, using
        /// repeated passes. A pass that starts any calculation forces another pass, and a pass with
        /// nothing to start ends the loop with true. False means the solve must stop: long-chain
        /// mode recorded a link, or a circular path was found.
        /// </summary>
        private bool CalculatePrecedents(bool ToExcel, string SheetName)
        {
            var model = Parent.Parent;
            clseNVU circularNVU = null;
            var circularPath = new Collection();
            bool allCalculated = false;

            while (!allCalculated)
            {
                allCalculated = true;
                foreach (clseNVU precedent in Precedents)
                {
                    if (!precedent.Calculated && !precedent.Equals(this) && !precedent.Parent.Off)
                    {
                        if (!precedent.Visited)
                        {
                            // This variable's own Visited flag stays set while the precedent is
                            // calculated, so a precedent that leads back here finds it visited.
                            Visited = true;
                            // In long-chain mode the precedent is not solved. Its id is added to
                            // the model's LongCalculationChain and this variable is left
                            // uncalculated.
                            if (model.LongSolveChainMode)
                            {
                                if (model.LongCalculationChain != null)
                                    QUAVEZACollections.AddItemToCollection(model.LongCalculationChain, precedent.ID(false), precedent.ID(false), false, false);
                                return false;
                            }
                            // The precedent is marked visited before recursing, so its own
                            // precedent search can detect a path back to it.
                            precedent.Visited = true;
                            precedent.Calculate(ToExcel, SheetName, false, "");
                            Visited = true;
                            AddTrace("CalcPrec:" + precedent.Parent.TagText + "." + precedent.Name);
                            allCalculated = false;
                        }
                        else
                        {
                            bool isCircular = false;
                            // A precedent that is visited but uncalculated is already being solved
                            // further up the call stack. The name object searches for the loop and
                            // fills circularNVU and circularPath when it finds one.
                            precedent.NameObj.CheckNVUsForCircularReference(ref isCircular, ref circularNVU, circularPath);
                            if (circularNVU != null)
                            {
                                // Each recorded path is a list of [tag text, variable name] rows.
                                // It is stored once per "Tag.Name" id in CircRefPaths, together
                                // with the id in CircRefNVUs.
                                var pathRows = new Collection();
                                foreach (clseNVU member in circularPath)
                                {
                                    var row = new Collection();
                                    row.Add(member.Parent.TagText);
                                    row.Add(member.Name);
                                    pathRows.Add(row);
                                }
                                string circularId = circularNVU.Parent.TagText + "." + circularNVU.Name;
                                if (!QUAVEZACollections.ItemExist_blnS(model.CircRefPaths, circularId, false, "", null, 0))
                                {
                                    model.CircRefPaths.Add(pathRows, circularId);
                                    model.CircRefNVUs.Add(circularId);
                                }
                                model.CurrSynchCriticalWarnings.Add(QUAVEZAError.NewWarningObj_wrn("Circular reference found for variable: " + precedent.Parent.TagText + "." + precedent.Name + " and " + circularId, 0, "clseNVU", "Calculate", precedent.ShapeDisp_shp(), "", null));
                                return false;
                            }
                            // Visited without a loop found gives a severity 1 warning. The pass
                            // goes on and this precedent does not force another pass.
                            model.CurrSynchCriticalWarnings.Add(QUAVEZAError.NewWarningObj_wrn("Circular reference found for variable: " + precedent.ID(false), 1, "clseNVU", "Calculate", null, "", null));
                        }
                    }
                    else if (precedent.CalculationError != "")
                    {
                        // A precedent that is finished but carries an error marks this variable
                        // "Term Err". The long description gains one line per erring term,
                        // separated by carriage returns, and names the active product when there
                        // is one.
                        CalculationError = "Term Err";
                        CalculationErrorLongDesc = CalculationErrorLongDesc + (CalculationErrorLongDesc != "" ? "\r" : "") + "Term " + precedent.Parent.TagText + "." + precedent.Name + " has a calculation error: " + precedent.CalculationError;
                        if (model.ActiveProduct != null)
                            CalculationErrorLongDesc = CalculationErrorLongDesc + " ActiveProduct:" + model.ActiveProduct["id"]?.ToString();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Splits every term whose STRING contains "GroupLoop(" into its leading text plus a new
        /// group term. The group term has STRING "GroupLoop", an empty "terms" list and a
        /// "skipapply" value. For example, "X+GroupLoop(0)" gives "X+" and a group with skipapply
        /// "0", while "SUM(GroupLoop(" gives "SUM(" and skipapply "SKIP". Running it again leaves
        /// the list unchanged.
        /// </summary>
        private static Collection GroupLoopTerms(Collection terms)
        {
            var grouped = new Collection();
            foreach (Collection term in terms)
            {
                // Every term gets a STRING key, empty if it was missing, so the checks here and in
                // BuildEquation can read it without a lookup failure.
                if (!QUAVEZACollections.ItemExist_blnS(term, "STRING", false, "", null, 0))
                    eVSMNVUHideShow.AddKeyedProperty(term, "", "STRING", true, false);

                string termString = SystemExtensions.ToStr(term["STRING"]);
                if (termString.Contains("GroupLoop("))
                {
                    grouped.Add(term);
                    // The skip text is everything after the last "(", minus its final character.
                    string skipApply = SystemExtensions.Right(termString, SystemExtensions.Len(termString) - SystemExtensions.InStrRev(termString, "(", -1, StringComparison.CurrentCulture));
                    skipApply = skipApply == "" ? "SKIP" : SystemExtensions.Left(skipApply, SystemExtensions.Len(skipApply) - 1);
                    string leading = SystemExtensions.Left(termString, SystemExtensions.InStrRev(termString, "GroupLoop(", -1, StringComparison.CurrentCultureIgnoreCase) - 1);
                    eVSMNVUHideShow.AddKeyedProperty(term, leading, "STRING", true, false);

                    var group = new Collection();
                    eVSMNVUHideShow.AddKeyedProperty(group, new Collection(), "terms", true, false);
                    eVSMNVUHideShow.AddKeyedProperty(group, "GroupLoop", "STRING", true, false);
                    eVSMNVUHideShow.AddKeyedProperty(group, skipApply, "skipapply", true, false);
                    grouped.Add(group);
                }
                else
                {
                    grouped.Add(term);
                }
            }
            return grouped;
        }

        /// <summary>
        /// Turns RenderedEquation into one expression string in equation. It visits function terms,
        /// which resolve variable values, GroupLoop terms, which solve a temporary copy per
        /// product, and plain text terms, which are copied. The ref arguments carry the last term
        /// variable, its value, whether a default was used, and whether text was involved, back to
        /// Calculate.
        /// </summary>
        private EquationOutcome BuildEquation(bool ToExcel, string SheetName, bool IgnoreUncalculatedPrec, string ForProduct, ref string equation, ref double termValue, ref clseNVU termNVU, ref bool usedDefault, ref bool isTextEquation)
        {
            var model = Parent.Parent;
            // Clears the visited flags on every variable in the model before marking this one.
            // GroupLoop copies call Calculate and therefore reset the flags again.
            model.ResetVisitedFlagsOnNVUs();
            Visited = true;
            Skipped = false;

            Collection terms = GroupLoopTerms(RenderedEquation);
            RenderedEquation = terms;

            // A name marked IsGenerative skips its equation. The Calculated check comes after the
            // flag reset, so an already solved variable still clears the model's flags before
            // aborting.
            if (QUAVEZACollections.ItemExist_blnS(NameObj.Properties, "IsGenerative", false, "", null, 0) && SystemExtensions.ToBool(NameObj.Properties["IsGenerative"]))
                return EquationOutcome.Skip;
            if (Calculated)
                return EquationOutcome.Abort;

            object productValue = null;
            bool productFound = false;

            foreach (Collection term in terms)
            {
                string mpFunction = "NONE";

                if (QUAVEZACollections.ItemExist_blnS(term, "functionname", false, "", null, 0))
                {
                    AddTrace("Function:" + SystemExtensions.ToStr(term["functionname"]));
                    AddTrace("Variable:" + SystemExtensions.ToStr(term["varname"]));
                    if (QUAVEZACollections.ItemExist_blnS(term, "MPFUNC", false, "", null, 0))
                        mpFunction = SystemExtensions.ToStr(term["MPFUNC"]);
                    AddTrace("MPFunc:" + mpFunction);

                    string termText = "";
                    // "tags" holds the variables found for this term, in the order ApplyEquation
                    // and its filters left them.
                    foreach (object item in (Collection)term["tags"])
                    {
                        termNVU = (clseNVU)item;
                        clseNVU sourceNVU = termNVU;
                        // In per-product mode the term variable is swapped for its DetailData
                        // entry for that product. Variables without one are skipped, and sourceNVU
                        // keeps the original for the state checks.
                        if (!string.IsNullOrEmpty(ForProduct))
                            termNVU = QUAVEZACollections.ItemExist_bln(termNVU.DetailData, ForProduct) ? (clseNVU)termNVU.DetailData[ForProduct] : null;
                        if (termNVU == null)
                            continue;

                        // Auto-calculated terms that are not yet solved are left out unless
                        // IgnoreUncalculatedPrec is set. Terms on an off tag are always left out.
                        if (!((sourceNVU.Calculated || !sourceNVU.AutoCalculated || IgnoreUncalculatedPrec) && !sourceNVU.Parent.Off))
                        {
                            AddTrace("Ignored " + sourceNVU.Parent.TagText + "." + termNVU.Name + " because it is uncalculated (off=" + SystemExtensions.ToStr(termNVU.Parent.Off) + ")");
                            continue;
                        }

                        AddTrace("  Term:" + sourceNVU.Parent.TagText + "." + termNVU.Name + " (" + termNVU.Value + ")");
                        bool isNumeric = false;
                        // A plain input with non-numeric text ends the build with Abort. Empty
                        // text is set to "0", and multi-product inputs are exempt. Values starting
                        // "SIM", "Auto" values, txt units, and variables with precedents,
                        // auto-calculation or data targets are not checked.
                        if (!eVSMCalc.IsNumericUS_bln(termNVU.Value, ref isNumeric)
                            && sourceNVU.Precedents.Count == 0
                            && !sourceNVU.AutoCalculated
                            && sourceNVU.DataTargets.Count == 0
                            && !sourceNVU.Value.StartsWith("SIM")
                            && !QUAVEZAText.LikeStr_bln(sourceNVU.Value, "Auto", false)
                            && !QUAVEZAText.LikeStr_bln(sourceNVU.Unit, "txt", false))
                        {
                            if (termNVU.Value == "")
                            {
                                termNVU.Value = "0";
                            }
                            else if (!termNVU.IsMultiProductInput_bln())
                            {
                                AddTrace("Exiting Function - Tag Value Non Numeric");
                                return EquationOutcome.Abort;
                            }
                        }

                        // Separators go before every value after the first. In Excel mode no value
                        // is appended for the variable.
                        if (termText != "")
                            termText += "<xlsep>";
                        if (ToExcel)
                            continue;

                        // Uses the active product's value when there is no multi-product function,
                        // or when there is an active product and this variable has a distribution.
                        // A term with a product-member key takes the branch below instead.
                        bool useProductValue = (SystemExtensions.LCase(mpFunction) == "none" || model.ActiveProduct != null && Distribution != null)
                            && !QUAVEZACollections.ItemExist_blnS(term, "product-member", false, "", null, 0);
                        if (useProductValue)
                        {
                            string lookupProduct = "";
                            // A LOOKUP term reads its product from the rendered output of the
                            // tag's "product" variable, and that lookup wins over the active
                            // product.
                            if (QUAVEZAText.LikeStr_bln(SystemExtensions.ToStr(term["Functionname"]), "LOOKUP", false) && QUAVEZACollections.ItemExist_blnS(Parent.Data, "product", false, "", null, 0))
                            {
                                object rendered = ((dynamic)Parent.Data["product"]).RenderedEquationForExcel;
                                lookupProduct = SystemExtensions.ToStr(rendered);
                            }

                            if (!(termNVU.IsMultiProductInput_bln() && model.ActiveProduct == null) || lookupProduct != "")
                            {
                                if (lookupProduct == "")
                                {
                                    // A multi-product input under an active product reads that
                                    // product's list value. The default is used when the product
                                    // has no entry, and a percent unit is divided by 100, so "40"
                                    // becomes 0.4.
                                    if (model.ActiveProduct != null && termNVU.IsMultiProductInput_bln())
                                    {
                                        object value = termValue;
                                        bool found = false;
                                        string parsedUnit = string.Empty;
                                        string parsedDUnit = string.Empty;
                                        termNVU.GetValueForProduct(SystemExtensions.ToStr(model.ActiveProduct["id"]), ref value, ref found, true, string.Empty, ref parsedUnit, ref parsedDUnit, true, ref usedDefault);
                                        // Values of "Text" variables are not converted to a
                                        // number, so termValue keeps its previous number.
                                        if (termNVU.Unit != "Text")
                                            termValue = Convert.ToDouble(value);
                                        AddTrace("Got value for active product: " + SystemExtensions.ToStr(model.ActiveProduct["id"]) + ": " + QUAVEZAText.CStrSS(termValue) + " (default:" + SystemExtensions.ToStr(usedDefault) + ")");
                                        if (SystemExtensions.LCase(termNVU.Unit) == "%")
                                            termValue /= 100d;
                                        if (NameObj.Equation == null && Distribution != null && model.ActiveProduct != null)
                                            NeedUpdateDistribution = true;
                                    }
                                    else
                                    {
                                        // Otherwise the solved value is used. A percent term is
                                        // divided by 100 only when its variable belongs to a
                                        // different model.
                                        termValue = termNVU.CalculatedValue;
                                        if (SystemExtensions.LCase(termNVU.Unit) == "%" && !termNVU.Parent.Parent.Equals(model))
                                            termValue /= 100d;
                                        if (model.ActiveProduct != null)
                                            AddTrace("Got value for active product: " + SystemExtensions.ToStr(model.ActiveProduct["id"]) + ": " + QUAVEZAText.CStrSS(termValue) + " (used product-specific calculated value)");
                                    }
                                }
                                else
                                {
                                    object value = termValue;
                                    bool found = false;
                                    string parsedUnit = string.Empty;
                                    string parsedDUnit = string.Empty;
                                    termNVU.GetValueForProduct(lookupProduct, ref value, ref found, true, string.Empty, ref parsedUnit, ref parsedDUnit, true, ref usedDefault);
                                    termValue = SystemExtensions.ToDbl(value);
                                    AddTrace("Got value for active product: " + SystemExtensions.ToStr(model.ActiveProduct?["id"]) + ": " + QUAVEZAText.CStrSS(termValue) + " (default:" + SystemExtensions.ToStr(usedDefault) + ")");
                                }
                            }
                            else
                            {
                                termValue = termNVU.CalculatedValue;
                            }
                        }
                        else if (termNVU.IsMultiProductCalc_bln(true))
                        {
                            // A multi-product term that names one product member reads only that
                            // product. A missing entry counts as 0.
                            if (QUAVEZACollections.ItemExist_blnS(term, "product-member", false, "", null, 0))
                            {
                                string productMember = SystemExtensions.ToStr(term["product-member"]);
                                AddTrace("looking for " + productMember + " product-member val for " + termNVU.ID(false));
                                string parsedUnit = string.Empty;
                                string parsedDUnit = string.Empty;
                                bool memberDefault = false;
                                termNVU.GetValueForProduct(productMember, ref productValue, ref productFound, true, string.Empty, ref parsedUnit, ref parsedDUnit, true, ref memberDefault);
                                if (productFound)
                                {
                                    AddTrace("found value " + SystemExtensions.ToStr(productValue));
                                    termValue = eVSMCalc.UserStrValue(SystemExtensions.ToStr(productValue));
                                }
                                else
                                {
                                    AddTrace("did not find value for " + productMember + ", setting value to 0");
                                    termValue = 0d;
                                }
                            }
                            else
                            {
                                // Otherwise a value is collected for each product that passes
                                // through this tag's center, and the term's multi-product function
                                // is applied across those values.
                                var productValues = new Collection();
                                var products = (Collection)model.ProductData["products"];
                                for (int index = 1; index <= products.Count; index++)
                                {
                                    var product = (Collection)products[index];
                                    // With merging on, products flagged "merged" are left out.
                                    // With "no-merge" set, products flagged "is-a-merge" are left
                                    // out instead. For example, under merging a set holding P1, P2
                                    // and their merge M uses M and skips P1 and P2 only if they
                                    // carry the merged flag.
                                    bool mergeEnabled = !QUAVEZACollections.ItemExist_blnS(model.Properties, "no-merge", false, "", null, 0);
                                    bool excluded = false;
                                    if (SystemExtensions.ToBool(product["merged"]))
                                        excluded = mergeEnabled;
                                    else if (SystemExtensions.ToBool(product["is-a-merge"]))
                                        excluded = !mergeEnabled;

                                    string productId = SystemExtensions.ToStr(product["id"]);
                                    if (!Parent.DoesProductGoThroughCenter_bln(productId) || excluded)
                                        continue;

                                    string parsedUnit = string.Empty;
                                    string parsedDUnit = string.Empty;
                                    bool productDefault = false;
                                    termNVU.GetValueForProduct(productId, ref productValue, ref productFound, true, string.Empty, ref parsedUnit, ref parsedDUnit, true, ref productDefault);
                                    productValue = eVSMCalc.UserStrValue(SystemExtensions.ToStr(productValue));
                                    // A product without a list entry falls back to the variable's
                                    // stored random sample for that product, when one exists.
                                    if (!productFound && QUAVEZACollections.ItemExist_blnS(termNVU.RandomSamples, productId, false, "", null, 0))
                                        productValue = termNVU.RandomSamples[productId];
                                    if (SystemExtensions.LCase(Unit) == "%")
                                        productValue = eVSMCalc.UserStrValue(SystemExtensions.ToStr(productValue)) / 100d;
                                    productValues.Add(QUAVEZAText.CStrSS(productValue));
                                }

                                string joinedValues = "";
                                QUAVEZAText.JoinStringCol(productValues, ref joinedValues, ",");
                                // The product values are joined with commas and handed to
                                // EvaluateRangeFunction_dbl. For example, SUM over "2,3" gives 5.
                                termValue = termNVU.EvaluateRangeFunction_dbl(mpFunction, joinedValues);
                                AddTrace("    Calculated term with multi-product values: " + mpFunction + "(" + joinedValues + ") = " + SystemExtensions.ToStr(termValue));
                            }
                        }
                        else
                        {
                            termValue = termNVU.CalculatedValue;
                        }

                        // The percentile override replaces whatever value was chosen above.
                        // Negative samples become 0, and a percent term with dunit "none" is
                        // divided by 100.
                        if (PercentileForEqn != "" && termNVU.Distribution != null)
                        {
                            double percentile = eVSMCalc.UserStrValue(PercentileForEqn);
                            if (percentile <= 0d)
                                percentile = 0.001;
                            if (percentile >= 100d)
                                percentile = 99.999;
                            double sample = termNVU.Distribution.Sample_dbl(percentile / 100d, true, 0);
                            if (sample < 0d)
                                sample = 0d;
                            if (SystemExtensions.LCase(termNVU.Unit) == "%" && QUAVEZAText.LikeStr_bln(termNVU.DUnit, "none", false))
                                sample /= 100d;
                            termValue = sample;
                        }

                        AddTrace("    Term CalculatedValue = " + QUAVEZAText.CStrSS(termNVU.CalculatedValue));

                        // Per-term units convert the value into the unit the equation expects. The
                        // build aborts only when a unit is missing from the units graph and the
                        // two unit names also differ.
                        if (QUAVEZACollections.ItemExist_blnS(term, "unit", false, "", null, 0))
                        {
                            string termUnit = SystemExtensions.ToStr(term["unit"]);
                            if ((!model.UnitsGraph.UnitExists_bln(termNVU.Unit) || !model.UnitsGraph.UnitExists_bln(termUnit)) && !QUAVEZAText.LikeStr_bln(termNVU.Unit, termUnit, false))
                                return EquationOutcome.Abort;
                            model.UnitsGraph.ConvertUnit(ref termValue, termNVU.Unit, termUnit, null, "");
                        }
                        if (QUAVEZACollections.ItemExist_blnS(term, "dunit", false, "", null, 0))
                        {
                            string termDUnit = SystemExtensions.ToStr(term["dunit"]);
                            if ((!model.UnitsGraph.UnitExists_bln(termNVU.DUnit) || !model.UnitsGraph.UnitExists_bln(termDUnit)) && !QUAVEZAText.LikeStr_bln(termNVU.DUnit, termDUnit, false))
                                return EquationOutcome.Abort;
                            model.UnitsGraph.ConvertDUnit(ref termValue, termNVU.DUnit, termDUnit, false, null, "");
                        }

                        AddTrace("    TermConv:" + QUAVEZAText.CStrSS(termValue));

                        // A term whose unit is "txt" with dunit "none" adds its raw Value and
                        // marks the whole equation as text.
                        if (QUAVEZAText.LikeStr_bln(termNVU.Unit, "txt", false) && QUAVEZAText.LikeStr_bln(termNVU.DUnit, "none", false))
                        {
                            termText += termNVU.Value;
                            isTextEquation = true;
                            IsStringCalculation = true;
                        }
                        else
                        {
                            // Numbers are written with 17 decimals and any comma is turned into a
                            // dot. This keeps a comma decimal separator from clashing with
                            // argument separators, so 2.5 becomes "2.50000000000000000".
                            termText += SystemExtensions.ReplaceStr(Utils.Format(termValue, "0.00000000000000000"), ",", ".", 1, -1, StringComparison.CurrentCulture);
                        }
                    }

                    // Conversion factors are multiplied onto the term text in brackets. For
                    // example, "3.0...*(60)" results from a factor of 60; a term with no values
                    // becomes just "(60)".
                    bool numericConversion = !ToExcel || model.ExcelVersNum > XLIntChangeVers;
                    if (QUAVEZACollections.ItemExist_blnS(term, "conversion", false, "", null, 0))
                    {
                        string conversion = numericConversion ? QUAVEZAText.CStrSS(term["conversion"]) : SystemExtensions.ToStr(term["conversion"]);
                        termText = termText + (termText != "" ? "*" : "") + "(" + conversion + ")";
                        AddTrace("  Conv:" + SystemExtensions.ToStr(term["conversion"]));
                    }
                    if (QUAVEZACollections.ItemExist_blnS(term, "dconversion", false, "", null, 0))
                    {
                        string conversion = numericConversion ? QUAVEZAText.CStrSS(term["dconversion"]) : SystemExtensions.ToStr(term["dconversion"]);
                        termText = termText + (termText != "" ? "*" : "") + "(" + conversion + ")";
                        AddTrace("  DConv:" + SystemExtensions.ToStr(term["dconversion"]));
                    }

                    string functionName = SystemExtensions.ToStr(term["functionname"]);
                    bool isExistsOrLookup = QUAVEZAText.LikeStr_bln(functionName, "EXISTS", false) || QUAVEZAText.LikeStr_bln(functionName, "LOOKUP", false);

                    // A term that found no values, other than EXISTS or LOOKUP, needs a rule. A
                    // missing SKIPEQN key or the value "skip" skips the whole equation. Any other
                    // rule appends the term's DEFAULT, with "blank" meaning an empty string.
                    if (termText == "" && !isExistsOrLookup)
                    {
                        if (!QUAVEZACollections.ItemExist_blnS(term, "SKIPEQN", false, "", null, 0))
                            return EquationOutcome.Skip;

                        bool skip = SystemExtensions.LCase(SystemExtensions.ToStr(term["SKIPEQN"])) == "skip";
                        AddTrace("  BlankTag,Skip:" + QUAVEZAText.CStrSS(skip));
                        if (skip)
                        {
                            AddTrace("  Skipping Eqn");
                            return EquationOutcome.Skip;
                        }

                        string defaultValue = SystemExtensions.ToStr(term["DEFAULT"]);
                        if (QUAVEZAText.LikeStr_bln(defaultValue, "blank", false))
                            defaultValue = "";
                        // In developer mode an Excel default of zero is replaced by an N("...")
                        // label naming the function and variable. The formula's value is unchanged
                        // and it stays readable.
                        if (DecisionConstants.DeveloperMode && ToExcel && eVSMCalc.UserStrValue(defaultValue) == 0d)
                            defaultValue = "N(" + SystemExtensions.Char(34) + functionName + "(" + SystemExtensions.ToStr(term["varname"]) + ")" + SystemExtensions.Char(34) + ")";
                        equation += defaultValue;
                        AddTrace("  ApplyDef:" + QUAVEZAText.CStrSS(defaultValue));
                    }
                    else if (QUAVEZACollections.ItemExist_blnS(term, "RANGE FUNCTION", false, "", null, 0))
                    {
                        string rangeFunction = SystemExtensions.ToStr(term["RANGE FUNCTION"]);
                        if (QUAVEZAText.LikeStr_bln(rangeFunction, "NONE", false))
                        {
                            equation += termText;
                        }
                        else if (!ToExcel)
                        {
                            // Placeholders become plain commas, because the math parser call below
                            // needs real argument separators.
                            termText = SystemExtensions.ReplaceStr(termText, "<xlsep>", ",", 1, -1, StringComparison.CurrentCulture);
                            if (!isTextEquation)
                            {
                                double rangeResult = CalculateString(rangeFunction + "(" + termText + ")");
                                equation += SystemExtensions.ReplaceStr(Utils.Format(rangeResult, "0.00000000000000000"), ",", ".", 1, -1, StringComparison.CurrentCulture);
                                AddTrace("  FuncToEval:" + rangeFunction);
                                AddTrace("  FuncEval:" + QUAVEZAText.CStrSS(rangeResult));
                            }
                            else
                            {
                                equation += termText;
                            }
                        }
                        else
                        {
                            AddTrace("  ApplyFunc:" + rangeFunction);
                            if (!QUAVEZAText.LikeStr_bln(rangeFunction, "none", false))
                                equation = equation + "(" + rangeFunction + "(" + termText + "))";
                            else
                                equation += termText;
                        }
                    }
                    else
                    {
                        // Terms without a range function. An EXISTS or LOOKUP term with no data
                        // becomes FALSE, and an EXISTS term with data becomes TRUE. In Excel each
                        // is wrapped with an N() label inside OR(). Other terms append their
                        // values as they are.
                        if (termText == "")
                        {
                            termText = ToExcel
                                ? "OR(N(" + SystemExtensions.Char(34) + SystemExtensions.ToStr(term["varname"]) + " exists" + SystemExtensions.Char(34) + "),FALSE)"
                                : "FALSE";
                        }
                        else if (QUAVEZAText.LikeStr_bln(functionName, "EXISTS", false))
                        {
                            termText = ToExcel
                                ? "OR(N(" + SystemExtensions.Char(34) + SystemExtensions.ToStr(term["varname"]) + " exists" + SystemExtensions.Char(34) + "),TRUE)"
                                : "TRUE";
                        }
                        AddTrace("    No Function To Use, just using:" + termText);
                        equation += termText;
                    }
                }
                else if (QUAVEZAText.LikeStr_bln(SystemExtensions.ToStr(term["STRING"]), "GroupLoop", false))
                {
                    // GroupLoop terms solve a temporary copy of this variable whose equation is
                    // only the group's terms. It shares this variable's name, units, parent and
                    // name object.
                    var groupNVU = new clseNVU();
                    groupNVU.RenderedEquation = (Collection)term["terms"];
                    groupNVU.Name = Name;
                    groupNVU.Unit = Unit;
                    groupNVU.DUnit = DUnit;
                    groupNVU.Value = Value;
                    groupNVU.FormulaUnit = FormulaUnit;
                    groupNVU.FormulaDUnit = FormulaDUnit;
                    groupNVU.SetShapeNoPopulate(Shape);
                    groupNVU.Parent = Parent;
                    groupNVU.NameObj = NameObj;

                    Collection productIds = Parent.ProductIDs;
                    if (productIds.Count > 0)
                    {
                        int position = 1;
                        int skippedCount = 0;
                        string joined = "";
                        // Each product id is solved separately, and only the active product when
                        // there is one. Results are joined with ExcelArgSep, and skipped products
                        // add no text. For example, with P1, P2 and P3 where P2 skips, the output
                        // is r1, then the separator, then r3.
                        foreach (object productId in productIds)
                        {
                            if (model.ActiveProduct == null || QUAVEZAText.LikeStr_bln(SystemExtensions.ToStr(productId), SystemExtensions.ToStr(model.ActiveProduct["id"]), false))
                            {
                                groupNVU.Skipped = false;
                                groupNVU.Calculated = false;
                                groupNVU.RenderedEquationForExcel = "";
                                groupNVU.Calculate(ToExcel, SheetName, true, SystemExtensions.ToStr(productId));
                                if (!groupNVU.Skipped)
                                {
                                    // position minus skippedCount is the 1-based count of results
                                    // added so far, so the separator goes before every result
                                    // except the first.
                                    if (position - skippedCount > 1)
                                        joined += model.ExcelArgSep;
                                    joined += groupNVU.RenderedEquationForExcel;
                                }
                                else
                                {
                                    skippedCount++;
                                }
                            }
                            else
                            {
                                skippedCount++;
                            }
                            position++;
                        }

                        // When every product skipped, the group's skipapply text decides: "skip"
                        // skips the whole equation, and anything else is appended as literal text.
                        if (skippedCount < productIds.Count)
                        {
                            equation += joined;
                        }
                        else
                        {
                            if (QUAVEZAText.LikeStr_bln(SystemExtensions.ToStr(term["skipapply"]), "skip", false))
                                return EquationOutcome.Skip;
                            equation += SystemExtensions.ToStr(term["skipapply"]);
                        }
                    }
                    else
                    {
                        // A tag with no product ids solves the copy once. A skipped copy skips the
                        // whole equation.
                        groupNVU.Calculate(ToExcel, SheetName, IgnoreUncalculatedPrec, "");
                        if (groupNVU.Skipped)
                            return EquationOutcome.Skip;
                        equation += groupNVU.RenderedEquationForExcel;
                    }
                }
                else
                {
                    string text = SystemExtensions.ToStr(term["STRING"]);
                    // On a txt variable a lone "&" term is dropped, and RSUM( is written as SUM(
                    // for evaluation.
                    if (QUAVEZAText.LikeStr_bln(Unit, "txt", false) && SystemExtensions.LCase(text) == "&")
                        text = "";
                    if (SystemExtensions.InStr(text, "RSUM(", 1, StringComparison.CurrentCultureIgnoreCase) > 0)
                        text = SystemExtensions.ReplaceStr(text, "RSUM(", "SUM(", 1, -1, StringComparison.CurrentCulture);

                    if (!NameObj.SystemNameFlagSet)
                        NameObj.SetSystemNameFlag();
                    // System names inside the text are replaced by their numeric value from
                    // GetSystemVarVal_dbl. Only the four arrow and pipe counts give a nonzero
                    // number.
                    if (NameObj.EqnHasSystemName)
                    {
                        for (int index = 1; index <= eVSMCalc.SystemNames().Count; index++)
                        {
                            string systemName = SystemExtensions.ToStr(eVSMCalc.SystemNames()[index]);
                            if (SystemExtensions.InStr(text, systemName, 1, StringComparison.CurrentCultureIgnoreCase) != 0)
                                text = SystemExtensions.ReplaceStr(text, systemName, SystemExtensions.ToStr(GetSystemVarVal_dbl(systemName)), 1, -1, StringComparison.CurrentCulture);
                        }
                    }

                    // Older Excel versions turn every comma in literal text into the model's
                    // argument separator.
                    if (model.ExcelVersNum > XLIntChangeVers)
                        equation += text;
                    else
                        equation += SystemExtensions.ReplaceStr(text, ",", model.ExcelArgSep, 1, -1, StringComparison.CurrentCulture);
                }
            }

            return EquationOutcome.Complete;
        }

        /// <summary>
        /// Stores a fallback result for a skipped equation and marks it calculated and skipped.
        /// With an active product, the product's list value or list default is used. termValue only
        /// survives when the distribution is not a multi-list.
        /// </summary>
        private void ApplySkippedValue(bool ToExcel, double termValue, ref bool usedDefault)
        {
            var model = Parent.Parent;
            Calculated = true;
            Skipped = true;

            bool isNumeric = false;
            if (eVSMCalc.IsNumericUS_bln(Value, ref isNumeric))
            {
                double skippedValue;
                if (model.ActiveProduct == null)
                {
                    skippedValue = eVSMCalc.UserStrValue(Value);
                }
                else
                {
                    object productValue = termValue;
                    bool found = false;
                    string parsedUnit = string.Empty;
                    string parsedDUnit = string.Empty;
                    GetValueForProduct(SystemExtensions.ToStr(model.ActiveProduct["id"]), ref productValue, ref found, true, string.Empty, ref parsedUnit, ref parsedDUnit, true, ref usedDefault);
                    skippedValue = SystemExtensions.ToDbl(productValue);
                }

                // Excel output uses the name's Excel units. Plain evaluation uses the name's
                // default units. When no default is set yet, the Excel unit choice is made first
                // and then copied into the defaults, so later calls reuse it.
                string targetUnit;
                string targetDUnit;
                if (ToExcel)
                {
                    targetUnit = NameObj.ExcelUnit;
                    targetDUnit = NameObj.ExcelDUnit;
                }
                else
                {
                    if (NameObj.DefaultUnit == "")
                    {
                        NameObj.SelectExcelUnitToUse();
                        NameObj.DefaultUnit = NameObj.ExcelUnit;
                        NameObj.DefaultDUnit = NameObj.ExcelDUnit;
                    }
                    targetUnit = NameObj.DefaultUnit;
                    targetDUnit = NameObj.DefaultDUnit;
                }

                // Conversion is skipped when Unit already matches the target unit. An unconnected
                // pair adds a critical warning and leaves RenderedEquationForExcel unset.
                if (!SystemExtensions.LikeInsensitive(Unit, targetUnit))
                {
                    if (!model.UnitsGraph.AreUnitsConnected_bln(Unit, targetUnit))
                    {
                        AddCriticalWarning("Units converter required for " + Unit + " to " + targetUnit + "\r" + DisplayName(), "Calculate", ShapeDisp_shp());
                        return;
                    }
                    model.UnitsGraph.ConvertUnit(ref skippedValue, Unit, targetUnit, null, "");
                }
                if (!SystemExtensions.LikeInsensitive(DUnit, targetDUnit))
                {
                    if (!model.UnitsGraph.AreUnitsConnected_bln(DUnit, targetDUnit))
                    {
                        AddCriticalWarning("Units converter required for " + DUnit + " to " + targetDUnit + "\r" + DisplayName(), "Calculate", ShapeDisp_shp());
                        return;
                    }
                    model.UnitsGraph.ConvertDUnit(ref skippedValue, DUnit, targetDUnit, false, null, "");
                }

                // Only numeric values that converted without a problem reach this rendering step.
                RenderedEquationForExcel = model.ExcelVersNum > XLIntChangeVers ? QUAVEZAText.CStrSS(skippedValue) : SystemExtensions.ToStr(skippedValue);
            }
            else if (model.ActiveProduct == null)
            {
                // Non-numeric Value text is rendered as it stands, or replaced by the product's
                // list text when a product is active.
                RenderedEquationForExcel = Value;
            }
            else
            {
                object productValue = termValue;
                bool found = false;
                string parsedUnit = string.Empty;
                string parsedDUnit = string.Empty;
                GetValueForProduct(SystemExtensions.ToStr(model.ActiveProduct["id"]), ref productValue, ref found, true, string.Empty, ref parsedUnit, ref parsedDUnit, true, ref usedDefault);
                RenderedEquationForExcel = SystemExtensions.ToStr(productValue);
            }

            // A trace shape on a skipped variable with no equation shows a warning. If the
            // variable has an equation, only a debug line is printed.
            if (TraceShp != null)
            {
                if (NameObj.Equation == null)
                {
                    QUAVEZAError.ShowWarning("Data shape has an equation trace attached to it, but the data shape does not have an equation.  Delete the trace shape, or set a managed equation for the data shape", ShapeDisp_shp(), null, "", null);
                    return;
                }
                MOD_Test.DebugO.Printe("trace on " + Parent.TagText + "." + Name);
            }
        }

        /// <summary>
        /// Reads validation properties named tellaNorValidation_01, _02 and so on from the display
        /// shape, and stops at the first empty one, so the numbering must have no gaps. Only values
        /// containing braces are parsed as rules; others are passed over without ending the scan.
        /// </summary>
        public bool Validate_bln()
        {
            bool valid = true;
            // Rules are looked up under this variable's name in the QuickMaster display info.
            // Without a QuickMaster or without an entry, the result is true.
            if (QuickMaster != null && QUAVEZACollections.ItemExist_bln(QuickMaster.VariableDisplayInfo, Name))
            {
                var displayShape = (eShape)QuickMaster.VariableDisplayInfo[Name];
                int index = 0;
                while (true)
                {
                    index++;
                    string validation = "";
                    bool found = false;
                    // The index is formatted with two digits, so the property names read "_01",
                    // "_02" and so on.
                    QuickMaster.GetPropertyValue(displayShape, "tellaNorValidation_" + Utils.Format(index, "00"), ref validation, ref found);
                    if (validation == "")
                        break;
                    if (SystemExtensions.LikeInsensitive(validation, "*{*}*"))
                    {
                        var rule = new Collection();
                        eVSMNVUHideShow.ParseJSONtoString(validation, rule, true);
                        valid = valid && ValidateAgainstCol_bln(rule);
                        if (!Bill.g_bRunOK)
                            return false;
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Checks one parsed rule against this variable's value, or against each product's value
        /// for a multi-product variable. Keys read are ValidationName, ValidationValue,
        /// ValidationTol, ValidationUnit and the optional ValidationCritical, which defaults to
        /// true. ValidationUnit is split into a unit and a dunit, and each value is converted into
        /// them before comparing.
        /// </summary>
        private bool ValidateAgainstCol_bln(Collection ValCol)
        {
            bool result = false;
            string validationName = SystemExtensions.ToStr(ValCol["ValidationName"]);
            string validationValue = SystemExtensions.ToStr(ValCol["ValidationValue"]);
            string validationTol = SystemExtensions.ToStr(ValCol["ValidationTol"]);
            string validationUnit = SystemExtensions.ToStr(ValCol["ValidationUnit"]);
            bool critical = true;
            if (QUAVEZACollections.ItemExist_bln(ValCol, "ValidationCritical"))
                critical = SystemExtensions.ToBool(ValCol["ValidationCritical"]);

            string unit = "";
            string dunit = "";
            eVSMUnitFractions.BreakExcelUnit(ref unit, ref dunit, validationUnit);

            var values = new Collection();
            if (IsMultiProductCalc_bln(true))
            {
                foreach (object productId in Parent.ProductIDs)
                {
                    object productValue = 0d;
                    bool found = false;
                    string parsedUnit = string.Empty;
                    string parsedDUnit = string.Empty;
                    bool productDefault = false;
                    // Products without a list entry contribute their list default, because
                    // ReturnDefaultIfNotFound is true.
                    GetValueForProduct(SystemExtensions.ToStr(productId), ref productValue, ref found, true, string.Empty, ref parsedUnit, ref parsedDUnit, true, ref productDefault);
                    values.Add(SystemExtensions.ToDbl(productValue));
                }
            }
            else
            {
                values.Add(eVSMCalc.UserStrValue(SystemExtensions.ToStr(CalculatedValue)));
            }

            foreach (object item in values)
            {
                double value = SystemExtensions.ToDbl(item);
                Parent.Parent.UnitsGraph.ConvertUnit(ref value, Unit, unit, null, "");
                Parent.Parent.UnitsGraph.ConvertDUnit(ref value, DUnit, dunit, false, null, "");
                // A percent unit with dunit "none" is compared on a 0 to 100 scale, unless the
                // model carries a "sheetname" property.
                if (SystemExtensions.LCase(unit) == "%" && SystemExtensions.LikeInsensitive(dunit, "none")
                    && !QUAVEZACollections.ItemExist_bln(Parent.Parent.Properties, "sheetname"))
                    value *= 100d;

                // The comparison is written as text: value 42 with ValidationValue ">=40" gives
                // "42>=40". The tolerance is a percentage, so "5" becomes 0.05.
                if (!QUAVEZAText.EvaluateComparison_bln(SystemExtensions.ToStr(value) + validationValue, eVSMCalc.UserStrValue(validationTol) / 100d))
                {
                    // |mastername| and |varname| in the name are replaced, ignoring case, before
                    // the message is built.
                    validationName = SystemExtensions.ReplaceStr(validationName, "|mastername|", QuickMaster.Name, 1, -1, StringComparison.CurrentCultureIgnoreCase);
                    validationName = SystemExtensions.ReplaceStr(validationName, "|varname|", Name, 1, -1, StringComparison.CurrentCultureIgnoreCase);
                    string message = validationName + ": " + SystemExtensions.ToStr(value) + validationValue + " (tol:" + validationTol + ")";
                    // Critical failures go to the critical warning list and set the result to
                    // false. Non-critical ones only add a warning, so the result follows the last
                    // value that changed it.
                    if (critical)
                    {
                        Parent.Parent.CurrSynchCriticalWarnings.Add(QUAVEZAError.NewWarningObj_wrn(message, 0, "Failed Validation", "ValidateAgainstCol_bln", ShapeDisp_shp(), "", null));
                        result = false;
                    }
                    else
                    {
                        Parent.Parent.CurrSynchNonCriticalWarnings.Add(QUAVEZAError.NewWarningObj_wrn(message, 0, "Failed Validation", "ValidateAgainstCol_bln", ShapeDisp_shp(), "", null));
                    }
                }
                else
                {
                    result = true;
                }
            }

            // No values to check counts as a pass.
            if (values.Count == 0)
                result = true;
            return result;
        }

        /// <summary>
        /// Writes this variable into ColObj as keyed entries, for use as JSON. UseCalcValues picks
        /// the solved number plus the final equation over the raw text. A "Txt" unit, matched
        /// exactly, keeps Value. It returns false on every path.
        /// </summary>
        public bool MakeJSONCol(Collection ColObj, bool UseCalcValues = false)
        {
            eVSMNVUHideShow.AddKeyedProperty(ColObj, Name, "name", true, false);
            if (!UseCalcValues)
            {
                eVSMNVUHideShow.AddKeyedProperty(ColObj, Value, "value", true, false);
            }
            else
            {
                if (Unit != "Txt")
                    eVSMNVUHideShow.AddKeyedProperty(ColObj, SystemExtensions.ToStr(CalculatedValue), "value", true, false);
                else
                    eVSMNVUHideShow.AddKeyedProperty(ColObj, Value, "value", true, false);

                if (QUAVEZACollections.ItemExist_bln(Properties, "final-equation"))
                {
                    eVSMNVUHideShow.AddKeyedProperty(ColObj, Properties["final-equation"], "equation", true, false);
                    eVSMNVUHideShow.AddKeyedProperty(ColObj, Properties["eqn-unit"], "equation-unit", true, false);
                }
            }

            eVSMNVUHideShow.AddKeyedProperty(ColObj, Unit, "unit", true, false);
            eVSMNVUHideShow.AddKeyedProperty(ColObj, DUnit, "dunit", true, false);
            eVSMNVUHideShow.AddKeyedProperty(ColObj, AutoCalculated, "auto-calculated", true, false);
            if (CalculationErrorLongDesc != "")
                eVSMNVUHideShow.AddKeyedProperty(ColObj, CalculationErrorLongDesc, "calculation-error", true, false);
            eVSMNVUHideShow.AddKeyedProperty(ColObj, SystemExtensions.ToStr(IsHidden), "is-hidden", true, false);

            // The data-sources and data-targets lists each start with an empty member keyed "keys"
            // ahead of their real entries.
            eVSMNVUHideShow.AddKeyedProperty(ColObj, new Collection(), "data-sources", true, false);
            ((dynamic)ColObj["data-sources"]).Add(new Collection(), "keys");
            eVSMNVUHideShow.AddKeyedProperty(ColObj, new Collection(), "product-values", true, false);
            eVSMNVUHideShow.AddKeyedProperty(ColObj, "", "multi-product-default", true, false);

            // The model's ProductData must contain "products". Per-product entries are written
            // only for multi-product variables and only for products passing through this tag's
            // center.
            var products = (Collection)Parent.Parent.ProductData["products"];
            if (products.Count > 0 && IsMultiProductCalc_bln(true))
            {
                eVSMNVUHideShow.AddKeyedProperty(ColObj, Distribution.ListVaryDefault, "multi-product-default", true, false);
                foreach (Collection product in products)
                {
                    string productId = SystemExtensions.ToStr(product["id"]);
                    if (!Parent.DoesProductGoThroughCenter_bln(productId))
                        continue;

                    var entry = new Collection();
                    eVSMNVUHideShow.AddKeyedProperty(entry, "mp-val", "nodetype", true, false);
                    eVSMNVUHideShow.AddKeyedProperty(entry, product["id"], "id", true, false);
                    eVSMNVUHideShow.AddKeyedProperty(entry, product["id"], "product", true, false);

                    object productValue = "";
                    bool found = false;
                    string parsedUnit = string.Empty;
                    string parsedDUnit = string.Empty;
                    bool productDefault = false;
                    GetValueForProduct(productId, ref productValue, ref found, true, string.Empty, ref parsedUnit, ref parsedDUnit, true, ref productDefault);
                    // A product that fell back to the default is written with the literal value
                    // "default" rather than the number.
                    if (productDefault)
                        eVSMNVUHideShow.AddKeyedProperty(entry, "default", "value", true, false);
                    else
                        eVSMNVUHideShow.AddKeyedProperty(entry, Convert.ToString(productValue), "value", true, false);
                    eVSMNVUHideShow.AddKeyedProperty((Collection)ColObj["product-values"], entry, productId, true, false);
                }
            }

            foreach (object source in DataSources)
            {
                string sourceName = SystemExtensions.ToStr(source);
                // Sources are listed by name and keyed by themselves. A source equal to this
                // variable's own name or ID is left out.
                if (!SystemExtensions.LikeInsensitive(sourceName, Name) && !SystemExtensions.LikeInsensitive(sourceName, ID(false)))
                    eVSMNVUHideShow.AddKeyedProperty((Collection)ColObj["data-sources"], sourceName, sourceName, true, false);
            }

            eVSMNVUHideShow.AddKeyedProperty(ColObj, new Collection(), "data-targets", true, false);
            ((dynamic)ColObj["data-targets"]).Add(new Collection(), "keys");
            foreach (Collection target in DataTargets)
            {
                // Each target is written as "aggregate(id,pathbased)", for example "SUM(3,True)".
                string targetText = SystemExtensions.ToStr(target["targetaggregatefunc"]) + "(" + SystemExtensions.ToStr(target["id"]) + "," + SystemExtensions.ToStr(target["pathbased"]) + ")";
                ((dynamic)ColObj["data-targets"]).Add(targetText);
            }
            return false;
        }

        public bool IsVirtualNVU_bln()
        {
            return true;
        }

        /// <summary>
        /// Fills RenderedEquation and the Precedents and Dependents links from either data-target
        /// sources or parsed equation terms. It returns false on every path and reports a
        /// source-target equation through IsSourceTargetEqn. Both inputs null leaves everything
        /// untouched. New terms are appended, so RenderedEquation is expected to be empty
        /// beforehand.
        /// </summary>
        public bool ApplyEquation(Collection EqnCol, ref bool IsSourceTargetEqn)
        {
            if (DataTargetSourceNVUs == null && EqnCol == null)
                return false;

            // Source-target mode: each data target's ID picks a list of source variables from
            // DataTargetSourceNVUs.
            if (DataTargetSourceNVUs != null)
            {
                var sources = new Collection();
                foreach (Collection target in DataTargets)
                {
                    var targetNVUs = (Collection)DataTargetSourceNVUs[SystemExtensions.ToInt(target["ID"])];
                    bool pathBased = SystemExtensions.ToBool(target["PathBased"]);
                    foreach (clseNVU source in targetNVUs)
                    {
                        // When this variable's shape is the parent's row shape and it has no unit
                        // yet, it adopts each source's units in turn. The name's unit log and
                        // default units are reset to match.
                        if (object.Equals(Shape, Parent.IsARowShp) && Unit == "")
                        {
                            Unit = source.Unit;
                            DUnit = source.DUnit;
                            NameObj.UnitsInUse = new Collection();
                            NameObj.LogUnitUse(Unit, false);
                            NameObj.LogUnitUse(DUnit, false);
                            NameObj.DefaultUnit = Unit;
                            NameObj.DefaultDUnit = DUnit;
                            NameObj.SelectExcelUnitToUse();
                        }

                        bool onPath = false;
                        foreach (object pathFilter in PathFilters)
                        {
                            if (source.IsOnPath_bln(SystemExtensions.ToStr(pathFilter), true))
                            {
                                onPath = true;
                                break;
                            }
                        }
                        foreach (object path in Parent.Paths)
                        {
                            if (source.IsOnPath_bln(SystemExtensions.ToStr(path), true))
                            {
                                onPath = true;
                                break;
                            }
                        }

                        // A source is kept when it is on one of this variable's path filters or
                        // the parent's paths, or when the target is not path-based, or when
                        // neither filters nor paths exist. Sources are keyed by ID(true), so a
                        // source reached through two targets is kept once.
                        if (onPath || !pathBased || PathFilters.Count == 0 && Parent.Paths.Count == 0)
                        {
                            if (!QUAVEZACollections.ItemExist_bln(sources, source.ID(true)))
                                sources.Add(source, source.ID(true));
                        }
                    }
                }

                // The single aggregate term uses the aggregate function of the first data target
                // for every source. Its unit is the name's Excel unit, which falls back to the
                // default unit when empty.
                var sourceTerm = new Collection();
                if (NameObj.ExcelUnit == "")
                {
                    NameObj.ExcelUnit = NameObj.DefaultUnit;
                    NameObj.ExcelDUnit = NameObj.DefaultDUnit;
                }
                eVSMNVUHideShow.AddKeyedProperty(sourceTerm, NameObj.ExcelUnit, "unit", true, false);
                eVSMNVUHideShow.AddKeyedProperty(sourceTerm, NameObj.ExcelDUnit, "dunit", true, false);
                eVSMNVUHideShow.AddKeyedProperty(sourceTerm, sources, "tags", true, false);
                eVSMNVUHideShow.AddKeyedProperty(sourceTerm, "TagSet", "type", true, false);
                eVSMNVUHideShow.AddKeyedProperty(sourceTerm, "HT", "functionname", true, false);
                eVSMNVUHideShow.AddKeyedProperty(sourceTerm, "No Variable", "varname", true, false);
                eVSMNVUHideShow.AddKeyedProperty(sourceTerm, ((Collection)DataTargets[1])["TargetAggregateFunc"], "RANGE FUNCTION", true, false);
                FormulaUnit = NameObj.ExcelUnit;
                FormulaDUnit = NameObj.ExcelDUnit;

                // No matching source leaves the variable as a plain input with AutoCalculated
                // false.
                if (sources.Count > 0)
                {
                    RenderedEquation.Add(sourceTerm);
                    AutoCalculated = true;
                    IsSourceTargetEqn = true;
                }
                else
                {
                    AutoCalculated = false;
                }
                return false;
            }

            AddTrace("Apply Eqn: " + SystemExtensions.ToStr(EqnCol.Count) + " term(s)");
            AddTrace("Eqn String: " + NameObj.EquationStr);

            var model = Parent.Parent;
            clseNVU matchedNVU = null;

            foreach (Collection eqnTerm in EqnCol)
            {
                // Terms other than functions, such as operators and literal text, are deep-copied
                // so that later edits to the rendered list cannot change the parsed equation.
                if (SystemExtensions.LCase(SystemExtensions.ToStr(eqnTerm["TYPE"])) != "function")
                {
                    var copiedTerm = new Collection();
                    eVSMNVUHideShow.CopyKeyedCollection(eqnTerm, copiedTerm, false, true, true, null);
                    RenderedEquation.Add(copiedTerm);
                    continue;
                }

                bool skipPathCheck = false;
                string variableName = "";
                clseName nameObj = null;
                string rangeFunction = "";
                string functionName = SystemExtensions.ToStr(eqnTerm["FUNCTION"]);
                var found = new Collection();
                string skipEqn = QUAVEZACollections.ItemExist_bln(eqnTerm, "SKIPEQN") ? SystemExtensions.ToStr(eqnTerm["SKIPEQN"]) : "";
                string defaultValue = QUAVEZACollections.ItemExist_bln(eqnTerm, "DEFAULT") ? SystemExtensions.ToStr(eqnTerm["DEFAULT"]) : "";
                var names = new Collection();

                if (QUAVEZACollections.ItemExist_bln(eqnTerm, "VARIABLE"))
                {
                    variableName = SystemExtensions.TrimB(SystemExtensions.ToStr(eqnTerm["VARIABLE"]));
                    // A name holding * or # is expanded with the semicolon-separated list in the
                    // WildCardRep property. Doubled or mixed markers collapse to one before every
                    // marker is replaced. For example, "Cost#" with "A;B" tries "CostA" and
                    // "CostB", and only names the model knows are kept.
                    if (SystemExtensions.LikeInsensitive(variableName, "*[*#]*") && QUAVEZACollections.ItemExist_bln(Properties, "WildCardRep"))
                    {
                        var replacements = new Collection();
                        QUAVEZAText.SplitToCol(SystemExtensions.ToStr(Properties["WildCardRep"]), ";", replacements, false, true);
                        foreach (object replacement in replacements)
                        {
                            string replacementText = SystemExtensions.ToStr(replacement);
                            variableName = SystemExtensions.ToStr(eqnTerm["VARIABLE"]);
                            variableName = SystemExtensions.ReplaceStr(variableName, "##", "#", 1, -1, StringComparison.CurrentCulture);
                            variableName = SystemExtensions.ReplaceStr(variableName, "**", "*", 1, -1, StringComparison.CurrentCulture);
                            variableName = SystemExtensions.ReplaceStr(variableName, "*#", "#", 1, -1, StringComparison.CurrentCulture);
                            variableName = SystemExtensions.ReplaceStr(variableName, "#*", "#", 1, -1, StringComparison.CurrentCulture);
                            variableName = SystemExtensions.ReplaceStr(variableName, "#", replacementText, 1, -1, StringComparison.CurrentCulture);
                            variableName = SystemExtensions.ReplaceStr(variableName, "*", replacementText, 1, -1, StringComparison.CurrentCulture);
                            if (QUAVEZACollections.ItemExist_bln(model.Names, variableName))
                            {
                                nameObj = (clseName)model.Names[variableName];
                                names.Add(nameObj);
                            }
                        }
                    }
                    // An expanded wildcard name has its names already, so the lookups below are
                    // for every other name.
                    else if (QUAVEZACollections.ItemExist_bln(model.Names, variableName))
                    {
                        nameObj = (clseName)model.Names[variableName];
                        names.Add(nameObj);
                    }
                    else if (SystemExtensions.LikeInsensitive(variableName, "*[*#]*"))
                    {
                        foreach (clseName candidate in model.Names)
                        {
                            if (SystemExtensions.LikeInsensitive(candidate.Name, variableName))
                            {
                                names.Add(candidate);
                                nameObj = candidate;
                            }
                        }
                    }
                    else
                    {
                        // An unknown plain name gets a temporary name object, so selectors can
                        // still search tags by that name.
                        nameObj = new clseName();
                        if (SystemExtensions.LikeInsensitive(variableName, "Pipe_B_ID"))
                            MOD_Test.DebugO.Assert(false);
                        nameObj.Name = variableName;
                        nameObj.NameProper = variableName;
                        names.Add(nameObj);
                    }
                }

                if (QUAVEZACollections.ItemExist_bln(eqnTerm, "RANGE FUNCTION"))
                    rangeFunction = SystemExtensions.ToStr(eqnTerm["RANGE FUNCTION"]);

                bool hasConversion = false;
                bool hasDConversion = false;
                double conversion = 0d;
                double dConversion = 0d;
                string termUnit = "";
                string termDUnit = "";
                if (QUAVEZACollections.ItemExist_bln(eqnTerm, "UNIT"))
                    termUnit = SystemExtensions.ToStr(eqnTerm["UNIT"]);
                if (QUAVEZACollections.ItemExist_bln(eqnTerm, "DUNIT"))
                    termDUnit = SystemExtensions.ToStr(eqnTerm["DUNIT"]);
                // A term dunit of "none" gives way to the variable's default dunit when the two
                // differ.
                if (nameObj != null && SystemExtensions.LCase(nameObj.DefaultDUnit) != SystemExtensions.LCase(termDUnit) && SystemExtensions.LikeInsensitive(termDUnit, "none"))
                {
                    termDUnit = nameObj.DefaultDUnit;
                    AddTrace("Variable " + nameObj.Name + " default D unit (" + nameObj.DefaultDUnit + ") now overriding term dunit (" + termDUnit);
                }

                // Each candidate name runs the term's selector, and matches collect in found keyed
                // by ID(false), so a variable reached twice is kept once.
                foreach (clseName listedName in names)
                {
                    nameObj = listedName;
                    switch (functionName.ToUpper())
                    {
                        // EXISTS and LOOKUP hand the term's SELECTOR to GetMatchesForSelector,
                        // which keys matches by guid instead. LOOKUP first swaps the name for the
                        // name stored as the Value of the same-named variable on this tag.
                        case "EXISTS":
                            GetMatchesForSelector(SystemExtensions.ToStr(eqnTerm["SELECTOR"]), eqnTerm, nameObj, found);
                            break;
                        case "LOOKUP":
                            if (QUAVEZACollections.ItemExist_bln(Parent.Data, nameObj.Name))
                            {
                                object lookedUpValue = ((dynamic)Parent.Data[nameObj.Name]).Value;
                                string lookedUpName = SystemExtensions.ToStr(lookedUpValue);
                                nameObj = (clseName)model.Names[lookedUpName];
                                GetMatchesForSelector(SystemExtensions.ToStr(eqnTerm["SELECTOR"]), eqnTerm, nameObj, found);
                            }
                            break;
                        case "ST":
                        case "SA":
                        case "SP":
                            if (QUAVEZACollections.ItemExist_bln(Parent.Data, nameObj.Name))
                            {
                                object item = Parent.Data[nameObj.Name];
                                object itemId = ((dynamic)item).ID();
                                QUAVEZACollections.AddItemToCollection(found, item, SystemExtensions.ToStr(itemId), false, false);
                            }
                            break;
                        // GC, GP, GS, UPTS, DPC, DPTS, DPS and UPS turn off the path check below.
                        // Their matches are kept whatever paths the variables are on.
                        case "GC":
                            skipPathCheck = true;
                            foreach (clseTag tag in Parent.GlueChildren)
                            {
                                if (QUAVEZACollections.ItemExist_bln(tag.Data, nameObj.Name))
                                {
                                    matchedNVU = (clseNVU)tag.Data[nameObj.Name];
                                    QUAVEZACollections.AddItemToCollection(found, matchedNVU, matchedNVU.ID(false), false, false);
                                }
                            }
                            break;
                        case "GP":
                            foreach (clseTag tag in Parent.GlueParents)
                            {
                                if (QUAVEZACollections.ItemExist_bln(tag.Data, nameObj.Name))
                                {
                                    matchedNVU = (clseNVU)tag.Data[nameObj.Name];
                                    QUAVEZACollections.AddItemToCollection(found, matchedNVU, matchedNVU.ID(false), false, false);
                                }
                            }
                            skipPathCheck = true;
                            break;
                        case "GS":
                            skipPathCheck = true;
                            break;
                        case "UV":
                        case "ATS":
                            foreach (clseNVU nvu in nameObj.NVUs)
                            {
                                matchedNVU = nvu;
                                QUAVEZACollections.AddItemToCollection(found, nvu, nvu.ID(false), false, false);
                            }
                            break;
                        case "NT":
                            {
                                // NT needs the named tag and the variable on it. Either missing
                                // adds a critical warning and ends ApplyEquation, so later terms
                                // are not applied.
                                string tagName = SystemExtensions.ToStr(eqnTerm["TAG"]);
                                if (!QUAVEZACollections.ItemExist_bln(model.Tags, tagName))
                                {
                                    AddCriticalWarning("Tag " + tagName + " not found for NT " + Name + " equation", "ApplyEquation", this);
                                    return false;
                                }
                                dynamic tag = model.Tags[tagName];
                                if (!QUAVEZACollections.ItemExist_bln((Collection)tag.Data, nameObj.Name))
                                {
                                    AddCriticalWarning("Variable " + nameObj.Name + " not found on Tag " + tagName + " for " + Name + " equation.", "ApplyEquation", this);
                                    return false;
                                }
                                matchedNVU = (clseNVU)tag.Data[nameObj.Name];
                                QUAVEZACollections.AddItemToCollection(found, matchedNVU, matchedNVU.ID(false), false, false);
                            }
                            break;
                        case "UTS":
                        case "UC":
                            CollectTagNVUs(Parent.UpstreamTags, nameObj.Name, found, ref matchedNVU, true, false);
                            break;
                        case "UPTS":
                            CollectTagNVUs(Parent.UpstreamPipeTags, nameObj.Name, found, ref matchedNVU, false, false);
                            skipPathCheck = true;
                            break;
                        case "UPC":
                            CollectTagNVUs(Parent.UpstreamPipeTags, nameObj.Name, found, ref matchedNVU, false, false);
                            break;
                        case "DTS":
                        case "DC":
                            CollectTagNVUs(Parent.DownstreamTags, nameObj.Name, found, ref matchedNVU, false, false);
                            break;
                        case "DPC":
                        case "DPTS":
                            CollectTagNVUs(Parent.DownstreamPipeTags, nameObj.Name, found, ref matchedNVU, true, false);
                            skipPathCheck = true;
                            break;
                        case "RTS":
                            {
                                // RTS reads a tag range such as "P3" to "P9": prefix "P", numbers
                                // 3 to 9. Only variables on tags matching "P*" whose number lies
                                // in that range are added.
                                string fromTag = SystemExtensions.ToStr(eqnTerm["FROM TAG"]);
                                string toTag = SystemExtensions.ToStr(eqnTerm["TO TAG"]);
                                string prefix = SystemExtensions.Left(fromTag, 1);
                                int minNumber = SystemExtensions.ToInt(SystemExtensions.ToVal(SystemExtensions.Right(fromTag, SystemExtensions.Len(fromTag) - 1)));
                                int maxNumber = SystemExtensions.ToInt(SystemExtensions.ToVal(SystemExtensions.Right(toTag, SystemExtensions.Len(toTag) - 1)));
                                foreach (clseNVU nvu in nameObj.NVUs)
                                {
                                    matchedNVU = nvu;
                                    if (nvu.IsOnTagPrefix_bln(prefix + "*", minNumber, maxNumber))
                                        QUAVEZACollections.AddItemToCollection(found, nvu, nvu.ID(false), false, false);
                                }
                            }
                            break;
                        case "LTS":
                            // LTS walks an explicit tag list. A missing tag adds a warning, and in
                            // single-warning mode it also ends ApplyEquation.
                            foreach (object tagItem in (Collection)eqnTerm["TAG COL"])
                            {
                                string tagName = QUAVEZAText.CStrSS(tagItem);
                                if (QUAVEZACollections.ItemExist_bln(model.Tags, tagName))
                                {
                                    dynamic tag = model.Tags[tagName];
                                    // A listed tag that does not carry the variable is passed over.
                                    if (!QUAVEZACollections.ItemExist_bln((Collection)tag.Data, nameObj.Name))
                                        continue;
                                    matchedNVU = (clseNVU)tag.Data[nameObj.Name];
                                    QUAVEZACollections.AddItemToCollection(found, matchedNVU, matchedNVU.ID(false), false, false);
                                }
                                else
                                {
                                    AddCriticalWarning("Tag " + SystemExtensions.ToStr(tagItem) + " in tag list not found for " + Name + " LTS formula", "ApplyEquation", this);
                                    if (model.SingleWarningMode)
                                        return false;
                                }
                            }
                            break;
                        case "UAS":
                            CollectTagNVUs(Parent.UpstreamArrowRows, nameObj.Name, found, ref matchedNVU, false, false);
                            break;
                        case "DAS":
                            CollectTagNVUs(Parent.DownstreamArrowRows, nameObj.Name, found, ref matchedNVU, false, false);
                            break;
                        case "DPS":
                            skipPathCheck = true;
                            CollectTagNVUs(Parent.DownstreamPipeRows, nameObj.Name, found, ref matchedNVU, false, false);
                            break;
                        case "UPS":
                            skipPathCheck = true;
                            CollectTagNVUs(Parent.UpstreamPipeRows, nameObj.Name, found, ref matchedNVU, false, false);
                            break;
                        case "CONV":
                            if (!GetTermConversions(eqnTerm, ref conversion, ref hasConversion, ref dConversion, ref hasDConversion))
                                return false;
                            break;
                    }
                }

                // A CONV term with no variable names still computes its factors, because the loop
                // above never ran for it.
                if (names.Count == 0 && SystemExtensions.LikeInsensitive(functionName, "CONV"))
                {
                    if (!GetTermConversions(eqnTerm, ref conversion, ref hasConversion, ref dConversion, ref hasDConversion))
                        return false;
                }

                AddTrace("  Term Variable:" + variableName);
                AddTrace("    Term Selector:" + SystemExtensions.ToStr(eqnTerm["FUNCTION"]));
                AddTrace("    Total Term Data:" + QUAVEZAText.CStrSS(found.Count) + " (pre-Path Check)");
                string termData = "";
                foreach (clseNVU nvu in found)
                    termData = termData + (termData != "" ? "," : "") + nvu.Parent.TagText + "." + nvu.Name;
                AddTrace("    Term Data:" + termData);

                // Unless the selector turned it off, matches are filtered by path whenever this
                // variable or its tag has path settings.
                if (!skipPathCheck)
                {
                    if (PathFilters.Count > 0 || Parent.Paths.Count > 0)
                        RemoveNVUsOffPath(found);
                }
                else
                {
                    AddTrace("    Skipping paths check because of " + functionName + " function");
                }

                if (TagFilters.Count > 0)
                {
                    // Tag filters are prefix patterns. The loop runs from the last match down, so
                    // removing a match does not shift the matches still to be checked.
                    for (int index = found.Count; index >= 1; index--)
                    {
                        var nvu = (clseNVU)found[index];
                        bool matchesFilter = false;
                        string filterList = "";
                        foreach (object tagFilter in TagFilters)
                        {
                            if (nvu.IsOnTagPrefix_bln(QUAVEZAText.CStrSS(tagFilter), -1, -1))
                            {
                                matchesFilter = true;
                                break;
                            }
                            filterList = filterList + (filterList == "" ? "" : ",") + SystemExtensions.ToStr(tagFilter);
                        }
                        if (!matchesFilter)
                        {
                            AddTrace("Removing " + nvu.Parent.TagText + "." + nvu.Name + ", reason:Not On Tag Filter(s):" + filterList);
                            found.Remove(index);
                        }
                    }
                }

                // UV keeps only the last match. All matches are kept when the preceding literal
                // term ends in an aggregating form, "SUM(", "CONCATENATE(" or a trailing "&". For
                // example, "SUM(" followed by UV Cost keeps every Cost.
                if (found.Count > 1 && SystemExtensions.LikeInsensitive(functionName, "UV"))
                {
                    bool keepAll = false;
                    if (RenderedEquation.Count > 0)
                    {
                        var lastTerm = (Collection)RenderedEquation[RenderedEquation.Count];
                        if (SystemExtensions.LikeInsensitive(SystemExtensions.ToStr(lastTerm["TYPE"]), "OTHER"))
                        {
                            string previous = SystemExtensions.ToStr(lastTerm["STRING"]);
                            if (SystemExtensions.LikeInsensitive(previous, "*SUM(*") || SystemExtensions.LikeInsensitive(previous, "*CONCATENATE(*") || SystemExtensions.LikeInsensitive(previous, "*&"))
                                keepAll = true;
                        }
                    }
                    if (!keepAll)
                    {
                        while (found.Count > 1)
                            found.Remove(1);
                    }
                }

                var rendered = new Collection();
                rendered.Add(new Collection(), "keys");
                // SKIPEQN is recorded only for terms that found nothing. DEFAULT is recorded only
                // when that rule is "apply", and BuildEquation reads both when the term text comes
                // out empty.
                if (found.Count == 0 && !SystemExtensions.LikeInsensitive(functionName, "CONV"))
                {
                    eVSMNVUHideShow.AddKeyedProperty(rendered, skipEqn, "SKIPEQN", true, true);
                    if (SystemExtensions.LCase(skipEqn) == "apply")
                        eVSMNVUHideShow.AddKeyedProperty(rendered, defaultValue, "DEFAULT", true, true);
                }
                if (QUAVEZACollections.ItemExist_bln(eqnTerm, "product-member"))
                    eVSMNVUHideShow.AddKeyedProperty(rendered, eqnTerm["product-member"], "product-member", true, false);
                if (QUAVEZACollections.ItemExist_bln(eqnTerm, "MPFUNC"))
                    eVSMNVUHideShow.AddKeyedProperty(rendered, eqnTerm["MPFUNC"], "MPFUNC", true, false);
                else
                    eVSMNVUHideShow.AddKeyedProperty(rendered, "NONE", "MPFUNC", true, false);
                if (hasConversion)
                    eVSMNVUHideShow.AddKeyedProperty(rendered, conversion, "conversion", true, true);
                if (hasDConversion)
                    eVSMNVUHideShow.AddKeyedProperty(rendered, dConversion, "dconversion", true, true);
                if (termUnit != "")
                    eVSMNVUHideShow.AddKeyedProperty(rendered, termUnit, "unit", true, true);
                if (termDUnit != "")
                    eVSMNVUHideShow.AddKeyedProperty(rendered, termDUnit, "dunit", true, true);
                eVSMNVUHideShow.AddKeyedProperty(rendered, found, "tags", true, true);
                eVSMNVUHideShow.AddKeyedProperty(rendered, "TagSet", "type", true, true);
                eVSMNVUHideShow.AddKeyedProperty(rendered, functionName, "functionname", true, true);
                eVSMNVUHideShow.AddKeyedProperty(rendered, variableName, "varname", true, true);
                if (rangeFunction != "")
                    eVSMNVUHideShow.AddKeyedProperty(rendered, rangeFunction, "RANGE FUNCTION", true, true);
                RenderedEquation.Add(rendered);

                // Every match becomes a precedent, and this variable becomes its dependent. Both
                // links are keyed by guid, so repeated matches add nothing.
                foreach (clseNVU nvu in found)
                {
                    if (!QUAVEZACollections.ItemExist_bln(Precedents, nvu.guid))
                        Precedents.Add(nvu, nvu.guid);
                    if (!QUAVEZACollections.ItemExist_bln(nvu.Dependents, guid))
                        nvu.Dependents.Add(this, guid);
                }
            }

            // With a name object, auto-calculation follows whether the name has an equation.
            // Without one, it counts as calculated.
            AutoCalculated = NameObj != null ? NameObj.Equation != null : true;
            AddTrace("Applied Eqn");
            return false;
        }

        /// <summary>
        /// Removes matches that are not on a matching path, in two phases. First a match counts as
        /// on-path through this variable's path filters, or through the parent's paths only when
        /// there are no filters. If that would remove every match, each one is checked again
        /// against filters and paths together. Otherwise exactly the marked ones go.
        /// </summary>
        private void RemoveNVUsOffPath(Collection found)
        {
            var offPath = new Collection();
            string filterList = "";

            for (int index = found.Count; index >= 1; index--)
            {
                var nvu = (clseNVU)found[index];
                bool onPath = false;
                filterList = "";
                foreach (object pathFilter in PathFilters)
                {
                    if (nvu.IsOnPath_bln(QUAVEZAText.CStrSS(pathFilter), true))
                    {
                        onPath = true;
                        break;
                    }
                    filterList = filterList + (filterList != "" ? "," : "") + QUAVEZAText.CStrSS(pathFilter);
                }
                if (!onPath && PathFilters.Count == 0)
                {
                    foreach (object path in Parent.Paths)
                    {
                        if (nvu.IsOnPath_bln(QUAVEZAText.CStrSS(path), true))
                        {
                            onPath = true;
                            break;
                        }
                    }
                }
                if (!onPath)
                {
                    // Indexes are stored while walking from the last match down, so the removal
                    // loop below takes the highest index first. For example, off-path matches 4
                    // and 2 out of 4 are removed as 4 then 2, and index 2 stays valid.
                    offPath.Add(index, QUAVEZAText.CStrSS(index));
                    AddTrace(nvu.Parent.TagText + "." + nvu.Name + " is not on a matching path (ignored All paths). May still be a candidate.");
                }
            }

            if (found.Count == offPath.Count)
            {
                for (int index = found.Count; index >= 1; index--)
                {
                    var nvu = (clseNVU)found[index];
                    bool onPath = false;
                    filterList = "";
                    foreach (object pathFilter in PathFilters)
                    {
                        if (nvu.IsOnPath_bln(QUAVEZAText.CStrSS(pathFilter), true))
                        {
                            onPath = true;
                            break;
                        }
                        filterList = filterList + (filterList != "" ? "," : "") + QUAVEZAText.CStrSS(pathFilter);
                    }
                    if (!onPath)
                    {
                        foreach (object path in Parent.Paths)
                        {
                            if (nvu.IsOnPath_bln(QUAVEZAText.CStrSS(path), true))
                            {
                                onPath = true;
                                break;
                            }
                            filterList = filterList + (filterList != "" ? "," : "") + QUAVEZAText.CStrSS(path);
                        }
                    }
                    if (!onPath)
                    {
                        AddTrace("Removing " + nvu.Parent.TagText + "." + nvu.Name + " reason: Not on Path Filter(s):" + filterList);
                        found.Remove(index);
                    }
                }
            }
            else
            {
                for (int index = 1; index <= offPath.Count; index++)
                {
                    int foundIndex = SystemExtensions.ToInt(offPath[index]);
                    var nvu = (clseNVU)found[foundIndex];
                    AddTrace("Removing " + nvu.Parent.TagText + "." + nvu.Name + " reason: Not on Path Filter(s):" + filterList);
                    found.Remove(foundIndex);
                }
            }
        }

        /// <summary>
        /// Looks up the variable by name on each tag and adds every hit. plainAdd uses an unkeyed
        /// Add, so duplicates stay. Otherwise a hit is keyed by guid or by ID(false), and a
        /// repeated key is not added again.
        /// </summary>
        private static void CollectTagNVUs(Collection tags, string variableName, Collection foundNVUs, ref clseNVU match, bool plainAdd, bool keyByGuid)
        {
            foreach (clseTag tag in tags)
            {
                tag.GetNVUByName(variableName, ref match);
                if (match == null)
                    continue;
                if (plainAdd)
                    foundNVUs.Add(match);
                else
                    QUAVEZACollections.AddItemToCollection(foundNVUs, match, keyByGuid ? match.guid : match.ID(false), false, false);
            }
        }

        /// <summary>
        /// Finds the factors that turn FROM UNIT and FROM DUNIT into TO UNIT and TO DUNIT. Matching
        /// names need no factor and leave the flags untouched. A differing unit pair fails with a
        /// critical warning when a unit is unknown or no conversion exists. A differing dunit pair
        /// only fails when a unit is unknown.
        /// </summary>
        private bool GetTermConversions(Collection termObj, ref double conversion, ref bool hasConversion, ref double dConversion, ref bool hasDConversion)
        {
            var units = Parent.Parent.UnitsGraph;
            string fromUnit = SystemExtensions.ToStr(termObj["FROM UNIT"]);
            string fromDUnit = SystemExtensions.ToStr(termObj["FROM DUNIT"]);
            string toUnit = SystemExtensions.ToStr(termObj["TO UNIT"]);
            string toDUnit = SystemExtensions.ToStr(termObj["TO DUNIT"]);

            if (!SystemExtensions.LikeInsensitive(toUnit, fromUnit))
            {
                hasConversion = false;
                if ((!units.UnitExists_bln(fromUnit) && !SystemExtensions.LikeInsensitive(fromUnit, toUnit)) || !units.UnitExists_bln(toUnit))
                {
                    AddCriticalWarning("Missing unit converter for " + fromUnit + " to " + toUnit, "ApplyEquation", this);
                    return false;
                }
                units.GetUnitConversion(fromUnit, toUnit, ref conversion, ref hasConversion, null, "", false);
                if (!hasConversion)
                {
                    AddCriticalWarning("Conversion needed between " + fromUnit + " and " + toUnit, "ApplyEquation", this);
                    return false;
                }
            }

            if (!SystemExtensions.LikeInsensitive(fromDUnit, toDUnit))
            {
                if ((!units.UnitExists_bln(fromDUnit) && !SystemExtensions.LikeInsensitive(fromDUnit, toDUnit)) || !units.UnitExists_bln(toDUnit))
                {
                    AddCriticalWarning("Missing unit converter for " + fromDUnit + " to " + toDUnit, "ApplyEquation", this);
                    return false;
                }
                hasDConversion = false;
                units.GetUnitConversion(fromDUnit, toDUnit, ref dConversion, ref hasDConversion, null, "", false);
            }
            return true;
        }

        /// <summary>
        /// Builds "Tag.Name", or just the name when there is no parent. The page name is put
        /// directly in front only when requested and a page exists, so page "Main" gives
        /// "MainP1.Cost".
        /// </summary>
        public string ID(bool IncludeParPageName = false)
        {
            if (Parent == null)
                return Name;
            if (Parent.Parent.Page == null)
                return Parent.TagText + "." + Name;

            string pageName = "";
            if (IncludeParPageName)
            {
                object name = ((dynamic)Parent.Parent.Page).Name;
                pageName = SystemExtensions.ToStr(name);
            }
            return pageName + Parent.TagText + "." + Name;
        }

        /// <summary>
        /// Applies an Excel-style aggregate to a comma-separated list, evaluating each item with
        /// the math parser first. Function names are matched in upper case exactly, so "Sum" hits
        /// the default branch and leaves the result at 0. An empty list returns 0.
        /// </summary>
        public double EvaluateRangeFunction_dbl(string RngFunction, string Vals)
        {
            var values = new Collection();
            QUAVEZAText.SplitToCol(Vals, ",", values, false, true);

            double result = 0d;
            bool hasResult = false;
            double count = 0d;
            double total = 0d;
            int pairOffset = 0;
            // SUMPRODUCT pairs the first half of the list with the second half. For "2,3,4,5" the
            // offset is 2, giving 2*4 + 3*5 = 23. Items past the midpoint find no partner and add
            // nothing.
            if (SystemExtensions.LikeInsensitive(RngFunction, "sumproduct"))
            {
                pairOffset = SystemExtensions.ToInt(values.Count / 2d);
                if (QUAVEZAMath.IsOdd_bln(values.Count))
                    pairOffset++;
            }

            int position = 0;
            var medianValues = new Collection();
            double low = 0d;
            double high = 0d;
            bool hasLow = false;
            bool hasHigh = false;

            foreach (object item in values)
            {
                position++;
                double value = EvaluateExcelFormula_dbl(SystemExtensions.ToStr(item), true);
                switch (RngFunction)
                {
                    case "SUM":
                        result += value;
                        break;
                    case "PRODUCT":
                        result = position > 1 ? result * value : value;
                        break;
                    // COUNT counts items whatever their value, and N gives 0.
                    case "COUNT":
                        result++;
                        count++;
                        break;
                    case "N":
                        result = 0d;
                        break;
                    // AVERAGE keeps a running mean, so after "2,4,9" the result is 15/3 = 5.
                    case "AVERAGE":
                    case "AVG":
                        count++;
                        total += value;
                        result = total / count;
                        break;
                    case "MEDIAN":
                        medianValues.Add(value);
                        break;
                    case "MAX":
                        if (!hasResult || value > result)
                            result = value;
                        hasResult = true;
                        break;
                    // RANGE tracks the lowest and highest values and returns high minus low after
                    // the loop. For "3,8,5" that is 5. MEDIAN likewise only collects values here
                    // and computes the result after the loop.
                    case "RANGE":
                        if (value < low || !hasLow)
                        {
                            hasLow = true;
                            low = value;
                        }
                        if (value > high || !hasHigh)
                        {
                            hasHigh = true;
                            high = value;
                        }
                        break;
                    case "SUMPRODUCT":
                        int pairIndex = position + pairOffset;
                        if (pairIndex <= values.Count)
                            result += value * eVSMCalc.UserStrValue(SystemExtensions.ToStr(values[pairIndex]));
                        break;
                    case "MIN":
                        if (!hasResult || value < result)
                            result = value;
                        hasResult = true;
                        break;
                    // NORMSINV evaluates the whole Vals string rather than a single item,
                    // recomputing the same result once per item.
                    case "NORMSINV":
                        QUAVEZAMath.NormsInv(EvaluateExcelFormula_dbl(Vals, true), ref result);
                        break;
                    // ROUNDDOWN and ROUNDUP round the first item to the digit count in the second
                    // item, with 1 digit when there is no second item. For example, "2.47,1"
                    // rounded down gives 2.4.
                    case "ROUNDDOWN":
                        {
                            int digits = 1;
                            if (values.Count > 1)
                                digits = SystemExtensions.ToInt(values[2]);
                            result = QUAVEZAMath.RoundDown_dbl(EvaluateExcelFormula_dbl(SystemExtensions.ToStr(values[1]), true), digits);
                        }
                        break;
                    case "ROUNDUP":
                        {
                            int digits = 1;
                            if (values.Count > 1)
                                digits = SystemExtensions.ToInt(values[2]);
                            result = QUAVEZAMath.RoundUp_dbl(EvaluateExcelFormula_dbl(SystemExtensions.ToStr(values[1]), true), digits);
                        }
                        break;
                    default:
                        MOD_Test.DebugO.Assert(false);
                        break;
                }
            }

            if (SystemExtensions.LikeInsensitive(RngFunction, "MEDIAN"))
                result = QUAVEZAMath.Median_dbl(medianValues);
            else if (SystemExtensions.LikeInsensitive(RngFunction, "RANGE"))
                result = high - low;
            return result;
        }

        /// <summary>
        /// Splits an IF call into its condition, true part and false part. Both branches are
        /// evaluated. The condition text is only converted to a boolean with CBoolU, not evaluated,
        /// and the chosen branch's value is returned through ResultDbl.
        /// </summary>
        public bool EvaluateIF(string FormulaStr, ref double ResultDbl, string RemainderStr)
        {
            string condition = "";
            string truePart = "";
            string falsePart = "";
            SplitExcelIf(FormulaStr, ref condition, ref truePart, ref falsePart, RemainderStr);
            bool conditionMet = QUAVEZAText.CBoolU(condition);
            double trueValue = EvaluateExcelFormula_dbl(truePart, false);
            double falseValue = EvaluateExcelFormula_dbl(falsePart, false);
            ResultDbl = conditionMet ? trueValue : falseValue;
            return true;
        }

        /// <summary>
        /// Empty or null input returns 0 without touching the parser. Otherwise the shared parser
        /// takes the new expression and its value is read straight away.
        /// </summary>
        public static double CalculateString(string Func)
        {
            if (string.IsNullOrEmpty(Func))
                return 0d;

            GMathParser = GMathParser ?? new Welriria.MathParser.MathParser();
            GMathParser.Expression = Func;
            GMathParser.OptimizationOn = true;
            return GMathParser.ValueAsDouble;
        }

        public double EvaluateExcelFormula_dbl(string FormulaStr, bool FailSilent = false)
        {
            return CalculateString(FormulaStr);
        }

        /// <summary>
        /// Turns a "%" value into a fraction, keeping two more decimal places than the user typed.
        /// For example, "12.5" has one decimal, so it is formatted with three and becomes "0.125",
        /// while "40" becomes the plain text of 0.4. The original is saved in OrigValuePerc, and
        /// OrigValue takes the new text. It returns false on every path.
        /// </summary>
        public bool ConvertPercentValueFromVisio()
        {
            if (Parent == null || Parent.Parent.NoPercentConvert)
                return false;

            bool isNumeric = false;
            if (SystemExtensions.LCase(Unit) == "%" && eVSMCalc.IsNumericUS_bln(Value, ref isNumeric) && (SystemExtensions.LikeInsensitive(DUnit, "none") || DUnit == ""))
            {
                OrigValuePerc = Value;
                double percent = eVSMCalc.UserStrValue(Value);
                int dotPosition = SystemExtensions.InStr(Value, ".", 1, StringComparison.CurrentCultureIgnoreCase);
                int commaPosition = SystemExtensions.InStr(Value, ",", 1, StringComparison.CurrentCultureIgnoreCase);
                // Length minus the separator's position gives the digit count after the separator.
                // Only one of the two positions is nonzero for a normal number.
                int decimals = SystemExtensions.Len(Value) - dotPosition - commaPosition;
                if (decimals > 0 && (dotPosition > 0 || commaPosition > 0))
                    Value = Utils.Format(percent / 100d, "0." + new string('0', decimals + 2));
                else
                    Value = SystemExtensions.ToStr(percent / 100d);
                OrigValue = Value;
            }
            return false;
        }

        /// <summary>
        /// Reads one product's entry from the multi-list distribution. It returns false on every
        /// path and reports through Value, Found and UsedDefault. Found is true only for a
        /// non-empty entry. A missing or empty entry gives ListVaryDefault only when
        /// ReturnDefaultIfNotFound is set, and otherwise Value is left unchanged. UsedDefault is
        /// only ever set to true here, so callers start it as false.
        /// </summary>
        public bool GetValueForProduct(string ProductName, ref object Value, ref bool Found, bool Parse, string ParsedVal, ref string ParsedUnit, ref string ParsedDUnit, bool ReturnDefaultIfNotFound, ref bool UsedDefault)
        {
            ParsedVal = "";
            ParsedUnit = "";
            ParsedDUnit = "";
            Found = false;
            // "Sets Allowed" is never parsed, and its fallback for an empty entry is 1 instead of
            // the list default.
            if (SystemExtensions.LikeInsensitive(Name, "Sets Allowed"))
                Parse = false;

            if (Distribution == null || !Distribution.IsMultiList)
                return false;

            if (Distribution.ListItems.Contains(ProductName))
            {
                if (SystemExtensions.ToStr(Distribution.ListItems[ProductName]) != "")
                {
                    Found = true;
                    string listValue = SystemExtensions.ToStr(Distribution.ListItems[SystemExtensions.ToStr(ProductName)]);
                    // An entry of the word "default" means the list default, as if it had been
                    // left blank.
                    if (listValue == "" || QUAVEZAText.LikeStr_bln(listValue, "default", false))
                        listValue = Distribution.ListVaryDefault;

                    // When parsing, an entry that carries its own unit is converted into this
                    // variable's Unit and DUnit. Entries without a unit are just read as a number.
                    if (Parse)
                    {
                        string parsedValue = "";
                        QUAVEZAText.ParseNVUText(listValue, ref parsedValue, ref ParsedUnit, ref ParsedDUnit, Unit, DUnit, Parent.Parent.UnitsGraph, "", true, "");
                        ParsedVal = parsedValue;
                        if (ParsedUnit != "")
                        {
                            double converted = eVSMCalc.UserStrValue(parsedValue);
                            Parent.Parent.UnitsGraph.ConvertUnit(ref converted, ParsedUnit, Unit, null, "");
                            Parent.Parent.UnitsGraph.ConvertDUnit(ref converted, ParsedDUnit, DUnit, false, null, "");
                            Value = converted;
                        }
                        else
                        {
                            Value = eVSMCalc.UserStrValue(parsedValue);
                        }
                    }
                    else
                    {
                        Value = listValue;
                    }
                }
                else if (ReturnDefaultIfNotFound)
                {
                    Value = eVSMCalc.UserStrValue(Distribution.ListVaryDefault);
                    if (SystemExtensions.LikeInsensitive(Name, "Sets Allowed"))
                        Value = 1;
                    UsedDefault = true;
                }
            }
            else if (ReturnDefaultIfNotFound)
            {
                Value = eVSMCalc.UserStrValue(Distribution.ListVaryDefault);
                UsedDefault = true;
            }
            return false;
        }

        /// <summary>
        /// True when any of this variable's path filters, or any of its tag's paths, matches Path,
        /// or is "all" while IncludeAll is set. Path "all" matches any variable that has at least
        /// one filter or tag path, and also one that has neither. A tag marked IsAllPaths matches
        /// every path.
        /// </summary>
        public bool IsOnPath_bln(string Path, bool IncludeAll = true)
        {
            foreach (object pathFilter in PathFilters)
            {
                string filter = SystemExtensions.ToStr(pathFilter);
                if (SystemExtensions.LikeInsensitive(filter, Path)
                    || SystemExtensions.LikeInsensitive(filter, "all") && IncludeAll
                    || SystemExtensions.LikeInsensitive(Path, "all"))
                    return true;
            }
            foreach (object tagPath in Parent.Paths)
            {
                string path = SystemExtensions.ToStr(tagPath);
                if (SystemExtensions.LikeInsensitive(path, Path)
                    || SystemExtensions.LikeInsensitive(path, "all") && IncludeAll
                    || SystemExtensions.LikeInsensitive(Path, "all"))
                    return true;
            }
            return SystemExtensions.LikeInsensitive(Path, "all") && PathFilters.Count == 0 && Parent.Paths.Count == 0
                || Parent.IsAllPaths;
        }

        /// <summary>
        /// Selector lookup used by EXISTS and LOOKUP terms. It mirrors ApplyEquation's own switch
        /// but keys matches by guid, and for NT it only warns about a missing tag or variable
        /// instead of stopping. It returns false on every path.
        /// </summary>
        public bool GetMatchesForSelector(string FunctionName, Collection TermObj, clseName VariableNameObj, Collection FoundNVUs)
        {
            clseNVU match = null;
            switch (FunctionName)
            {
                case "ST":
                case "SA":
                case "SP":
                    if (QUAVEZACollections.ItemExist_bln(Parent.Data, VariableNameObj.Name))
                    {
                        object item = Parent.Data[VariableNameObj.Name];
                        object itemGuid = ((dynamic)item).guid;
                        QUAVEZACollections.AddItemToCollection(FoundNVUs, item, SystemExtensions.ToStr(itemGuid), false, false);
                    }
                    break;
                case "UV":
                case "ATS":
                    foreach (clseNVU nvu in VariableNameObj.NVUs)
                        QUAVEZACollections.AddItemToCollection(FoundNVUs, nvu, nvu.guid, false, false);
                    break;
                case "NT":
                    {
                        string tagName = SystemExtensions.ToStr(TermObj["TAG"]);
                        if (QUAVEZACollections.ItemExist_bln(Parent.Parent.Tags, tagName))
                        {
                            dynamic tag = Parent.Parent.Tags[tagName];
                            if (QUAVEZACollections.ItemExist_bln((Collection)tag.Data, VariableNameObj.Name))
                            {
                                match = (clseNVU)tag.Data[VariableNameObj.Name];
                                QUAVEZACollections.AddItemToCollection(FoundNVUs, match, match.guid, false, false);
                            }
                            else
                            {
                                AddCriticalWarning("Variable " + VariableNameObj.Name + " not found on Tag " + tagName + " for " + Name + " equation.", "ApplyEquation", this);
                            }
                        }
                        else
                        {
                            AddCriticalWarning("Tag " + tagName + " not found for NT " + Name + " equation", "ApplyEquation", this);
                        }
                    }
                    break;
                case "UTS":
                case "UC":
                    CollectTagNVUs(Parent.UpstreamTags, VariableNameObj.Name, FoundNVUs, ref match, true, true);
                    break;
                case "UPTS":
                case "UPC":
                    CollectTagNVUs(Parent.UpstreamPipeTags, VariableNameObj.Name, FoundNVUs, ref match, false, true);
                    break;
                case "DTS":
                case "DC":
                    CollectTagNVUs(Parent.DownstreamTags, VariableNameObj.Name, FoundNVUs, ref match, false, true);
                    break;
                case "DPC":
                case "DPTS":
                    CollectTagNVUs(Parent.DownstreamPipeTags, VariableNameObj.Name, FoundNVUs, ref match, true, true);
                    break;
                case "RTS":
                    {
                        string fromTag = SystemExtensions.ToStr(TermObj["FROM TAG"]);
                        string toTag = SystemExtensions.ToStr(TermObj["TO TAG"]);
                        string prefix = SystemExtensions.Left(fromTag, 1);
                        int minNumber = SystemExtensions.ToInt(SystemExtensions.ToVal(SystemExtensions.Right(fromTag, SystemExtensions.Len(fromTag) - 1)));
                        int maxNumber = SystemExtensions.ToInt(SystemExtensions.ToVal(SystemExtensions.Right(toTag, SystemExtensions.Len(toTag) - 1)));
                        foreach (clseNVU nvu in VariableNameObj.NVUs)
                        {
                            if (nvu.IsOnTagPrefix_bln(prefix + "*", minNumber, maxNumber))
                                QUAVEZACollections.AddItemToCollection(FoundNVUs, nvu, nvu.guid, false, false);
                        }
                    }
                    break;
                case "LTS":
                    foreach (object tagItem in (Collection)TermObj["TAG COL"])
                    {
                        string tagName = QUAVEZAText.CStrSS(tagItem);
                        if (QUAVEZACollections.ItemExist_bln(Parent.Parent.Tags, tagName))
                        {
                            dynamic tag = Parent.Parent.Tags[tagName];
                            match = (clseNVU)tag.Data[VariableNameObj.Name];
                            QUAVEZACollections.AddItemToCollection(FoundNVUs, match, match.guid, false, false);
                        }
                        else
                        {
                            AddCriticalWarning("Tag " + SystemExtensions.ToStr(tagItem) + " in tag list not found for " + Name + " LTS formula", "ApplyEquation", this);
                            // In single-warning mode the break leaves the tag loop, so later tags
                            // in the list are not searched.
                            if (Parent.Parent.SingleWarningMode)
                                break;
                        }
                    }
                    break;
                case "UAS":
                    CollectTagNVUs(Parent.UpstreamArrowRows, VariableNameObj.Name, FoundNVUs, ref match, false, true);
                    break;
                case "DAS":
                    CollectTagNVUs(Parent.DownstreamArrowRows, VariableNameObj.Name, FoundNVUs, ref match, false, true);
                    break;
                case "DPS":
                    CollectTagNVUs(Parent.DownstreamPipeRows, VariableNameObj.Name, FoundNVUs, ref match, false, true);
                    break;
                case "UPS":
                    CollectTagNVUs(Parent.UpstreamPipeRows, VariableNameObj.Name, FoundNVUs, ref match, false, true);
                    break;
                case "GC":
                    CollectTagNVUs(Parent.GlueChildren, VariableNameObj.Name, FoundNVUs, ref match, false, true);
                    break;
                case "GP":
                    CollectTagNVUs(Parent.GlueParents, VariableNameObj.Name, FoundNVUs, ref match, false, true);
                    break;
                case "GS":
                    break;
                // CONV here only runs the conversion checks for their warnings, and the factors
                // are discarded.
                case "CONV":
                    {
                        double conversion = 0d;
                        bool hasConversion = false;
                        double dConversion = 0d;
                        bool hasDConversion = false;
                        GetTermConversions(TermObj, ref conversion, ref hasConversion, ref dConversion, ref hasDConversion);
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Without a range, the tag text must start with TagPrefix. With a range, TagPrefix is used
        /// as the full pattern, and the number after the first character must lie between MinNum
        /// and MaxNum inclusive. For example, "P12" with pattern "P*" and range 10 to 20 matches.
        /// </summary>
        public bool IsOnTagPrefix_bln(string TagPrefix, int MinNum = -1, int MaxNum = -1)
        {
            if (MinNum < 0 || MaxNum < 0)
                return SystemExtensions.LikeInsensitive(Parent.TagText, TagPrefix + "*");

            int tagNumber = SystemExtensions.ToInt(SystemExtensions.ToVal(SystemExtensions.Right(Parent.TagText, SystemExtensions.Len(Parent.TagText) - 1)));
            return SystemExtensions.LikeInsensitive(Parent.TagText, TagPrefix) && tagNumber >= MinNum && tagNumber <= MaxNum;
        }

        /// <summary>
        /// Depth-first search along Dependents for Var, marking each dependent visited so that each
        /// one is entered once per search. When Var is found, RefPath is filled on the way back
        /// out: Var first, then each dependent back toward the start. Found is never reset here. It
        /// returns false on every path.
        /// </summary>
        public bool FindVariableInDependents(clseNVU Var, ref bool Found, bool ResetVisitedFlags = false, Collection RefPath = null)
        {
            if (RefPath == null)
                RefPath = new Collection();

            // A reset clears the flag on every variable of every name in the model before the
            // search begins.
            if (ResetVisitedFlags)
            {
                foreach (clseName name in Parent.Parent.Names)
                {
                    foreach (clseNVU nvu in name.NVUs)
                        nvu.Visited = false;
                }
            }

            foreach (clseNVU dependent in Dependents)
            {
                if (!dependent.Visited)
                {
                    if (dependent.Equals(Var))
                    {
                        RefPath.Add(dependent);
                        dependent.Visited = true;
                        Found = true;
                        break;
                    }
                    dependent.Visited = true;
                    dependent.FindVariableInDependents(Var, ref Found, false, RefPath);
                    if (Found)
                    {
                        RefPath.Add(dependent);
                        break;
                    }
                }
                dependent.Visited = true;
            }
            return false;
        }

        /// <summary>
        /// False for a variable that skipped after being calculated, or one without a multi-list
        /// distribution. True when the name is calculated. Otherwise it needs rendered terms, or
        /// IncludeInputs to count plain multi-product inputs.
        /// </summary>
        public bool IsMultiProductCalc_bln(bool IncludeInputs = false)
        {
            if (Skipped && Calculated)
                return false;
            if (Distribution == null || !Distribution.IsMultiList)
                return false;
            if (NameObj.IsCalculated_bln())
                return true;
            if (RenderedEquation != null)
                return RenderedEquation.Count > 0 || IncludeInputs;
            return IncludeInputs;
        }

        /// <summary>
        /// A multi-list variable whose name has no calculation is a per-product input.
        /// </summary>
        public bool IsMultiProductInput_bln()
        {
            return Distribution != null && Distribution.IsMultiList && !NameObj.IsCalculated_bln();
        }

        /// <summary>
        /// An input either has no equation or is listed among its QuickMaster's input variables.
        /// </summary>
        public bool IsInputNVU_bln()
        {
            if (NameObj.Equation == null)
                return true;
            return QuickMaster != null && QUAVEZACollections.ItemExist_bln(QuickMaster.InputVariables, Name);
        }

        /// <summary>
        /// Compresses an R1C1 cell list by merging runs of consecutive rows in one column into
        /// ranges. For example, "R2C3,R3C3,R4C3,R7C1" becomes "R2C3:R4C3,R7C1". Items containing
        /// "!", or with no "c", are appended straight away with a comma, ahead of any range still
        /// pending. The result replaces RangeList, and the method returns false.
        /// </summary>
        public bool ShortenExcelRangeList(ref object RangeList, string Separator = ",")
        {
            var cells = new Collection();
            QUAVEZAText.SplitToCol(SystemExtensions.ToStr(RangeList), Separator, cells, false, true);

            string result = "";
            int previousRow = -1;
            int previousColumn = -1;
            int startRow = 0;
            int startColumn = 0;
            int endRow = 0;
            int endColumn = 0;

            foreach (object item in cells)
            {
                string cell = SystemExtensions.ToStr(item);
                // The row is read from after the first character up to the "c", and the column
                // from after the "c". For example, "R12C4" gives row 12 and column 4.
                if (SystemExtensions.InStr(cell, "c", 1, StringComparison.CurrentCultureIgnoreCase) > 0 && SystemExtensions.InStr(cell, "!", 1, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    int columnMarker = SystemExtensions.InStr(cell, "c", 1, StringComparison.CurrentCultureIgnoreCase);
                    int row = SystemExtensions.ToInt(SystemExtensions.ToVal(SystemExtensions.Mid(cell, 2, columnMarker - 2)));
                    int column = SystemExtensions.ToInt(SystemExtensions.ToVal(SystemExtensions.Mid(cell, columnMarker + 1, SystemExtensions.Len(cell) - columnMarker)));
                    // A cell extends the current run only when it is the next row in the same
                    // column. Any other cell flushes the run and starts a new one.
                    if (row == previousRow + 1 && column == previousColumn)
                    {
                        endRow = row;
                        endColumn = column;
                    }
                    else
                    {
                        result = AppendCellRange(result, Separator, startRow, startColumn, endRow, endColumn);
                        startRow = row;
                        startColumn = column;
                        endRow = row;
                        endColumn = column;
                    }
                    previousRow = row;
                    previousColumn = column;
                }
                else
                {
                    result = result + (result != "" ? "," : "") + cell;
                }
            }

            result = AppendCellRange(result, Separator, startRow, startColumn, endRow, endColumn);
            RangeList = result;
            return false;
        }

        /// <summary>
        /// The initial start row of 0 means nothing is pending, so the first flush adds nothing. A
        /// run of one row is written as a single cell, and a longer run as "Rn Cm:Rk Cm".
        /// </summary>
        private static string AppendCellRange(string text, string separator, int startRow, int startColumn, int endRow, int endColumn)
        {
            if (startRow <= 0)
                return text;
            string range = "R" + SystemExtensions.ToStr(startRow) + "C" + SystemExtensions.ToStr(startColumn);
            if (startRow < endRow)
                range += ":R" + SystemExtensions.ToStr(endRow) + "C" + SystemExtensions.ToStr(endColumn);
            return text + (text != "" ? separator : "") + range;
        }

        public bool SetShapeNoPopulate(object Shp)
        {
            return true;
        }

        /// <summary>
        /// Only the four arrow and pipe counts give a value. Other system names, and names not in
        /// the list, give 0.
        /// </summary>
        public double GetSystemVarVal_dbl(string SysName)
        {
            double value = 0d;
            if (QUAVEZACollections.ItemExist_bln(eVSMCalc.SystemNames(), SysName))
            {
                switch (SystemExtensions.LCase(SysName))
                {
                    case "arrows_in":
                        value = Parent.UpstreamArrowRows.Count;
                        break;
                    case "arrows_out":
                        value = Parent.DownstreamArrowRows.Count;
                        break;
                    case "pipes_in":
                        value = Parent.UpstreamPipeRows.Count;
                        break;
                    case "pipes_out":
                        value = Parent.DownstreamPipeRows.Count;
                        break;
                }
            }
            return value;
        }

        public string DisplayName()
        {
            return Parent.TagText + "." + Name;
        }

        public object ShapeDisp_shp()
        {
            return null;
        }

        /// <summary>
        /// The trace log keeps a back reference to this variable.
        /// </summary>
        private void Class_Initialize()
        {
            TraceCol.Parent = this;
        }

        /// <summary>
        /// Runs cleanup only once. Class_Terminate nulls the links, so Precedents, Dependents,
        /// PathFilters and RenderedEquation are null after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
                Class_Terminate();
            _disposed = true;
        }

        private void Class_Terminate()
        {
            Parent = null;
            NameObj = null;
            Precedents = null;
            Dependents = null;
            PathFilters = null;
            RenderedEquation = null;
        }

        /// <summary>
        /// Expects text of the form "IF(cond,a,b)": it strips the last character and the first
        /// three. Commas are split only at bracket depth 0, so "IF(A&gt;1,2,MAX(3,4))" gives
        /// "A&gt;1", "2" and "MAX(3,4)". The first three parts are returned, and the method returns
        /// false.
        /// </summary>
        public bool SplitExcelIf(string FunctionCall, ref string BoolPart, ref string TruePart, ref string FalsePart, string RemainderStr)
        {
            string arguments = SystemExtensions.Left(FunctionCall, SystemExtensions.Len(FunctionCall) - 1);
            arguments = SystemExtensions.Mid(arguments, 4);

            int depth = 0;
            string part = "";
            var parts = new Collection();
            for (int index = 1; index <= SystemExtensions.Len(arguments); index++)
            {
                string character = SystemExtensions.Mid(arguments, index, 1);
                // A top-level comma closes the current part and is not kept. Commas inside
                // brackets stay in the part.
                if (character == ",")
                {
                    if (depth == 0)
                    {
                        parts.Add(part);
                        part = "";
                        character = "";
                    }
                }
                else if (character == "(")
                {
                    depth++;
                }
                else if (character == ")")
                {
                    depth--;
                }
                part += character;
            }
            if (part != "")
                parts.Add(part);

            BoolPart = SystemExtensions.ToStr(parts[1]);
            TruePart = SystemExtensions.ToStr(parts[2]);
            FalsePart = SystemExtensions.ToStr(parts[3]);
            return false;
        }
    }
}
