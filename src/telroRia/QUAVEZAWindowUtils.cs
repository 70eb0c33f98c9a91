using MigrationSupport;
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace telroRia
{
    public static class QUAVEZAWindowUtils
    {
        /// <summary>
        /// Shows a message box with the buttons, icon and default button that Buttons asks for and
        /// returns the answer. In Batch run mode nothing is shown and DefaultInBatch is returned.
        /// </summary>
        public static System.Windows.Forms.DialogResult Msgbox(
            string Prompt,
            Utils.MsgBoxStyle Buttons = Utils.MsgBoxStyle.OkOnly,
            string Title="",
            string HelpFile = "",
			int Context = 0,
            DialogResult DefaultInBatch = System.Windows.Forms.DialogResult.OK)
        {
            DialogResult result = DialogResult.None;
            if (Title == "")
                Title = "eVSM";
            if (eVSMBatch.g_lRunMode == (int)eVSMBatch.g_eMode.Batch)
                return DefaultInBatch;
            // MsgBoxStyle holds the Windows message box flags: buttons in the low bits, then the
            // icon, then the default button.
            result = MessageBox.Show(Prompt, Title, (MessageBoxButtons)((int)Buttons & 0x7), (MessageBoxIcon)((int)Buttons & 0x70), (MessageBoxDefaultButton)((int)Buttons & 0x300));
            return result;
        }
        public static string guid()
        {
            return System.Guid.NewGuid().ToString();
        }
        public static bool CallDeallocate(object Obj)
        {
            bool result = false;
            // Errors are swallowed, so objects without a Deallocate method are passed over.
            // Collections are walked recursively so that each element gets its own call.
            Utils.ResumeNext(() =>
            {
                if (Obj is Collection)
                {
                    foreach (object Elm in Utils.LateCollection(Obj))
                    {
                        CallDeallocate(Elm);
                    }
                }
                else
                {
                    ((dynamic)Obj).Deallocate();
                }
            });
        // whether or not it has it
        result = true;
            return result;
        }
        /// <summary>
        /// Increment NUM by one
        /// </summary>
        /// <param name="NUM">Increment Variable</param>
        /// <returns></returns>
        public static bool PlusPlus(ref int NUM)
        {
            NUM = NUM+1;
            return false;
            }

       
        }
}
