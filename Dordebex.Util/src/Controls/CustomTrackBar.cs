/*
 * A horizontal slider drawn on a transparent, double-buffered panel. Value is always clamped into
 * Minimum..Maximum by its setter, which repaints. Mouse drags, clicks and Left/Right key releases
 * turn input into a new Value and then raise ScrollValue with ThumbPosition. OnPaint maps Value
 * back to a knob position on the same inset line that the mouse mapping uses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dordebex.Util.Controls
{
    public class CustomTrackBar : Panel
    {
        private const Int32 CIRCLE_DIAMETER = 8;
        private const Int32 INTERNAL_MARGIN = 6;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Accessors
        private Int32 m_Increment = 5;
        public Int32 Increment
        {
            get { return m_Increment; }
            set { m_Increment = value; }
        }

        private Int32 m_Value = 50;
        /// <summary>
        /// Both limits are enforced here, so every path that writes Value goes through this clamp;
        /// with Minimum 0 and Maximum 100, setting 130 stores 100.
        /// </summary>
        public Int32 Value
        {
            get { return m_Value; }
            set
            {
                if (value > this.Maximum)
                {
                    value = this.Maximum;
                }
                else if (value < this.Minimum)
                {
                    value = this.Minimum;
                }

                m_Value = value;
                Invalidate();
            }
        }

        private Int32 m_Minimum;
        public Int32 Minimum
        {
            get { return m_Minimum; }
            // Pulls Value up when it falls below the new floor, then repaints at once through
            // Refresh.
            set
            {
                m_Minimum = value;
                if (this.Value < value)
                {
                    this.Value = value;
                }

                this.Refresh();
            }
        }

        private Int32 m_Maximum = 100;
        public Int32 Maximum
        {
            get { return m_Maximum; }
            // Pulls Value down when it exceeds the new ceiling, then repaints at once through
            // Refresh.
            set
            {
                m_Maximum = value;
                if (this.Value > value)
                {
                    this.Value = value;
                }

                this.Refresh();
            }
        }
        #endregion

        private Pen horizontalPen = new Pen(Color.FromArgb(100, Color.White), 1.0f);
        private Pen circlePen = new Pen(Color.FromArgb(240, Color.White), 1.0f);
        private SolidBrush circleBrush = new SolidBrush(Color.FromArgb(150, Color.White));
        /// <summary>
        /// Set on press and cleared on release or when the pointer leaves, so dragging stops once
        /// the pointer exits the control.
        /// </summary>
        private Boolean mouseIsDown;
        public event ScrollEventHandler ScrollValue;

        public CustomTrackBar()
        {
            this.DoubleBuffered = true;
            this.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Steps by one per key release. Because the setter clamps, pressing at a limit leaves
        /// Value unchanged but still raises ScrollValue.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Left)
            {
                this.Value -= 1;
                RaiseScrollValue();
            }
            else if (e.KeyCode == Keys.Right)
            {
                this.Value += 1;
                RaiseScrollValue();
            }
            base.OnKeyUp(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            mouseIsDown = true;
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            mouseIsDown = false;
            base.OnMouseUp(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            mouseIsDown = false;
            base.OnMouseLeave(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (mouseIsDown)
            {
                CalculateValueFromPosition(e.X);
            }
            base.OnMouseMove(e);
        }
        protected override void OnClick(EventArgs e)
        {
            // The cursor's screen position is converted to client coordinates, because the click
            // arguments carry no position.
            CalculateValueFromPosition(PointToClient(Cursor.Position).X);
        }

        /// <summary>
        /// Maps a client x onto the range across the track inset by INTERNAL_MARGIN on both sides.
        /// With Width 112 the track is 100 wide, so x 56 gives proportion 0.5 and, for 0..100,
        /// Value 50. The cast truncates toward zero, and positions past either end are clamped by
        /// the Value setter.
        /// </summary>
        private void CalculateValueFromPosition(Int32 x)
        {
            Int32 graphicWidth = this.Width - INTERNAL_MARGIN * 2;
            Single proportion = (Single)(x - INTERNAL_MARGIN) / graphicWidth;

            Single result = ((this.Maximum - this.Minimum) * proportion) + this.Minimum;
            this.Value = (Int32)result;

            this.Invalidate();
            RaiseScrollValue();
        }

        private void RaiseScrollValue()
        {
            if (this.ScrollValue != null)
            {
                this.ScrollValue(this, new ScrollEventArgs(ScrollEventType.ThumbPosition, this.Value));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            e.Graphics.DrawLine(horizontalPen, new Point(INTERNAL_MARGIN, this.Height / 2), new Point(this.Width - INTERNAL_MARGIN, this.Height / 2));

            Int32 graphicWidth = this.Width - INTERNAL_MARGIN * 2;
            // Inverse of the mouse mapping. With Value 50, range 0..100 and Width 112, knobX = 50
            // + 6 − 4 = 52, which centres the 8-pixel circle on x 56.
            Single proportion = ((Single)this.Value - this.Minimum) / ((Single)this.Maximum - this.Minimum);
            Int32 knobX = (Int32)(graphicWidth * proportion + INTERNAL_MARGIN) - CIRCLE_DIAMETER / 2;
            Int32 knobY = this.Height / 2 - CIRCLE_DIAMETER / 2;

            try
            {
                Rectangle circle = new Rectangle(knobX, knobY, CIRCLE_DIAMETER, CIRCLE_DIAMETER);
                e.Graphics.FillEllipse(circleBrush, circle);
                e.Graphics.DrawEllipse(circlePen, circle);

                var textBrush = new SolidBrush(circlePen.Color);
                // Text is drawn at the top-left, and the numeric value just below the track's
                // centreline, both in the circle's outline colour.
                e.Graphics.DrawString(this.Text, this.Font, textBrush, new PointF(INTERNAL_MARGIN, 0));
                e.Graphics.DrawString(this.Value.ToString(), this.Font, textBrush, new PointF(INTERNAL_MARGIN, this.Height / 2 + 1));
                textBrush.Dispose();
            }
            catch { }
        }
    }
}
