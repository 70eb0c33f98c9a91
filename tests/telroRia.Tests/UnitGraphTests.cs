/*
 * Checks the unit graph: resolving the prime marks to units, filling the caller's conversion path
 * when the graph caches connected units, and handling a unit the graph has never seen.
 */
using Microsoft.VisualBasic;
using Xunit;

namespace telroRia.Tests
{
    public class UnitGraphTests
    {
        [Fact]
        public void PrimeMarksNameMinutesAndSeconds()
        {
            clsUnitGraph graph = new clsUnitGraph();
            // The min-to-s conversion puts both units in the graph before the prime marks are
            // resolved.
            graph.AddConversion("min", "s", "60");
            clsUnitNode node = null;
            string minute = "", second = "";

            // A single prime resolves to "min" and a double prime to "s".
            graph.GetUnitNodeForCommonUnitName("'", ref node, ref minute);
            graph.GetUnitNodeForCommonUnitName("\"", ref node, ref second);

            Assert.Equal("min", minute);
            Assert.Equal("s", second);
        }

        [Fact]
        public void CachedConversionStillFillsTheCallersPath()
        {
            // With caching on, the second lookup can be served from cache, and it must still fill
            // the path collection it is given.
            clsUnitGraph graph = new clsUnitGraph { CacheConnnectedUnits = true };
            graph.AddConversion("min", "hr", "0.0166666666666667");
            double conversion = 0;
            bool found = false;
            Collection first = new Collection(), second = new Collection();

            graph.GetUnitConversion("min", "hr", ref conversion, ref found, first);
            graph.GetUnitConversion("min", "hr", ref conversion, ref found, second);

            Assert.True(found);
            // Each call fills its own collection with one step, the single min-to-hr conversion.
            Assert.Equal(1, first.Count);
            Assert.Equal(1, second.Count);
        }

        [Fact]
        public void UnknownUnitComesBackAsItsOwnNode()
        {
            Collection units = new Collection();

            // An unknown unit is added to the result as its own node, keyed by its name.
            new clsUnitGraph().GetConnectedNodes("furlong", units, false, true);

            Assert.Equal("furlong", ((clsUnitNode)units["furlong"]).Unit);
        }
    }
}
