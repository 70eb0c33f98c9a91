/*
 * Exercises the route builder over a small node graph, adding to keyed collections with a
 * duplicate key, sorting object collections by a property, and joining a merge product to its
 * product set before mixed demand is applied. Every collection here is a
 * Microsoft.VisualBasic.Collection, so Add takes the item before the key and positional indexes
 * start at 1.
 */
using Microsoft.VisualBasic;
using Xunit;

namespace telroRia.Tests
{
    public class RoutesKeysProductsTests
    {
        [Fact]
        public void RoutesNumberEveryNodeWhenTheFirstCarriesAnEShape()
        {
            // The graph is A→B→C plus a direct A→C edge, which gives two routes: A-B-C and A-C.
            clsSimpleGraph graph = new clsSimpleGraph();
            clsSimpleNode a = null, b = null, c = null;
            graph.NewNode("A", ref a);
            graph.NewNode("B", ref b);
            graph.NewNode("C", ref c);
            // Each node gets an "eShape" keyed property; the test name makes the first node's
            // eShape the condition for every node to be numbered.
            eVSMNVUHideShow.AddKeyedProperty(a.Properties, "shape A", "eShape");
            eVSMNVUHideShow.AddKeyedProperty(b.Properties, "shape B", "eShape");
            eVSMNVUHideShow.AddKeyedProperty(c.Properties, "shape C", "eShape");
            // Each edge is recorded by hand on both ends: in the source's DownStream and the
            // target's Upstream, keyed by the neighbour's name.
            a.DownStream.Add(b, "B"); b.Upstream.Add(a, "A");
            b.DownStream.Add(c, "C"); c.Upstream.Add(b, "B");
            a.DownStream.Add(c, "C"); c.Upstream.Add(a, "A");
            Collection paths = new Collection();

            eVSMTagSequence.BuildAllPathsFromGraphObj(graph, paths);

            Assert.Equal(2, paths.Count);
            // C lies on both routes, so it collects two path numbers; B lies only on the first
            // route, A-B-C, so its first and only entry is "1".
            Assert.Equal(2, ((Collection)c.Properties["PathNumbers"]).Count);
            Assert.Equal("1", ((Collection)b.Properties["PathNumbers"])[1]);
        }

        [Fact]
        public void AddingWithErrorsIgnoredKeepsTheFirstItem()
        {
            Collection col = new Collection();
            // The same key "k" is added twice; the second call must neither throw nor replace the
            // stored item, so "first" survives and the count stays 1.
            QUAVEZACollections.AddItemToCollection(col, "first", "k", false, true);
            QUAVEZACollections.AddItemToCollection(col, "second", "k", false, true);

            Assert.Equal("first", col["k"]);
            Assert.Equal(1, col.Count);
        }

        [Fact]
        public void ObjectsSortByValueAndComeBackKeyedByAnotherProperty()
        {
            // Each inner collection stands for one product, with its demand-sum and product-id
            // stored as string values under those keys.
            Collection big = new Collection { { "30", "demand-sum" }, { "P1", "product-id" } };
            Collection small = new Collection { { "10.5", "demand-sum" }, { "P2", "product-id" } };

            // The result is ordered ascending by demand-sum and keyed by product-id, so 10.5 comes
            // first by position while "P1" still finds the 30 entry.
            Collection sorted = tellaNorMakeKey.SortObjectCollection_col(new Collection { big, small }, "demand-sum", "product-id");

            Assert.Same(small, sorted[1]);
            Assert.Same(big, sorted["P1"]);

            clsSimpleNode late = new clsSimpleNode(), early = new clsSimpleNode();
            eVSMNVUHideShow.AddKeyedProperty(late.Properties, "2", "rank");
            eVSMNVUHideShow.AddKeyedProperty(early.Properties, "1", "rank");
            // Here the items are clsSimpleNode objects that carry "rank" in their Properties
            // collection, with an empty key property; the node ranked "1" comes back first.
            Assert.Same(early, tellaNorMakeKey.SortObjectCollection_col(new Collection { late, early }, "rank", "", true)[1]);
        }

        [Fact]
        public void MergeProductJoinsASetAndDemandReadsProductsById()
        {
            // A product set needs an id plus empty productids and removed-products sub-collections
            // before a product can join it.
            Collection set = new Collection { { "S1", "id" }, { new Collection(), "productids" }, { new Collection(), "removed-products" } };
            Collection merge = tellaNorMixedModel.NewProductObj("Merge", "S1_M");
            // Adding the merge product succeeds and stamps the set's id onto the product as "main
            // set".
            Assert.True(tellaNorMixedModel.AddProductToSet(ref set, ref merge));
            Assert.Equal("S1", merge["main set"]);

            // The map's product data gets the set under "groups", the merge product under
            // "products" and a merge percentage of 10, all keyed by id.
            clseMap map = new clseMap();
            ((Collection)map.ProductData["groups"]).Add(set, "S1");
            ((Collection)map.ProductData["products"]).Add(merge, "S1_M");
            eVSMNVUHideShow.AddKeyedProperty(map.ProductData, "10", "mergeperc");
            clseTag center = new clseTag();
            eVSMNVUHideShow.AddKeyedProperty(center.Properties, "S1", "group-id");
            Collection merges = null, demands = null;
            double total = 0;

            // One center tag names group S1; with no demand values anywhere, the accumulated total
            // must come back as 0.
            tellaNorMixedModel.ApplyMixDemandMerge(map, map.ProductData, new Collection { center }, ref merges, ref demands, ref total, "", "");

            Assert.Equal(0d, total);
        }
    }
}
