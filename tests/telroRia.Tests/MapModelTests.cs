/*
 * Builds small maps by hand to check distribution sampling and how BuildManagedEquationGraph links
 * NVUs through data targets and data sources.
 */
using System;
using Microsoft.VisualBasic;
using Xunit;

namespace telroRia.Tests
{
    public class MapModelTests
    {
        [Fact]
        public void DistributionsSampleListsAndRates()
        {
            Bill.g_bRunOK = true;
            clsDistribution list = new clsDistribution { Name = "list" };
            list.ListItems.Add("8");
            list.ListItems.Add("4");
            // With the items 8 and 4, Sample_dbl(1) gives 8 and leaves the run flag set.
            Assert.Equal(8d, list.Sample_dbl(1));
            Assert.True(Bill.g_bRunOK);

            clsDistribution rate = new clsDistribution { Name = "exponential" };
            rate.AddParameter("lambda", "2");
            // A rate of 2 at 0.5 gives ln 2 / 2, about 0.3466, checked to 12 places.
            Assert.Equal(Math.Log(2) / 2, rate.Sample_dbl(0.5), 12);
        }

        private static clseNVU AddNVU(clseMap map, clseTag tag, string name)
        {
            // The guid joins the tag text and the name with a dot, as in A1.Tgt; the NVU is
            // registered by name in map.Names and in the tag's Data.
            clseNVU nvu = new clseNVU { Name = name, Parent = tag, guid = tag.TagText + "." + name };
            clseName named = new clseName { Name = name };
            named.NVUs.Add(nvu);
            map.Names.Add(named, name);
            tag.Data.Add(nvu, name);
            return nvu;
        }

        [Fact]
        public void DataTargetsLinkOnlyTheSourcesTheyName()
        {
            Collection num = new Collection { { new Collection(), "NUMEqnCol" } };
            clseMap map = new clseMap();
            clseTag tag = new clseTag { Parent = map, TagText = "A1" };
            map.Tags.Add(tag, "A1");
            // A tag-level data target with no source must not stop the graph from being built.
            tag.DataTargets.Add(new Collection { { "T1", "id" } });
            Assert.True(map.BuildManagedEquationGraph(num));

            map = new clseMap();
            tag = new clseTag { Parent = map, TagText = "A1" };
            map.Tags.Add(tag, "A1");
            clseNVU target = AddNVU(map, tag, "Tgt");
            clseNVU source = AddNVU(map, tag, "Src");
            AddNVU(map, tag, "DT Cost");
            // Tgt names two targets, X and Y, but only Src offers X, so exactly one source is
            // linked and it becomes Tgt's first precedent.
            target.DataTargets.Add(new Collection { { "X", "id" } });
            target.DataTargets.Add(new Collection { { "Y", "id" } });
            source.DataSources.Add("X", "X");

            Assert.True(map.BuildManagedEquationGraph(num, false, null, new Collection { map }));

            Assert.Equal(1, target.DataTargetSourceNVUs.Count);
            Assert.Same(source, target.Precedents[1]);
        }
    }
}
