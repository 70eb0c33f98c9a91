using System;
using System.Windows.Forms;

namespace MigrationSupport
{
    /// <summary>
    /// Inert error object: Number always reads 0 and Description always reads empty. Assignments,
    /// Raise and Clear have no effect.
    /// </summary>
    public class GlobalExceptionInstance
    {
        public int Number
        {
            get => 0;
            set
            {
            }
        }

        public string Description
        {
            get => String.Empty;
            set
            {
            }
        }

        public void Raise (int Number, ref object Source, ref object Description, ref object HelpFile, ref object HelpContext)
        {
        }

        public void Clear ()
        {
        }

    }
}
