/*
 * Stands in for the Excel object model with members that hold nothing: every getter returns null
 * or false, setters store nothing, and a chain such as Application.Workbooks.Open ends at null on
 * its first step.
 */
namespace Excel
{
    public class Sheets
    {
        public object this[object Index] {
            get => null;
            set
            {
            }
        }
    }

    public class Workbooks
    {
        /// <summary>
        /// No file is read, and Filename and every optional argument are ignored.
        /// </summary>
        public Excel.Workbook Open (
          string Filename,
          object UpdateLinks = null,
          object ReadOnly = null,
          object Format = null,
          object Password = null,
          object WriteResPassword = null,
          object IgnoreReadOnlyRecommended = null,
          object Origin = null,
          object Delimiter = null,
          object Editable = null,
          object Notify = null,
          object Converter = null,
          object AddToMru = null,
          object Local = null,
          object CorruptLoad = null)
        {
            return null;
        }
    }

    public class Application
    {
        public Excel.Workbooks Workbooks
        {
            get => null;
        }

        public bool Visible
        {
            get => false;
            set
            {
            }
        }
    }

    public class Workbook
    {
        public Excel.Sheets Sheets
        {
            get => null;
        }
    }

}
