/*
 * Checks solving end to end. Each test copies a sample map into a fresh folder and solves it. Some
 * tests start the executable through Run, which also checks the exit code and printed text; others
 * call tellaNorQuick.ISolveMapFromXMLFile in this process. Values are read back from the solved
 * XML by tag, variable and optionally product through TestMaps.Value. Other tests write edited
 * copies of a map first, to cover trace output, selector functions, per-product values, comments
 * and path ranges, a map without tags, circular equations and unknown functions.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;
using static telroRia.Tests.TestMaps;

namespace telroRia.Tests
{
    public class SolveTests
    {
        [Fact]
        public void SolveWritesTheSolvedMap()
        {
            string folder = NewFolder("sample.xml");

            Assert.Equal(0, Run(folder, "-f sample.xml -o sample_SOLVED.xml", out string output));

            XDocument solved = XDocument.Load(Path.Combine(folder, "sample_SOLVED.xml"));
            // Rows of expected follow names and columns follow tags; for example, Total is "6" on
            // A1 and "9" on B1, and Flag is "0" on A1.
            string[] tags = { "A1", "B1", "C1" };
            string[][] expected =
            {
                new[] { "6", "9", "6" }, new[] { "0.1", "0.15", "0.1" }, new[] { "4", "10", "15" },
                new[] { "0", "1", "1" }, new[] { "8", "12", "10" },
            };
            string[] names = { "Total", "TotalHr", "CumCT", "Flag", "Big" };
            for (int n = 0; n < names.Length; n++)
                for (int t = 0; t < tags.Length; t++)
                    Assert.Equal(expected[n][t], Value(solved, tags[t], names[n]));
            Assert.Equal("21", Value(solved, "D1", "LeadTime"));
        }

        [Fact]
        public void TraceIsWrittenBesideTheOutput()
        {
            string folder = NewFolder("sample.xml");

            // With -trace true, the trace file is named after the output without its extension
            // plus "-trace.txt", and it is written in the same folder.
            Assert.Equal(0, Run(folder, "-f sample.xml -o out.xml -trace true", out string output));

            string[] trace = File.ReadAllLines(Path.Combine(folder, "out-trace.txt"));
            // The trace is tab-separated; the first line is the header, and later lines record
            // each tag and variable with a trace message.
            Assert.Equal("Tag\tVar\tTrace", trace[0]);
            Assert.Contains("A1\tTotal\tEqn String: ST(CT;min;0;SKIP)+ST(Setup;min;0;SKIP)", trace);
            Assert.Contains("D1\tLeadTime\tStarting calculation for D1.LeadTime", trace);
        }

        [Fact]
        public void SelectorsReadTheirNeighbours()
        {
            string folder = NewFolder("sel.xml");
            tellaNorQuick.ISolveMapFromXMLFile(Path.Combine(folder, "sel.xml"), Path.Combine(folder, "sel_SOLVED.xml"));

            XDocument solved = XDocument.Load(Path.Combine(folder, "sel_SOLVED.xml"));
            // Names and values in a1 pair up by index; for example, DownCT is "6" and LTSv is "9"
            // on A1.
            string[] names = { "DownCT", "NTv", "RTSv", "LTSv", "UCv", "DCv", "UVv", "SAv", "UPTSv", "DPTSv", "UASv", "DASv", "ExistsV", "LookupV" };
            string[] a1 = { "6", "6", "4", "9", "0", "6", "100", "4", "0", "5", "0", "7", "1", "4" };
            for (int n = 0; n < names.Length; n++)
                Assert.Equal(a1[n], Value(solved, "A1", names[n]));
            Assert.Equal("7", Value(solved, "B1", "UASv"));
            Assert.Equal("6", Value(solved, "C1", "UCv"));
            Assert.Equal("4", Value(solved, "C1", "UPTSv"));
            // ConvV is parsed with the invariant culture so '.' is the decimal separator on any
            // machine, and compared with 5/60 to 12 decimal places.
            Assert.Equal(5d / 60, double.Parse(Value(solved, "C1", "ConvV"), System.Globalization.CultureInfo.InvariantCulture), 12);

            // This copy widens the LTS tag range from A1;C1 to A1;C1;D1; A1's LTSv stays "9", the
            // same as with the narrower range.
            File.WriteAllText(Path.Combine(folder, "lts.xml"), File.ReadAllText(Path.Combine(folder, "sel.xml")).Replace("LTS(CT;min;0;SKIP;SUM;A1;C1)", "LTS(CT;min;0;SKIP;SUM;A1;C1;D1)"));
            tellaNorQuick.ISolveMapFromXMLFile(Path.Combine(folder, "lts.xml"), Path.Combine(folder, "lts_SOLVED.xml"));
            Assert.Equal("9", Value(XDocument.Load(Path.Combine(folder, "lts_SOLVED.xml")), "A1", "LTSv"));
        }

        [Fact]
        public void ProductsAreSolvedPerProduct()
        {
            string folder = NewFolder("mp.xml");
            tellaNorQuick.ISolveMapFromXMLFile(Path.Combine(folder, "mp.xml"), Path.Combine(folder, "mp_SOLVED.xml"));

            XDocument solved = XDocument.Load(Path.Combine(folder, "mp_SOLVED.xml"));
            // Product values live under each variable's product-values list, so A1's Total is 6
            // for P1 and 10 for P2; B1's SumAll is 30.
            Assert.Equal("6", Value(solved, "A1", "Total", "P1"));
            Assert.Equal("10", Value(solved, "A1", "Total", "P2"));
            Assert.Equal("30", Value(solved, "B1", "SumAll"));

            // Cutting the unit-edges element must leave P2's Total on A1 at 10, the same value the
            // full map gives.
            File.WriteAllText(Path.Combine(folder, "noedges.xml"), Regex.Replace(File.ReadAllText(Path.Combine(folder, "mp.xml")), "<unit-edges>.*?</unit-edges>", ""));
            tellaNorQuick.ISolveMapFromXMLFile(Path.Combine(folder, "noedges.xml"), Path.Combine(folder, "noedges_SOLVED.xml"));
            Assert.Equal("10", Value(XDocument.Load(Path.Combine(folder, "noedges_SOLVED.xml")), "A1", "Total", "P2"));
        }

        [Fact]
        public void DeclarationCommentsAndPathRangesAreRead()
        {
            string folder = NewFolder("sample.xml");
            // Every "<tags>" gets an XML comment right after it, so the loader has to skip comment
            // nodes inside the tag list.
            string map = File.ReadAllText(Path.Combine(folder, "sample.xml")).Replace("<tags>", "<tags><!-- tags -->");
            // The count of 1 replaces only the first remaining empty paths element, so the first
            // tag gets "1:3,5" and the second gets "x,5".
            map = new Regex("<paths></paths>").Replace(map, "<paths>1:3,5</paths>", 1);
            map = new Regex("<paths></paths>").Replace(map, "<paths>x,5</paths>", 1);
            // An XML declaration and a comment before the root element test that both are skipped
            // when the map is read.
            File.WriteAllText(Path.Combine(folder, "decl.xml"), "<?xml version=\"1.0\"?>\n<!-- map -->\n" + map);

            Assert.Equal(0, Run(folder, "-f decl.xml -o decl_SOLVED.xml", out string output));

            XDocument solved = XDocument.Load(Path.Combine(folder, "decl_SOLVED.xml"));
            Assert.Equal("6", Value(solved, "A1", "Total"));
            XElement[] tags = solved.Descendants("tag-obj").ToArray();
            Assert.Equal("1:3,5", (string)tags[0].Element("paths"));
            // The range "1:3,5" is written back unchanged, while "x,5" comes back as "5", without
            // its non-numeric entry.
            Assert.Equal("5", (string)tags[1].Element("paths"));
        }

        [Fact]
        public void MapWithoutTagsStopsWithTheLoadersWarning()
        {
            string folder = NewFolder();
            // A root with only a name and no tags element.
            File.WriteAllText(Path.Combine(folder, "notags.xml"), "<Map><name>Empty</name></Map>");

            // The exit code is 2; the loader's warning must appear in the printed text, and no
            // solved file may be written.
            Assert.Equal(2, Run(folder, "-f notags.xml -o notags_SOLVED.xml", out string output));

            Assert.Contains("Missing tags property", output);
            Assert.False(File.Exists(Path.Combine(folder, "notags_SOLVED.xml")));
        }

        [Fact]
        public void CircularEquationsAreReportedAsASolveFailure()
        {
            string folder = NewFolder("sample.xml");
            // After both replacements, Big is computed from Total and Total from Big, which forms
            // a cycle.
            string map = File.ReadAllText(Path.Combine(folder, "sample.xml"))
                .Replace("MAX(ST(CT;min;0;SKIP),ST(Setup;min;0;SKIP))*2", "ST(Total;min;0;SKIP)*2")
                .Replace("ST(CT;min;0;SKIP)+ST(Setup;min;0;SKIP)", "ST(Big;min;0;SKIP)+1");
            File.WriteAllText(Path.Combine(folder, "circ.xml"), map);

            // A circular equation still exits with 0; the failure is recorded only in the solved
            // file's solve-fail and solve-error elements.
            Assert.Equal(0, Run(folder, "-f circ.xml -o circ_SOLVED.xml", out string output));

            XElement root = XDocument.Load(Path.Combine(folder, "circ_SOLVED.xml")).Root;
            Assert.Equal("True", (string)root.Element("solve-fail"));
            Assert.StartsWith("wrnCircular reference found for variable:", (string)root.Element("solve-error"));
        }

        [Fact]
        public void FailingEquationIsWrittenIntoTheOutput()
        {
            string folder = NewFolder("sample.xml");
            // Renaming MAX to NOSUCH makes one equation call a function the solver does not know.
            string map = File.ReadAllText(Path.Combine(folder, "sample.xml")).Replace("MAX(ST(CT", "NOSUCH(ST(CT");
            File.WriteAllText(Path.Combine(folder, "bad.xml"), map);
            tellaNorQuick.ISolveMapFromXMLFile(Path.Combine(folder, "bad.xml"), Path.Combine(folder, "bad_SOLVED.xml"));

            XElement root = XDocument.Load(Path.Combine(folder, "bad_SOLVED.xml")).Root;
            Assert.Equal("True", (string)root.Element("solve-fail"));
            // The in-process solve writes the exact error text into solve-error.
            Assert.Equal("Unknown function 'NOSUCH'.", (string)root.Element("solve-error"));
        }
    }
}
