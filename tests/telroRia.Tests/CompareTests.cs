/*
 * Tests the comparison of map files, both through the command line (Run with -f, -c and -r, or
 * -folder) and by calling ModMain.CompareXMLFiles, which appends result lines to a Collection.
 * Each test copies sample maps into a new folder with NewFolder and solves them with
 * tellaNorQuick.ISolveMapFromXMLFile into a NAME_SOLVED.xml beside the input. The first two result
 * lines are about parsing the two files; differences follow them.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Xunit;
using static telroRia.Tests.TestMaps;

namespace telroRia.Tests
{
    public class CompareTests
    {
        private static string SolvedSample(string folder)
        {
            // Returns the solved XML so a test can edit it into altered copies.
            tellaNorQuick.ISolveMapFromXMLFile(Path.Combine(folder, "sample.xml"), Path.Combine(folder, "sample_SOLVED.xml"));
            return File.ReadAllText(Path.Combine(folder, "sample_SOLVED.xml"));
        }

        [Fact]
        public void SolvedMapComparedWithItselfHasNoProblems()
        {
            string folder = NewFolder("sample.xml");
            SolvedSample(folder);

            // Relative names are found under folder; the second run below gives quoted absolute
            // paths from another folder instead.
            Assert.Equal(0, Run(folder, "-f sample_SOLVED.xml -c sample_SOLVED.xml -r report.txt", out string output));

            string[] report = File.ReadAllLines(Path.Combine(folder, "report.txt"));
            Assert.EndsWith("sample_SOLVED.xml parsed successfully", report[0]);
            Assert.Equal("No problems found", report[report.Length - 1]);

            string full = Path.Combine(folder, "full.txt");
            Assert.Equal(0, Run(Path.GetTempPath(), "-f \"" + Path.Combine(folder, "sample_SOLVED.xml") + "\" -c \"" + Path.Combine(folder, "sample_SOLVED.xml") + "\" -r \"" + full + "\"", out output));
            Assert.Equal("No problems found", File.ReadAllLines(full).Last());
        }

        [Fact]
        public void ChangedValueAndMissingTagAreReported()
        {
            string folder = NewFolder("sample.xml");
            string solved = SolvedSample(folder);
            // With a count of 1, only the first <value>6</value> changes, and the expected message
            // shows that it belongs to tag A1.
            File.WriteAllText(Path.Combine(folder, "changed.xml"), new Regex("<value>6</value>").Replace(solved, "<value>7</value>", 1));
            // Removes tag D1 whole; the lazy .*? stops at its own closing tag. Without
            // RegexOptions.Singleline, "." does not match a newline, so this works only while the
            // element is on one line of the solved output.
            File.WriteAllText(Path.Combine(folder, "fewer.xml"), Regex.Replace(solved, "<tag-obj id=\"D1\">.*?</tag-obj>", ""));
            Collection changed = new Collection();
            Collection fewer = new Collection();

            ModMain.CompareXMLFiles(Path.Combine(folder, "sample_SOLVED.xml"), Path.Combine(folder, "changed.xml"), changed);
            ModMain.CompareXMLFiles(Path.Combine(folder, "sample_SOLVED.xml"), Path.Combine(folder, "fewer.xml"), fewer);

            // The two parse lines plus one value mismatch; the count shows nothing else differs.
            Assert.Equal(3, changed.Count);
            Assert.Equal("Tag A1 values do not match: 6 / 7", changed[3]);
            // The count 6 against 5 comes first, then the one missing tag.
            Assert.Equal("Tag count does not match:6 / 5", fewer[3]);
            Assert.Equal("Map2 missing tag D1", fewer[4]);
            Assert.Equal(4, fewer.Count);
        }

        [Fact]
        public void FolderPairsEachMapWithItsSolvedMap()
        {
            // Only maps with a NAME_SOLVED.xml partner are compared: lone.xml has none and never
            // appears, while UP.XML pairs with UP_SOLVED.xml despite its upper-case extension.
            string folder = NewFolder("sample.xml", "mp.xml");
            SolvedSample(folder);
            tellaNorQuick.ISolveMapFromXMLFile(Path.Combine(folder, "mp.xml"), Path.Combine(folder, "mp_SOLVED.xml"));
            File.Copy(Path.Combine(folder, "sample.xml"), Path.Combine(folder, "lone.xml"));
            File.Copy(Path.Combine(folder, "sample.xml"), Path.Combine(folder, "UP.XML"));
            File.Copy(Path.Combine(folder, "sample_SOLVED.xml"), Path.Combine(folder, "UP_SOLVED.xml"));
            Directory.CreateDirectory(Path.Combine(folder, "maps"));
            foreach (string name in new[] { "sample.xml", "sample_SOLVED.xml", "mp.xml", "mp_SOLVED.xml", "lone.xml", "UP.XML", "UP_SOLVED.xml" })
                File.Move(Path.Combine(folder, name), Path.Combine(folder, "maps", name));

            Assert.Equal(0, Run(folder, "-folder maps -r report.txt", out string output));

            string report = File.ReadAllText(Path.Combine(folder, "report.txt"));
            Assert.Contains("maps/mp.xml parsed successfully", report);
            Assert.Contains("maps/mp_SOLVED.xml parsed successfully", report);
            // Each pair compares an unsolved map with its solved copy, so values read 0 or empty
            // before and the solved number after.
            Assert.Contains("Tag A1 Total values do not match for product P1:0 / 6", report);
            Assert.Contains("maps/sample.xml parsed successfully", report);
            Assert.Contains("Tag D1 values do not match:  / 21", report);
            Assert.Contains("maps/UP_SOLVED.xml parsed successfully", report);
            Assert.DoesNotContain("lone", report);
        }

        [Fact]
        public void FileThatIsNotXmlFailsToParse()
        {
            string folder = NewFolder("sample.xml");
            File.WriteAllText(Path.Combine(folder, "broken.xml"), "not <xml");
            Collection results = new Collection();

            ModMain.CompareXMLFiles(Path.Combine(folder, "broken.xml"), Path.Combine(folder, "sample.xml"), results);

            // A file that is not XML gives a failure line first, and no differences follow it.
            Assert.StartsWith(Path.Combine(folder, "broken.xml") + " parse failed:", (string)results[1]);
            Assert.Equal(2, results.Count);
        }
    }
}
