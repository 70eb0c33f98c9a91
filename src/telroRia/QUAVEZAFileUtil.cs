using System;
using MigrationSupport;
using Scripting;
using File = System.IO.File;

namespace telroRia
{
    public static class QUAVEZAFileUtil
    {
        public static bool FileExists_bln(string fullPath)
        {
            var returnValue = false;
            var fso = new FileSystemObject();
            returnValue = fso.FileExists(fullPath);
            return returnValue;
        }

        /// <summary>
        /// Accepts either slash style and ignores one trailing separator, so "C:/a/b.txt/" gives
        /// "b.txt", or "b" with LeaveExt false. NUL characters are removed.
        /// </summary>
        public static string GetFileNameOnly_str(string FullFilePath, bool LeaveExt = true)
        {
            string GetFileNameOnly_str = "";


            FullFilePath = FullFilePath.Replace("/", "\\");
            if (FullFilePath.EndsWith("\\"))
            {
                FullFilePath = FullFilePath.Left(FullFilePath.Length - 1);
            }

            string Ret;


            Ret = FullFilePath.Right(FullFilePath.Length - FullFilePath.InStrRev("\\")).Replace("\0", "");

            if (LeaveExt == false)
            {
                if (Ret.InStr(".", 1, StringComparison.CurrentCultureIgnoreCase) > 0)
                {
                    // Cuts at the last dot, so "x.tar.gz" keeps "x.tar".
                    Ret = Ret.Left(Ret.InStrRev(".") - 1);
                }
            }

            GetFileNameOnly_str = Ret;

            return GetFileNameOnly_str;
        }

        public static string GetTempFolder_str()
        {
            string GetTempFolder = "";

            // The buffer is 255 characters, and n is the length that was written. A path longer
            // than the buffer would make Left receive a larger n.
            var szBuff = new string(' ', 255);
            var n = Declares_64bit.GetTempPath(255, szBuff);
            GetTempFolder = szBuff.Left(n);
            return GetTempFolder;
        }

        /// <summary>
        /// The folder is returned with its trailing backslash, as in "C:\a\". A bare name with no
        /// separator has no folder and gives the empty string.
        /// </summary>
        public static string GetFileFolder_str(string FullFilePath)
        {
            string GetFileFolder_str = "";


            FullFilePath = FullFilePath.Replace("/", "\\");


            if (FullFilePath.EndsWith("\\"))
            {
                GetFileFolder_str = FullFilePath;
            }
            else if (FullFilePath.InStrRev("\\") > 0)
            {
                GetFileFolder_str = FullFilePath.Left(FullFilePath.InStrRev("\\"));
            }
            else
            {
                GetFileFolder_str = "";
            }

            return GetFileFolder_str;
        }

        /// <summary>
        /// Reads one character at a time up to LF. CR LF and bare LF both end the line. The result
        /// is always false, so callers must test EOF themselves.
        /// </summary>
        public static bool FetchLine(int FilNum, ref string strLine)
        {
            bool FetchLine = false;
            //Ref argument.
            var strChr = "";

            strLine = ""; // used to store the current row 

            while (!MigrationSupport.FileSystem.EOF(FilNum))
            {
                strChr = MigrationSupport.FileSystem.InputString(FilNum, 1);
                // After a CR, the next character is read so a following LF ends the line. A CR
                // that is not followed by LF drops that CR and keeps the next character. A CR at
                // end of file leaves an empty read, which ends the line.
                if (strChr[0] == '\r')
                {
                    strChr = MigrationSupport.FileSystem.InputString(FilNum, 1);
                }

                if (strChr == "" || strChr[0] == '\n')
                {
                    break;
                }

                strLine = strLine + strChr;
            }


            return FetchLine;
        }
    }
}
