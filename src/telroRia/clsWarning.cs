/*
 * Records one warning: its message, where it came from (module, routine, error number), the
 * objects involved, a named fix routine with arguments, and keyed properties. Construction gives
 * each warning an identifier from QUAVEZAWindowUtils.guid(). Serialize flattens the main fields
 * into one string separated by "{|}". PropertiesAdd_wrn returns the warning itself, so property
 * additions can be chained.
 */
using System;

namespace telroRia
{
    public class clsWarning : IDisposable
    {
        /// <summary>
        /// This separator is placed between fields by Serialize and is not escaped inside field
        /// values.
        /// </summary>
        private const string Delim = "{|}";

        private bool _disposed = false;
        public object PrimaryObject = null;
        public Microsoft.VisualBasic.Collection SecondaryObjects = new Microsoft.VisualBasic.Collection();
        public string Message = "";
        public string ModuleName = "";
        public string Routine = "";
        public int ErrorNum = 0;
        public Microsoft.VisualBasic.Collection Properties = new Microsoft.VisualBasic.Collection();
        public Microsoft.VisualBasic.Collection AdditionalText = new Microsoft.VisualBasic.Collection();
        public string FixRoutine = "";
        public Microsoft.VisualBasic.Collection FixArguments = new Microsoft.VisualBasic.Collection();
        public string guid = "";

        public clsWarning()
        {
            Class_Initialize();
        }

        private void Class_Initialize()
        {
            guid = QUAVEZAWindowUtils.guid();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Class_Terminate();
                }
                _disposed = true;
            }
        }

        private void Class_Terminate()
        {
            // Drops only the object references; the text fields and the other collections are
            // kept.
            PrimaryObject = null;
            SecondaryObjects = null;
        }

        //'------------------------------------------------------------------------------
        //' Property Add Routines
        //'------------------------------------------------------------------------------

        public clsWarning PropertiesAdd_wrn(object Property, object Key)
        {
            clsWarning functionReturnValue = default;
            functionReturnValue = this;
            // Stores the result of PropertiesAdd in the shared Bill.g_bRunOK and returns this
            // warning, so calls chain as w.PropertiesAdd_wrn(a, k1).PropertiesAdd_wrn(b, k2).
            Bill.g_bRunOK = PropertiesAdd(Property, Key);
            return functionReturnValue;
        }

        //'...............................................................................
        public bool Serialize(ref string WarningStr)
        {
            bool functionReturnValue = false;

            // Fields go in this order: Message, ModuleName, Routine, ErrorNum, then the primary
            // object only when present, then FixRoutine and the serialized FixArguments. For
            // example, Message "x", ModuleName "M" and Routine "R" start the string as
            // "x{|}M{|}R{|}" followed by the text of ErrorNum.
            WarningStr = Message;
            WarningStr = WarningStr + Delim + ModuleName;
            WarningStr = WarningStr + Delim + Routine;
            WarningStr = WarningStr + Delim + QUAVEZAText.CStrSS(ErrorNum);
            // Without a primary object its field is left out entirely, so the field count differs
            // between warnings.
            if (PrimaryObject != null)
            {
                string ID = "";
                // Reads an ID member if the object has one. Any failure, including a missing
                // member, leaves ID empty, and then only the type name is written; otherwise the
                // type name and ID are joined with a hyphen.
                try
                {
                    ID = "";
                    ID = Convert.ToString(((dynamic)PrimaryObject).ID);
                }
                catch
                {
                }

                if (ID == "")
                {
                    WarningStr = WarningStr + Delim + MigrationSupport.SystemExtensions.GetTypeName(PrimaryObject);
                }
                else
                {
                    WarningStr = WarningStr + Delim + MigrationSupport.SystemExtensions.GetTypeName(PrimaryObject) + "-" + ID;
                }
            }
            WarningStr = WarningStr + Delim + FixRoutine;
            string ArgStr = "";
            eVSMNVUHideShow.SerializeCollectionWithKeys(FixArguments, ref ArgStr);
            WarningStr = WarningStr + Delim + ArgStr;

            return functionReturnValue;
        }

        //'...............................................................................
        public bool PropertiesAdd(object Property, object Key)
        {
            // The key is converted to a string first, and the method returns false whatever
            // AddKeyedProperty does.
            eVSMNVUHideShow.AddKeyedProperty(Properties, Property, Convert.ToString(Key), true, false);

            return false;

        }




    }
}
