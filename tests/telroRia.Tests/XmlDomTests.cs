/*
 * Checks the MSXML DOMDocument bridge. A loaded file is turned into nested keyed Collections, and
 * a collection is serialized to XML, saved and read back. A load must fail with a reason when the
 * file is not XML or does not exist. TempFile writes each test's XML to a fresh temp file.
 */
using System.IO;
using Microsoft.VisualBasic;
using MSXML2;
using Xunit;

namespace telroRia.Tests
{
    public class XmlDomTests
    {
        private static string TempFile(string content)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void MapFileBecomesKeyedCollections()
        {
            // The sample covers an empty element, repeated item elements and a tag that has both
            // name and id attributes.
            string path = TempFile(
                "<map>\n  <name>M</name>\n  <tags>\n" +
                "    <tag id=\"A1\"><tag-text>A1</tag-text><value></value>\n" +
                "      <downstream-tags><downstream-tags-item>B1</downstream-tags-item><downstream-tags-item>C1</downstream-tags-item></downstream-tags>\n" +
                "    </tag>\n" +
                "    <tag name=\"Named\" id=\"X\"><w>1</w></tag>\n" +
                "  </tags>\n  <products><product><pid>P1</pid></product></products>\n</map>\n");
            DOMDocument doc = new DOMDocument();
            Assert.True(doc.load(path));
            Collection col = null;
            // Elements become collections keyed by element name; a tag is keyed by its name
            // attribute if it has one, otherwise by its id.
            eVSMNVUHideShow.GetKeyedCollectionFromXML(doc, ref col);

            Collection map = (Collection)col["map"];
            Assert.Equal("M", map["name"]);
            Collection tags = (Collection)map["tags"];
            Collection a1 = (Collection)tags["A1"];
            Assert.Equal("A1", a1["tag-text"]);
            Assert.Equal("", a1["value"]);
            Collection downstream = (Collection)a1["downstream-tags"];
            // Repeated downstream-tags-item leaves are keyed by their own text, so B1 and C1 can
            // each be looked up directly.
            Assert.Equal("B1", downstream["B1"]);
            Assert.Equal("C1", downstream["C1"]);
            Assert.Equal("1", ((Collection)tags["Named"])["w"]);
            // The tag with a name attribute is stored only under "Named"; its id "X" is not a key.
            Assert.False(tags.Contains("X"));
            Assert.Equal("P1", ((Collection)((Collection)map["products"])["product"])["pid"]);
        }

        [Fact]
        public void SerializedCollectionRoundTripsThroughSaveAndLoad()
        {
            Collection tag = new Collection();
            eVSMNVUHideShow.AddKeyedProperty(tag, "A1", "id");
            eVSMNVUHideShow.AddKeyedProperty(tag, "tag", "nodetype");
            eVSMNVUHideShow.AddKeyedProperty(tag, "4", "CT");
            Collection tags = new Collection();
            eVSMNVUHideShow.AddKeyedProperty(tags, tag, "A1");
            Collection col = new Collection();
            eVSMNVUHideShow.AddKeyedProperty(col, "Sample", "map name");
            eVSMNVUHideShow.AddKeyedProperty(col, tags, "tags");
            DOMDocument doc = null;
            // "id" is listed as an attribute, so it is written on the element; the "map name" key
            // becomes the element map-name.
            eVSMNVUHideShow.SerializeCollectionWithKeysToXML(col, ref doc, "Map", QUAVEZACollections.NewCollectionKeyByV_col("id"));
            string path = Path.GetTempFileName();
            doc.save(path);

            // The expected text has no XML declaration. The tag element is named after its
            // nodetype value "tag", and nodetype itself is not written as a child.
            Assert.Equal("<Map><map-name>Sample</map-name><tags><tag id=\"A1\"><CT>4</CT></tag></tags></Map>", File.ReadAllText(path));
            DOMDocument loaded = new DOMDocument();
            Assert.True(loaded.load(path));
            Collection back = null;
            eVSMNVUHideShow.GetKeyedCollectionFromXML(loaded, ref back);
            // The reloaded collection is keyed by the element names as written, so "map-name"
            // rather than "map name".
            Collection map = (Collection)back["Map"];
            Assert.Equal("Sample", map["map-name"]);
            Assert.Equal("4", ((Collection)((Collection)map["tags"])["A1"])["CT"]);
        }

        [Fact]
        public void LoadFailsWithReasonOnBadOrMissingFile()
        {
            DOMDocument doc = new DOMDocument();
            // Malformed text and a missing file both make load return false, and each leaves a
            // non-empty parseError reason.
            Assert.False(doc.load(TempFile("this is <not xml")));
            Assert.NotEqual("", doc.parseError.reason);
            Assert.False(doc.load(Path.Combine(Path.GetTempPath(), "no-such-map.xml")));
            Assert.NotEqual("", doc.parseError.reason);
        }
    }
}
