/*
 * Menu item whose CanSelect is always false, so it can't be selected.
 */
using System.Windows.Forms;

namespace Leap_Motion {
    public class MenuHeader : ToolStripMenuItem {
        public override bool CanSelect {
            get {
                return false;
            }
        }
    }
}
