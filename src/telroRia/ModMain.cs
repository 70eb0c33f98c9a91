/*
 * Runs the program from the command line in one of three modes, chosen by which keys the parsed
 * arguments hold: solving a map XML file into an output file, comparing two map XML files, or
 * comparing every input/solved pair in a folder. Main turns the raw command text into a keyed
 * collection with RetrieveCLIArguments and stores it in the shared Args field. It then reads the
 * keys f, o, trace, c, folder and r from that collection. Paths that may be relative are made full
 * by InputToFullPath_str before they are saved or compared. Both compare modes go through
 * CompareXMLFiles, which appends text lines to a collection that the caller then writes out as a
 * report file. The last solve's input and output paths are kept in the application settings, so a
 * run without -f can offer to repeat them.
 */
using System;
using Microsoft.VisualBasic;
using System.Diagnostics;
using System.Windows.Forms;
using MigrationSupport;
using static telroRia.tellaNorNameUnitConstants;
using static MigrationSupport.Utils;

namespace telroRia
{
    public static class ModMain
    {
        // ==========================================================================================================
        // Purpose: Command-line activation for parsing in lieu of UI
        // Inputs: none
        // ==========================================================================================================
        private static Collection Args = null; // To be set at app startup
        /// <summary>
        /// [STAThread] puts the main thread in a single-threaded COM apartment, where the Scripting
        /// and MSXML objects and the message box below run. The mode is picked by which keys are
        /// present. With neither c nor folder, it solves f into o. With folder, it compares the
        /// folder whether or not c is also given. With only c, it compares f against c. Example:
        /// "-f in.xml -o out.xml -trace true" solves in.xml with a trace, and "-f a.xml -c b.xml -r
        /// diff.txt" writes the differences of a.xml and b.xml to diff.txt.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Start tick count in milliseconds, used only for the elapsed-time line printed after
            // a solve.
            int currentTime = System.Environment.TickCount;
            // The crash handler is installed only outside a debugger, so while debugging an
            // unhandled exception still breaks into the debugger instead of printing and exiting
            // with code 2.
            if (!Debugger.IsAttached)
            {
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionTrapper);
            }
            //Command arguments passed by user. use Microsoft.VisualBasic namespace collection object to
            //give it a .NET 2 name and commands delimited by space
            //For backwards compatibility can be with /
            string cliText = "";
            // Command line arguments
            cliText = global::MigrationSupport.Utils.Command();
            // Under a debugger the real command line is discarded and replaced by a fixed solve of
            // a sample file with trace off.
            if (Debugger.IsAttached)
            {
                // When debugging, solve a fixed sample file
                cliText = "-f \"Z:/Users/sampleuser/Downloads/Project_Beta_Solver (1)_VSM.xml\" -o \"Z:/Users/sampleuser/Downloads/Project_Beta_Solver (1)_VSM_SOLVED.xml\" -trace false";
            }
            //This is where it has a chance to add its Property Name and Description into the global CommandArgs Collection
            CommandArgs.Add("-f is the input xml file path for a solve", null, null, null);
            // These description strings go into the static CommandArgs collection without keys,
            // and they are added again on every call of Main. They are separate from the keyed
            // collection that RetrieveCLIArguments returns.
            CommandArgs.Add("-o is the output xml file path for a solve", null, null, null);
            CommandArgs.Add("-trace true will export a trace log of all calculations done in the solve", null, null, null);
            CommandArgs.Add("-c is the input xml file path to compare to (compares against -f file)", null, null, null);
            CommandArgs.Add("-folder is the input folder path for comparing a batch of xml files (visio-solved and vb6-solved)", null, null, null);
            CommandArgs.Add("-r is the output txt file path for an xml comparison - listing failures in the comparison", null, null, null);
            //Need to convert the cli text and push into the Global variable for referencing anywhere else we need it in the dll
            Args = RetrieveCLIArguments(cliText);
            // Solve mode is taken only when neither compare key is present.
            if (!QUAVEZACollections.ItemExist_bln(Args, "c") && !QUAVEZACollections.ItemExist_bln(Args, "folder"))
            {
                if (!QUAVEZACollections.ItemExist_bln(Args, "f"))
                {
                    string tempFile = "";
                    // LastInput holds the full path saved by an earlier solve. When it names no
                    // existing file, the run goes on without an f key.
                    tempFile = global::MigrationSupport.Utils.GetSetting("telroRia", "General", "LastInput", string.Empty);
                    if (QUAVEZAFileUtil.FileExists_bln(tempFile))
                    {
                        // Answering Yes reuses both saved paths. Any other answer ends the program
                        // without solving or saving anything.
                        if (QUAVEZAWindowUtils.Msgbox("No XML file specified.\r\rRun " + QUAVEZAFileUtil.GetFileNameOnly_str(tempFile, true) + " again?", global::MigrationSupport.Utils.MsgBoxStyle.YesNo, "Re-run last?", "", 0, DialogResult.OK) == DialogResult.Yes)
                        {
                            // The saved values are added under the keys f and o, just as if they
                            // had been typed on the command line.
                            eVSMNVUHideShow.AddKeyedProperty(Args, global::MigrationSupport.Utils.GetSetting("telroRia", "General", "LastInput", string.Empty), "f", true, false);
                            eVSMNVUHideShow.AddKeyedProperty(Args, global::MigrationSupport.Utils.GetSetting("telroRia", "General", "LastOutput", string.Empty), "o", true, false);
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                // Trace stays off unless a trace key is given, and its text is converted with
                // ToBool, e.g. "-trace true".
                bool ExportSolveTrace = false;
                if (QUAVEZACollections.ItemExist_bln(Args, "trace"))
                {
                    ExportSolveTrace = SystemExtensions.ToBool(Args["trace"]);
                }
                // The paths are saved before the solve as well as after. This way the settings
                // already hold this run's paths even if the solve ends the process through the
                // unhandled-exception handler, which exits before the later saves run.
                SaveSetting("telroRia", "General", "LastInput", InputToFullPath_str(SystemExtensions.ToStr(Args["f"])));
                SaveSetting("telroRia", "General", "LastOutput", InputToFullPath_str(SystemExtensions.ToStr(Args["o"])));
                // The f and o values are passed to the solver as typed; only the saved copies go
                // through InputToFullPath_str.
                tellaNorQuick.ISolveMapFromXMLFile(SystemExtensions.ToStr(Args["f"]), SystemExtensions.ToStr(Args["o"]), ExportSolveTrace);
                SaveSetting("telroRia", "General", "LastInput", InputToFullPath_str(SystemExtensions.ToStr(Args["f"])));
                SaveSetting("telroRia", "General", "LastOutput", InputToFullPath_str(SystemExtensions.ToStr(Args["o"])));

                // Debug.Print calls are compiled in only when DEBUG is defined, so release builds
                // print no timing line.
                Debug.Print("Total time: " + (System.Environment.TickCount - currentTime) + "ms");

            }
            else if (QUAVEZACollections.ItemExist_bln(Args, "folder"))
            {
                // Folder mode writes one combined report for all pairs to the r path.
                CompareFolder(InputToFullPath_str(SystemExtensions.ToStr(Args["folder"])), InputToFullPath_str(SystemExtensions.ToStr(Args["r"])));
            }
            else
            {
                // Here c is present and folder is not. f is the first map and c the second, so
                // "Map 1" lines in the report refer to f.
                CompareTwoXMLFiles(InputToFullPath_str(SystemExtensions.ToStr(Args["f"])), InputToFullPath_str(SystemExtensions.ToStr(Args["c"])), InputToFullPath_str(SystemExtensions.ToStr(Args["r"])));
            }
        }
        /// <summary>
        /// If a major error happened in telroRia, this function is the last to get called before crash and outputs the problem
        /// </summary>
        /// <remarks></remarks>
        private static void UnhandledExceptionTrapper(System.Object sender, System.UnhandledExceptionEventArgs e)
        {

            // The exception's ToString text goes to standard output. Environment.Exit then ends
            // the process at once, so no further code in Main runs.
            Console.WriteLine(e.ExceptionObject.ToString());
            Environment.Exit(2); //2 is the default exit code for ERROR

        }
        /// <summary>
        /// Builds a new map that takes the source map's NUMCurrSet and ProductData, copies only the
        /// given tag into it with DuplicateTag, then solves that new map and returns it. The tag's
        /// own map is not the one passed to the solve call.
        /// </summary>
        public static clseMap SolveSingleCenter(clseTag TagObj)
        {
            //Take one center and return a solved clone of that center
            clseMap MapObj = new clseMap();
            MapObj.NUMCurrSet = TagObj.Parent.NUMCurrSet;
            MapObj.ProductData = TagObj.Parent.ProductData;
            clseTag TagObj2 = TagObj.DuplicateTag(MapObj);
            MapObj.JSONSolveMixNoVisio();
            return MapObj;
        }

        /// <summary>
        /// Empty input yields the current directory followed by a backslash, because an empty
        /// string has neither a drive colon nor a leading backslash. A path with a leading
        /// backslash but no drive is still prefixed, e.g. "\data\in.xml" in C:\work gives
        /// C:\work\data\in.xml.
        /// </summary>
        public static string InputToFullPath_str(string Path)
        {
            string InputToFullPath_str = "";
            // Returns the full input file path in case a relative path was given
            Bill.g_bRunOK = true;
            // Where "/" is the directory separator (Mono on Linux), a path that begins with "/" is
            // already full and is returned as given, so it reads the same when a re-run stores it.
            if (System.IO.Path.DirectorySeparatorChar == '/' && SystemExtensions.Left(Path, 1) == "/") return Path;
            // Forward slashes become backslashes before the drive test. For example,
            // "C:/data/in.xml" becomes "C:\data\in.xml", matches "*:\*" and is returned as is.
            Path = SystemExtensions.ReplaceStr(Path, "/", @"\", 1, -1, StringComparison.CurrentCulture);
            // Any other path without a drive colon is treated as relative and prefixed with the
            // current directory; a backslash is added only when the path lacks a leading one, e.g.
            // "out.xml" in C:\work gives C:\work\out.xml.
            if (!SystemExtensions.LikeInsensitive(Path, "*:\\*")) InputToFullPath_str = global::MigrationSupport.FileSystem.CurDir() + (SystemExtensions.LCase(SystemExtensions.Left(Path, 1)) != SystemExtensions.LCase(@"\") ? @"\" : "") + Path; else InputToFullPath_str = Path;
            return InputToFullPath_str;
        }
        /// <summary>
        /// Pairs each input XML file in the folder's top level with its _SOLVED.xml counterpart and
        /// compares each pair found into one shared result list. That list is then written to
        /// ReportPath. Inputs whose solved file does not exist are skipped without any line in the
        /// report. Returns true whenever it completes.
        /// </summary>
        public static bool CompareFolder(string Folder, string ReportPath)
        {
            bool CompareFolder = false;
            Collection fNames = null;
            Scripting.FileSystemObject fso = null;
            Scripting.Folder oFolder = null;
            Collection folderResults = null;
            Scripting.TextStream oStream = null;
            CompareFolder = true;
            fNames = new Collection();
            fso = new Scripting.FileSystemObject();
            oFolder = fso.GetFolder(Folder);
            foreach (Scripting.File fileIter in oFolder.Files)
            {
                // Files named like *_SOLVED.xml are left out so they are not taken as inputs. The
                // Like match ignores case, so .XML and .Xml files count too.
                if (SystemExtensions.LikeInsensitive(fileIter.Name, "*.xml") && !SystemExtensions.LikeInsensitive(fileIter.Name, "*_SOLVED.XML"))
                    fNames.Add(fileIter, null, null, null);
            }

            folderResults = new Collection();
            foreach (Scripting.File cFile in fNames)
            {
                string solvedPath = "";
                // Every ".xml" in the full path is replaced, in any case. For example,
                // C:\maps\a.xml gives C:\maps\a_SOLVED.xml, and B.XML gives B_SOLVED.xml.
                solvedPath = SystemExtensions.ReplaceStr(cFile.Path, ".xml", "_SOLVED.xml", 1, -1, StringComparison.CurrentCultureIgnoreCase);
                if (fso.FileExists(solvedPath))
                    CompareXMLFiles(cFile.Path, solvedPath, folderResults);
            }

            oStream = null;
            // The report is created if absent and overwritten if present (ForWriting with create
            // true), and written in ASCII because TristateFalse is given.
            oStream = fso.OpenTextFile(ReportPath, Scripting.IOMode.ForWriting, true, Scripting.Tristate.TristateFalse);
            // Lines come out in pair order: each pair's parse lines, followed by that pair's
            // differences.
            foreach (object resultLine in folderResults)
            {
                oStream.WriteLine(SystemExtensions.ToStr(resultLine));
            }

            if (oStream != null)
                oStream.Close();
            return CompareFolder;
        }
        /// <summary>
        /// Compares one pair and writes the collected lines to ReportPath, with the same
        /// create-or-overwrite behaviour as CompareFolder. Returns true whenever it completes.
        /// </summary>
        public static bool CompareTwoXMLFiles(string VisioFile, string SolverFile, string ReportPath)
        {
            bool CompareTwoXMLFiles = false;
            Collection xDiff = null;
            Scripting.FileSystemObject fso = null;
            Scripting.TextStream oStream = null;
            CompareTwoXMLFiles = true;
            xDiff = new Collection();
            CompareXMLFiles(VisioFile, SolverFile, xDiff);
            fso = new Scripting.FileSystemObject();
            oStream = null;
            oStream = fso.OpenTextFile(ReportPath, Scripting.IOMode.ForWriting, true, Scripting.Tristate.TristateFalse);
            foreach (object resultLine in xDiff)
            {
                oStream.WriteLine(SystemExtensions.ToStr(resultLine));
            }

            if (oStream != null)
                oStream.Close();
            return CompareTwoXMLFiles;
        }
        /// <summary>
        /// Both files are loaded and parsed even when the first one fails, so one call can report
        /// two parse failures; the comparison itself runs only when both files loaded. Items are
        /// matched by key, tags by TagText and values by NVU Name, and the check runs in both
        /// directions so items present on only one side are listed. The return value is true on
        /// every path, so callers learn of problems only from the lines in Results.
        /// </summary>
        public static bool CompareXMLFiles(string VisioFile, string SolverFile, Collection Results)
        {
            bool CompareXMLFiles = false;
            // Takes in the two map files (by path), parses them and outputs into the Results each problem found; this function is looking:
            //      Must have same tags
            //      Each tag must have the same value for each properties (NVU/equation) as its pair.
            bool filesFound = false;
            clseMap MapObj1 = null;
            clseMap MapObj2 = null;
            MSXML2.DOMDocument xDoc1 = null;
            MSXML2.DOMDocument xDoc2 = null;
            Collection mainCol = null;
            CompareXMLFiles = true;
            // Counts lines that report a problem; this count decides whether "No problems found"
            // is added at the end. The tag-count line alone does not raise it.
            int errCount = 0;
            errCount = 0;
            MapObj1 = new clseMap();
            MapObj2 = new clseMap();
            xDoc1 = new MSXML2.DOMDocument();
            // External resources referenced by the XML are not resolved while loading.
            xDoc1.resolveExternals = false;
            filesFound = true;
            mainCol = new Collection();
            // A file that loads is turned into a keyed collection, and the "map" entry of that
            // collection is used to populate MapObj1.
            if (xDoc1.load(VisioFile))
            {
                eVSMNVUHideShow.GetKeyedCollectionFromXML(xDoc1, ref mainCol);
                Collection newwarnings1 = new Collection();
                // Warnings are listed only when PopulateMapFromXML returns false, and the "parsed
                // successfully" line is added either way.
                if (tellaNorQuick.PopulateMapFromXML((Collection)mainCol["map"], newwarnings1, ref MapObj1) == false)
                {
                    foreach (clsWarning warning1 in newwarnings1)
                    {
                        Results.Add("Map 1 err:" + warning1.Message, null, null, null);
                        errCount = errCount + 1;
                    }
                }
                Results.Add("Map 1:" + VisioFile + " parsed successfully", null, null, null);
            }
            else
            {
                // parseError.reason holds MSXML's text explaining why the load failed, including
                // the case of a missing file.
                Results.Add(VisioFile + " parse failed:" + xDoc1.parseError.reason, null, null, null);
                filesFound = false;
                errCount = errCount + 1;
            }
            xDoc2 = new MSXML2.DOMDocument();
            xDoc2.resolveExternals = false;
            if (xDoc2.load(SolverFile))
            {
                // A new collection is made here so that entries from the first file do not carry
                // over into the second.
                mainCol = new Collection();
                eVSMNVUHideShow.GetKeyedCollectionFromXML(xDoc2, ref mainCol);
                Collection newwarnings2 = new Collection();
                if (tellaNorQuick.PopulateMapFromXML((Collection)mainCol["map"], newwarnings2, ref MapObj2) == false)
                {
                    foreach (clsWarning warning2 in newwarnings2)
                    {
                        Results.Add("Map 2 err:" + warning2.Message, null, null, null);
                        errCount = errCount + 1;
                    }
                }
                Results.Add("Map 2:" + SolverFile + " parsed successfully", null, null, null);
            }
            else
            {
                Results.Add(SolverFile + " parse failed:" + xDoc2.parseError.reason, null, null, null);
                filesFound = false;
                errCount = errCount + 1;
            }
            //don't try the comparison since the we cannot find the files and stuff
            if (!filesFound)
                return CompareXMLFiles;
            // this now starts the comparison code when we know we have two files with tags and NVUs available
            if (!(MapObj1.Tags.Count == MapObj2.Tags.Count))
                Results.Add("Tag count does not match:" + MapObj1.Tags.Count + " / " + MapObj2.Tags.Count, null, null, null);
            // Each tag of the first map is looked up by TagText in the second. For a match, every
            // NVU of the first tag is compared, and then any NVU that only the second tag has is
            // listed.
            foreach (clseTag Tag1 in MapObj1.Tags)
            {
                if (QUAVEZACollections.ItemExist_bln(MapObj2.Tags, Tag1.TagText))
                {
                    clseTag Tag2 = null;
                    Tag2 = (clseTag)MapObj2.Tags[Tag1.TagText];
                    clseNVU NV2 = null;
                    foreach (clseNVU NV1 in Tag1.Data)
                    {
                        if (QUAVEZACollections.ItemExist_bln(Tag2.Data, NV1.Name))
                        {
                            NV2 = (clseNVU)Tag2.Data[NV1.Name];
                            Collection prodCol = null;
                            // Multi-product values are compared once per product listed under the
                            // "products" entry of the first map's ProductData, using each
                            // product's id. The second map's product list is not consulted.
                            if (NV1.IsMultiProductCalc_bln(true))
                            {
                                foreach (object prodColItem in (Collection)MapObj1.ProductData["products"])
                                {
                                    prodCol = (Collection)prodColItem;
                                    object NV1val = null;
                                    object NV2val = null;
                                    bool defRet = false;
                                    string strScale = string.Empty;
                                    string strUnit = string.Empty;
                                    bool bGlueFound = false;
                                    NV1.GetValueForProduct(SystemExtensions.ToStr(prodCol["id"]), ref NV1val, ref defRet, true, "", ref strScale, ref strUnit, true, ref bGlueFound);
                                    bool defRet_ = false;
                                    string strScale_ = string.Empty;
                                    string strUnit_ = string.Empty;
                                    bool bGlueFound_ = false;
                                    NV2.GetValueForProduct(SystemExtensions.ToStr(prodCol["id"]), ref NV2val, ref defRet_, true, "", ref strScale_, ref strUnit_, true, ref bGlueFound_);
                                    // UserStrValue converts each value's text before
                                    // CompareDbl_bln compares the two results. A mismatch line
                                    // names the tag, the NVU, the product id and both raw values.
                                    if (!eVSMCalc.CompareDbl_bln(eVSMCalc.UserStrValue(SystemExtensions.ToStr(NV1val)), eVSMCalc.UserStrValue(SystemExtensions.ToStr(NV2val)), 1))
                                    {
                                        Results.Add("Tag " + Tag1.TagText + " " + NV1.Name + " values do not match for product " + SystemExtensions.ToStr(prodCol["id"]) + ":" + SystemExtensions.ToStr(NV1val) + " / " + SystemExtensions.ToStr(NV2val), null, null, null);
                                        errCount = errCount + 1;
                                    }
                                }
                            }
                            else
                            {
                                // Single-value NVUs are compared by their Value text in the same
                                // way. The mismatch line names only the tag, not the NVU.
                                if (!eVSMCalc.CompareDbl_bln(eVSMCalc.UserStrValue(NV1.Value), eVSMCalc.UserStrValue(NV2.Value), 1))
                                {
                                    Results.Add("Tag " + Tag1.TagText + " values do not match: " + NV1.Value + " / " + NV2.Value, null, null, null);
                                    errCount = errCount + 1;
                                }
                            }
                        }
                        else
                        {
                            Results.Add("Map2 tag " + Tag1.TagText + " missing NVU " + NV1.Name, null, null, null);
                            errCount = errCount + 1;
                        }
                    }
                    // Reverse pass over the second tag's NVUs to find names the first tag lacks;
                    // names present in both were already handled above.
                    foreach (clseNVU NV2iter in Tag2.Data)
                    {
                        if (!QUAVEZACollections.ItemExist_bln(Tag1.Data, NV2iter.Name))
                        {
                            Results.Add("Map1 tag " + Tag1.TagText + " missing NVU " + NV2iter.Name, null, null, null);
                            errCount = errCount + 1;
                        }
                    }
                }
                else
                {
                    Results.Add("Map2 missing tag " + Tag1.TagText, null, null, null);
                    errCount = errCount + 1;
                }
            }
            // Reverse pass over tags: tags that exist only in the second map are reported here,
            // because the loop above walks only the first map.
            foreach (clseTag tagiter2 in MapObj2.Tags)
            {
                if (!QUAVEZACollections.ItemExist_bln(MapObj1.Tags, tagiter2.TagText))
                {
                    Results.Add("Map1 missing tag " + tagiter2.TagText, null, null, null);
                    errCount = errCount + 1;
                }
            }
            if (errCount == 0)
                Results.Add("No problems found", null, null, null);
            return CompareXMLFiles;
        }

        // =====================================================================
        // Purpose: Take the input text and generate CLI Arguments collection for future controls
        // Inputs: CLIText - the command line text
        // Outputs: Collection of argument values keyed by argument name
        // =====================================================================
        private static Collection CommandArgs = new Collection(); //Module level Propperty for this module or class

        /// <summary>
        /// Turns the raw command text into a collection of values keyed by flag name without the
        /// dash. Double quotes are dropped, and spaces inside quotes are held as "[" so a quoted
        /// path survives the split on spaces. Later those "[" become spaces again and doubled
        /// backslashes are collapsed. Example: -f "C:\my maps\a.xml" -trace false gives f = C:\my
        /// maps\a.xml and trace = false. A flag followed directly by another flag, or at the end of
        /// the text, gets an empty value.
        /// </summary>
        public static Collection RetrieveCLIArguments(string CLIText)
        {
            Collection RetrieveCLIArguments = null;
            int j = 0;
            bool bQuoteOpen = false;
            string strChar = "";
            string strCLI = "";
            // Convert commands into array for property inputs
            for (j = 0; j <= CLIText.Length - 1; j++)
            {
                strChar = CLIText.Substring(j, 1);
                // Char(34) is the double quote. Each one flips the quoted state and is itself
                // removed from the text.
                if (SystemExtensions.LCase(strChar) == SystemExtensions.LCase(SystemExtensions.Char(34)))
                {
                    if (bQuoteOpen)
                        bQuoteOpen = false;
                    else
                        bQuoteOpen = true;
                    strChar = "";
                }
                else if (SystemExtensions.LCase(strChar) == SystemExtensions.LCase(" ") & bQuoteOpen)
                {
                    // since visio does it this way I'll mimic it
                    strChar = "[";
                }
                strCLI += strChar;
            }
            // Runs of spaces are collapsed to one so the split below yields no empty tokens
            // between words.
            while (SystemExtensions.InStr(strCLI, "  ", 1, StringComparison.CurrentCultureIgnoreCase) > 0)
            {
                strCLI = SystemExtensions.ReplaceStr(strCLI, "  ", " ", 1, -1, StringComparison.CurrentCulture);
            }
            string[] Args = null;
            Args = SystemExtensions.Split(strCLI, " ");
            Collection PendingCLI = null;
            PendingCLI = new Collection();
            foreach (string argItem in Args)
            {
                PendingCLI.Add(argItem, null, null, null);
            }
            // Now correctly push into a collection.  Format:  command,property.
            Collection outCol = null;
            int i = 0;
            string sKey = "";
            string sPending = "";

            outCol = new Collection();
            i = 0;
            sKey = "";
            sPending = "";

            // work around file paths that have blanks in the arguments: the blanks inside quotes were kept as "[" and are restored here
            for (i = 1; i <= PendingCLI.Count; i++)
            {
                // A token starting with "-" opens a new key; any other token is taken as the value
                // for the key currently open.
                if (SystemExtensions.LikeInsensitive(PendingCLI[i].ToString(), "-*"))
                {
                    if (sKey != "")
                    {
                        // The previous key got no value, so it is stored with an empty value
                        // before the new key replaces it.
                        if (sPending == "")
                        {
                            sPending = SystemExtensions.ReplaceStr(sPending, "[", " ", 1, -1, StringComparison.CurrentCulture);
                            sPending = sPending.Replace(SystemExtensions.Char(92) + SystemExtensions.Char(92), SystemExtensions.Char(92));
                            outCol.Add(sPending, sKey, null, null);
                        }
                    }
                    // The key is the token without its leading dash, e.g. "-trace" gives "trace".
                    sKey = PendingCLI[i].ToString().Substring(1);
                    sPending = "";
                }
                else
                {
                    sPending = SystemExtensions.ToStr(PendingCLI[i]);
                }

                // if we're on a new setting and have already looped through one
                if (sPending != "" && sKey != "")
                {
                    // Restores quoted spaces and collapses doubled backslashes. For example,
                    // "C:\\my[maps\\a.xml" becomes "C:\my maps\a.xml".
                    sPending = SystemExtensions.ReplaceStr(sPending, "[", " ", 1, -1, StringComparison.CurrentCulture);
                    sPending = sPending.Replace(SystemExtensions.Char(92) + SystemExtensions.Char(92), SystemExtensions.Char(92));
                    outCol.Add(sPending, sKey, null, null);
                    // Clearing the key closes the pair. A later token without a new flag is then
                    // never stored, and a key still open after the loop can only have an empty
                    // value.
                    sKey = "";
                    sPending = "";
                }
            }
            // We should have always added the last one
            if (sKey != "")
                outCol.Add(SystemExtensions.ReplaceStr(sPending, "[", " ", 1, -1, StringComparison.CurrentCulture), sKey, null, null);
            RetrieveCLIArguments = outCol;
            return RetrieveCLIArguments;
        }

        // ==========================================================
        // Name: file_locked
        // Purpose: Determine if file is locked or not before trying to
        //          open it.
        // Inputs:  strFilename: The name of the file to open
        // Output:  True if the file is locked
        // ==========================================================
        public static bool FileLocked_bln(string strFileName)
        {
            //File is not locked if it does not exist
            bool FileLocked_bln = false;
            if (!System.IO.File.Exists(strFileName))
                return FileLocked_bln;
            // ResumeNext runs the open and close, and any error is read back from GlobalException
            // below instead of being thrown. Opening with LockReadWrite fails when the file is
            // already open elsewhere in a conflicting way.
            ResumeNext(() =>
            {
                global::MigrationSupport.FileSystem.FileOpen(1, strFileName, global::MigrationSupport.FileSystem.OpenMode.Binary, global::MigrationSupport.FileSystem.OpenAccess.ReadWrite, global::MigrationSupport.FileSystem.OpenShare.LockReadWrite, -1);
                global::MigrationSupport.FileSystem.FileClose(new int[] { 1 });
            } );
            // Any error from the attempt counts as locked, whatever its cause. The recorded error
            // is then cleared so later checks start from zero.
            if (GlobalException.Instance.Number != 0)
            {
                FileLocked_bln = true;
                GlobalException.Clear();
            }
            else
            {
                FileLocked_bln = false;
            }
            return FileLocked_bln;
        }
    }
}
