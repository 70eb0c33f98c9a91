using System;
using System.Collections;

namespace Scripting
{
    public class IFileSystem
    {
        public bool FileExists(string FileSpec)
        {
            return false;
        }

        public Folder GetFolder(string FolderPath)
        {
            return null;
        }

        public TextStream OpenTextFile(string FileName, IOMode IOMode = IOMode.ForReading, bool Create = false, Scripting.Tristate Format = Tristate.TristateFalse)
        {
            return null;
        }
    }

    public class FileSystemObject : IFileSystem
    {
    }

    public class Folder
    {
        public Files Files
        {
            get => null;
        }
    }

    public class File
    {
        public string Path
        {
            get => String.Empty;
        }

        public string Name
        {
            get => String.Empty;
            set
            {
            }
        }
    }

    /// <summary>
    /// GetEnumerator returns null, so a foreach over Files throws NullReferenceException.
    /// </summary>
    public class Files : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            return null;
        }
    }

    /// <summary>
    /// WriteLine and Close have no effect.
    /// </summary>
    public class TextStream
    {
        public void WriteLine(string Text = "")
        {
        }


        public void Close()
        {
        }
    }
}
