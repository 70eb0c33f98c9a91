/*
 * Breaks equation text into an ordered collection of parts. Runs of plain text become OTHER
 * entries, and each recognised function call becomes a FUNCTION entry keyed by argument role.
 * bParseStringToCol drives the scan: it parses CONV and LTS calls field by field itself and hands
 * every other known call to CreateManagedEquationFunctionObj, which pairs the semicolon-separated
 * arguments with the positional keys in the table that ManagedEquationsArguments builds. That
 * table and the list from Selectors are static caches filled on first use and handed out by
 * reference, so every caller shares one instance. bValidateTag checks tag ids wherever a tag
 * argument appears.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using MigrationSupport;
using static MigrationSupport.SystemExtensions;

namespace telroRia
{
    public static class Bill
    {
        public static bool g_bRunOK = false;

        /// <summary>
        /// Scans from Start toward the end of the string, using 1-based positions. Each OpenChar
        /// raises the depth and each CloseChar at depth above zero lowers it. The result is the
        /// first CloseChar at depth zero, or -1 when there is none.
        /// </summary>
        public static int FindCloseParen_lng(string Strg, int Start, string CloseChar = ")", string OpenChar = "(")
        {
            int nRetval = 0;
            // -1 stays the result when the scan reaches the end without an unmatched CloseChar,
            // and also when Start is past the end, since the loop then never runs. Start must be 1
            // or more, because Strings.Mid rejects a start of zero.
            nRetval = -1;

            int lCtr = 0;
            int lParenCt = 0;

            // The scan stops at the first CloseChar at depth zero: the one that matches.
            for (lCtr = Start; lCtr <= Strings.Len(Strg); lCtr++)
            {
                string cThisChar = "";

                cThisChar = Strings.Mid(Strg, lCtr, 1);
                // OpenChar and CloseChar are Like patterns rather than literals: a '*', '?', '#'
                // or '[' in them acts as a wildcard or character list, and CompareMethod.Text
                // makes letters match without regard to case.
                if (Operators.LikeString(cThisChar, OpenChar, CompareMethod.Text))
                {
                    QUAVEZAWindowUtils.PlusPlus(ref lParenCt);
                }
                else if (Operators.LikeString(cThisChar, CloseChar, CompareMethod.Text))
                {
                    if (lParenCt > 0)
                    {
                        lParenCt = lParenCt - 1;
                    }
                    else
                    {
                        // Example: Strg "a(b)c)d" with Start 1. The '(' at 2 raises the depth to
                        // 1, the ')' at 4 drops it back to 0, and the ')' at 6 meets depth zero,
                        // so 6 is returned.
                        nRetval = lCtr;
                        break;
                    }
                }
            }

            return nRetval;
        }

        /// <summary>
        /// Cache behind Selectors(). It stays empty until the first call without IncludeInfo, and
        /// it is replaced whenever such a call runs with Force.
        /// </summary>
        private static Microsoft.VisualBasic.Collection cSelectors = new Microsoft.VisualBasic.Collection();
        /// <summary>
        /// Appends the parts of sEquation to ColEquation in left-to-right order and returns true,
        /// or returns false with sError set. A tag that fails validation inside LTS instead reports
        /// through a message box. Nothing already in ColEquation is removed, and on failure the
        /// parts parsed before the error stay in it. sEquation is rewritten in place: one leading
        /// '=' is dropped, the text is trimmed and any .RUnq(...) segment is cut out. CurrSet must
        /// hold a "NUMNameCol" collection whenever a table-driven function appears.
        /// </summary>
        public static bool bParseStringToCol(ref string sEquation, ref string sError, Microsoft.VisualBasic.Collection ColEquation, Microsoft.VisualBasic.Collection CurrSet, bool ConvertMultiProductMemberTerms, string ForLHSEqn = "")
        {
            Microsoft.VisualBasic.Collection colFunctionBreakOutCol = null;
            Microsoft.VisualBasic.Collection colTags = null;

            string strFunction = "";
            int lCharIdx = 0;
            int lFunctionStartIdx = 0;
            int lMustBeNumberStartIdx = 0;
            int lMustBeNumberEndIdx = 0;
            int lTestSequenceIdx = 0;
            int lCloseParenIndex = 0;
            bool bTest = false;
            bool bMustBeNumber = false;
            string sVal = "";
            string sFunctionConv = "";
            string sMPFunc = "";
            string sSkipEqn = "";
            string sVariableName = "";
            string sUnitName = "";
            string sDefault = "";
            int lCtx = 0;
            int lSemiColonLoc = 0;
            string sFromUnit = "";
            string sToUnit = "";
            int ldb = 0;
            int rdb = 0;
            string sRangeFunction = "";
            string sTags = "";
            string sTag = "";
            string tmpError = "";
            Microsoft.VisualBasic.Collection colFuncArgs = null;
            int nArgsLen = 0;

            // All positions are 1-based, as in the VB Strings functions.
            // lMustBeNumberStartIdx..lMustBeNumberEndIdx marks pending plain text before the next
            // function, and lFunctionStartIdx is where the next '(' search begins.
            // lCloseParenIndex is the ')' of the last parsed function and is 0 before any has been
            // parsed.
            lCharIdx = 1;
            lMustBeNumberStartIdx = 1;
            lMustBeNumberEndIdx = 1;
            lFunctionStartIdx = 1;
            // Only one '=' is removed, and only when it is the very first character. ' =x' is
            // trimmed afterward but keeps its '='.
            if (Strings.LCase(Strings.Left(sEquation, 1)) == Strings.LCase("="))
            {
                sEquation = Strings.Right(sEquation, Strings.Len(sEquation) - 1);
            }


            sEquation = Strings.Trim(sEquation);

            // special case for counting like RUnq(.....)  (like operator = ID, eqn = Dep(RUnq(SA(SelectorID))+1
            if (Operators.LikeString(sEquation, "*.RUnq(*)*", CompareMethod.Text))
            {
                int lRUnqStart = 0;
                int lRUnqEnd = 0;
                // InStr returns the position of the '.', and ".RUnq(" is six characters, so +5
                // lands on its '('. Example: 'A.RUnq(B)+1' puts '(' at 7, and the first ')' after
                // it is at 9.
                lRUnqStart = Strings.InStr(sEquation, ".RUnq(", CompareMethod.Text) + 5;
                lRUnqEnd = Strings.InStr(lRUnqStart, sEquation, ")", CompareMethod.Text);
                string sRUnqFunc = "";
                sRUnqFunc = Strings.Mid(sEquation, lRUnqStart + 1, lRUnqEnd - lRUnqStart - 1);
                // Keeps everything before the '.' and everything after that ')', which removes the
                // whole .RUnq(...) segment. In the example, Left takes 'A' and Right takes the
                // last 11 - 9 = 2 characters, '+1', giving 'A+1'.
                sEquation = Strings.Left(sEquation, lRUnqStart - 6) + Strings.Right(sEquation, Strings.Len(sEquation) - lRUnqEnd);
            }

            {
                // nEqnLen is measured after the .RUnq removal and bounds every position below.
                // sEquation is not changed again inside this block.
                int nEqnLen = Strings.Len(sEquation);
                // Every '(' and ')' anywhere in the text is counted. Only the totals are compared,
                // not their order.
                for (int i = 1; i <= nEqnLen; i++)
                {
                    switch (Strings.Mid(sEquation, i, 1))
                    {
                        case "(":
                            {
                                ldb += 1;
                                break;
                            }

                        case ")":
                            {
                                rdb += 1;
                                break;
                            }
                    }
                }

                if (ldb != rdb)
                {
                    // Example: 'ST(a' gives "There is a parentheses mismatch. There are 1 left
                    // parenthesis and 0 right parentheses." The singular word is chosen only for a
                    // count of exactly 1.
                    sError = "There is a parentheses mismatch. There are " + ldb + " left " + (ldb == 1 ? "parenthesis" : "parentheses") + " and " + rdb + " right " + (rdb == 1 ? "parenthesis" : "parentheses") + ".";
                    return false;
                }
                else if (Strings.InStr(sEquation, ")(", CompareMethod.Text) > 0)
                {
                    sError = "A equation can not contain )(. There must be some operator between parentheses.";
                    return false;
                }

                string sChar = "";
                // Each pass emits at most one pending plain-text part and one function part, then
                // moves every index past the function's ')'. The loop ends once lCloseParenIndex
                // reaches the last character. That happens either because a function closed at the
                // very end or because the default branch of the second switch sets it to nEqnLen.
                while (lCloseParenIndex < nEqnLen & lMustBeNumberEndIdx <= nEqnLen)
                {
                    bool bWorkingOK;
                    do
                    {
                        // The search resumes at lFunctionStartIdx. That is either just past the
                        // last function's ')' or, after a '(' that turned out not to be a
                        // function, one past that '('.
                        lFunctionStartIdx = Strings.InStr(lFunctionStartIdx, sEquation, "(", CompareMethod.Text);
                        // find the first ( after last function has been parsed.
                        if (lFunctionStartIdx != 0)  // could be 0 if their are no functions left.
                        {
                            // A '(' as the very first character has no name before it. strFunction
                            // becomes '(', which matches no function, so the default branch skips
                            // it and the '(' stays in the pending plain text starting at position
                            // 1.
                            if (lFunctionStartIdx == 1 & Strings.LCase(Strings.Left(sEquation, 1)) == Strings.LCase("("))
                            {
                                lCharIdx = 1;
                                lTestSequenceIdx = lCharIdx;
                                lMustBeNumberEndIdx = lCharIdx;
                                strFunction = "(";
                            }
                            else
                            {
                                // The walk starts at the '(' minus one, but the do loop decrements
                                // before testing, so the character right before '(' is taken into
                                // the name without a check. It stops on the first character
                                // outside A–Z (digits and '_' included) or at position 0. Example:
                                // in '2*ST(x)' the '(' is at 5; the walk tests 3 ('S') and then 2
                                // ('*'), where it stops.
                                lCharIdx = lFunctionStartIdx - 1;

                                bool bIsLetter;
                                do
                                { // walk until last char that is not (, so closest non alphabet char to the destination function
                                    lCharIdx -= 1;
                                    if (lCharIdx == 0)          // reached the start of the equation
                                    {
                                        break;
                                    }

                                    sChar = Strings.Mid(sEquation, lCharIdx, 1);
                                    // sChar is always one character here because lCharIdx stays
                                    // between 1 and nEqnLen, so [0] exists.
                                    bIsLetter = Strings.UCase(sChar)[0] >= 'A' & Strings.UCase(sChar)[0] <= 'Z';
                                }
                                while (bIsLetter);

                                // Whether the walk stopped on a non-letter or ran off the front to
                                // 0, adding one lands on the name's first character. For '2*ST(x)'
                                // this gives 3; for 'ST(x)' the walk reaches 0 and this gives 1.
                                // The start of the name also closes the pending plain-text range.
                                lCharIdx += 1;
                                lTestSequenceIdx = lCharIdx;
                                lMustBeNumberEndIdx = lCharIdx;

                                // Any non-blank text between the end of the previous part and this
                                // name must be emitted as a plain part before the function. That
                                // text may be an operator, a number, or earlier text skipped as a
                                // non-function. Example: for '2*ST(x)' the range 1..2 holds '2*',
                                // so bMustBeNumber is set.
                                if (Strings.Trim(Strings.Mid(sEquation, lMustBeNumberStartIdx, lMustBeNumberEndIdx - lMustBeNumberStartIdx)) != "" & lMustBeNumberStartIdx < lMustBeNumberEndIdx)
                                {
                                    bMustBeNumber = true;
                                }

                                // The name is the letters from the walk's start up to the '('. For
                                // '2*(x)' the walk stops at once on '2', so the name is '*', which
                                // matches no function.
                                strFunction = Strings.Mid(sEquation, lTestSequenceIdx, (lFunctionStartIdx == 0 ? nEqnLen + 1 : lFunctionStartIdx) - lTestSequenceIdx);
                            }
                        }
                        else // parse the rest of the equation
                        {
                            // No '(' remains, so the text from lMustBeNumberStartIdx to the end
                            // becomes the final plain part. The empty name selects the "" case
                            // below, which flushes it.
                            lMustBeNumberEndIdx = nEqnLen + 1;
                            strFunction = "";
                            bMustBeNumber = true;
                        }

                        // UCase makes the name match case-insensitive. The "" case shares this
                        // branch so the end-of-text part is flushed through the same code as the
                        // text before a function.
                        switch (Strings.UCase(strFunction)) // is it the beginning of a function
                        {
                            case "ST":
                            case "SA":
                            case "UAS":
                            case "DAS":
                            case "UC":
                            case "DC":
                            case "UV":
                            case "UTS":
                            case "DTS":
                            case "NT":
                            case "ATS":
                            case "RTS":
                            case "LTS":
                            case "CONV":
                            case "DPTS":
                            case "UPTS":
                            case "UPS":
                            case "DPS":
                            case "SP":
                            case "UPC":
                            case "DPC":
                            case "EXISTS":
                            case "GC":
                            case "GP":
                            case "GS":
                            case "LOOKUP":
                            case "":
                                {
                                    // A function is rejected when an earlier function has closed
                                    // and only blanks lie between that ')' and this name. Example:
                                    // 'ST(a)SA(b)' fails here, because the range between the ')'
                                    // at 5 and 'SA' at 6 is empty. 'ST(a)+SA(b)' passes because
                                    // the '+' sets bMustBeNumber.
                                    if (lCloseParenIndex != 0 & !bMustBeNumber)
                                    {
                                        sError = "Error in formula. Functions must be seperated by an operator. I.E. ST(...)+SAT(...)";
                                        return false;
                                    }

                                    if (bMustBeNumber == true)
                                    {
                                        // The pending range ends just before the function name,
                                        // and its text is trimmed. Plain parentheses stay in it.
                                        // For '2*(1+ST(x))' the part is '2*(1+', and the closing
                                        // ')' after ST's ')' later becomes a part of its own.
                                        sVal = Strings.Trim(Strings.Mid(sEquation, lMustBeNumberStartIdx, lMustBeNumberEndIdx - lMustBeNumberStartIdx));
                                        colFunctionBreakOutCol = new Microsoft.VisualBasic.Collection();
                                        CreateStringColFromString(sVal, colFunctionBreakOutCol);
                                        ColEquation.Add(colFunctionBreakOutCol);
                                        colFunctionBreakOutCol = null;
                                        bMustBeNumber = false;
                                    }

                                    // bTest set to true ends the inner search with this name
                                    // selected.
                                    bTest = true;
                                    break;
                                }
                            default:
                                {
                                    // Not a function: the next search starts one past this '('.
                                    // Because lMustBeNumberStartIdx is not moved, the skipped text
                                    // stays inside the pending plain range and is emitted together
                                    // with whatever precedes the next real function.
                                    bTest = false;
                                    lFunctionStartIdx += 1;
                                    lCharIdx = lFunctionStartIdx;
                                    bMustBeNumber = true;
                                    break;
                                }
                        }
                        // The search also stops without a match when the pending end or the last
                        // ')' reaches the final character. In that case strFunction is not a known
                        // name, so the default branch of the next switch ends the outer loop.
                        bWorkingOK = (!bTest) & (lMustBeNumberEndIdx < nEqnLen & lCloseParenIndex < nEqnLen);
                    }
                    while (bWorkingOK);       // keep looking for functions until we find a good one see above function name define "strFunction" or we hit the end of the line

                    colFuncArgs = new Microsoft.VisualBasic.Collection();

                    switch (Strings.UCase(strFunction))
                    {
                        case "CONV":
                            {
                                // The call ends at the first ')' after its '(', and
                                // lCloseParenIndex keeps that position so the next scan resumes
                                // after it. The call text is upper-cased, so both units are stored
                                // in upper case.
                                lCloseParenIndex = Strings.InStr(lFunctionStartIdx, sEquation, ")", CompareMethod.Text);
                                sFunctionConv = Strings.UCase(Strings.Trim(Strings.Mid(sEquation, lTestSequenceIdx, lCloseParenIndex - lTestSequenceIdx + 1)));
                                string sFuncOut = "";
                                bParseSingleFunctionToCol(sFunctionConv, sError, ref sFuncOut, ref colFuncArgs, ref nArgsLen);

                                MigrationSupport.GlobalException.Clear();
                                try
                                {
                                    // Positions here are within sFunctionConv, not the equation.
                                    // Example: 'CONV(HR;MIN)' has '(' at 5, so the from-unit
                                    // starts at 6. The ';' is at 8, which makes the from-unit
                                    // 'HR'. The to-unit then runs from 9 to the ')' at 12, giving
                                    // 'MIN'.
                                    lCtx = Strings.InStr(sFunctionConv, "(", CompareMethod.Text) + 1;
                                    // When no ';' is found, InStr gives 0 and Mid gets a negative
                                    // length. Mid then throws, and the catch below reports the
                                    // usage message.
                                    lSemiColonLoc = Strings.InStr(lCtx + 1, sFunctionConv, ";", CompareMethod.Text);
                                    sFromUnit = Strings.Mid(sFunctionConv, lCtx, lSemiColonLoc - lCtx);
                                    if (sFromUnit == "" | lCtx == 0 | lSemiColonLoc == 0)
                                    {
                                        sError = "Error in CONV function. Format should be CONV(From Unit; To Unit)";
                                        return false;
                                    }

                                    lCtx = lSemiColonLoc + 1;
                                    // The search starts one past the to-unit's first character. An
                                    // empty to-unit, as in 'CONV(HR;)', therefore finds no ')' and
                                    // the negative length sends it to the catch.
                                    lSemiColonLoc = Strings.InStr(lCtx + 1, sFunctionConv, ")", CompareMethod.Text);
                                    sToUnit = Strings.Mid(sFunctionConv, lCtx, lSemiColonLoc - lCtx);
                                    if (sToUnit == "" | lSemiColonLoc == 0)
                                    {
                                        sError = "Error in CONV function. Format should be CONV(From Unit; To Unit)";
                                        return false;
                                    }
                                }
                                catch (Exception)
                                {
                                    sError = "Error in CONV function. Format should be CONV(From Unit; To Unit)";
                                    return false;
                                }

                                colFunctionBreakOutCol = new Microsoft.VisualBasic.Collection();
                                // CreateCONVCol splits each unit into its UNIT and DUNIT halves
                                // under FROM and TO keys.
                                CreateCONVCol(sFromUnit, sToUnit, colFunctionBreakOutCol);
                                ColEquation.Add(colFunctionBreakOutCol);
                                colFunctionBreakOutCol = null;
                                break;
                            }

                        case "ST":
                        case "GP":
                        case "EXISTS":
                        case "SA":
                        case "SP":
                        case "UC":
                        case "UPC":
                        case "DC":
                        case "DPC":
                        case "UV":
                        case "UTS":
                        case "UPTS":
                        case "UAS":
                        case "UPS":
                        case "DTS":
                        case "DPTS":
                        case "DAS":
                        case "DPS":
                        case "NT":
                        case "RTS":
                        case "ATS":
                        case "GC":
                        case "GS":
                        case "LOOKUP":
                            {
                                // Uses the same first-')' rule as CONV, but the text keeps its
                                // case. CreateManagedEquationFunctionObj fills
                                // colFunctionBreakOutCol with TYPE, FUNCTION and one key per
                                // argument role, and writes format problems to sError.
                                lCloseParenIndex = Strings.InStr(lFunctionStartIdx, sEquation, ")", CompareMethod.Text);
                                sFunctionConv = Strings.Trim(Strings.Mid(sEquation, lTestSequenceIdx, lCloseParenIndex - lTestSequenceIdx + 1));
                                colFunctionBreakOutCol = new Microsoft.VisualBasic.Collection();
                                CreateManagedEquationFunctionObj(sFunctionConv, ref sError, colFunctionBreakOutCol, ref nArgsLen);

                                // variable given as a selector name: swap variable and selector
                                if (QUAVEZACollections.ItemExist_bln(Selectors(), colFunctionBreakOutCol["VARIABLE"]))
                                {
                                    // The swap happens only when the SELECTOR value is also a name
                                    // in CurrSet's NUMNameCol. After the swap, VARIABLE holds that
                                    // name and SELECTOR holds the selector word.
                                    if (QUAVEZACollections.ItemExist_bln((Microsoft.VisualBasic.Collection)CurrSet["NUMNameCol"], colFunctionBreakOutCol["SELECTOR"]))
                                    {
                                        string OldVariableName = "";
                                        OldVariableName = SystemExtensions.ToStr(colFunctionBreakOutCol["VARIABLE"]);

                                        string NewSelectorName = "";
                                        NewSelectorName = SystemExtensions.ToStr(colFunctionBreakOutCol["SELECTOR"]);
                                        eVSMNVUHideShow.AddKeyedProperty(colFunctionBreakOutCol, NewSelectorName, "VARIABLE", true, false);
                                        eVSMNVUHideShow.AddKeyedProperty(colFunctionBreakOutCol, OldVariableName, "SELECTOR", true, false);
                                    }
                                }

                                // The part is added before the member-term edits below. Those
                                // edits still show in ColEquation because ColEquation references
                                // the same collection object.
                                ColEquation.Add(colFunctionBreakOutCol);
                                if (ConvertMultiProductMemberTerms)
                                {
                                    if (Operators.LikeString(SystemExtensions.ToStr(colFunctionBreakOutCol["VARIABLE"]), "*.*", CompareMethod.Text))     // must be tag.var
                                    {
                                        string sVarFromFunnyTagVar = "";
                                        string sProdMemberTerm = "";
                                        // The split is at the first '.': 'Cost.Widget' gives
                                        // 'Cost', and reading from position Len + 2 gives
                                        // 'Widget'. It is applied only when the full dotted text
                                        // is not a name in NUMNameCol but its prefix is. VARIABLE
                                        // is then replaced by the prefix, and the suffix is stored
                                        // under product-member.
                                        sVarFromFunnyTagVar = Strings.Left(SystemExtensions.ToStr(colFunctionBreakOutCol["VARIABLE"]), Strings.InStr(SystemExtensions.ToStr(colFunctionBreakOutCol["VARIABLE"]), ".", CompareMethod.Text) - 1);
                                        sProdMemberTerm = Strings.Mid(SystemExtensions.ToStr(colFunctionBreakOutCol["VARIABLE"]), Strings.Len(sVarFromFunnyTagVar) + 2);
                                        sProdMemberTerm = Strings.Trim(sProdMemberTerm);
                                        if (!QUAVEZACollections.ItemExist_bln((Microsoft.VisualBasic.Collection)CurrSet["NUMNameCol"], colFunctionBreakOutCol["VARIABLE"]))  // special funny business below only if the variable does not exist
                                        {
                                            if (QUAVEZACollections.ItemExist_bln((Microsoft.VisualBasic.Collection)CurrSet["NUMNameCol"], sVarFromFunnyTagVar))
                                            {
                                                eVSMNVUHideShow.AddKeyedProperty(colFunctionBreakOutCol, sVarFromFunnyTagVar, "VARIABLE", true, false);  // strip off product member name and put in col
                                                eVSMNVUHideShow.AddKeyedProperty(colFunctionBreakOutCol, sProdMemberTerm, "product-member", true, false);
                                            }
                                        }
                                    }
                                }
                                colFunctionBreakOutCol = null;
                                lCtx = Strings.InStr(sFunctionConv, "(", CompareMethod.Text) + 1;
                                lSemiColonLoc = lCtx + nArgsLen;
                                break;
                            }

                        case "LTS":
                            {
                                lCloseParenIndex = Strings.InStr(lFunctionStartIdx, sEquation, ")", CompareMethod.Text);
                                // After the name walk lCharIdx equals lTestSequenceIdx, so this
                                // length matches the other branches. The whole call is
                                // upper-cased, so the name, units, default and tags are all stored
                                // in upper case.
                                sFunctionConv = Strings.UCase(Strings.Trim(Strings.Mid(sEquation, lTestSequenceIdx, lCloseParenIndex - lCharIdx + 1)));
                                // get the lts functin string here
                                string sFuncOut = "";
                                bParseSingleFunctionToCol(sFunctionConv, sError, ref sFuncOut, ref colFuncArgs, ref nArgsLen);
                                MigrationSupport.GlobalException.Clear();

                                // Each field runs from just past the previous ';' up to the next
                                // ';', with that search starting one character later. Math.Max
                                // turns a missing ';' into an empty field instead of a negative
                                // Mid length, and the empty field then fails the check. A non-zero
                                // GlobalException number left since the Clear above also fails
                                // each field.
                                lCtx = Strings.InStr(sFunctionConv, "(", CompareMethod.Text) + 1;
                                lSemiColonLoc = Strings.InStr(lCtx + 1, sFunctionConv, ";", CompareMethod.Text);
                                sVariableName = Strings.Mid(sFunctionConv, lCtx, Math.Max(lSemiColonLoc - lCtx, 0));
                                if (!(sVariableName != "" & lCtx != 0 & lSemiColonLoc != 0) | MigrationSupport.GlobalException.Instance.Number != 0)
                                {
                                    sError = "Error in LTS function. Format should be LTS(Var. Name; Units; Default; Skip Eqn; Range Function; Tags [seperated by commas])";
                                    return false;
                                }

                                lCtx = lSemiColonLoc + 1;
                                lSemiColonLoc = Strings.InStr(lCtx + 1, sFunctionConv, ";", CompareMethod.Text);
                                sUnitName = Strings.Mid(sFunctionConv, lCtx, Math.Max(lSemiColonLoc - lCtx, 0));
                                if (!(sUnitName != "" & lSemiColonLoc != 0) | MigrationSupport.GlobalException.Instance.Number != 0)
                                {
                                    sError = "Error in LTS function. Format should be LTS(Var. Name; Units; Default; Skip Eqn; Range Function; Tags [seperated by commas])";
                                    return false;
                                }

                                lCtx = lSemiColonLoc + 1;
                                lSemiColonLoc = Strings.InStr(lCtx + 1, sFunctionConv, ";", CompareMethod.Text);
                                // A one-character default still works, because the ';' search
                                // starts at the second character of the field. In
                                // 'LTS(CT;SEC;0;SKIP;SUM;A01;B02)' the default field starts at 12
                                // and the ';' is found at 13, giving '0'.
                                sDefault = Strings.Mid(sFunctionConv, lCtx, Math.Max(lSemiColonLoc - lCtx, 0));
                                if (!(sDefault != "" & lSemiColonLoc != 0) | MigrationSupport.GlobalException.Instance.Number != 0)
                                {
                                    sError = "Error in LTS function. Format should be LTS(Var. Name; Units; Default; Skip Eqn; Range Function; Tags [seperated by commas])";
                                    return false;
                                }

                                lCtx = lSemiColonLoc + 1;
                                lSemiColonLoc = Strings.InStr(lCtx + 1, sFunctionConv, ";", CompareMethod.Text);
                                sSkipEqn = Strings.Mid(sFunctionConv, lCtx, Math.Max(lSemiColonLoc - lCtx, 0));
                                if (!(sSkipEqn != "" & lSemiColonLoc != 0) | MigrationSupport.GlobalException.Instance.Number != 0)
                                {
                                    sError = "Error in LTS function. Format should be LTS(Var. Name; Units; Default; Skip Eqn; Range Function; Tags [seperated by commas])";
                                    return false;
                                }

                                // Compared in lower case, so any casing of SKIP or APPLY passes.
                                // The value is already upper-cased by this point.
                                if (!(Strings.LCase(sSkipEqn) == Strings.LCase("SKIP")) && !(Strings.LCase(sSkipEqn) == Strings.LCase("APPLY")))
                                {
                                    sError = "Error in LTS function. 'Skip Eqn' must be 'SKIP' or 'APPLY'";
                                    return false;
                                }

                                lCtx = lSemiColonLoc + 1;
                                lSemiColonLoc = Strings.InStr(lCtx + 1, sFunctionConv, ";", CompareMethod.Text);
                                sRangeFunction = Strings.Mid(sFunctionConv, lCtx, Math.Max(lSemiColonLoc - lCtx, 0));
                                if (!(sRangeFunction != "" & lSemiColonLoc != 0) | MigrationSupport.GlobalException.Instance.Number != 0)
                                {
                                    sError = "Error in LTS function. Format should be LTS(Var. Name; Units; Default; Skip Eqn; Range Function; Tags [seperated by commas])";
                                    return false;
                                }

                                lCtx = lSemiColonLoc + 1;
                                lSemiColonLoc = Strings.InStr(lCtx + 1, sFunctionConv, ")", CompareMethod.Text);
                                // The tags field alone ends at ')' instead of ';', so every ';'
                                // after the range function stays inside it. In the LTS example
                                // above, the field runs from 23 to the ')' at 30 and holds
                                // 'A01;B02'.
                                sTags = Strings.Mid(sFunctionConv, lCtx, Math.Max(lSemiColonLoc - lCtx, 0));
                                if (!(sTags != "" & lSemiColonLoc != 0) | MigrationSupport.GlobalException.Instance.Number != 0)
                                {
                                    sError = "Error in LTS function. Format should be LTS(Var. Name; Units; Default; Skip Eqn; Range Function; Tags [seperated by commas])";
                                    return false;
                                }


                                sTag = "";
                                colTags = new Microsoft.VisualBasic.Collection();
                                // The tags are split on ';' one character at a time. Each
                                // character is trimmed as it is appended, so spaces inside a tag
                                // vanish: 'A 01' becomes 'A01'. Every finished tag must pass
                                // bValidateTag before it is added.
                                for (int nCtrA = 1; nCtrA <= Strings.Len(sTags); nCtrA++)
                                {
                                    if (Strings.LCase(Strings.Mid(sTags, nCtrA, 1)) != Strings.LCase(";"))
                                    {
                                        sTag = sTag + Strings.Trim(Strings.Mid(sTags, nCtrA, 1));
                                    }
                                    else
                                    {
                                        if (!bValidateTag(ref sTag, ref tmpError))
                                        {
                                            // Run mode 1 suppresses the message box; in either
                                            // mode the whole parse fails. The reason goes to
                                            // tmpError and the box, not to sError.
                                            if (eVSMBatch.g_lRunMode != 1)
                                            {
                                                QUAVEZAWindowUtils.Msgbox("'Selected' " + tmpError, MigrationSupport.Utils.MsgBoxStyle.Critical, "", "");
                                            }

                                            return false;
                                        }

                                        colTags.Add(sTag);
                                        sTag = "";
                                    }

                                    // The last tag has no ';' after it, so it is flushed when the
                                    // final character is reached. A trailing ';' leaves sTag
                                    // empty, so nothing more is added. Two ';' in a row fail,
                                    // because the empty tag between them is shorter than two
                                    // characters. Example: 'A01;B02' adds A01 at the ';' and B02
                                    // here.
                                    if (nCtrA == Strings.Len(sTags) && Strings.Trim(sTag) != "")
                                    {
                                        if (!bValidateTag(ref sTag, ref tmpError))
                                        {
                                            if (eVSMBatch.g_lRunMode != 1)
                                            {
                                                QUAVEZAWindowUtils.Msgbox("'Selected' " + tmpError, MigrationSupport.Utils.MsgBoxStyle.Critical, "", "");
                                            }

                                            return false;
                                        }

                                        colTags.Add(sTag);
                                    }
                                }

                                colFunctionBreakOutCol = new Microsoft.VisualBasic.Collection();
                                CreateLTSCol(sVariableName, sUnitName, sDefault, sSkipEqn, sRangeFunction, sMPFunc, colTags, colFunctionBreakOutCol);

                                ColEquation.Add(colFunctionBreakOutCol);

                                colFunctionBreakOutCol = null;
                                colTags = null;
                                break;
                            }

                        default:
                            {
                                // Reached when no function name was selected: either the
                                // end-of-text part was just emitted, or the search stopped without
                                // a match. Setting lCloseParenIndex to nEqnLen ends the outer
                                // loop.
                                lCloseParenIndex = nEqnLen;
                                break;
                            }
                    }

                    lMustBeNumberStartIdx = lCloseParenIndex + 1;     // set beginning search location for next atom
                    lMustBeNumberEndIdx = lMustBeNumberStartIdx;
                    lTestSequenceIdx = lMustBeNumberStartIdx;
                    lCharIdx = lCloseParenIndex + 1;
                    lFunctionStartIdx = lCharIdx;
                }

                colFunctionBreakOutCol = null;
                colTags = null;
            }

            // The result is true here even if CreateManagedEquationFunctionObj wrote a message to
            // sError along the way.
            return true;
        }

        /// <summary>
        /// Turns a plain-text run, such as '2*(1+', into a part with TYPE OTHER and the text under
        /// STRING. The result is always false, the bool default.
        /// </summary>
        public static bool CreateStringColFromString(string Str, Microsoft.VisualBasic.Collection colSingleFunction)
        {
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, "OTHER", "TYPE", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, Str, "STRING", true, false);
            return default;
        }

        /// <summary>
        /// Fills FuncObj for one table-driven call by pairing its arguments with the table row's
        /// keys by position. For 'ST(CT;SEC;0;SKIP)' that gives TYPE FUNCTION, FUNCTION ST,
        /// VARIABLE CT, UNIT and DUNIT from SEC, DEFAULT 0 and SKIPEQN SKIP. Problems go to sError,
        /// and every path returns false. A wrong argument count or a blank argument does not stop
        /// the filling. ArgsLen receives the length of the text between the parentheses.
        /// </summary>
        private static bool CreateManagedEquationFunctionObj(string FuncStr, ref string sError, Microsoft.VisualBasic.Collection FuncObj, ref int ArgsLen)
        {
            bool nRetval = false;
            Microsoft.VisualBasic.Collection ArgsCol = null;
            ManagedEquationsArguments(ref ArgsCol);

            string sFuncName = "";

            Microsoft.VisualBasic.Collection colArgsLocal = new Microsoft.VisualBasic.Collection();
            bParseSingleFunctionToCol(FuncStr, sError, ref sFuncName, ref colArgsLocal, ref ArgsLen);


            Microsoft.VisualBasic.Collection colFuncArgObj = null;
            // A name missing from the table shows a message box, trips the debug assert and
            // returns with FuncObj untouched.
            if (!QUAVEZACollections.ItemExist_bln(ArgsCol, sFuncName))
            {
                QUAVEZAWindowUtils.Msgbox("Managed equation function " + sFuncName + " not supported", MigrationSupport.Utils.MsgBoxStyle.OkOnly, "", "");
                MOD_Test.DebugO.Assert(false);
                return nRetval;
            }

            colFuncArgObj = (Microsoft.VisualBasic.Collection)ArgsCol[sFuncName];

            // just check to make sure . . .
            Microsoft.VisualBasic.Collection ThisArgObj = null;
            int nArgsCtr = 0;
            string sFuncMessage = "";
            // The usage message is built from the row's display names. For ST it reads "Error in
            // ST function. Format should be ST( Var. Name; Units; Default; Skip Eqn.; Opt MFunc)".
            sFuncMessage = "Error in " + sFuncName + " function. Format should be " + sFuncName + "(";
            foreach (object oArg in (Microsoft.VisualBasic.Collection)colFuncArgObj["args"])
            {
                ThisArgObj = (Microsoft.VisualBasic.Collection)oArg;
                nArgsCtr = nArgsCtr + 1;
                sFuncMessage = sFuncMessage + (nArgsCtr > 1 ? ";" : "") + " " + SystemExtensions.ToStr(ThisArgObj["name"]);
            }
            if (QUAVEZAText.CBoolU(SystemExtensions.ToStr(colFuncArgObj["mult-prod-enabled"])))
            {
                sFuncMessage = sFuncMessage + "; Opt MFunc";
            }

            sFuncMessage = sFuncMessage + ")";
            // let's make sure right # of args

            Microsoft.VisualBasic.Collection colArgObj = null;
            colArgObj = (Microsoft.VisualBasic.Collection)colFuncArgObj["args"];
            // Too few arguments record the usage message. The loop below stops at the last typed
            // argument.
            if (colArgsLocal.Count < ((Microsoft.VisualBasic.Collection)colFuncArgObj["args"]).Count)
            {
                sError = sFuncMessage;
            }
            else if (colArgsLocal.Count > ((Microsoft.VisualBasic.Collection)colFuncArgObj["args"]).Count)
            {
                if (QUAVEZAText.CBoolU(SystemExtensions.ToStr(colFuncArgObj["mult-prod-enabled"])))
                {
                    if (colArgsLocal.Count > ((Microsoft.VisualBasic.Collection)colFuncArgObj["args"]).Count + 1)
                    {
                        sError = sFuncMessage;
                    }
                    else if (colArgsLocal.Count == ((Microsoft.VisualBasic.Collection)colFuncArgObj["args"]).Count + 1)
                    {
                        // The row's args are copied into a new collection before MPFUNC is
                        // appended. ArgsCol is the shared cached table, so appending to the row
                        // itself would change it for every later call.
                        colArgObj = new Microsoft.VisualBasic.Collection();
                        QUAVEZACollections.PutCollectionItemsInAnotherCollection(colFuncArgObj["args"], colArgObj, "", false, false, false);
                        Microsoft.VisualBasic.Collection colMultProdArg = new Microsoft.VisualBasic.Collection();
                        // The appended entry carries only a key, MPFUNC, and no display name.
                        colMultProdArg.Add("MPFUNC", "key");
                        colArgObj.Add(colMultProdArg);
                    }
                }
                else
                {
                    sError = sFuncMessage;
                }
            }


            FuncObj.Add(new Microsoft.VisualBasic.Collection(), "keys"); // keys col lets us loop through function(FuncObj).
            eVSMNVUHideShow.AddKeyedProperty(FuncObj, "FUNCTION", "TYPE", true, true);
            eVSMNVUHideShow.AddKeyedProperty(FuncObj, sFuncName, "FUNCTION", true, true);


            // i walks colArgsLocal in step with the row's entries, so the n-th argument gets the
            // n-th key. With too few arguments the loop stops early, and the remaining keys are
            // never added to FuncObj.
            int i = 1;
            string sVar = "";

            foreach (Microsoft.VisualBasic.Collection thecol in colArgObj)
            {
                if (i > colArgsLocal.Count)
                    break;
                sVar = SystemExtensions.ToStr(colArgsLocal[i]);
                if (!Operators.LikeString(SystemExtensions.ToStr(thecol["key"]), "UNIT", CompareMethod.Text))
                {
                    // Some keys get a value check. SKIPEQN must be SKIP or APPLY in any case, the
                    // three tag keys must pass bValidateTag, and MPFUNC must be one of the seven
                    // listed functions. Any of these failures returns at once and leaves FuncObj
                    // partly filled.
                    switch (SystemExtensions.ToStr(thecol["key"]))
                    {
                        case "SKIPEQN":
                            {
                                if (!Operators.LikeString(sVar, "SKIP", CompareMethod.Text) && !Operators.LikeString(sVar, "APPLY", CompareMethod.Text))
                                {
                                    sError = "Error in " + sFuncName + " function. '" + SystemExtensions.ToStr(thecol["name"]) + "' must be 'SKIP' or 'APPLY'";
                                    return nRetval;
                                }

                                break;
                            }
                        case "TAG":
                        case "FROM TAG":
                        case "TO TAG":
                            {
                                // bValidateTag trims sVar in place, so the value stored below is
                                // the trimmed tag.
                                if (!bValidateTag(ref sVar, ref sError))
                                {
                                    sError = "'Tag Range Function' " + sError;
                                    return nRetval;
                                }

                                break;
                            }

                        case "MPFUNC":
                            {
                                Microsoft.VisualBasic.Collection MPFuncCol = null;
                                MPFuncCol = QUAVEZACollections.NewCollectionKeyByV_col("AVG", "SUM", "PRODUCT", "MIN", "MAX", "RANGE", "NONE");
                                if (!QUAVEZACollections.ItemExist_bln(MPFuncCol, sVar))
                                {
                                    string sMPFuncs = "";
                                    QUAVEZAText.JoinStringCol(MPFuncCol, ref sMPFuncs, ", ");
                                    // Example: an MPFUNC of 'MEAN' gives "Invalid multi-product
                                    // function found: MEAN", two carriage returns, and then the
                                    // allowed names joined with ", ".
                                    sError = "Invalid multi-product function found: " + sVar + "\r\rAllowable: " + sMPFuncs;
                                    return nRetval;
                                }
                                break;
                            }
                    }

                    // A blank value only records a message. The empty value is still stored under
                    // its key, and the loop continues.
                    if (sVar == "")
                    {
                        sError = "Error in " + sFuncName + " function. '" + SystemExtensions.ToStr(thecol["name"]) + "' cannot be blank";
                    }

                    eVSMNVUHideShow.AddKeyedProperty(FuncObj, sVar, SystemExtensions.ToStr(thecol["key"]), true, true);
                }
                else // unit is really unit & dunit jammed together .. so break them out for easy access
                {
                    string sUnit = "";
                    string sDunit = "";
                    eVSMUnitFractions.BreakExcelUnit(ref sUnit, ref sDunit, sVar);
                    eVSMNVUHideShow.AddKeyedProperty(FuncObj, sUnit, "UNIT", true, true);
                    eVSMNVUHideShow.AddKeyedProperty(FuncObj, sDunit, "DUNIT", true, true);
                }

                QUAVEZAWindowUtils.PlusPlus(ref i);
            }
            return nRetval;
        }

        /// <summary>
        /// Splits 'NAME(args)' into the name before the first '(' and the arguments split on ';'.
        /// The last character is dropped whatever it is, so the text must end with its ')'.
        /// Example: 'ST(A;B)' has '(' at 3, so the name is 'ST' and the argument text is the 7 - 3
        /// - 1 = 3 characters 'A;B'. ArgsLen is 3 and the result is always false.
        /// </summary>
        private static bool bParseSingleFunctionToCol(string sFunction, string sError, ref string FunctionName, ref Microsoft.VisualBasic.Collection FunctionCol, ref int ArgsLen)
        {
            int lOpenParenIndex = 0;
            lOpenParenIndex = Strings.InStr(sFunction, "(", CompareMethod.Text);
            FunctionName = Strings.Left(sFunction, lOpenParenIndex - 1);
            string sRestofString = "";
            sRestofString = Strings.Mid(sFunction, lOpenParenIndex + 1, Strings.Len(sFunction) - lOpenParenIndex - 1);
            FunctionCol = new Microsoft.VisualBasic.Collection();
            QUAVEZAText.SplitToCol(sRestofString, ";", FunctionCol, false, true);
            ArgsLen = Strings.Len(sRestofString);
            return default;
        }

        /// <summary>
        /// Builds a CONV part with TYPE FUNCTION and FUNCTION CONV, then splits each unit text with
        /// BreakExcelUnit into FROM UNIT/FROM DUNIT and TO UNIT/TO DUNIT. sUnit and sDUnit are
        /// reused for the second split, so the from-values must be stored before that call
        /// overwrites them. The result is always false.
        /// </summary>
        public static bool CreateCONVCol(string sFromUnit, string sToUnit, Microsoft.VisualBasic.Collection colSingleFunction)
        {
            string sDUnit = "";
            string sUnit = "";

            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, "FUNCTION", "TYPE", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, "CONV", "FUNCTION", true, false);
            eVSMUnitFractions.BreakExcelUnit(ref sUnit, ref sDUnit, sFromUnit);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, sUnit, "FROM UNIT", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, sDUnit, "FROM DUNIT", true, false);

            eVSMUnitFractions.BreakExcelUnit(ref sUnit, ref sDUnit, sToUnit);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, sUnit, "TO UNIT", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, sDUnit, "TO DUNIT", true, false);
            return default;
        }

        /// <summary>
        /// Argument table for the 24 table-driven functions, keyed by function name and filled once
        /// by ManagedEquationsArguments. CONV and LTS have no row; bParseStringToCol parses them
        /// itself.
        /// </summary>
        private static Microsoft.VisualBasic.Collection ArgsByFunction = new Microsoft.VisualBasic.Collection();
        /// <summary>
        /// Fills the table on the first call and hands back the same instance every time. A caller
        /// that adds to ArgsCol, or to a row inside it, therefore changes it for all later calls.
        /// In each row the trailing arguments give each argument's display name and then its key,
        /// in call order. The result is always false.
        /// </summary>
        public static bool ManagedEquationsArguments(ref Microsoft.VisualBasic.Collection ArgsCol)
        {

            // name and key of each function argument
            // arg name          key
            if (ArgsByFunction.Count == 0)
            {
                // Row order fixes argument positions. For ATS, the call ATS(CT;SEC;0;SKIP;SUM)
                // maps its arguments to VARIABLE, UNIT, DEFAULT, SKIPEQN and RANGE FUNCTION, and a
                // sixth argument would be read as MPFUNC.
                ArgsByFunction.Add(FunctionArgsObj_col("ATS", "cNUMEPATS", true, "The ATS Option selects the RHS Variable from every tag on the map where it exists and makes a list. The Excel function in the pull-down menu (below) operates on this list when the equation is applied." + Constants.vbCrLf + Constants.vbCrLf + "Typical usage might be to sum up the 'total NVA time' for a map.", "All Tags - ATS", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Range Function", "RANGE FUNCTION"), "ATS");
                ArgsByFunction.Add(FunctionArgsObj_col("DAS", "cNUMEPDAS", true, "The DAS Option selects the RHS Variable from those attached to the middle of the downstream sequence arrows connected to the target tag. The Excel function in the pull-down menu (below) operates on this list when the equation is applied." + Constants.vbCrLf + Constants.vbCrLf + "", "Downstream Arrow(s) - DAS", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Range Function", "RANGE FUNCTION"), "DAS");
                ArgsByFunction.Add(FunctionArgsObj_col("DC", "cNUMEPDC", true, "The DC Option is only applicable where the LHS target is directly connected to the middle of a sequence arrow. selects the RHS Variable from the tag at the single downstream connect of a sequence arrow." + Constants.vbCrLf + Constants.vbCrLf + "", "Downstream Connect - DC", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN"), "DC");
                ArgsByFunction.Add(FunctionArgsObj_col("DPC", "cNUMEDPC", true, "The DPC Option is only applicable where the LHS target is directly connected to the middle of a pipe arrow. selects the RHS Variable from the tag at the single downstream connect of a pipe arrow." + Constants.vbCrLf + Constants.vbCrLf + "", "Downstream Pipe Connect - DC", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN"), "DPC");
                ArgsByFunction.Add(FunctionArgsObj_col("DPS", "cNUMEDPS", true, "The DPS Option selects the RHS Variable from those attached to the middle of the downstream pipe arrows connected to the target tag. The Excel function in the pull-down menu (below) operates on this list when the equation is applied." + Constants.vbCrLf + Constants.vbCrLf + "", "Downstream Pipe Arrow(s) - DPS", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Range Function", "RANGE FUNCTION"), "DPS");
                ArgsByFunction.Add(FunctionArgsObj_col("DPTS", "cNUMEDPTS", true, "The DPTS Option selects the downstream tag from the target tag as specified by Pipe arrows connecting tags" + Constants.vbCrLf + "", "Downstream Pipe Tag(s) - DPTS", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Range Function", "RANGE FUNCTION"), "DPTS");
                ArgsByFunction.Add(FunctionArgsObj_col("DTS", "cNUMEPDTS", true, "The DTS Option selects the downstream tag from the target tag as specified by Tag Seq arrows connecting tags" + Constants.vbCrLf + Constants.vbCrLf + "Typical usage might be for cumulative calculations starting downstream and moving upstream like effective yield calculations.", "Downstream Tag(s) - DTS", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Range Function", "RANGE FUNCTION"), "DTS");
                // EXISTS and LOOKUP are the only rows with a SELECTOR argument and no UNIT, and
                // they do not accept the extra MPFUNC argument.
                ArgsByFunction.Add(FunctionArgsObj_col("EXISTS", "cNUMEPSelector", false, "The EXISTS Option returns true if the specified selector (using selector in the Aux data) would return one or more tags", "Var Exists - EXISTS", "Var. Name", "VARIABLE", "Selector", "SELECTOR"), "EXISTS");
                ArgsByFunction.Add(FunctionArgsObj_col("LOOKUP", "cNUMELookup", false, "The Lookup option selects one or more variable values by the value of another variable (i.e. give me the 'cycle time' value where the 'ID' value matches the ST variable 'LU' value", "Lookup Variable on Map - LOOKUP", "Var. Name", "VARIABLE", "Selector", "SELECTOR"), "LOOKUP");
                ArgsByFunction.Add(FunctionArgsObj_col("GC", "cNUMEGlueChildren", true, "The GC Option selects the tag(s) that are glued onto a sequence or pipe arrow", "Glue Children - GC", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Range Function", "RANGE FUNCTION"), "GC");
                ArgsByFunction.Add(FunctionArgsObj_col("GP", "cNUMEGlueParent", true, "The GP Option selects the sequence or pipe arrow tag on which the LHS variable tag is glued", "Glue Parent - GP", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN"), "GP");
                ArgsByFunction.Add(FunctionArgsObj_col("GS", "cNUMEGlueSiblings", true, "The GS Option selects any tag(s) that are also glued onto the LHS variable's parent sequence or pipe arrow", "Glue Siblings - GS", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Range Function", "RANGE FUNCTION"), "GS");
                ArgsByFunction.Add(FunctionArgsObj_col("NT", "cNUMEPNT", true, "The NT Option selects the RHS Variable from a named tag." + Constants.vbCrLf + Constants.vbCrLf + "Should be used sparingly because of dependance on fixed tag id.", "Named Tag - NT", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Tag", "TAG"), "NT");
                // RTS is the only row with two tag arguments, and both are checked by
                // bValidateTag. Example: RTS(CT;SEC;0;SKIP;SUM;A001;A999).
                ArgsByFunction.Add(FunctionArgsObj_col("RTS", "cNUMEPRTS", true, "The RTS Option selects the RHS Variable from every tag within the range below and makes a list. The Excel function in the pull-down menu (below) operates on this list when the equation is applied." + Constants.vbCrLf + Constants.vbCrLf + "Typical usage might be to sum up the total NVA time for the 'A' tag swimlane on a map using range A001 to A999.", "Range of Tags - RTS", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Range Function", "RANGE FUNCTION", "From Tag", "FROM TAG", "To Tag", "TO TAG"), "RTS");
                ArgsByFunction.Add(FunctionArgsObj_col("SA", "cNUMEPSA", true, "The SA Option is only applicable where the LHS target is directly connected to the middle of a sequence arrow. selects the RHS Variable from others connected to the middle of the same sequence arrow." + Constants.vbCrLf + Constants.vbCrLf + "", "Same Arrow - SA", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN"), "SA");
                ArgsByFunction.Add(FunctionArgsObj_col("SP", "cNUMESP", true, "The SP Option is only applicable where the LHS target is directly connected to the middle of a pipe arrow. selects the RHS Variable from others connected to the middle of the same sequence arrow." + Constants.vbCrLf + Constants.vbCrLf + "", "Same Pipe - SP", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN"), "SP");
                ArgsByFunction.Add(FunctionArgsObj_col("ST", "cNUMEPST", true, "The ST Option selects the RHS Variable from the same tag that is associated with the target (LHS) variable." + Constants.vbCrLf + Constants.vbCrLf + "Typical usage might be to set 'value added time' for a tag equal to the 'cycle time' for that same tag. The equation would get applied to every tag that has both these variables associated with it.", "Same as Target Tag - ST", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN"), "ST");
                ArgsByFunction.Add(FunctionArgsObj_col("UAS", "cNUMEPUTS", true, "The UAS Option selects the RHS Variable from those attached to the middle of the upstream sequence arrows connected to the target tag. The Excel function in the pull-down menu (below) operates on this list when the equation is applied." + Constants.vbCrLf + Constants.vbCrLf + "", "Upstream Arrow(s) - UAS", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Range Function", "RANGE FUNCTION"), "UAS");
                ArgsByFunction.Add(FunctionArgsObj_col("UC", "cNUMEPUC", true, "The UC Option is only applicable where the LHS target is directly connected to the middle of a sequence arrow. selects the RHS Variable from the tag at the single upstream connect of a pipe arrow." + Constants.vbCrLf + Constants.vbCrLf + "", "Upstream Connect - UC", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN"), "UC");
                ArgsByFunction.Add(FunctionArgsObj_col("UPC", "cNUMEUPC", true, "The UPC Option is only applicable where the LHS target is directly connected to the middle of a pipe arrow. selects the RHS Variable from the tag at the single upstream connect of a sequence arrow." + Constants.vbCrLf + Constants.vbCrLf + "", "Upstream Pipe Connect - UC", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN"), "UPC");
                ArgsByFunction.Add(FunctionArgsObj_col("UPS", "cNUMEPUTS", true, "The UPS Option selects the RHS Variable from those attached to the middle of the upstream pipe arrows connected to the target tag. The Excel function in the pull-down menu (below) operates on this list when the equation is applied." + Constants.vbCrLf + Constants.vbCrLf + "", "Upstream Pipe(s) - UPS", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Range Function", "RANGE FUNCTION"), "UPS");
                ArgsByFunction.Add(FunctionArgsObj_col("UPTS", "cNUMEUPTS", true, "The UPTS Option selects the upstream tag from the target tag as specified by Pipe arrows connecting tags" + Constants.vbCrLf + Constants.vbCrLf + "Typical usage might be for cumulative calculations starting upstream and moving downstream like critical path calculations.", "Upstream Pipe Tag(s) - UPTS", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Range Function", "RANGE FUNCTION"), "UPTS");
                ArgsByFunction.Add(FunctionArgsObj_col("UTS", "cNUMEPUTS", true, "The UTS Option selects the upstream tag from the target tag as specified by Tag Seq arrows connecting tags" + Constants.vbCrLf + Constants.vbCrLf + "Typical usage might be for cumulative calculations starting upstream and moving downstream like critical path calculations.", "Upstream Tag(s) - UTS", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN", "Range Function", "RANGE FUNCTION"), "UTS");
                ArgsByFunction.Add(FunctionArgsObj_col("UV", "cNUMEPUV", true, "The UV option selects a unique variable. The variable occurs only once on the map,so there is no need to specify a tag id for it." + Constants.vbCrLf + Constants.vbCrLf + "Typical usage might be to specify a unique variable like 'customer demand' in the formula.", "Unique Variable On Map - UV", "Var. Name", "VARIABLE", "Units", "UNIT", "Default", "DEFAULT", "Skip Eqn.", "SKIPEQN"), "UV");
            }

            ArgsCol = ArgsByFunction;
            return default;
        }

        /// <summary>
        /// Builds one table row holding a "keys" sub-collection, the function name, the mult-prod
        /// flag, empty args and arg-keys collections, the description and the caption. Each
        /// name/key pair then adds to args an entry holding name and key, keyed by the display
        /// name, and adds the key itself to arg-keys. A duplicate display name or key within one
        /// row would make Collection.Add throw.
        /// </summary>
        private static Microsoft.VisualBasic.Collection FunctionArgsObj_col(string FuncName, string ConstName, bool CanHaveMultProductFunc, string Description, string Caption, params object[] Args_Name_Then_Key)
        {
            Microsoft.VisualBasic.Collection nRetval = null;
            Microsoft.VisualBasic.Collection funcCol;

            funcCol = new Microsoft.VisualBasic.Collection();
            funcCol.Add(new Microsoft.VisualBasic.Collection(), "keys");
            eVSMNVUHideShow.AddKeyedProperty(funcCol, FuncName, "function", true, true);
            eVSMNVUHideShow.AddKeyedProperty(funcCol, CanHaveMultProductFunc, "mult-prod-enabled", true, true);
            eVSMNVUHideShow.AddKeyedProperty(funcCol, new Microsoft.VisualBasic.Collection(), "args", true, true);
            eVSMNVUHideShow.AddKeyedProperty(funcCol, new Microsoft.VisualBasic.Collection(), "arg-keys", true, true);
            eVSMNVUHideShow.AddKeyedProperty(funcCol, Description, "description", true, true);
            eVSMNVUHideShow.AddKeyedProperty(funcCol, Caption, "caption", true, true);

            Microsoft.VisualBasic.Collection col = new Microsoft.VisualBasic.Collection();
            // The allowed argument keys. A key outside this list only trips the debug assert and
            // is still added.
            col = QUAVEZACollections.NewCollectionKeyByV_col("VARIABLE", "SKIPEQN", "DEFAULT", "MPFUNC", "RANGE FUNCTION", "SELECTOR", "UNIT", "DUNIT", "TAG", "FROM TAG", "TO TAG");
            string sKey = "";
            string sKeyName = "";
            int i = 0;
            {
                int upperBound = Information.UBound(Args_Name_Then_Key);
                // Args_Name_Then_Key must hold an even number of items, because each pass reads
                // item i as the name and item i + 1 as the key.
                for (i = Information.LBound(Args_Name_Then_Key); i <= upperBound; i++)
                {
                    sKeyName = SystemExtensions.ToStr(Args_Name_Then_Key[i]);
                    sKey = SystemExtensions.ToStr(Args_Name_Then_Key[i + 1]);
                    i += 1; // increment by 2 as we're using name then key as parameter names
                    if (!QUAVEZACollections.ItemExist_bln(col, sKey))
                    {
                        MOD_Test.DebugO.Assert(false);
                    }


                    // create array element
                    Microsoft.VisualBasic.Collection colValue = null;
                    colValue = new Microsoft.VisualBasic.Collection();
                    colValue.Add(new Microsoft.VisualBasic.Collection(), "keys");
                    eVSMNVUHideShow.AddKeyedProperty(colValue, sKeyName, "name", true, true);
                    eVSMNVUHideShow.AddKeyedProperty(colValue, sKey, "key", true, true);
                    ((Microsoft.VisualBasic.Collection)funcCol["args"]).Add(colValue, sKeyName);
                    ((Microsoft.VisualBasic.Collection)funcCol["arg-keys"]).Add(sKey, sKey);
                }

            }
            nRetval = funcCol;
            return nRetval;
        }

        /// <summary>
        /// Validate the tag.
        /// </summary>
        /// <param name="sTag">The tag id; trimmed in place.</param>
        /// <param name="sErrorMsg">Set to the reason when the tag is invalid.</param>
        public static bool bValidateTag(ref string sTag, ref string sErrorMsg)
        {
            bool nRetval = false;
            sTag = Strings.Trim(sTag);
            // Example: 'A001' passes. 'a12' passes because the first letter is upper-cased for the
            // test. 'A' and 'A0001' fail on length, and 'AB1' fails the numeric test on 'B1'. sTag
            // stays trimmed even when the check fails.
            if (Strings.Len(sTag) < 2 | Strings.Len(sTag) > 4)
            {
                sErrorMsg = "can't be shorter than 2 digits or longer than 4 digits.";
                return nRetval;
            }
            else if (Strings.UCase(Strings.Left(sTag, 1))[0] < 'A' | Strings.UCase(Strings.Left(sTag, 1))[0] > 'Z')
            {
                sErrorMsg = "first digit must be a character from A - Z.";
                return nRetval;
            }
            else if (!Information.IsNumeric(Strings.Right(sTag, Strings.Len(sTag) - 1)))
            {
                sErrorMsg = "any digits following lead character must be numeric (1 - 0).";
                return nRetval;
            }
            return true;
        }

        /// <summary>
        /// Returns the selector names, each stored with itself as key. The list is built only when
        /// the cache is empty or Force is set. With IncludeInfo the extended list is returned but
        /// not cached, and it is built only on a rebuild: with a filled cache and Force false,
        /// IncludeInfo is ignored and the cached plain list comes back. The cached instance itself
        /// is returned, not a copy.
        /// </summary>
        public static Microsoft.VisualBasic.Collection Selectors(bool Force = false, bool IncludeInfo = false)
        {
            Microsoft.VisualBasic.Collection nRetval = null;
            if (cSelectors.Count == 0 | Force)
            {
                var temp_col = new Microsoft.VisualBasic.Collection();
                // bParseStringToCol checks a call's VARIABLE value against this list to decide
                // whether to swap it with SELECTOR.
                QUAVEZACollections.AddItemToCollection(temp_col, "ST", "ST", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "SA", "SA", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "UC", "UC", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "DC", "DC", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "UV", "UV", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "NT", "NT", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "ATS", "ATS", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "DTS", "DTS", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "DAS", "DAS", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "UTS", "UTS", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "UAS", "UAS", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "LTS", "LTS", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "RTS", "RTS", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "DPTS", "DPTS", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "UPTS", "UPTS", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "UPS", "UPS", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "DPS", "DPS", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "SP", "SP", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "UPC", "UPC", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "DPC", "DPC", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "EXISTS", "EXISTS", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "LOOKUP", "LOOKUP", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "GC", "GC", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "GP", "GP", false, false);
                QUAVEZACollections.AddItemToCollection(temp_col, "GS", "GS", false, false);
                if (IncludeInfo)
                {
                    Microsoft.VisualBasic.Collection BaseCol = null;
                    Microsoft.VisualBasic.Collection ExtCol = null;
                    // Each extended name is the pattern's first letter, then one letter from
                    // ExtCol, then the pattern from its third character on, which drops the '*'.
                    // 'D*TS' with 'm' gives 'DmTS', and 'U*C' with 'k' gives 'UkC'. Six patterns
                    // times six letters give 36 names.
                    BaseCol = QUAVEZACollections.NewCollection_col("D*TS", "U*TS", "U*S", "D*S", "U*C", "D*C");
                    ExtCol = QUAVEZACollections.NewCollection_col("k", "m", "q", "i", "e", "f");
                    foreach (var i in BaseCol)
                    {
                        foreach (var j in ExtCol)
                            QUAVEZACollections.AddItemToCollection(temp_col, Strings.Mid(SystemExtensions.ToStr(i), 1, 1) + SystemExtensions.ToStr(j) + Strings.Mid(SystemExtensions.ToStr(i), 3), Strings.Mid(SystemExtensions.ToStr(i), 1, 1) + SystemExtensions.ToStr(j) + Strings.Mid(SystemExtensions.ToStr(i), 3), false, false);
                    }
                    // Not stored in cSelectors, so the next plain call still sees only the base
                    // list.
                    nRetval = temp_col;
                }
                else
                {
                    cSelectors = temp_col;
                    nRetval = temp_col;
                }
            }
            else
            {
                nRetval = cSelectors;
            }
            return nRetval;
        }

        /// <summary>
        /// Builds an LTS part with TYPE FUNCTION and FUNCTION LTS, and splits sUnitName into UNIT
        /// and DUNIT. The remaining fields are stored under VARIABLE, DEFAULT, SKIPEQN, RANGE
        /// FUNCTION, MPFUNC and TAG COL, with colTags going under TAG COL. The result is always
        /// false.
        /// </summary>
        public static bool CreateLTSCol(string sVariableName, string sUnitName, string sDefault, string sSkipEqn, string sRangeFunction, string sMPFunc, Microsoft.VisualBasic.Collection colTags, Microsoft.VisualBasic.Collection colSingleFunction)
        {
            string sDUnit = "";
            string sUnit = "";
            eVSMUnitFractions.BreakExcelUnit(ref sUnit, ref sDUnit, sUnitName);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, sUnit, "UNIT", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, sDUnit, "DUNIT", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, "FUNCTION", "TYPE", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, "LTS", "FUNCTION", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, sVariableName, "VARIABLE", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, sDefault, "DEFAULT", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, sSkipEqn, "SKIPEQN", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, sRangeFunction, "RANGE FUNCTION", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, colTags, "TAG COL", true, false);
            eVSMNVUHideShow.AddKeyedProperty(colSingleFunction, sMPFunc, "MPFUNC", true, false);

            return default;
        }
    }
}
