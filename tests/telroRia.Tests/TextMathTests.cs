/*
 * Checks the math and text helpers: Max with array arguments, rounding that must not move values
 * already at the requested places, string comparisons, list joining, boolean and date parsing, and
 * removing a character from text.
 */
using System;
using Microsoft.VisualBasic;
using Xunit;

namespace telroRia.Tests
{
    public class TextMathTests
    {
        [Fact]
        public void MaxWalksArrayArguments()
        {
            // Max flattens array arguments, so 5 inside the array beats the scalars 1 and 2.
            Assert.Equal(5d, QUAVEZAMath.Max(1d, new object[] { 5d, 3d }, 2d));
            Assert.Equal(-2d, QUAVEZAMath.Max(-3d, -2d));
        }

        [Fact]
        public void RoundingKeepsValuesAlreadyAtThePlaces()
        {
            // RoundDown at 2 places must return 2.78 and 30000000.25 unchanged, which shows
            // rounding does not step down a value already at those places, even at large
            // magnitude.
            Assert.Equal(2.78, QUAVEZAMath.RoundDown_dbl(2.78, 2));
            Assert.Equal(30000000.25, QUAVEZAMath.RoundDown_dbl(30000000.25, 2));
            // RoundUp leaves 1.1 as it is, but raises 2.781 to 2.79.
            Assert.Equal(1.1, QUAVEZAMath.RoundUp_dbl(1.1, 2));
            Assert.Equal(2.79, QUAVEZAMath.RoundUp_dbl(2.781, 2));
        }

        [Fact]
        public void ComparisonsHoldForZeroNegativesAndText()
        {
            // Comparisons are parsed from one string, with quoted text, negative numbers, and each
            // of the six operators used at least once.
            Assert.False(QUAVEZAText.EvaluateComparison_bln("0<>0"));
            Assert.False(QUAVEZAText.EvaluateComparison_bln("'abc'<>'abc'"));
            Assert.True(QUAVEZAText.EvaluateComparison_bln("-5=-5"));
            Assert.False(QUAVEZAText.EvaluateComparison_bln("-5>-5"));
            Assert.True(QUAVEZAText.EvaluateComparison_bln("-5>=-5"));
            Assert.True(QUAVEZAText.EvaluateComparison_bln("5<=5"));
            Assert.True(QUAVEZAText.EvaluateComparison_bln("6>5"));
        }

        [Fact]
        public void TextHelpersReadNumbersDatesAndLists()
        {
            string joined = "";
            // The keyed list of "AVG" and "SUM" is joined in insertion order with ", " between
            // items.
            QUAVEZAText.JoinStringCol(QUAVEZACollections.NewCollectionKeyByV_col("AVG", "SUM"), ref joined, ", ");

            Assert.Equal("AVG, SUM", joined);
            // CBoolU treats the non-zero numeric text "0.5" as true.
            Assert.True(QUAVEZAText.CBoolU("0.5"));
            // A date string comes back as its OLE Automation date number.
            Assert.Equal(new DateTime(2024, 1, 2).ToOADate(), eVSMCalc.UserStrValue("2024-01-02"));
            // (char)9 is the tab character, so every tab is replaced by an empty string.
            Assert.Equal("abc", eVSMCalc.ReplaceMult_str("a\tb\tc", "", (char)9));
        }
    }
}
