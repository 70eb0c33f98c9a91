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

        private static readonly System.Collections.Generic.Dictionary<int, System.IO.FileStream> OpenFiles = new System.Collections.Generic.Dictionary<int, System.IO.FileStream>();

        /// <summary>
        /// Opens the file under its number, as Basic's Open for Binary: created when missing, for
        /// reading and writing, locked against others (the only access and share declared).
        /// FileClose closes it. InputString touches no file and always returns the empty string.
        /// </summary>
        public static void FileOpen(int FileNum, string Filename, OpenMode OMode, OpenAccess OAccess, OpenShare OShare, int num)
        {
            OpenFiles.Add(FileNum, new System.IO.FileStream(Filename, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None));
        }
        public static void FileClose(params int[] FileNums)
        {
            foreach (int FileNum in FileNums)
            {
                if (OpenFiles.TryGetValue(FileNum, out System.IO.FileStream stream))
                {
                    stream.Close();
                    OpenFiles.Remove(FileNum);
                }
            }
        }

        public static string InputString(int FileNum, int length)
        {
            return String.Empty;
        }
    }
}
