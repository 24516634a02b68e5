/*
 * Declares a menu item class whose CanSelect always returns false.
 */
namespace Firefly_X
{
    public class MenuHeaderItem : System.Windows.Forms.ToolStripMenuItem
    {
        public override bool CanSelect
        {
            get
            {
                return false;
            }
        }
    }
}
