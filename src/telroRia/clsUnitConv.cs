/*
 * Holds a named conversion value between two unit nodes.
 */
namespace telroRia
{


    public class clsUnitConv
    {
        public clsUnitNode FromUnit = null;
        public clsUnitNode ToUnit = null;
        public string Name = "";
        public object Value = null;
    }
}
