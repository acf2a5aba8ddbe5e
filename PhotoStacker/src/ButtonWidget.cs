/*
 * Draws a skinned button from up to three images: a base image, a hover image and a click image.
 * Mouse enter and leave run a short fade that blocks the UI thread and forces a repaint after each
 * step. OnPaint reads the shared isFading, isHovering and isClicked flags and the opacity fields
 * to choose what to draw. A click shows the click image for about 100 ms before the Click event is
 * raised, and disabling the control runs the hover fade-out. The caption is drawn centred over the
 * image only while the control is enabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Dordebex.Util.Imaging;
using Dordebex.Util;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
    internal class ButtonWidget : Widget
    {
        private Image m_WidgetHoverImage;
        private Image m_WidgetClickImage;
        private string m_Text = "";
        private bool isClicked;
        private float hoverOpacity;
        private float normalOpacity = 1f;
        private float disabledOpacity = 0.5f;
        private bool isFading;
        private bool isHovering;

        public ButtonWidget()
        {
            this.DoubleBuffered = true;
        }

        public override void LoadSkin(ISkin skin)
        {
            base.LoadSkin(skin);
        }

        [DefaultValue(null)]
        [Localizable(true)]
        public Image WidgetHoverImage
        {
            get
            {
                return this.m_WidgetHoverImage; 
            }
            set
            {
                this.m_WidgetHoverImage = value;
            }
        }

        [DefaultValue(null)]
        [Localizable(true)]
        public Image WidgetClickImage
        {
            get
            {
                return this.m_WidgetClickImage;
            }
            set
            {
                this.m_WidgetClickImage = value;
            }
        }

        [DefaultValue(null)]
        [Localizable(true)]
        public override string Text
        {
            get
            {
                return this.m_Text;
            }
            set
            {
                this.m_Text = value;
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged (e);
            if (!Enabled)
                FadeHoverOut();
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            FadeHoverIn();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            FadeHoverOut();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Forces a repaint showing the click image, holds it for 100 ms on the calling thread,
        /// then repaints the normal state. Click handlers start only after this flash has ended.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            isClicked = true;
            this.Refresh();
            Thread.Sleep(100);
            isClicked = false;
            this.Refresh();
            base.OnClick(e);
        }

        private void FadeEnabledOut()
        {
            disabledOpacity = 1f;
            for (int i = 0; i < 10; i++)
            {
                disabledOpacity -= 0.05f;
                this.Refresh();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Raises hoverOpacity from 0 to about 1 in five steps of 0.2, 10 ms apart, repainting
        /// after each step. While isFading is set, OnPaint blends the hover image over the base
        /// image. isHovering becomes true only after the loop, so the finished state shows the
        /// hover image alone. Errors thrown by a repaint during this fade are swallowed.
        /// </summary>
        private void FadeHoverIn()
        {
            isFading = true;
            hoverOpacity = 0f;
            normalOpacity = 1f;
            for (int i = 0; i < 5; i++)
            {
                hoverOpacity += 0.2f;
                normalOpacity -= 0.2f;
                try
                {
                    this.Refresh();
                }
                catch { }
                Thread.Sleep(10);
            }
            isFading = false;
            isHovering = true;
        }

        /// <summary>
        /// isHovering is cleared first, so once the fade ends the base image is drawn. hoverOpacity
        /// then falls from 1 toward 0 in five steps. Unlike the fade-in, a repaint error here is
        /// not caught.
        /// </summary>
        private void FadeHoverOut()
        {
            isHovering = false;
            isFading = true;
            hoverOpacity = 1f;
            normalOpacity = 0f;
            for (int i = 0; i < 5; i++)
            {
                hoverOpacity -= 0.2f;
                normalOpacity += 0.2f;
                this.Refresh();
                Thread.Sleep(10);
            }
            isFading = false;
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Without a base image nothing is painted, not even the caption.
            if (WidgetImage != null)
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);

                if (this.Enabled)
                {
                    // isFading is tested before isClicked, so a fade still in progress wins over
                    // the click image.
                    if (isFading)
                    {
                        g.DrawImage(WidgetImage, rect);
                        ImageTools.DrawImageTransparent(g, WidgetHoverImage, rect, hoverOpacity);
                    }
                    else if (isClicked)
                    {
                        g.DrawImage(WidgetClickImage, rect);
                    }
                    else if (isHovering)
                    {
                        g.DrawImage(WidgetHoverImage, rect);
                    }
                    else
                    {
                        g.DrawImage(WidgetImage, rect);
                    }

                    // Centres the caption. For a 63 by 23 control and text measuring 41 by 13,
                    // left is (63-41)/2 = 11 and top is (23-13)/2 = 5.
                    SizeF size = g.MeasureString(Text, this.Font);
                    float left = (this.Width - size.Width) / 2;
                    float top = (this.Height - size.Height) / 2;
                    SolidBrush b = new SolidBrush(this.ForeColor);
                    g.DrawString(Text, this.Font, b, new PointF(left, top));
                    b.Dispose();
                }
                else
                {
                    // Disabled buttons draw only the image at disabledOpacity (0.5 unless changed),
                    // with no text.
                    ImageTools.DrawImageTransparent(g, WidgetImage, rect, disabledOpacity);
                }
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ButtonWidget
            // 
            this.Name = "ButtonWidget";
            this.Size = new System.Drawing.Size(63, 23);
            this.ResumeLayout(false);

        }
    }
}
