/*
 * Holds the string keys and codes used across the solver. These are the names of name, unit and
 * equation record fields, short codes and words for equation properties, a function delimiter and
 * a "none" marker, plus the shared NUMCSet collection. ModMain imports this class with using
 * static, so there its members are named without a class prefix. Two constants, cNUMEPFunctionName
 * and cNUMEPFunction, hold the same "FUNCTION" text, so a string match cannot tell them apart.
 */
using Microsoft.VisualBasic;
using System;

namespace telroRia
{
    public static class tellaNorNameUnitConstants
    {
        #region Name Unit Constants

        /// <summary>
        /// Constant names do not always spell their values; for example, cNUMNUID holds
        /// "NUMNUUniversalID". Compare against the constant rather than a retyped string.
        /// </summary>
        public const string cNUMNID = "NUMNID";
        public const string cNUMNAlias = "NUMNAlias";
        public const string cNUMNUID = "NUMNUUniversalID";
        public const string cNUMNUnit = "NUMNUnit";
        public const string cNUMNDUnit = "NUMNDUnit";
        public const string cNUMNNumFormat = "NUMNNumFormat";
        public const string cNUMEqnCol = "NUMEqnCol";
        public const string cNUMEID = "NUMEID";
        public const string cNUMEUnit = "NUMEUnit";
        public const string cNUMEDUnit = "NUMEDUnit";
        public const string cNUMEName = "NUMEName";
        public const string cNUMERHS = "NUMERHS";
        public const string cNUMEOnOff = "NUMEOnOff";
        public const string cNUMUID = "NUMUID";
        public const string cNUMNameCol = "NUMNameCol";
        public const string cNUMUnitCol = "NUMUnitCol";
        /// <summary>
        /// These codes are plain upper-case strings, so a match on them is an exact string
        /// comparison.
        /// </summary>
        public const string cNUMEPST = "ST";
        public const string cNUMEPCONV = "CONV";
        public const string cNUMEPUV = "UV";
        public const string cNUMEPUTS = "UTS";
        public const string cNUMEPDTS = "DTS";
        public const string cNUMEPNT = "NT";
        public const string cNUMEPATS = "ATS";
        public const string cNUMEPRTS = "RTS";
        public const string cNUMEPLTS = "LTS";
        public const string cNUMEPSA = "SA";
        public const string cNUMEPUAS = "UAS";
        public const string cNUMEPDAS = "DAS";
        public const string cNUMEPUC = "UC";
        public const string cNUMEPDC = "DC";
        public const string cNUMEDPTS = "DPTS";
        public const string cNUMEUPTS = "UPTS";
        public const string cNUMEUPS = "UPS";
        public const string cNUMEDPS = "DPS";
        public const string cNUMESP = "SP";
        public const string cNUMEUPC = "UPC";
        public const string cNUMEDPC = "DPC";
        public const string cNUMETermExists = "EXISTS";
        public const string cNUMEGlueChildren = "GC";
        public const string cNUMEGlueParent = "GP";
        public const string cNUMEGlueSiblings = "GS";
        public const string cNUMELookup = "LOOKUP";

        //equation-common properties
        public const string cNUMEPType = "TYPE";
        public const string cNUMEPVariable = "VARIABLE";
        public const string cNUMEPSelector = "SELECTOR";
        public const string cNUMEPUnit = "UNIT";
        public const string cNUMEPDUnit = "DUNIT";
        public const string cNUMEPDefault = "DEFAULT";
        public const string cNUMEPTag = "TAG";
        public const string cNUMEPFromTag = "FROM TAG";
        public const string cNUMEPToTag = "TO TAG";
        public const string cNUMEPFromUnit = "FROM UNIT";
        public const string cNUMEPFromDUnit = "FROM DUNIT";
        public const string cNUMEPToUnit = "TO UNIT";
        public const string cNUMEPToDUnit = "TO DUNIT";
        public const string cNUMEPRangeFunction = "RANGE FUNCTION";
        public const string cNUMEPTagCol = "TAG COL";
        public const string cNUMEPString = "STRING";
        public const string cNUMEPSkipEqn = "SKIPEQN";

        //function equation properties
        public const string cNUMEPFunctionName = "FUNCTION";

        //Function arguments
        public const string cNUMEPMultProdFunc = "MPFUNC";
        public const string cNUMEPOther = "OTHER";

        //function skip equation properties
        public const string cNUMEPFunction = "FUNCTION";
        /// <summary>
        /// cNUMEPSkip holds "SKIP"; it sits with cNUMEPFunction, whose value equals
        /// cNUMEPFunctionName's.
        /// </summary>
        public const string cNUMEPSkip = "SKIP";

        //function apply equation properties
        public const string cNUMEPApply = "APPLY";

        /// <summary>
        /// A single semicolon used as the function delimiter.
        /// </summary>
        public const string cNUMEPFunctionDelimiter = ";";

        //Other constants
        public const string cNone = "none";
        #endregion

        /// <summary>
        /// A static collection created once, when the class is first used, and shared by every
        /// caller. It starts empty, and this class never adds to it or clears it.
        /// </summary>
        public static Collection NUMCSet = new Collection();
    }
}
