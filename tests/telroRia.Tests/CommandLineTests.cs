/*
 * Splits a command line into a Collection keyed by flag: the program name is not counted, quotes
 * keep spaces, a flag with no value gets "", and extra spaces are skipped.
 */
using Microsoft.VisualBasic;
using telroRia;
using Xunit;

namespace telroRia.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void RetrieveCLIArguments_KeepsQuotedSpacesAndKeysWithoutValue()
        {
            Collection args = ModMain.RetrieveCLIArguments("telroRia.exe -f \"my maps/in put.xml\" -trace -o  out.xml");

            Assert.Equal("my maps/in put.xml", args["f"]);
            Assert.Equal("", args["trace"]);
            Assert.Equal("out.xml", args["o"]);
            Assert.Equal(3, args.Count);
        }
    }
}
