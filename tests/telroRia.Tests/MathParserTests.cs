/*
 * Evaluates formulas through CalculateString, imported from clseNVU, to check precedence,
 * comparisons, functions, TRUE and FALSE, and parse errors.
 */
using Welriria.MathParser;
using Xunit;
using static telroRia.clseNVU;

namespace telroRia.Tests
{
    public class MathParserTests
    {
        [Fact]
        public void OperatorsFollowPrecedenceAndUnaryMinus()
        {
            Assert.Equal(6d, CalculateString("4.00000000000000000+2.00000000000000000"));
            Assert.Equal(14d, CalculateString("2+3*4"));
            Assert.Equal(20d, CalculateString("(2+3)*4"));
            Assert.Equal(1d, CalculateString("8/4-1"));
            // Compared to 12 places, since 0.0166666666666667 is rounded and 4 times it is not
            // exactly 4/60.
            Assert.Equal(4d / 60, CalculateString("4.00000000000000000*(0.0166666666666667)"), 12);
            // Minus binds before ^, so -2^2 is (-2)^2 = 4.
            Assert.Equal(4d, CalculateString("-2^2"));
            Assert.Equal(-7d, CalculateString("-(3+4)"));
            Assert.Equal(0.5d, CalculateString("2^-1"));
            // & joins the texts into "12", which * then reads as the number 12, giving 24.
            Assert.Equal(24d, CalculateString("(\"1\"&\"2\")*2"));
        }

        [Fact]
        public void ComparisonsGiveOneOrZeroForIf()
        {
            Assert.Equal(0d, CalculateString("IF(4.00000000000000000>4.5,1,0)"));
            Assert.Equal(1d, CalculateString("IF(5>=5,1,0)"));
            Assert.Equal(7d, CalculateString("if(2<>2,3,7)"));
            Assert.Equal(1d, CalculateString("3<=2+1"));
            Assert.Equal(0d, CalculateString("3=4"));
            // Texts are compared without regard to case.
            Assert.Equal(1d, CalculateString("\"abc\"=\"ABC\""));
        }

        [Fact]
        public void RangeFunctionsTakeAnyNumberOfArguments()
        {
            Assert.Equal(21d, CalculateString("SUM(6.00000000000000000,9.00000000000000000,6.00000000000000000)"));
            Assert.Equal(8d, CalculateString("MAX(4.00000000000000000,2.00000000000000000)*2"));
            // Function names are matched without case, as Min and average show.
            Assert.Equal(-1d, CalculateString("Min(3,-1,2)"));
            Assert.Equal(3d, CalculateString("average(2,4)"));
        }

        [Fact]
        public void TrueAndFalseAreOneAndZero()
        {
            Assert.Equal(1d, CalculateString("IF(TRUE,1,0)"));
            Assert.Equal(0d, CalculateString("FALSE"));
            Assert.Equal(0d, CalculateString("0"));
        }

        [Fact]
        public void UnreadableFormulasThrowParserException()
        {
            // NOSUCH is unknown, IF gets the wrong argument count, (1+2 lacks its ")", 1+ ends too
            // early, and 2 3 leaves text unread.
            Assert.Throws<ParserException>(() => CalculateString("NOSUCH(1)"));
            Assert.Throws<ParserException>(() => CalculateString("IF(1,2)"));
            Assert.Throws<ParserException>(() => CalculateString("(1+2"));
            Assert.Throws<ParserException>(() => CalculateString("1+"));
            Assert.Throws<ParserException>(() => CalculateString("2 3"));
        }
    }
}
