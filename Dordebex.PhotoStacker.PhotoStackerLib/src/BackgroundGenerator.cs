/*
 * Renders a screen-sized wallpaper on a worker and then sets it as the desktop background.
 * Initialize must store the settings before DoWork runs. DoWork paints a base with
 * CreateBackgroundBase, then fills each arrangement slot in turn. A slot gets either the image
 * manager's next picture, turned about its own centre, or a translucent rectangle in a random
 * colour when in preview mode. After each slot it raises GenerateProgressChanged with a fresh copy
 * of the canvas. A finished run that was not stopped saves BMP and JPEG files and sets the BMP as
 * wallpaper. The transform for each picture drawn goes into a RenderedImageCacher, which callers
 * can read once the worker has stopped.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Garbera.Util;
using Garbera.Util.Threading;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Dordebex.Util.Imaging;
using Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider;
using Garbera.Licensing;


namespace Dordebex.PhotoStacker.PhotoStackerLib
{
    /// <summary>
    /// Carries one progress report: a percentage, a status text, a snapshot of the canvas and
    /// whether drawing has finished. The final report has IsComplete true and a progress of 0.
    /// </summary>
    public class GenerateProgressChangedEventArgs : EventArgs
    {
        private int m_Progress;
        private string m_Message;
        /// <summary>
        /// Each report gets its own new Bitmap copied from the canvas, so a handler never holds the
        /// bitmap that is still being drawn on. Nothing in this class disposes it.
        /// </summary>
        private Image m_Image;
        private bool m_IsComplete;

        public GenerateProgressChangedEventArgs(int progress, string message, Image image, bool isComplete)
        {
            m_Progress = progress;
            m_Message = message;
            m_Image = image;
            m_IsComplete = isComplete;
        }

        public int Progress
        {
            get { return m_Progress; }
        }

        public string Message
        {
            get { return m_Message; }
        }

        public Image Image
        {
            get { return m_Image; }
        }

        public bool IsComplete
        {
            get { return m_IsComplete; }
        }
    }

    public class BackgroundGenerator : ThreadWorker
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger
    (MethodBase.GetCurrentMethod().DeclaringType);

        public event GenerateProgressChangedEvent GenerateProgressChanged;
        private BackgroundSettings m_BackgroundSettings;
        private ArrangementSettings m_ArrangementSettings;
        private PictureSourceSettings m_PictureSourceSettings;
        /// <summary>
        /// These are the slots to fill. If they are empty when DoWork starts, ArrangementCreator
        /// fills them, and the list is kept for later runs of the same instance.
        /// </summary>
        private List<ArrangementInfo> m_Locations;
        /// <summary>
        /// In preview mode no images are fetched from the image manager and nothing is added to the
        /// cacher.
        /// </summary>
        private bool m_IsPreview;
        private bool m_IsInitialized;
        private ImageManager m_ImageManager;
        /// <summary>
        /// This is null after Initialize and is replaced with a new cacher at the start of each
        /// DoWork.
        /// </summary>
        private RenderedImageCacher m_RenderedImageCacher;
        /// <summary>
        /// The Random is static, so every generator shares it. Only preview colours use it.
        /// </summary>
        private static Random m_Random = new Random();

        /// <summary>
        /// Stores the settings for the next DoWork. All three settings objects must be non-null;
        /// locations may be null or empty and will then be generated. The caller's iTunes settings
        /// object is changed in place, not copied.
        /// </summary>
        public void Initialize(BackgroundSettings backgroundSettings,
                                        ArrangementSettings arrangementSettings,
                                        PictureSourceSettings pictureSourceSettings,
                                        List<ArrangementInfo> locations,
                                        bool isPreview)
        {
            if ((backgroundSettings == null) || (arrangementSettings == null)
                || (pictureSourceSettings == null))
            {
                throw new ArgumentNullException("No settings can be null");
            }
            m_BackgroundSettings = backgroundSettings;
            m_ArrangementSettings = arrangementSettings;
            m_PictureSourceSettings = pictureSourceSettings;
            m_Locations = locations;
            m_IsPreview = isPreview;

            // Empty CD cases are disallowed only when CD cases are included and the layout is
            // tiled. Every other iTunes combination allows them.
            if (pictureSourceSettings.SourceType == PictureSource.SourceType.iTunes)
            {
                if (pictureSourceSettings.iTunesSourceSettings.IncludeCdCase 
                    && (arrangementSettings.LayoutStyle == Arrangement.LayoutStyle.Tiled))
                {
                    pictureSourceSettings.iTunesSourceSettings.AllowEmptyCdCases = false;
                }
                else
                {
                    pictureSourceSettings.iTunesSourceSettings.AllowEmptyCdCases = true;
                }
            }

            // The cacher is cleared so GetRenderedImageCacher gives null until a run has produced
            // records.
            m_ImageManager = PhotoStackerController.GetImageManager();
            m_RenderedImageCacher = null;

            m_IsInitialized = true;
        }

        

        /// <summary>
        /// Runs one generation pass from start to finish. Every path that returns normally raises
        /// WorkCompleted.
        /// </summary>
        protected override void DoWork()
        {
            log.Info("Beginning BackgroundGenerator work");
            // This check fires only when DoWork runs before Initialize. The stored settings are
            // not checked again here.
            if (!m_IsInitialized)
            {
                throw new NullReferenceException("Generator has not been initialized with settings");
            }

            LicenseType license 
                = PhotoStackerController.GetLicenseType();
            log.Debug("LicenseType: " + license);

            // A Free license allows only the iTunes source. For any other source the run ends at
            // once: no progress events, no saved files and no change to the wallpaper.
            if ((license == LicenseType.Free) &&
                (m_PictureSourceSettings.SourceType != PictureSource.SourceType.iTunes))
            {
                log.Info("Aborting generation - source not allowed by license");
                RaiseWorkCompleted();
                return;
            }

            if (CommonFunctions.IsCollectionEmpty(m_Locations))
            {
                m_Locations = ArrangementCreator.GetArrangement(m_ArrangementSettings);
            }

            // The manager is reset and a fresh cacher is bound to it, so records from a previous
            // run never mix with this one.
            m_ImageManager.Reset();
            m_RenderedImageCacher = new RenderedImageCacher(m_ImageManager);

            // The picture count is the smaller of the slot count and the cached image count, and
            // preview mode is capped the same way. Example: 10 slots and 6 cached images draw 6
            // slots; with 0 cached images nothing is drawn.
            int maxPictureCount = m_Locations.Count;
            int cachedPictureCount = m_ImageManager.GetAvailableCachedCount();

            if (maxPictureCount > cachedPictureCount)
            {
                maxPictureCount = cachedPictureCount;
            }

            Bitmap bitmap = CreateBackgroundBase(m_BackgroundSettings);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

            for (int i = 0; i < maxPictureCount; i++)
            {
                // Checked before each slot. A stop skips the final report, the saving and the
                // wallpaper change, but disposal and WorkCompleted still happen.
                if (stopThread) break;

                ArrangementInfo info = m_Locations[i];
                // The size starts from the slot. When a real picture comes back, its own width and
                // height replace the slot's, so the rectangle matches the bitmap actually drawn.
                int width = info.Width;
                int height = info.Height;
                Bitmap picture = null;
                RenderedImageInfo rii = null;
                if (!m_IsPreview)
                {
                    rii = m_ImageManager.GetNextImage(info);
                    if (rii != null)
                    {
                        picture = (Bitmap)rii.image;
                        log.Debug("got an image: " + rii.data);
                    }
                    if (picture != null)
                    {
                        width = picture.Width;
                        height = picture.Height;
                    }
                }

                // With both orders set to Append, the rotation applies first and the move second.
                // Example: slot (100, 50), picture 200x100, rotation 10 gives rectangle (-100,
                // -50, 200, 100), turned 10 degrees, with its centre moved to (200, 100).
                Matrix matrix = new Matrix();
                matrix.Rotate(info.Rotation, MatrixOrder.Append);
                matrix.Translate(info.X + width / 2, info.Y + height / 2, MatrixOrder.Append);
                // The rectangle is centred on the translated point, so the picture turns about
                // its own centre and its unturned corner lands on the slot's X and Y.
                Rectangle rectangle = new Rectangle(-width / 2, -height / 2, width, height);

                // Only slots that received an image are recorded, together with that image's data.
                // Preview rectangles are not recorded.
                if (rii != null)
                {
                    m_RenderedImageCacher.AddImage(matrix, rectangle, rii.data);
                }

                // Saving and restoring the state stops one slot's transform from carrying over to
                // the next slot.
                GraphicsState containerState = graphics.Save();
                graphics.Transform = matrix;
                if (!m_IsPreview)
                {
                    if (picture != null)
                    {
                        ImageTools.DrawImageTransparent(graphics, picture, rectangle, info.Opacity);
                        // The bitmap is disposed right after drawing. The cacher keeps only the
                        // image data, the rectangle and a copy of the transform.
                        picture.Dispose();
                    }
                }
                else
                {
                    // The same colour is used at alpha 150 for the fill and 220 for the outline,
                    // so the edges stay visible where rectangles overlap.
                    Color randomColor = Color.FromArgb(m_Random.Next(0, 256),
                                                        m_Random.Next(0, 256),
                                                        m_Random.Next(0, 256));
                    SolidBrush brush = new SolidBrush(Color.FromArgb(150, randomColor));
                    Pen pen = new Pen(Color.FromArgb(220, randomColor), 1);
                    graphics.FillRectangle(brush, rectangle);
                    graphics.DrawRectangle(pen, rectangle);
                    brush.Dispose();
                    pen.Dispose();
                }
                graphics.Restore(containerState);
                // The cacher keeps its own copy of the transform.
                matrix.Dispose();

                // Progress counts the slots finished before this one. Example: with 4 pictures the
                // reports read 0, 25, 50 and 75, so 100 is never reported inside the loop. When
                // the count is 0 the loop never runs, so this division is never by zero.
                int progress = (int)((((float)i) / ((float)maxPictureCount)) * 100);
                RaiseGenerateProgressChanged(progress,
                                            "Drawing image " + (i + 1) + " of " + maxPictureCount,
                                            new Bitmap(bitmap),
                                            false);
            }

            if (!stopThread)
            {
                // The completion report goes out before the files are written, so handlers see the
                // final image even if saving fails.
                RaiseGenerateProgressChanged(0,
                                        "",
                                        new Bitmap(bitmap),
                                        true);
                // UserFolder ends in a slash, so the file name is added straight on. The JPEG path
                // comes from replacing ".bmp", and only the BMP path is handed to SetWallpaper.
                string fn = PhotoStackerController.GetConstants().UserFolder + "desktop.bmp";
                bitmap.Save(fn, System.Drawing.Imaging.ImageFormat.Bmp);
                bitmap.Save(fn.Replace(".bmp", ".jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
                DesktopSetter.SetWallpaper(fn);
            }
            graphics.Dispose();
            bitmap.Dispose();
            log.Info("BackgroundGenerator work done");
            RaiseWorkCompleted();
        }

        /// <summary>
        /// Handlers run synchronously on the thread running DoWork, so a slow handler holds up
        /// drawing of the next slot.
        /// </summary>
        private void RaiseGenerateProgressChanged(int progress,
                                                    string message,
                                                    Image img,
                                                    bool isComplete)
        {
            GenerateProgressChangedEventArgs args = new GenerateProgressChangedEventArgs(progress,
                                                                                        message,
                                                                                        img,
                                                                                        isComplete);
            OnGenerateProgressChanged(this, args);
        }

        protected void OnGenerateProgressChanged(object sender, GenerateProgressChangedEventArgs e)
        {
            if (GenerateProgressChanged != null)
            {
                GenerateProgressChanged(sender, e);
            }
        }

        /// <summary>
        /// Builds a 24-bit bitmap the size of the primary screen and paints it according to
        /// BackgroundType. The caller owns the bitmap and must dispose it. With Color, the stored
        /// colour is used. With Tile, a black fill is covered with tiles at their own size starting
        /// at (0, 0), and the right and bottom edges are cut off. Example: a 500-wide tile on a
        /// 1920-wide screen is drawn at x 0, 500, 1000 and 1500. With Picture, a white fill is used
        /// and the chosen picture is drawn over it at PictureOpacity. Any other type is plain
        /// black. A tile or picture that fails to load is logged and leaves the fill alone.
        /// </summary>
        public static Bitmap CreateBackgroundBase(BackgroundSettings settings)
        {
            Size screenSize = Screen.PrimaryScreen.Bounds.Size;
            Bitmap bitmap = new Bitmap(screenSize.Width,
                                        screenSize.Height,
                                        System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Rectangle rectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            switch (settings.BackgroundType)
            {
                case BackgroundType.Color:
                    SolidBrush brush = new SolidBrush(settings.getBackgroundColor());
                    graphics.FillRectangle(brush, rectangle);
                    brush.Dispose();
                    break;
                case BackgroundType.Tile:
                    graphics.FillRectangle(Brushes.Black, rectangle);
                    log.Debug("Drawing tile using " + settings.BackgroundTile);
                    try
                    {
                        Bitmap tile = (Bitmap)Image.FromFile(settings.BackgroundTile);
                        for (int x = 0; x < rectangle.Width; x += tile.Width)
                        {
                            for (int y = 0; y < rectangle.Height; y += tile.Height)
                            {
                                graphics.DrawImage(tile, x, y, tile.Width, tile.Height);
                            }
                        }
                        tile.Dispose();
                    }
                    catch (Exception e)
                    {
                        log.Error("Error drawing background tiles", e);
                    }
                    break;
                case BackgroundType.Picture:
                    graphics.FillRectangle(Brushes.White, rectangle);
                    try
                    {
                        Bitmap picture = null;
                        // The user's chosen file is tried first, then the stored copy in the user
                        // folder. If neither exists, the base stays white.
                        if (System.IO.File.Exists(settings.BackgroundPicture))
                        {
                            picture = (Bitmap)Image.FromFile(settings.BackgroundPicture);
                        }
                        else if (System.IO.File.Exists(PhotoStackerController.GetConstants().BackgroundPictureCopyFilename))
                        {
                            picture = (Bitmap)Image.FromFile(PhotoStackerController.GetConstants().BackgroundPictureCopyFilename);
                        }
                        if (picture != null)
                        {
                            // The target rectangle comes from ImageTools.GetFillRectangle for the
                            // picture size and the screen size.
                            Rectangle fill = ImageTools.GetFillRectangle(picture.Size, screenSize);
                            ImageTools.DrawImageTransparent(graphics, picture, fill, settings.PictureOpacity);
                            picture.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("Error drawing background image", e);
                    }
                    break;
                default:
                    graphics.FillRectangle(Brushes.Black, rectangle);
                    break;
            }
            graphics.Dispose();
            return bitmap;
        }

        public override void Stop()
        {
            base.Stop();
        }

        /// <summary>
        /// Returns null while the worker is running, so callers never see a run's records half
        /// built. Before the first run it also returns null, because Initialize clears the cacher.
        /// </summary>
        public RenderedImageCacher GetRenderedImageCacher()
        {
            if (IsRunning) return null;
            return m_RenderedImageCacher;
        }

    }
}
