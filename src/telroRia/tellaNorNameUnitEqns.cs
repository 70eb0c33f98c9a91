/*
 * Writes the solve trace of every tag in a map to a tab-separated text file and can open that file
 * in Excel for filtering. Tags are ordered by tag text and each tag's variables by name, and each
 * tag's own log lines come before its variables' lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;

namespace telroRia
{
    public static class tellaNorNameUnitEqns
        {

        /// <summary>
        /// An empty Path defaults to map-trace.txt in the temp folder, and a locked file makes the
        /// method return early without writing. Carriage returns and line feeds are stripped from
        /// each log entry so that one entry stays on one row. Tag-level rows carry the word tag in
        /// the Var column.
        /// </summary>
        public static bool DumpFullSolveTrace(clseMap MapObj, string Path = "", bool OpenInExcel = true)
        {
            bool functionReturnValue = false;
            if (Path == "")
            {
                Path = QUAVEZAFileUtil.GetTempFolder_str() + "map-trace.txt";
            }
            if (ModMain.FileLocked_bln(Path))
            {
                return functionReturnValue;
            }
            List<string> lineList = new List<string>();
            Collection cTagList = new Collection();
            Collection cVarList = null;
            cTagList = tellaNorMakeKey.SortObjectCollection_col(MapObj.Tags, "tagtext", "", false, "", false, false);
            lineList.Add("Tag\tVar\tTrace");
            foreach (clseTag currentTag in cTagList)
            {
                cVarList = null;
                cVarList = new Collection();
                cVarList = tellaNorMakeKey.SortObjectCollection_col(currentTag.Data, "name", "", false, "", false, false);
                foreach (string logLine in currentTag.TraceLog.ColObj)
                {
                    lineList.Add(currentTag.TagText + "\ttag\t" + logLine.Replace("\r", "").Replace("\n", ""));
                }
                foreach (clseNVU currentVar in cVarList)
                {
                    foreach (string logLine in currentVar.TraceCol.ColObj)
                    {
                        lineList.Add(currentTag.TagText + "\t" + currentVar.Name + "\t" + logLine.Replace("\r", "").Replace("\n", ""));
                    }
                }
            }
            File.WriteAllLines(Path, lineList);
            if (OpenInExcel)
            {
                // Excel is started visible, the file is opened, and AutoFilter is turned on from
                // cell A1 of the first sheet through late binding. The Tag, Var and Trace header
                // row then becomes a set of filterable columns.
                Excel.Application xlApp = null;
                xlApp = new Excel.Application();
                xlApp.Visible = true;
                Excel.Workbook xlWorkBook = null;
                xlWorkBook = xlApp.Workbooks.Open(Path);
                NewLateBinding.LateCall(NewLateBinding.LateGet(xlWorkBook.Sheets[1], null, "Range", new object[1] { "A1" }, null, null, null), null, "AutoFilter", new object[0], null, null, null, true);
            }
            return functionReturnValue;
        }
    }
}
