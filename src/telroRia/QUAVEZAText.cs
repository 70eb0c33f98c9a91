using MigrationSupport;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using telroRia;

namespace telroRia
{
    public static class QUAVEZAText
    {
        /// <summary>
        /// Parse a number and its units from text; several value/unit pairs are converted and summed
        /// </summary>
        /// <param name="Text">Text to be parsed</param>
        /// <param name="NewVal">Number value in the text</param>
        /// <param name="NewUnit">Output region unit of NewVal in NewVal</param>
        /// <param name="NewDUnit">Output region denominator unit of NewVal in NewVal</param>
        /// <param name="ExUnit">Limited # of Units to search, Input region unit of I/P region</param>
        /// <param name="ExDUnit">Limited # of DUnits to search, Input region denominator unit of I/P region</param>
        /// <param name="UnitsGraphIfUsed">Optional UnitGraph , to speed-up instanciations of TextParsing if not Null </param>
        /// <param name="ProcessedText">Text checked for units</param>
        /// <param name="SuppressErrors">Switch off error messages</param>
        /// <param name="ErrorStr">Error message</param>
        /// <returns></returns>
        public static bool ParseNVUText(
            string Text,
            ref string NewVal,
            ref string NewUnit,
            ref string NewDUnit,
            string ExUnit,
            string ExDUnit,
            clsUnitGraph UnitsGraphIfUsed ,
            string ProcessedText="",
            bool SuppressErrors = false,
            string ErrorStr="")
        {
            NewVal = "";
            NewUnit = "";
            NewDUnit = "";
            string Unit = "";
            string DUnit = "";
            Unit = ExUnit;
            DUnit = ExDUnit;
            int Idx = 0;
            string L = "";
            // When Text matches the pattern #[,.0-9a-zA-Z'"]*, it is rebuilt right to left so that
            // a space sits at each switch between digit and non-digit characters. For example,
            // "100lb" becomes "100 lb" before it is split at spaces.
            if (Text.LikeInsensitive("#[,.0-9a-zA-Z'" + SystemExtensions.Char(34) + "]*"))
           {
                // The Text starts with a number
                // The string is probably in a Euro numbe format
                bool PrevIsNum = false;
                string ThisStr = "";
                ThisStr = SystemExtensions.Mid(Text, SystemExtensions.Len(Text) - 1, 1);
                bool FirstNumErr = false;
                // This seeds PrevIsNum from the second-to-last character. As a result, the first
                // character examined in the loop (the last one) gets a space put before or after
                // it depending on that neighbour.
                PrevIsNum = eVSMCalc.IsNumericUS_bln(ThisStr, ref FirstNumErr);
                Idx = SystemExtensions.Len(Text);
                // The string is walked backwards from Len(Text) down to 1, using 1-based Mid
                // indexing. Each character is prepended to L.
                while (!(Idx < 1))
                {
                    ThisStr = SystemExtensions.Mid(Text, Idx, 1);
                    bool NumErr = false;
                    if (!eVSMCalc.IsNumericUS_bln(ThisStr, ref NumErr))
                    {
                        // A non-numeric character that follows a digit (in reading order) is
                        // separated from it by a space. Runs of non-digits stay joined.
                        if (PrevIsNum) L = ThisStr + L;
                        else L = ThisStr + " " + L;
                        PrevIsNum = true;
                    }
                    else
                    {
                        // we are a number
                        if (PrevIsNum) L = ThisStr + " " + L;
                        else L = ThisStr + L;
                        PrevIsNum = false;
                    }
                    Idx -= 1;
                }
            }
            else
                L = Text;
            // " per " is rewritten as "/" so that units like "lb per in" reach BreakExcelUnit as
            // "lb/in". Double spaces are then collapsed once so that the split does not produce
            // empty items.
            L = (L.ReplaceStr(" per ", "/", 1,-1, StringComparison.CurrentCulture)).TrimB();
            L = L.ReplaceStr("  ", " ", 1,-1, StringComparison.CurrentCulture);
            ProcessedText = L;
            int Space = 0;
            var U = new clsUnitGraph();
            var SplitCol = new Collection();
            clseNVU NVU = null;
            var NVUCol = new Collection();

            Space = L.InStr(" ", 1, StringComparison.CurrentCultureIgnoreCase);
            // Splitting only happens when there is a space and the text starts with a digit.
            // Anything else is returned whole as the value.
            if (Space != 0 && L.LikeInsensitive("#*"))
            {
                // A caller-supplied graph replaces the locally created one. Unit lookups and
                // conversions then use the caller's graph.
                if (!(UnitsGraphIfUsed == null)) // UnitsGraphIfUsed is provided 
                    U = UnitsGraphIfUsed; // to avoid repeated memory allocations
                QUAVEZAText.SplitToCol(L, " ", SplitCol); // Split at Space and convert Col to col of str
                // With more than two items, the text is read as value/unit pairs: items 1,2, then
                // 3,4, and so on (Collection is 1-based). An "in" in a value position sets the
                // target unit instead of adding a value.
                if (SplitCol.Count > 2) // More than number and Unit
                {
                    int idx = 0; // stepping 2:2:upperbond
                    idx = 1;

                    // idx advances by 2 while idx < Count. On an odd count the last pair reads
                    // SplitCol[idx+1] only when idx+1 <= Count.
                    while (idx < SplitCol.Count)
                    {
                        var NVal = SystemExtensions.ToStr(SplitCol[idx]);
                        if (!(idx + 1 > SplitCol.Count))
                        {
                            var NUnit = SystemExtensions.ToStr(SplitCol[idx + 1]); // Could be a composite Unit, needs to break that.
                            string NUnitNum = ""; string NUnitDenom = "";
                            eVSMUnitFractions.BreakExcelUnit(ref NUnitNum, ref NUnitDenom, NUnit);
                            string NUnitNumC = ""; string NUnitDenomC = "";
                            NUnitNumC = "";NUnitDenomC = "";
							clsUnitNode un = null;
							U.GetUnitNodeForCommonUnitName(NUnitNum, ref un, ref NUnitNumC);
							clsUnitNode du = null;
                            U.GetUnitNodeForCommonUnitName(NUnitDenom, ref du, ref NUnitDenomC);
                            // Pairs whose numerator unit is not recognised by the graph are
                            // skipped entirely. Their value is not added to the sum.
                            if (NUnitNumC != "") // on recognised units
                            {
                                // The "in" keyword switches the output unit. For example, "2 m 30
                                // cm in mm" sets Unit to mm, and the pairs before it are converted
                                // to mm and summed.
                                if (NVal.LikeInsensitive("in") || SplitCol.Count == 2)
                                {
                                    Unit = NUnitNumC; NewUnit = Unit;
                                    if (NUnitDenomC != "")
                                    {
                                        // A denominator of "none" is replaced by the caller's
                                        // ExDUnit when the caller has one. This keeps a
                                        // per-something quantity on the same basis as the input
                                        // region.
                                        if ((NUnitDenomC.LikeInsensitive("none") && !ExDUnit.LikeInsensitive("none"))) NUnitDenomC = ExDUnit;
                                        DUnit = NUnitDenomC;
                                    }
                                    NewDUnit = DUnit;
                                }
                                else
                                {
                                    NVU = new clseNVU();
                                    NVU.Value = NVal;
                                    NVU.Unit = NUnitNumC;
                                    if ((NUnitDenomC.LikeInsensitive("none") && !ExDUnit.LikeInsensitive("none"))) NUnitDenomC = ExDUnit;
                                    // When no denominator was recognised, "none" is stored, so
                                    // ConvertDUnit always receives a unit name.
                                    NVU.DUnit = NUnitDenomC != "" ? NUnitDenomC : "none";
                                    NVUCol.Add(NVU, null, null, null);
                                }

                            }
                        }
                        idx += 2;
                    }
                    if (NVUCol.Count > 0)
                    {
                        double SumVal = 0;
                        foreach (Object NVU_loopVariable in NVUCol)
                        {
                            NVU = NVU_loopVariable as clseNVU;
                            var NNVU = new clseNVU();
                            double ThisVal = 0;
                            // Each value is evaluated as an Excel-style formula and converted into
                            // Unit/DUnit before summing. Unit starts as ExUnit unless an "in" pair
                            // overrode it.
                            ThisVal = NNVU.EvaluateExcelFormula_dbl(NVU.Value, true);
                            U.ConvertUnit(ref ThisVal, NVU.Unit, Unit);
                            U.ConvertDUnit(ref ThisVal, NVU.DUnit, DUnit);
                            SumVal += ThisVal;
                        }
                        // The sum takes the decimal style of the first value. For example, first
                        // value "2.50" and sum 3.3 gives "3.30".
                        CopyTextOutputFormatting(SystemExtensions.ToStr( SplitCol[1]), SumVal, ref NewVal); // SumVal converted to a number similar to Orig Val format
                    }
                }
                else if (SplitCol.Count == 2)
                {
                    // With exactly two items, the second is the unit. A "/" splits it into
                    // numerator and denominator common names.
                    var NUnit = SystemExtensions.ToStr(SplitCol[2]); //can have division, num/denom specification, e.g. L1/2 on division, which needs expanding.
                    if (NUnit.LikeInsensitive("*/*"))
                    {
                        eVSMUnitFractions.BreakExcelUnit(ref NewUnit, ref NewDUnit, NUnit);
						clsUnitNode un = null;
                        U.GetUnitNodeForCommonUnitName(NewUnit, ref un, ref NewUnit);
						clsUnitNode du = null;
                        U.GetUnitNodeForCommonUnitName(NewDUnit, ref du, ref NewDUnit);
                    }
                    else
                    {
                        NewUnit = NUnit;
						clsUnitNode un = null;
                        U.GetUnitNodeForCommonUnitName(NewUnit, ref un, ref NewUnit);
                        // A plain unit with no "/" inherits the caller's denominator unless that
                        // is "none".
                        if (!(ExDUnit.LikeInsensitive("none"))) NewDUnit = ExDUnit;
                        else NewDUnit = "none";
                    }
                    NewVal = SystemExtensions.ToStr(SplitCol[1]);
                }
                else if (SplitCol.Count == 1) // no units found
                {
                    NewVal = SystemExtensions.ToStr(SplitCol[1]);
                }
            }
            else // no unit
            {
                // No space or no leading digit, so the whole processed text is the value and the
                // units stay empty.
                NewVal = L; // All of original  may have been stripped of % signs, or removed 'x
            }
            NVUCol = null;
            NVU = null;
            SplitCol = null;
            U = null;
			// This always returns false. Results come back only through the ref parameters, and
			// ProcessedText is a by-value copy that the caller does not see.
			return false;
        }
		/// <summary>
		/// Split character string into collection, take conditions on splitting and onduplication of key
		/// (Note key cannot BE numerical)
		/// </summary>
		/// <param name="expression"></param>
		/// <param name="Delimiter"></param>
		/// <param name="Result"></param>
		/// <param name="KeyWithVal"></param>
		/// <param name="BreakOnDupKey">if BreaKOnDupKey Function returns error if Key already in Use
		/// if BreakOnDupKey is false, previous key value is overwritten
		///  </param>
		/// <returns></returns>
		public static bool SplitToCol(string expression, string Delimiter, Collection Result, bool KeyWithVal = false, bool BreakOnDupKey = true)
        {
            string[] TStr = null;
            // Each piece is passed through CStrSS. Numeric, non-string items are written with "."
            // as the decimal separator; string pieces pass through unchanged.
            TStr = SystemExtensions.Split(expression, Delimiter);
            foreach (var Eidx in TStr)
            {
                // With KeyWithVal, each piece is also its own key. BreakOnDupKey is passed to
                // AddItemToCollection, which decides what happens on a duplicate key.
                if (KeyWithVal) QUAVEZACollections.AddItemToCollection(Result, QUAVEZAText.CStrSS(Eidx), QUAVEZAText.CStrSS(Eidx), BreakOnDupKey);
                else Result.Add(QUAVEZAText.CStrSS(Eidx), null, null, null);
            }
			return false;
		}

		/// <summary>
		/// Convert the Numeric portion of string to a US format String
		/// </summary>
		/// <param name="NUM"></param>
		/// <returns></returns>
		public static string CStrSS(Object NUM)
        {
            string a = "";
            Utils.VariantType NUM_Type = Utils.VarType(NUM);
            // Strings are excluded even when they look numeric, so "1,5" as text keeps its comma.
            // Only true numeric types have "," turned into ".".
            if (Utils.IsNumeric(NUM) && NUM_Type != Utils.VariantType.String && NUM_Type != Utils.VariantType.Boolean)
            {
                a = ((SystemExtensions.Str(NUM)).TrimB()).ReplaceStr(",", ".", 1,-1, StringComparison.CurrentCulture);
            }
            else if (NUM_Type == Utils.VariantType.Boolean) // boolean has to be dealt with first, otherwise it could be mistaken for a string.  
            {
                if (SystemExtensions.ToBool(NUM))
                    a = "True";
                else
                    a = "False" ;
            }
            else a = SystemExtensions.ToStr(NUM);
            return a;
        }
        /// <summary>
        /// Convert a possibly numeric (Excel) value to boolean: 0 is false, any other number is true
        /// Also recognises "true" and "false" in several languages, e.g. "igaz"
        /// </summary>
        /// <param name="Val">boolean, integer Val</param>
        /// <returns></returns>
        public static bool CBoolU(string Val)
        {
            bool result = false;
            if (Val != "")
            {
                // Standard "true"/"false" (any case) is tried first. Numbers come next, then the
                // foreign words below. Any unrecognised word returns false.
                if (Boolean.TryParse(Val, out bool res)) { return res; }
                bool NumErr = false;
                if (eVSMCalc.IsNumericUS_bln(Val, ref NumErr))
                {
                    // Numeric text is converted as a number, and only 0 maps to false. For example,
                    // "2" and "0.5" give true.
                    if (eVSMCalc.UserStrValue(Val) == 0) { return false; }
                    else { return true; }
                }
                else
                {
                    switch (Val.LCase())
                    {
                        case "wahr":
                        case "waar":
                        case "vrai":
                        case "veru":
                        case "vero":
                        case "verdade":
                        case "totta":
                        case "totoo":
                        case "tiesa":
                        case "sann":
                        case "rigtigt":
                        case "prawdziwe":
                        case "pravi":
                        case "pravda":
                        case "patiess":
                        case "kweli":
                        case "igaz":
                        case "gwir":
                        case "cierto":
                        case "cert":
                        case "benar":
                            result = true;
                            break;
                        case "fals":
                        case "falsch":
                        case "falsk":
                        case "falso":
                        case "falza":
                        case "faux":
                        case "ffug":
                        case "fo":
                        case "hamis":
                        case "huwad":
                        case "nepatiess":
                        case "netikras":
                        case "palsu":
                        case "salah":
                        case "uongo":
                        case "vale":
                            result = false;
                            break;
                    }
                }
            }
            else
                result = false; // blank returns false (0)
            return result;
        }
        /// <summary>
        /// Try to parse number units and dunits from the usual place they'll be, i.e."100 lb/in". 
        /// Text like "100 lb/in in kg/m" is converted to the target unit.
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="NewVal"></param>
        /// <param name="NewUnit"></param>
        /// <param name="NewDUnit"></param>
        /// <returns></returns>
        public static bool ParseNVUText2(string Text, ref string NewVal, ref string NewUnit, ref string NewDUnit)
        {
            NewVal = "";
            NewUnit = "";
            NewDUnit = "";
            int Space = 0;
            var U = new clsUnitGraph();

            Space = Text.InStr(" ", 1, StringComparison.CurrentCultureIgnoreCase);
            if (Space != 0 && Text.LikeInsensitive("#*"))

            {
                string TargetTxt = ""; //text without number;
                // TargetTxt is everything after the first space, i.e. the text without the number.
                // For example, "100 lb/in in kg/m" gives "lb/in in kg/m".
                TargetTxt = SystemExtensions.Mid(Text, Space + 1);
                if (TargetTxt.LikeInsensitive("* in *"))
                {
                    // Try to find SourceUnit / SourceDUnit  in TargetUnit / TargetDUnit and reverse
                    double NumVal = 0;
                    NumVal = eVSMCalc.UserStrValue(SystemExtensions.Left(Text, Space - 1));
                    // Try To find the 2 units
                    string SourceUnitAndDUnit = ""; string TargetUnitAndDUnit = "";
                    string SourceUnit = ""; string SourceDUnit = ""; string TargetUnit = ""; string TargetDUnit = "";
                    // The source units are the text before " in" and the target units the text
                    // after " in ". The 4 skips the four characters of " in ".
                    SourceUnitAndDUnit = SystemExtensions.Left(TargetTxt, TargetTxt.InStr(" in", 1, StringComparison.CurrentCultureIgnoreCase) - 1);
                    TargetUnitAndDUnit = SystemExtensions.Mid(TargetTxt, TargetTxt.InStr(" in ", 1, StringComparison.CurrentCultureIgnoreCase) + 4);
                    eVSMUnitFractions.BreakExcelUnit(ref SourceUnit, ref SourceDUnit, SourceUnitAndDUnit);
                    eVSMUnitFractions.BreakExcelUnit(ref TargetUnit, ref TargetDUnit, TargetUnitAndDUnit);
					clsUnitNode un = null;
					U.GetUnitNodeForCommonUnitName(SourceUnit, ref un, ref SourceUnit);
					clsUnitNode du = null;
                    U.GetUnitNodeForCommonUnitName(SourceDUnit, ref du, ref SourceDUnit);
					clsUnitNode un2 = null;
                    U.GetUnitNodeForCommonUnitName(TargetUnit, ref un2, ref TargetUnit);
					clsUnitNode du2 = null;
                    U.GetUnitNodeForCommonUnitName(TargetDUnit, ref du2, ref TargetDUnit);
                    // Conversion happens only when both source and target units (or a "none"
                    // denominator) exist in the graph. Otherwise all outputs stay empty.
                    if (U.UnitExists_bln(SourceUnit) && (U.UnitExists_bln(SourceDUnit) || (SourceDUnit.LikeInsensitive("none"))))
                    {
                        if (U.UnitExists_bln(TargetUnit) && (U.UnitExists_bln(TargetDUnit) || (TargetDUnit.LikeInsensitive("none"))))
                        {
                            U.ConvertUnit(ref NumVal, SourceUnit, TargetUnit);
                            U.ConvertDUnit(ref NumVal, SourceDUnit, TargetDUnit);
                            // The output unit names are read from the graph's node for the target,
                            // not from the text as typed.
                            NewUnit = SystemExtensions.ToStr((object)((dynamic)U.Units[TargetUnit]).Unit);
                            if (!(TargetDUnit.LikeInsensitive("none")))
                                NewDUnit = SystemExtensions.ToStr((object)((dynamic)U.Units[TargetDUnit]).Unit);
                            else
                                NewDUnit = "none";
                            // The converted value keeps the decimal style of the original number.
                            // For example, "100" gives no decimals and "100.0" gives one.
                            CopyTextOutputFormatting(SystemExtensions.Left(Text, Space - 1), NumVal, ref NewVal);
                        }
                    }
                }
                else
                {
                    if (TargetTxt.LikeInsensitive("*/*"))
                    {
                        eVSMUnitFractions.BreakExcelUnit(ref NewUnit, ref NewDUnit, TargetTxt);
						clsUnitNode un = null;
                        U.GetUnitNodeForCommonUnitName(NewUnit, ref un, ref NewUnit);
						clsUnitNode du = null;
                        U.GetUnitNodeForCommonUnitName(NewDUnit, ref du, ref NewDUnit);
                    }
                    else
                    {
                        NewUnit = TargetTxt;
						clsUnitNode un = null;
                        U.GetUnitNodeForCommonUnitName(NewUnit, ref un, ref NewUnit);
                        NewDUnit = "none";
                    }
                    // Without " in ", the number is returned as typed with no conversion. Only the
                    // unit names are normalised.
                    NewVal = SystemExtensions.Left(Text, Space - 1);
                }
            }
            else // no unit specified , so whatever unit (main) can be assumede
            {
                NewVal = Text;
            }
            U = null;
			return false;
		}
		/// <summary>
		/// Copy the python style formatting from 1 output number to another number
		/// </summary>
		/// <param name="OldStr"> example "100." "0.3333333333333"</param>
		/// <param name="NumVal"></param>
		/// <param name="NumStr">"3.2"</param>
		/// <param name="PreservePrecision">Precision may be altered to match Val;</param>
		/// <returns></returns>
		public static bool CopyTextOutputFormatting(string OldStr, double NumVal, ref string NumStr, bool PreservePrecision = true)
        {

            QUAVEZAText.FormatTextToMatchStr(OldStr, NumVal, ref NumStr, PreservePrecision);
			return false;
		}

		/// <summary>
		/// FormatTextToMatchStr
		/// Copy the python style formatting from 1 output number to another number
		/// </summary>
		/// <param name="OldStr">If OldStr  = "100.00" , means digits after decimal are 2</param>
		/// <param name="NumVal"></param>
		/// <param name="NumStr"></param>
		/// <param name="PreservePrecision">Precision may be altered to match Val;</param>
		public static bool FormatTextToMatchStr(string OldStr, double NumVal, ref string NumStr, bool PreservePrecision= true)
        {
            NumStr = "";
            int digits_after_decimal = 0;
            string DelimeterFound = "";

            // A comma takes priority over a point as the decimal separator. In "1.234,5" the
            // digits after the comma give 1 decimal.
            if (OldStr.InStr(",", 1, StringComparison.CurrentCultureIgnoreCase) > 0)
            {
                DelimeterFound = ",";
            }
            else if (OldStr.InStr(".", 1, StringComparison.CurrentCultureIgnoreCase) > 0)
            {
                DelimeterFound = ".";
            }

            string Post = "";
            if (DelimeterFound != "") 
            {
                // Post is everything after the first separator. For "0.3333" it is "3333", so 4
                // decimals.
                Post = SystemExtensions.Right(OldStr, (SystemExtensions.Len(OldStr)) - (OldStr.InStr(DelimeterFound, 1, StringComparison.CurrentCultureIgnoreCase)));
                digits_after_decimal = SystemExtensions.Len(Post);
            }
            else
                digits_after_decimal = 0;
            int idx = 0;
            while (true)
            {
                // Decimals are capped at 8 on every pass, so the precision loop cannot grow beyond
                // 8.
                digits_after_decimal = (digits_after_decimal <= 8) ? digits_after_decimal :  8;
                NumStr = Utils.Format(NumVal, (digits_after_decimal > 0 ? "0." : "0") + new string('0', digits_after_decimal));

                // While PreservePrecision holds, one decimal is added per pass if the formatted
                // value is more than 1% of NumVal away from it, for at most 8 passes. For example,
                // with OldStr "100" and NumVal 0.333, "0" is 100% off, so it retries with "0.0",
                // then "0.33", which is within 1%.
                if (!((idx < 8 && Math.Abs(eVSMCalc.UserStrValue(NumStr) - NumVal) > 0.01 * Math.Abs(NumVal)) & PreservePrecision)) break; // End While;
                digits_after_decimal += 1;
                idx += 1;
            }
			return false;
		}
		/// <summary>
		/// RemoveBlockOfText (Remove Text from beginning index to an End Idx) 
		/// </summary>
		/// <param name="Strg"></param>
		/// <param name="StartIdx"> 1 is 1st string</param>
		/// <param name="EndIdx"></param>
		/// <returns>Successful (false), or Error (true)</returns>
		public static bool RemoveBlockOfText(ref string Strg, int StartIdx, int EndIdx)
        {
            // The result keeps chars 1..StartIdx-1 and those after EndIdx, with 1-based inclusive
            // bounds. For example, "abcdef" with 2,4 gives "aef".
            Strg = SystemExtensions.Left(Strg, StartIdx - 1) + SystemExtensions.Right(Strg, SystemExtensions.Len(Strg) - EndIdx);
			return false;
			}

        public static bool JoinStringCol(Collection Col, ref string Str, string Delim = ",")
        {
            bool Err = false;
            Str = "";
            if (Col.Count == 0) return Err;
            string[] TStr = null;
            
            // The array has Count+1 slots and filling starts at index 1. Only the filled slots,
            // 1 to cnt, are joined.
            TStr = new string[(Col.Count) + 1];
            int cnt = 0;
            foreach (var Elm in Col)
            {
                // Object elements are skipped and only plain values are joined.
                if (!Utils.IsObject(Elm))
                {
                    cnt += 1;
                    TStr[cnt] = SystemExtensions.ToStr(Elm);
                }
            }
            Str = string.Join(Delim, TStr, 1, cnt);
            return Err;
        }

        /// <summary>
        /// Evaluate statement like A = B to return a true or false Boolean Value.
        /// </summary>
        /// <param name="Item">A = B </param>
        /// <param name="Tol"> for double compares;  Note exact string compares</param>
        /// <returns></returns>
        public static bool EvaluateComparison_bln(string Item, double Tol = 0.001)
        {
            bool result = false;
            string LHS = "";
            string RHS = "";
            string Test = "";
            // A single "=" (not part of ==, <=, >= or <>) is treated as "=="
            if (Item.InStr("=", 1, StringComparison.CurrentCultureIgnoreCase) > 0 && Item.InStr("==", 1, StringComparison.CurrentCultureIgnoreCase) == 0 &&  Item.InStr(">", 1, StringComparison.CurrentCultureIgnoreCase) == 0 && Item.InStr("<", 1, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                // Every "=" is doubled. This runs only when no ">", "<" or "==" is present, so
                // "<=" and ">=" are never altered.
                Item = Item.ReplaceStr("=", "==", 1,-1, StringComparison.CurrentCulture);
            }
			// Split at the comparison operator into left and right hand side
			if (Item.InStr("==", 1, StringComparison.CurrentCultureIgnoreCase) > 0)
            {
                Testing.GetLandRHS(Item, "==", ref LHS, ref RHS, ref Test);
            }
            else if (Item.InStr("<>", 1, StringComparison.CurrentCultureIgnoreCase) > 0)
            {
                Testing.GetLandRHS(Item, "<>", ref LHS, ref RHS, ref Test);
            }
            else if (Item.InStr("<=", 1, StringComparison.CurrentCultureIgnoreCase) > 0)
            {
                Testing.GetLandRHS(Item, "<=", ref LHS, ref RHS, ref Test);
            }
            else if (Item.InStr(">=", 1, StringComparison.CurrentCultureIgnoreCase) > 0)
            {
                Testing.GetLandRHS(Item, ">=", ref LHS, ref RHS, ref Test);
            }
            else if (Item.InStr(">", 1, StringComparison.CurrentCultureIgnoreCase) > 0)
            {
                Testing.GetLandRHS(Item, ">", ref LHS, ref RHS, ref Test);
            }
            else if (Item.InStr("<", 1, StringComparison.CurrentCultureIgnoreCase) > 0)
            {
                Testing.GetLandRHS(Item, "<", ref LHS, ref RHS, ref Test);
            }
            // remove quote marks before comparing
            LHS = LHS.ReplaceStr("'", "", 1,-1, StringComparison.CurrentCulture);
            RHS = RHS.ReplaceStr("'", "", 1,-1, StringComparison.CurrentCulture);

            double TestVal = 0;
            double ExpectVal = 0;
            TestVal = eVSMCalc.UserStrValue(LHS);
            ExpectVal = eVSMCalc.UserStrValue(RHS);
            bool Result = false;
            // Test stays "" when no operator is found, and the result is then false.
            switch (Test)
            {
                case "==":
                    {
                        bool NumErr = false;
                        bool NumericTest = eVSMCalc.IsNumericUS_bln(LHS, ref NumErr);
                        if (NumericTest)
                            Result = Math.Abs(ExpectVal - TestVal) <= Tol * Math.Abs(SystemExtensions.ToDbl(QUAVEZAMath.Max(TestVal, ExpectVal)));
                        else
                            // string match on non-numeric values
                            Result = RHS.LikeInsensitive(LHS);
                        break;
                    }

                case "<>":
                    {
                        Result = !(Math.Abs(ExpectVal - TestVal) <= Tol * Math.Abs(SystemExtensions.ToDbl(QUAVEZAMath.Max(TestVal, ExpectVal))));
                        break;
                    }

                case ">":
                    {
                        Result = TestVal - ExpectVal > Tol * Math.Abs(SystemExtensions.ToDbl(QUAVEZAMath.Max(TestVal, ExpectVal)));
                        break;
                    }

                case "<":
                    {
                        Result = ExpectVal - TestVal > Tol * Math.Abs(SystemExtensions.ToDbl(QUAVEZAMath.Max(TestVal, ExpectVal)));
                        break;
                    }

                case ">=":
                    {
                        Result = TestVal - ExpectVal >= -Tol * Math.Abs(SystemExtensions.ToDbl(QUAVEZAMath.Max(TestVal, ExpectVal)));
                        break;
                    }

                case "<=":
                    {
                        Result = ExpectVal - TestVal >= -Tol * Math.Abs(SystemExtensions.ToDbl(QUAVEZAMath.Max(TestVal, ExpectVal)));
                        break;
                    }
            }

            result = Result;
            return result;
        }

        /// <summary>
        /// Wrapper for Like function (Chk Inconsistencies with VB before calling it)
        /// </summary>
        /// <param name="Str1"></param>
        /// <param name="Str2"></param>
        /// <param name="IsPattern"></param>
        /// <returns></returns>
        public static bool LikeStr_bln(string Str1, string Str2, bool IsPattern=false)
        {
            bool result = false;
            if (IsPattern)
                result = Str1.LikeInsensitive(Str2);
            else
                // = V equivalent
                result = string.Compare(Str1, Str2, true) == 0;
            return result;
        }
        /// <summary>
        /// Find the first position in Haystack of any one of the characters in Needles
        /// </summary>
        /// <param name="Haystack"> The String used as the "haystack" in which all of the "needles" are used to locate the first instance of any one needle character that happens to be in the haystack </param>
        /// <param name="Needles">The string populated with multiple needle characters that we use to search the haystack for the first instance of all of the needles if any are present in the "haystack" </param>
        /// <returns> lowest index of first instance of any one needle found OR -1 If none of the "Needles" are present in the haystack</returns>
        public static int InStrMult_lng(string Haystack, string Needles)
        {
            int result = 0;
            result = -1;   // default return value is -1
            byte[] B = null;
            // Both strings are converted to byte arrays and compared byte by byte. The returned
            // position is the byte index plus one.
            B = Utils.StrToByteArray(Utils.FromUnicode(Haystack, 0)); // B() is BYTE variable to hold the tested text
            byte[] Needle = null;
            Needle = Utils.StrToByteArray(Utils.FromUnicode(Needles, 0));

            for (int i = B.GetLowerBound(0), loopTo = B.GetUpperBound(0); i <= loopTo; i++) // loop through TheString, testing to see if a member of Needle is present
            {
                int ThisNddle = 0;
                ThisNddle = B[i].ToInt();
                for (int j = Needle.GetLowerBound(0), loopTo1 = Needle.GetUpperBound(0); j <= loopTo1; j++)
                {
                    if (Needle[j] == ThisNddle)
                        { result = i + 1; return result; }
                }
            }

            return result;
        }
        /// <summary>
        /// Removes ' " *TAB SPACE : ? | , -
        /// </summary>
        /// <param Name="Str"></param>
        /// <returns></returns>
        public static string Lclear_str(string Str)
        {
            string result = "";
            result = eVSMCalc.ClearString_str(Str.LCase());
			return result;
		}

		/// <summary>
		/// Conversion data type for to convert long to four bytes of type byte
		/// </summary>
		private struct FourBytes
		{
			public byte a,b,c,d;
		}
		/// <summary>
		/// Conversion Data type to convert 4 bytes of type byte to long
		/// </summary>
		private struct OneLong
		{
			public int L;
		}
    }
}
