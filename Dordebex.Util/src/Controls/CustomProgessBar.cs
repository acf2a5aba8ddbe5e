using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Dordebex.Util.Controls
{
    /// <summary>
    /// Panel that draws a horizontal line and, when Value is above Minimum, a dot at the value's
    /// position followed by a trail of dots fading out to the left.
    /// </summary>
    public class CustomProgessBar : Panel
    {

        public int Minimum;
        public int m_Value = 0;
        public int Maximum = 100;

        private Pen borderPen = new Pen(Color.FromArgb(80, Color.White),2);
        private Pen circlePen = new Pen(Color.FromArgb(240, Color.White));
        private SolidBrush circleBrush = new SolidBrush(Color.FromArgb(200, Color.White));
        private int circleDiameter = 6;

        public CustomProgessBar()
            : base()
        {
            // Double buffering avoids flicker, since every Value change repaints straight away.
            DoubleBuffered = true;
            BackColor = Color.Transparent;
        }

        /// <summary>
        /// Get/set the value of the progress bar, adjust the display
        /// to reflect the current setting
        /// </summary>
        public int Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                // Refresh repaints at once, so setting Value from a loop still shows each step.
                // Value is not clamped to Minimum..Maximum.
                Refresh();
            }
        }

        /// <summary>
        /// Draw the progress bar, given the current settings
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            e.Graphics.DrawLine(borderPen, new Point(0, Height / 2), new Point(Width, Height / 2));

            // At or below Minimum only the line is drawn.
            if (Value > Minimum)
            {
                // The offset of half the diameter centres the dot on the value's x. For example,
                // with Minimum 0, Maximum 100, Value 50 and Width 200: 0.5 * 200 - 3 = 97, so the
                // 6-pixel dot covers 97..103.
                int circlePosition = (int)(((float)(Value - Minimum) / ((float)Maximum - Minimum)) * Width - circleDiameter / 2);
                int circleY = Height / 2 - circleDiameter / 2;
                Rectangle circle = new Rectangle(circlePosition, circleY, circleDiameter, circleDiameter);
                e.Graphics.FillEllipse(circleBrush, circle);

                int alpha = 160;
                // Each trailing dot sits one diameter plus a 2-pixel gap further left. Alpha falls
                // by 20 per dot (160, 140 ... 20), so at most 8 trailing dots are visible. The
                // loop still runs until the position passes the left edge.
                while (circlePosition >= 0)
                {
                    circlePosition -= circleDiameter + 2;
                    circle = new Rectangle(circlePosition, circleY, circleDiameter, circleDiameter);
                    if (alpha > 0)
                        using (SolidBrush trailBrush = new SolidBrush(Color.FromArgb(alpha, circleBrush.Color)))
                            e.Graphics.FillEllipse(trailBrush, circle);
                    alpha -= 20;
                }
            }           
        }
    }


}
