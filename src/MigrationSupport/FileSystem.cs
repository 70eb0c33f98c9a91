using System;

namespace MigrationSupport
{
    public class FileSystem
    {
        /// <summary>
        /// A call with no argument binds to the parameterless overload below. Passing a drive
        /// returns the empty string.
        /// </summary>
        public static string CurDir(string Drive = "")
        {
            return String.Empty;
        }
        public static string CurDir()
        {
            return Environment.CurrentDirectory;
        }

        /// <summary>
        /// Always reports false, whatever the file number.
        /// </summary>
        public static bool EOF(int FileNumber)
        {
            return false;
        }

        public enum OpenAccess
        {
            ReadWrite = 3
        }

        public enum OpenMode
        {
            Binary = 32
        }

        public enum OpenShare
        {
            LockReadWrite = 0
        }

        /// <summary>
        /// Opening, closing and InputString touch no file. InputString always returns the empty
        /// string.
        /// </summary>
        public static void FileOpen(int FileNum, string Filename, OpenMode OMode, OpenAccess OAccess, OpenShare OShare, int num)
        {

        }
        public static void FileClose(params int[] FileNums)
        {

        }

        public static string InputString(int FileNum, int length)
        {
            return String.Empty;
        }
    }
}
