/*
 * Checks the error text that Bill.bParseStringToCol returns through a ref string, empty when the
 * equation is accepted, and the search for a matching close parenthesis.
 */
using Microsoft.VisualBasic;
using Xunit;

namespace telroRia.Tests
{
    public class EquationParseTests
    {
        private static string ParseError(string equation)
        {
            string error = "";
            Bill.bParseStringToCol(ref equation, ref error, new Collection(), new Collection(), false);
            return error;
        }

        [Fact]
        public void ManagedFunctionsReportTheirUsage()
        {
            Assert.Equal("Error in ST function. Format should be ST( Var. Name; Units; Default; Skip Eqn.; Opt MFunc)", ParseError("ST(CT;min)"));
            Assert.Equal("Error in ST function. 'Skip Eqn.' must be 'SKIP' or 'APPLY'", ParseError("ST(CT;min;0;MAYBE)"));
            Assert.Equal("", ParseError("ST(CT;min;0;APPLY)"));
            Assert.StartsWith("Error in LTS function. Format should be LTS(", ParseError("LTS(CT;min)"));
        }

        [Fact]
        public void CloseParenIsTheOneThatMatches()
        {
            // Counting from 1, the ")" at 5 closes the "(" at 3, so the unmatched one is at 6;
            // "(1+2)" has none, giving -1.
            Assert.Equal(6, Bill.FindCloseParen_lng("1+(2))*3)", 1));
            Assert.Equal(-1, Bill.FindCloseParen_lng("(1+2)", 1));
        }
    }
}
