/*
 * Helpers that turn user-entered text into numbers and cleaned-up names, plus static state shared
 * across the program. UserStrValue asks IsNumericUS_bln whether text is a plain number, a date or
 * neither: a number is converted, a date becomes an OLE Automation date value, and anything else
 * yields 0. ClearString_str uses ReplaceMult_str to turn control characters into spaces before it
 * trims, caps the length and tidies spacing. SystemNames fills one shared collection on its first
 * call and returns that same instance on every call.
 */
using System;
using System.Windows.Forms;

using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

using Microsoft.CSharp;
using MigrationSupport;

namespace telroRia
{
    public static class eVSMCalc
    {
        /// <summary>
        /// Commas become periods before ToVal is called, so decimal-comma text such as "3,5"
        /// reaches it as "3.5".
        /// </summary>
        public static double UserStrValue(string Str)
        {
            double UserStrValue = 0D;
            bool IsDate = false;
            if (IsNumericUS_bln(Str, ref IsDate))
            {
                if (!IsDate)
                {
                    UserStrValue = Str.ReplaceStr(",", ".", 1, -1, System.StringComparison.CurrentCulture).ToVal();
                }
                else
                {
                    // A date string is returned as its OLE Automation serial number, counted in
                    // days from 30 December 1899.
                    UserStrValue = Str.ToDateTime().ToOADate();
                }
            }
            else
            {
                UserStrValue = 0D;
            }
            return UserStrValue;
        }

        /// <summary>
        /// IsDate is assigned only when the date check runs, so any earlier true return leaves the
        /// caller's value as it was.
        /// </summary>
        public static bool IsNumericUS_bln(string NUM, ref bool IsDate)
        {
            double result;

            if (NUM.Length == 1)
            {
                int AC = Strings.Asc(NUM);
                // A single character is accepted when its ASCII code is a digit, ',', '-' or '.',
                // or is 'E' or '%'. For example "5" (53) returns true at once, while "/" (47) is
                // rejected here and falls through to the parsing checks below.
                if (!((AC < 44 || AC > 57 || AC == 47) && AC != 69) || AC == 37)
                    return true;
            }
            // TryParse uses the current culture, and the parsed value is thrown away; only the
            // yes/no answer matters here. Text that reads as a date counts too, with IsDate set.
            if (double.TryParse(NUM, out result))
                return true;
            IsDate = DateTime.TryParse(NUM, out _);
            return IsDate;
        }

        public static string ClearString_str(string Str)
        {
            string ClearString_str = "";
            string tStr = "";
            string xStr = "";
            tStr = Str.TrimB();
            // Codes 13, 11, 12, 9 and 10 are carriage return, vertical tab, form feed, tab and
            // line feed, and each becomes a space.
            xStr = ReplaceMult_str(tStr, " ", (char)13, (char)11, (char)12, (char)9, (char)10);
            // The text is cut to DecisionConstants.MaxVariableLength characters after trimming,
            // and trimmed again so that a cut landing on a space leaves no trailing blank.
            tStr = Strings.Left(xStr.TrimB(), DecisionConstants.MaxVariableLength).TrimB();
            // Character 34 is the double quote, and every one is removed.
            tStr = tStr.ReplaceStr(SystemExtensions.Char(34), "", 1, -1, System.StringComparison.CurrentCulture).TrimB();
            // A second pass follows because a single pass can still leave double spaces where the
            // run of spaces was longer.
            ClearString_str = tStr.ReplaceStr("  ", " ", 1, -1, System.StringComparison.CurrentCulture);
            ClearString_str = ClearString_str.ReplaceStr("  ", " ", 1, -1, System.StringComparison.CurrentCulture);
            // Spaces on either side of a slash are dropped, so "a / b" becomes "a/b".
            ClearString_str = ClearString_str.ReplaceStr(" /", "/", 1, -1, System.StringComparison.CurrentCulture);
            ClearString_str = ClearString_str.ReplaceStr("/ ", "/", 1, -1, System.StringComparison.CurrentCulture);
            return ClearString_str;
        }

        public static string ReplaceMult_str(string Str, string ReplaceWith, params object[] ToFind)
        {
            string ReplaceMult_str = "";
            int i = 0;
            int j = 0;
            string tStr = "";
            int v = 0;
            j = Strings.Len(Str);
            string zStr = "";
            zStr = Str;
            int lower = ToFind.GetLowerBound(0);
            int upper = ToFind.GetUpperBound(0);
            // Characters are compared one by one, ignoring case; only the first character of
            // ReplaceWith is used. The walk runs from the end, so a removal leaves the positions
            // still to be checked unchanged.
            for (i = j; i >= 1; i--)
            {
                tStr = Strings.Mid(Str, i, 1);
                for (v = lower; v <= upper; v++)
                {
                    if (Strings.LCase(tStr) == Strings.LCase(ToFind[v].ToStr()))
                    {
                        // Both branches drop a match when ReplaceWith is empty, because Left of an
                        // empty string is empty. Example: ReplaceMult_str("a\tb", " ", (char)9)
                        // returns "a b".
                        if (i == j && ReplaceWith == "")
                        {
                            zStr = Strings.Left(zStr, j - 1);
                        }
                        else
                        {
                            zStr = Strings.Left(zStr, i - 1) + Strings.Left(ReplaceWith, 1) + Strings.Mid(zStr, i + 1);
                        }

                        // Only the first ToFind entry that matches a character is applied.
                        break;
                    }
                }
            }

            ReplaceMult_str = zStr;
            return ReplaceMult_str;
        }

        /// <summary>
        /// Every key equals its value. The collection is filled only while it is empty, because
        /// adding a duplicate key would raise an error.
        /// </summary>
        private static Collection colSystemNames = new Collection();

        public static Microsoft.VisualBasic.Collection SystemNames()
        {
            Microsoft.VisualBasic.Collection SystemNames = null;
            // Callers all get this one instance, so anything a caller adds or removes is seen by
            // every later caller.
            if (colSystemNames.Count == 0)
            {
                colSystemNames.Add("Arrows_In", "Arrows_In");
                colSystemNames.Add("Arrows_Out", "Arrows_Out");
                colSystemNames.Add("Pipes_In", "Pipes_In");
                colSystemNames.Add("Pipes_Out", "Pipes_Out");
                colSystemNames.Add("Arrow_B_ID", "Arrow_B_ID");
                colSystemNames.Add("Arrow_E_ID", "Arrow_E_ID");
                colSystemNames.Add("Pipe_B_ID", "Pipe_B_ID");
                colSystemNames.Add("Pipe_E_ID", "Pipe_E_ID");
                colSystemNames.Add("Num_Paths", "Num_Paths");
                colSystemNames.Add("Arrow_Len", "Arrow_Len");
                colSystemNames.Add("Footprint Area", "Footprint Area");
                colSystemNames.Add("Scale Distance", "Scale Distance");
                colSystemNames.Add("Scale Length", "Scale Length");
                colSystemNames.Add("Trail Distance", "Trail Distance");
                colSystemNames.Add("IsARowText", "IsARowText");
                colSystemNames.Add("Sched Start", "Sched Start");
                colSystemNames.Add("Sched End", "Sched End");
                colSystemNames.Add("Sched Date", "Sched Date");
                colSystemNames.Add("Incident Asset", "Incident Asset");
                colSystemNames.Add("Disp Duration", "Disp Duration");
            }

            SystemNames = colSystemNames;
            return SystemNames;
        }

        public static Microsoft.VisualBasic.Collection ActiveMaps = new Microsoft.VisualBasic.Collection();

        /// <summary>
        /// Members after NoExcelSolve count up by one from 1, so ChartsAutoUpdate is 2 and
        /// AutoClean is 16.
        /// </summary>
        public enum GDocSettings : Int32
        {
            NoExcelSolve = 1, ChartsAutoUpdate, AlignCentersOnDrop, NVUParse, ExcelColors, SloppyDrop, SlowSourceTarget, DeleteHelp,
            TraceOverMode, KaizensSeparate, LayoutArrowHideTrans, ArrowPointAddRemove, MultiProductCaching, MultiProductStages,
            MixGatesOn2D, AutoClean
        }

        public static Microsoft.VisualBasic.Collection TempSettingOverrides = new Microsoft.VisualBasic.Collection();

        // flag to send full trace to subs running
        public static bool gFullSolveTrace = false;

        public static bool bSolving = false;

        private static Microsoft.VisualBasic.Collection gINIDocDefaults = new Microsoft.VisualBasic.Collection();
        private static Microsoft.VisualBasic.Collection gSettingsCache = new Microsoft.VisualBasic.Collection();

        public static bool CompareDbl_bln(double number1, double number2, int Digits = 12)
        {
            bool CompareDbl_bln = false;
            // Comparing the squared difference with the squared tolerance is the same as requiring
            // |number1 - number2| < 10^-Digits. With Digits = 2, 1.004 and 1.0 differ by 0.004,
            // which is under 0.01, so the result is true. A NaN input always gives false.
            if (System.Math.Pow(number1 - number2, 2D) < System.Math.Pow(System.Math.Pow(10D, -Digits), 2D))
            {
                CompareDbl_bln = true;
            }
            else
            {
                CompareDbl_bln = false;
            }

            return CompareDbl_bln;
        }
    }
}
