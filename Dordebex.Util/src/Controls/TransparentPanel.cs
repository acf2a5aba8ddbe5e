/*
 * Panel that lets its parent show through: the window is created with a transparent extended
 * style, paints no background of its own, and InvalidateEx asks the parent to repaint the area
 * under it.
 */
namespace Dordebex.Util.Controls
{
    public class TransparentPanel : System.Windows.Forms.Panel {
        protected override System.Windows.Forms.CreateParams CreateParams {
            get {
                System.Windows.Forms.CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20; // Turn on WS_EX_TRANSPARENT
                return cp;
            }
        }
        protected void InvalidateEx() {
            if (Parent == null) return;
            // Location and Size are in the parent's coordinates, so this rectangle is the panel's
            // footprint on the parent.
            System.Drawing.Rectangle rc = new System.Drawing.Rectangle(Location, Size);
            Parent.Invalidate(rc, true);
        }
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e) {
        }
    } 
}
