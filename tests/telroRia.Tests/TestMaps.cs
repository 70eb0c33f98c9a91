using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

// The program keeps its state in statics (the parser, the error object), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace telroRia.Tests
{
    /// <summary>
    /// Sample maps in a fresh folder, the built program started on them, and values read back.
    /// </summary>
    internal static class TestMaps
    {
        public static string NewFolder(params string[] maps)
        {
            string folder = Path.Combine(Path.GetTempPath(), "telroRia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string map in maps)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "maps", map), Path.Combine(folder, map));
            return folder;
        }

        /// <summary>
        /// Runs telroRia.exe under Mono in the folder, as its users start it; returns the exit code
        /// and what it printed.
        /// </summary>
        public static int Run(string folder, string arguments, out string output)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "telroRia.exe") + "\" " + arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + errors.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// The value of a variable on a tag in a solved map, or of one product's value.
        /// </summary>
        public static string Value(XDocument solved, string tag, string name, string product = null)
        {
            XElement nvu = solved.Descendants("tag-obj").Single(t => (string)t.Attribute("id") == tag)
                .Descendants("nvu").Single(n => (string)n.Element("name") == name);
            if (product == null)
                return (string)nvu.Element("value");
            return (string)nvu.Element("product-values").Elements().Single(v => (string)v.Element("product") == product).Element("value");
        }
    }
}
