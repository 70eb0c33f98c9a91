/*
 * Helpers for string splitting and escaping. GetLandRHS cuts a comparison such as "A<=B" at its
 * operator and is used by QUAVEZAText.EvaluateComparison_bln. EscapeChar rewrites each occurrence
 * of one character, matched case-insensitively.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using MigrationSupport;

namespace telroRia
{
    public static class Testing
    {
		/// <param name="Str"></param>
		/// <param name="CharToEsc">Character to be replaces with EscapeWith</param>
		/// <param name="EscapeWith"></param>
		/// <param name="AllowMult">True = Allow dual consecutive Esc chars</param>
		/// <returns></returns>
		public static bool EscapeChar(ref string Str, string CharToEsc, string EscapeWith, bool AllowMult = false)
        {
            bool result = false;
            int i = 0;
            i = SystemExtensions.Len(Str);
            // An empty string is left unchanged.
            if ((i == 0))
                return result;
            int j = 0;
            string[] arrOut = null;
            arrOut = new string[i];
            string st = "";
            string PrevChar = "";

            j = 1;
            while (!(j > i))
            {
                st = SystemExtensions.Mid(Str, j, 1);
                // A run of the escaped character collapses to one replacement unless AllowMult is
                // set: "a''b" with "'" gives one EscapeWith, since the second quote's slot stays
                // null and joins as empty.
                if (st.LCase() == CharToEsc.LCase() & (PrevChar.LCase() != CharToEsc.LCase() | AllowMult))
                    arrOut[j - 1] = EscapeWith;
                else if (st.LCase() != CharToEsc.LCase())
                    arrOut[j - 1] = st;
                PrevChar = st;
                j += 1;
            }
            Str = string.Join("", arrOut);
            return result;
        }

        public static bool TestRecordMode = false;

        public const int cUTWarningMsg = -1;
        public const int cUTMsgBoxWarning = -2;
		public static bool GetLandRHS(string Item, string Delim, ref string LHS, ref string RHS, ref string Test)
		{
			int del = 0;
			del = Item.InStr(Delim, 1, StringComparison.CurrentCultureIgnoreCase);
			LHS = SystemExtensions.Left(Item, del - 1);
			// For "A<=B" with "<=", del is 2, so LHS is "A" and RHS is the last 4-2-2+1 = 1
			// character, "B".
			RHS = SystemExtensions.Right(Item, (SystemExtensions.Len(Item)) - del - SystemExtensions.Len(Delim) + 1);
			Test = Delim;
			return false;
		}
		}
}
