/*
 * Checks that solving a map remembers its input and output paths as the LastInput and LastOutput
 * settings under telroRia/General. It then checks that an argument-less start in batch mode does
 * not solve those remembered paths again. The first two runs go through the built executable. The
 * last call runs ModMain.Main in this process, with the static run mode switched to batch for that
 * call only.
 */
using System.IO;
using MigrationSupport;
using Xunit;
using static telroRia.Tests.TestMaps;

namespace telroRia.Tests
{
    public class RerunTests
    {
        [Fact]
        public void SolveStoresItsPathsAndDecliningTheRerunSolvesNothing()
        {
            string folder = NewFolder("sample.xml");
            Assert.Equal(0, Run(folder, "-f sample.xml -o out.xml", out string output));

            // The expected path joins the working folder and the relative -f argument with a
            // backslash, not Path.Combine, so the stored setting must keep that exact form.
            Assert.Equal(folder + "\\sample.xml", Utils.GetSetting("telroRia", "General", "LastInput", ""));
            Assert.Equal(folder + "\\out.xml", Utils.GetSetting("telroRia", "General", "LastOutput", ""));
            string input = Path.Combine(folder, "sample.xml"), solved = Path.Combine(folder, "out.xml");
            // Running from the temp folder with quoted absolute paths shows the stored settings
            // are the given paths, not paths prefixed with the working folder.
            Assert.Equal(0, Run(Path.GetTempPath(), "-f \"" + input + "\" -o \"" + solved + "\"", out output));
            Assert.Equal(input, Utils.GetSetting("telroRia", "General", "LastInput", ""));
            Assert.Equal(solved, Utils.GetSetting("telroRia", "General", "LastOutput", ""));

            // The solved file is removed first, so the final existence check shows whether Main
            // wrote it again.
            File.Delete(solved);
            // g_lRunMode is static and shared by every test in this serial run; the finally block
            // restores Normal even if Main throws.
            eVSMBatch.g_lRunMode = (int)eVSMBatch.g_eMode.Batch;
            try
            {
                ModMain.Main(new string[0]);
            }
            finally
            {
                eVSMBatch.g_lRunMode = (int)eVSMBatch.g_eMode.Normal;
            }
            // The file is still absent, so starting with no arguments in batch mode solved nothing
            // from the stored paths.
            Assert.False(File.Exists(solved));
        }
    }
}
