/*
 * Holds a shape's data as public fields: its ID and text, layer names, glue relations in both
 * directions, a glue network and properties, with no behaviour. clsWarning.Serialize can read its
 * ID through dynamic when an eShape is the primary object.
 */
namespace telroRia
{
    public class eShape
    {
        public int ID = 0;
        public string Text = "";
        public Microsoft.VisualBasic.Collection LayersStr = new Microsoft.VisualBasic.Collection();
        public Microsoft.VisualBasic.Collection GluedOntoMe = new Microsoft.VisualBasic.Collection();
        public Microsoft.VisualBasic.Collection IsGluedOnto = new Microsoft.VisualBasic.Collection();

        private Microsoft.VisualBasic.Collection vIsGluedOnto = new Microsoft.VisualBasic.Collection();
        private Microsoft.VisualBasic.Collection vGluedOntoMe = new Microsoft.VisualBasic.Collection();
        public Microsoft.VisualBasic.Collection GlueNetwork = new Microsoft.VisualBasic.Collection();
        public Microsoft.VisualBasic.Collection Properties = new Microsoft.VisualBasic.Collection();
    
    
    }
}
