/*
 * Shows a full-panel photo view over a background image: clicking a spot on the stack looks up a
 * photo index through RenderedImageCacher, and the photo is drawn centered with a drop shadow,
 * border and a caption box holding its description and link text. A close image is drawn at the
 * top right. Painting computes the photo, caption and close hit rectangles, and the mouse handlers
 * test those, so clicks match what was last painted. SetPhoto is the only place that changes the
 * shown photo, with -1 meaning none. Loading is synchronous: SetPhoto repaints once with a loading
 * overlay, fetches the image, then repaints again.
 */
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerGUI.Properties;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using log4net;
using System.Reflection;
using Dordebex.Util.Imaging;

namespace Dordebex.PhotoStacker.PhotoStackerGUI {
    /// <summary>
    /// Displays a photostack that user can click to perform actions like open web page.
    /// </summary>
    internal class InteractivePhotoPanel : DBPanel {
        #region class-wide fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Upper bound on the longer side passed to ImageTools.GetProportionalSize, so large photos
        /// are capped at 640 while smaller ones keep their own longer side.
        /// </summary>
        const int MAX_SIZE = 640;

        private Image m_BackgroundImage;

        private SolidBrush m_BackgroundBrush;
        private Pen m_BorderPen;
        private SolidBrush m_ClickRectangleBackgroundBrush;
        private SolidBrush m_ImageInfoBrush;
        private Pen m_ClickRectangleBorderPen;
        private Font m_ImageInfoFont;
        private Font m_ImageLinkFont;
        private Font m_LoadingFont;

        /// <summary>
        /// -1 means no photo is selected; PerformLinkAction does nothing while it is negative.
        /// </summary>
        private int m_PhotoIndex = -1;

        private Image m_Photo;
        private RenderedImageCacher m_RenderedImageCacher;

        /// <summary>
        /// The three hit rectangles below are written during painting and read by the mouse
        /// handlers; the caption rectangle is only recomputed while a photo is painted.
        /// </summary>
        private Rectangle actionClickRectangle;
        private Rectangle closeClickRectangle;
        private Rectangle photoClickRectangle;

        /// <summary>
        /// True only between the two refreshes in SetPhoto; OnPaint also clears it whenever a photo
        /// is present.
        /// </summary>
        private bool photoIsLoading;
        #endregion


        public InteractivePhotoPanel() {
            m_BackgroundBrush = new SolidBrush(
                                  Color.FromArgb(100, Color.White));
            m_BorderPen = new Pen(Color.FromArgb(50, 50, 50), -1);
            m_ClickRectangleBackgroundBrush = new SolidBrush(
                                                Color.FromArgb(150, Color.White));
            m_ClickRectangleBorderPen = new Pen(Color.FromArgb(200, Color.White));
            // The fonts reuse the control's own font family; the link font is the info font with
            // an underline.
            m_ImageInfoFont = new Font(this.Font.FontFamily, 12F);
            m_ImageLinkFont = new Font(m_ImageInfoFont, FontStyle.Underline);
            m_LoadingFont = new Font(this.Font.FontFamily, 18, FontStyle.Bold, GraphicsUnit.Point);
            m_ImageInfoBrush = new SolidBrush(
                                 Color.FromArgb(200, Color.Black));
        }


        public void SetBackgroundImage(Image background) {
            m_BackgroundImage = background;
        }


        /// <summary>
        /// Stores the cacher and index, then either clears the view or loads the photo at that
        /// index and repaints.
        /// </summary>
        public void SetPhoto(RenderedImageCacher cacher, int photoIndex) {
            m_Photo = null;
            m_RenderedImageCacher = cacher;

            m_PhotoIndex = photoIndex;
            // A negative index clears the photo and shrinks the photo hit rectangle to 1x1 at the
            // origin, so the old photo area no longer hides the photo on click.
            if (m_PhotoIndex < 0) {
                m_Photo = null;
                photoClickRectangle = new Rectangle(0, 0, 1, 1);
                this.Refresh();
                return;
            }

            // Refresh paints synchronously, so the loading overlay is drawn before GetImage runs
            // on this thread.
            photoIsLoading = true;
            this.Refresh();

            // The flag is cleared after the fetch, so the second Refresh drops the overlay; if
            // GetImage returns null, nothing is shown.
            m_Photo = cacher.GetImage(m_PhotoIndex);
            photoIsLoading = false;

            this.Refresh();
        }


        /// <summary>
        /// Paints black, then the background image at its own size from the top-left corner, then a
        /// translucent white wash only while a photo is shown, to dim the stack behind it.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) {
            Graphics g = e.Graphics;
            g.Clear(Color.Black);

            //Draw the background image covering the whole screen
            if (m_BackgroundImage != null) {
                g.DrawImage(m_BackgroundImage, 0, 0);
            }

            //Draw a back cover colored fairly opaque white.
            if (m_Photo != null) {
                g.FillRectangle(
                    m_BackgroundBrush,
                    new Rectangle(0, 0, this.Width, this.Height));
            }

            return;
        }


        [EditorBrowsable]
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            e.Graphics.InterpolationMode = InterpolationMode.Bilinear;

            // Show the loaded photo
            if (m_Photo != null) {
                //Show the photo, if a valid picture was chosen
                photoIsLoading = false;
                // maxDim is the longer side capped at MAX_SIZE; for example, a 1600x1200 photo
                // gives 640 and a 400x300 photo gives 400.
                int maxDim = m_Photo.Size.Width;

                if (m_Photo.Size.Height > maxDim) {
                    maxDim = m_Photo.Size.Height;
                }
                if (maxDim > MAX_SIZE) {
                    maxDim = MAX_SIZE;
                }
                Size newSize = ImageTools.GetProportionalSize(
                                    m_Photo.Size,
                                    maxDim);

                //Center the image in the screen
                int xPos = (this.Width - newSize.Width) / 2;
                // Centers the scaled photo; for example, a 1024-wide panel and a 640-wide photo
                // give xPos 192.
                int yPos = (this.Height - newSize.Height) / 2;

                photoClickRectangle = new Rectangle(
                                            xPos,
                                            yPos,
                                            newSize.Width,
                                            newSize.Height);

                //For looks, draw a shadow slightly offset to the bottom right
                ImageTools.DrawDropShadow(
                    e.Graphics,
                    Color.Black,
                    Color.Transparent,
                    new Point(xPos + 10, yPos + 10),
                    photoClickRectangle.Size,
                    .9f,
                    ShadowStyle.SoftRounded);

                // The photo is drawn after the shadow, which is offset 10 px right and down, so
                // the shadow lies beneath it.
                e.Graphics.DrawImage(m_Photo, photoClickRectangle);

                //Draw a black border around the shown photo
                e.Graphics.DrawRectangle(m_BorderPen, photoClickRectangle);


                // Display text description of the photo
                string description = m_RenderedImageCacher
                                        .GetImageInformation(m_PhotoIndex);
                string link = m_RenderedImageCacher.GetLinkText();
                SizeF descriptionSize = e.Graphics.MeasureString(
                                            description,
                                            m_ImageInfoFont);
                SizeF linkSize = e.Graphics.MeasureString(
                                     link,
                                     m_ImageLinkFont);
                // The caption width is the wider of the two texts plus 20 px; for example, a
                // 300-wide description and a 180-wide link give 320.
                int width = (int)descriptionSize.Width;

                if (width < linkSize.Width) {
                    width = (int)linkSize.Width;
                }
                width += 20; //extra width padding to make it look nicer
                float height = descriptionSize.Height + linkSize.Height;

                int xSmPos = (this.Width - width) / 2;

                // The caption box sits 10 px below the photo, centered on the panel, and is 10 px
                // taller than both text lines together.
                actionClickRectangle = new Rectangle(
                                       xSmPos,
                                       photoClickRectangle.Y +
                                       photoClickRectangle.Height + 10,
                                       width,
                                       (int)height + 10); //extra height to make it prettier
                e.Graphics.FillRectangle(
                    m_ClickRectangleBackgroundBrush,
                    actionClickRectangle);
                e.Graphics.DrawRectangle(
                    m_ClickRectangleBorderPen,
                    actionClickRectangle);
                //Center text horz and vert
                float xDescPos = (actionClickRectangle.Width - descriptionSize.Width) / 2
                                 + xSmPos;
                float xLinkPos = (actionClickRectangle.Width - linkSize.Width) / 2
                                 + xSmPos;
                // This centers the two-line block in the box and nudges it up 2 px; with box
                // height equal to the text height plus 10, the description starts 3 px below the
                // box top. The link sits 4 px below the description.
                float yDescPos = (actionClickRectangle.Height - height) / 2
                                 + actionClickRectangle.Y - 2;
                float yLinkPos = yDescPos + descriptionSize.Height + 4;

                e.Graphics.DrawString(
                    description,
                    m_ImageInfoFont,
                    m_ImageInfoBrush,
                    xDescPos,
                    yDescPos,
                    StringFormat.GenericDefault);
                e.Graphics.DrawString(
                    link,
                    m_ImageLinkFont,
                    m_ImageInfoBrush,
                    xLinkPos,
                    yLinkPos,
                    StringFormat.GenericDefault);
            }

            // The flag is cleared above whenever a photo exists, so this overlay shows only while
            // the view is empty and loading. It is drawn after the photo so it would lie on top.
            if (photoIsLoading) {
                string loadingMessage = "Loading photo...";
                SizeF loadingSize = e.Graphics.MeasureString(loadingMessage, m_LoadingFont);
                // The box is the measured text plus 20 px each way, centered on the panel, and the
                // text is centered inside it by the StringFormat.
                Size loadingRectSize = new Size((int)loadingSize.Width + 20, (int)loadingSize.Height + 20);
                int xLoadingPos = (this.Width - loadingRectSize.Width) / 2;
                int yLoadingPos = (this.Height - loadingRectSize.Height) / 2;
                Rectangle loadingRectangle = new Rectangle(xLoadingPos, yLoadingPos, loadingRectSize.Width, loadingRectSize.Height);
                e.Graphics.FillRectangle(m_ClickRectangleBackgroundBrush, loadingRectangle);
                e.Graphics.DrawRectangle(m_ClickRectangleBorderPen, loadingRectangle);
                StringFormat printFormat = new StringFormat();
                printFormat.Alignment = StringAlignment.Center;
                printFormat.LineAlignment = StringAlignment.Center;
                
                e.Graphics.DrawString(loadingMessage, m_LoadingFont, m_ImageInfoBrush, loadingRectangle, printFormat);
                // The StringFormat is created per paint and disposed here after its single use.
                printFormat.Dispose();
            }

            // Show the close sign
            Image closeImage = DefaultSkin.FullScreenClose;
            // Recomputed on every paint from the image width, so the close target follows the
            // panel's right edge after resizing.
            closeClickRectangle = new Rectangle(
                                      this.Width - closeImage.Width,
                                      0,
                                      closeImage.Width,
                                      closeImage.Height);
            e.Graphics.DrawImage(closeImage, closeClickRectangle);
        }


        /// <summary>
        /// The tests run in priority order: shown photo (hide it), close image, caption (open
        /// link), then any other photo on the stack. A click that matches none clears the photo,
        /// and each match returns so only one action runs.
        /// </summary>
        [EditorBrowsable]
        protected override void OnMouseClick(MouseEventArgs e) {
            base.OnMouseClick(e);

            Point mousePoint = e.Location;

            //Did user click on the shown photo? Then hide it.
            if (photoClickRectangle.Contains(mousePoint)) {
                SetPhoto(m_RenderedImageCacher, -1);
                return;
            }

            //Did user click on the close image?
            if (closeClickRectangle.Contains(mousePoint)) {
                // This hides the panel but keeps the current photo and index.
                this.Hide();
                return;
            }

            //Did user click on the action label?
            if (actionClickRectangle.Contains(mousePoint)) {
                PerformLinkAction();
                return;
            }

            //did user click on another photostack?
            if (m_RenderedImageCacher.PointIsValidPhoto(mousePoint)) {
                //find the image somewhere in the zorder map and load that guy
                int photoIndex = m_RenderedImageCacher.GetImageIndex(mousePoint);

                // Loads the photo found under the click, replacing any photo currently shown.
                SetPhoto(m_RenderedImageCacher, photoIndex);
            }
            else {
                SetPhoto(m_RenderedImageCacher, -1);
            }
        }


        /// <summary>
        /// Sets a hand cursor over the caption or any valid photo point, and the default cursor
        /// over the shown photo itself, matching what OnMouseClick would do there.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);

            Point mousePoint = e.Location;

            //Mouse is directly over the shown photostack, so
            //don't let the user think it's a button.
            if (photoClickRectangle.Contains(mousePoint)) {
                this.Cursor = Cursors.Default;
                return;
            }

            //Is there a link action below the mouse pointer?  Then make it
            //look like a link to the user.
            if (actionClickRectangle.Contains(mousePoint) ||
                m_RenderedImageCacher.PointIsValidPhoto(mousePoint)) {
                this.Cursor = Cursors.Hand;
            }
            else {
                this.Cursor = Cursors.Default;
            }
        }


        /// <summary>
        /// Forwards the current index to the cacher; it is a no-op when no photo is selected, even
        /// if a stale caption rectangle is clicked.
        /// </summary>
        public void PerformLinkAction() {
            if (m_PhotoIndex < 0) return;

            m_RenderedImageCacher.PerformLinkAction(m_PhotoIndex);
        }
    }
}
