using System;
using System.Collections;

namespace Scripting
{
    public class IFileSystem
    {
        public bool FileExists(string FileSpec)
        {
            return System.IO.File.Exists(FileSpec);
        }

        public Folder GetFolder(string FolderPath)
        {
            return new Folder(FolderPath);
        }

        /// <summary>
        /// Opens the text file for writing: ForWriting overwrites it, the other modes add to its
        /// end; a missing file is created only when Create is set. TristateTrue writes Unicode,
        /// the others UTF-8, which is ASCII for ASCII text.
        /// </summary>
        public TextStream OpenTextFile(string FileName, IOMode IOMode = IOMode.ForReading, bool Create = false, Scripting.Tristate Format = Tristate.TristateFalse)
        {
            if (!Create && !System.IO.File.Exists(FileName))
                throw new System.IO.FileNotFoundException("File not found", FileName);
            return new TextStream(new System.IO.StreamWriter(FileName, IOMode != IOMode.ForWriting, Format == Tristate.TristateTrue ? System.Text.Encoding.Unicode : new System.Text.UTF8Encoding(false)));
        }
    }

    public class FileSystemObject : IFileSystem
    {
    }

    public class Folder
    {
        private readonly string m_Path;

        internal Folder(string FolderPath)
        {
            m_Path = FolderPath;
        }

        public Files Files
        {
            get => new Files(m_Path);
        }
    }

    public class File
    {
        private readonly string m_Path;

        internal File(string FilePath)
        {
            m_Path = FilePath;
        }

        public string Path
        {
            get => m_Path;
        }

        public string Name
        {
            get => System.IO.Path.GetFileName(m_Path);
            set
            {
            }
        }
    }

    /// <summary>
    /// The files of a folder, by name.
    /// </summary>
    public class Files : IEnumerable
    {
        private readonly string m_FolderPath;

        internal Files(string FolderPath)
        {
            m_FolderPath = FolderPath;
        }

        public IEnumerator GetEnumerator()
        {
            string[] paths = System.IO.Directory.GetFiles(m_FolderPath);
            Array.Sort(paths, StringComparer.OrdinalIgnoreCase);
            foreach (string path in paths)
                yield return new File(path);
        }
    }

    /// <summary>
    /// A text file opened for writing.
    /// </summary>
    public class TextStream
    {
        private readonly System.IO.StreamWriter m_Writer;

        internal TextStream(System.IO.StreamWriter Writer)
        {
            m_Writer = Writer;
        }

        public void WriteLine(string Text = "")
        {
            m_Writer.WriteLine(Text);
        }


        public void Close()
        {
            m_Writer.Close();
        }
    }
}
