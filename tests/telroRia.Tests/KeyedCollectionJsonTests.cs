/*
 * Checks that a Collection whose items carry keys is written to JSON as an object by key, and read
 * back with the keys listed under "keys".
 */
using Microsoft.VisualBasic;
using Xunit;

namespace telroRia.Tests
{
    public class KeyedCollectionJsonTests
    {
        private static Collection Keyed(params string[] keysAndValues)
        {
            Collection col = new Collection();
            for (int i = 0; i < keysAndValues.Length; i += 2)
                eVSMNVUHideShow.AddKeyedProperty(col, keysAndValues[i + 1], keysAndValues[i]);
            return col;
        }

        [Fact]
        public void KeyedCollectionSerializesByNameAndParsesBack()
        {
            string json = "";
            eVSMNVUHideShow.SerializeCollectionWithKeys(Keyed("unit", "min", "note", "say \"hi\""), ref json, true, true);
            // Quotes inside values are escaped with a backslash.
            Assert.Equal("{\"unit\":\"min\",\"note\":\"say \\\"hi\\\"\"}", json);

            eVSMNVUHideShow.SerializeCollectionWithKeys(Keyed("unit", "min", "value", "4"), ref json);
            Collection parsed = new Collection();
            eVSMNVUHideShow.ParseJSONtoString(json, parsed);
            Assert.Equal("min", parsed["unit"]);
            Assert.Equal("4", parsed["value"]);
            Assert.Equal(2, ((Collection)parsed["keys"]).Count);
        }

        [Fact]
        public void UnescapingKeepsPlainAmpersandsAndCanLeaveDistributionsEncoded()
        {
            string text = "R&D &brcx&crb";
            eVSMNVUHideShow.UnescapeStringFromJSON(ref text);
            // &brcx&crb decodes to {x}, while the plain & in R&D stays.
            Assert.Equal("R&D {x}", text);

            string distribution = "distribution:&brcN;1&crb";
            eVSMNVUHideShow.UnescapeStringFromJSON(ref distribution, true);
            // With true, the encoded braces are left as they are.
            Assert.Equal("distribution:&brcN;1&crb", distribution);
        }
    }
}
