/*
 * A double-buffered panel that paints the ClickToChange resource scaled to its client area and
 * outlines it with a semi-transparent white border.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
    class ClickPanel : Panel
    {
        Pen borderPen = new Pen(Color.FromArgb(100, Color.White), -1f);

        public ClickPanel()
        {
            this.DoubleBuffered = true;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Width-1 and Height-1 keep the border's right and bottom edges inside the control.
            Rectangle rect = new Rectangle(0, 0, this.Width-1, this.Height-1);
            e.Graphics.DrawImage(Dordebex.PhotoStacker.PhotoStackerGUI.Properties.Resources.ClickToChange, rect);
            e.Graphics.DrawRectangle(borderPen, rect);
            base.OnPaint(e);
        }
    }
}
