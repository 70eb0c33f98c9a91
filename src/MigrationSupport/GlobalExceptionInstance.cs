using System;

namespace MigrationSupport
{
    /// <summary>
    /// An error object, as Basic's Err: Number and Description of the last error, 0 and empty
    /// after Clear.
    /// </summary>
    public class GlobalExceptionInstance
    {
        public int Number { get; set; }

        public string Description { get; set; } = String.Empty;

        public void Raise (int Number, ref object Source, ref object Description, ref object HelpFile, ref object HelpContext)
        {
        }

        public void Clear ()
        {
            Number = 0;
            Description = String.Empty;
        }

    }
}
