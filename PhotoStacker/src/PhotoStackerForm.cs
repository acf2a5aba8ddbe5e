/*
 * Runs the main window of a photo collage tool. Six settings widgets sit in a carousel panel. A
 * background generator builds the collage from their settings, and the result is painted behind a
 * centred skin frame. The constructor builds the widget lists, loads the skin and the saved
 * settings, and subscribes to the generator. Load then places the controls, builds the two
 * animation strips and performs the first slide. Progress events store each new frame in
 * m_BackImage and repaint the form at intervals. Once a run has produced photos, the mouse
 * handlers ask the generator's rendered-image cacher which photo lies under a point outside the
 * frame and show it in pnlPhoto.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using Dordebex.Util.Imaging;
using Dordebex.PhotoStacker.PhotoStackerGUI.Properties;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using log4net;
using Garbera.Licensing;
using Garbera.Util;
using Garbera.Util.Threading;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
    /// <summary>
    /// The form has no border and is maximized on load. The skin decides the final positions of its
    /// chrome, not the designer coordinates.
    /// </summary>
    public class PhotoStackerForm : Form
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int WIDGET_SIZE = 214;
        /// <summary>
        /// This is three widget slots of 214 pixels, so the panel shows one page of three widgets.
        /// Strip widths and slide offsets use it as the page width.
        /// </summary>
        private const int WIDGET_AREA_WIDTH = 642;
        private const int WIDGET_AREA_HEIGHT = 214;
        /// <summary>
        /// It is used as the frame count of each slide. At 58 pixels per frame, frame 11 reaches
        /// 638, and a final draw then snaps the strip to the full 642.
        /// </summary>
        private const int ANIMATE_SPEED = 12;
       
        /// <summary>
        /// It holds the same six widgets as m_SettingsWidgets. LoadWidgets walks this list to hook
        /// events and apply the skin.
        /// </summary>
        private List<Widget> m_Widgets;
        /// <summary>
        /// The order of this list fixes the order of the carousel ring and so the order in which
        /// widgets appear in the strips.
        /// </summary>
        private List<Widget> m_SettingsWidgets;
        /// <summary>
        /// These are the same six widgets, reached through the interface so
        /// ConfigureWidgetsForLicense can pass them the license type.
        /// </summary>
        private List<IWidget> m_IWidgets;

        /// <summary>
        /// This is a ring over the six settings widgets, moved with Set, Current and Next. Both
        /// CreateAnimateImages and the slide methods move its position, so each reader calls Set
        /// first instead of trusting where it was left.
        /// </summary>
        private CircularList m_WidgetCircle;
        
        /// <summary>
        /// While true, both slide methods return at once. PhotoStackerForm_Load clears it only after the
        /// controls are placed and the animation strips exist.
        /// </summary>
        private bool loading = true;
        /// <summary>
        /// It is true while the generate button offers to start a run. btnGenerate_Click flips it,
        /// and a completed run sets it back.
        /// </summary>
        private bool generateVisible = true;
        /// <summary>
        /// Any widget data change sets it. The next slide then rebuilds the strips so they show the
        /// current widget contents instead of stale pictures.
        /// </summary>
        private bool dataChanged = false;

        /// <summary>
        /// Always 0 or 1 once sliding starts; it picks one of the two strips in m_AnimateImages.
        /// PhotoStackerForm_Load resets it to 0, so this starting value is not used for the first slide.
        /// </summary>
        private int slideIndex = 1;
        /// <summary>
        /// This is the ring position of the first widget laid out after each slide. Because it adds
        /// 3 and wraps at 6, it only ever alternates between 0 and 3.
        /// </summary>
        private int leftIndex = 0;
        /// <summary>
        /// It counts progress updates since the last full repaint of the form.
        /// CalculateRefreshInterval resets it for each run.
        /// </summary>
        private int refreshCount = 0;
        /// <summary>
        /// This is the number of progress updates allowed before a full repaint.
        /// CalculateRefreshInterval replaces it for each run, so the starting value of 10 is not
        /// used once a run starts.
        /// </summary>
        private int refreshLimit = 10;

        /// <summary>
        /// It is false only for LicenseType.Basic. It gates all three mouse handlers and whether
        /// the full-screen button appears after a run.
        /// </summary>
        private bool interactivePanelAllowed = false;

        /// <summary>
        /// It is set only on a launch where the saved user settings show the help was never seen.
        /// The first click on the form clears it.
        /// </summary>
        private bool showInitialHelp = false;
        /// <summary>
        /// OnPaint passes this opacity to the overlay draw, and fadeInitialHelp drops it to 0.
        /// </summary>
        private float initialHelpOpacity = 1.0f;

        /// <summary>
        /// These are the two strips from CreateAnimateImages. The slide methods draw them into
        /// pnlWidgets while the real widgets are hidden, then show the widgets again.
        /// </summary>
        private List<Bitmap> m_AnimateImages;
        /// <summary>
        /// It holds either the latest collage frame from a progress event or a plain base made by
        /// the background widget. UpdateProgress and OnPaint both lock the form around it.
        /// </summary>
        private Image m_BackImage;
        /// <summary>
        /// The constructor subscribes to its progress and work-stopped events, and the mouse
        /// handlers query it for the rendered-image cacher.
        /// </summary>
        private BackgroundGenerator m_Generator = PhotoStackerController.GetBackgroundGenerator();

        /// <summary>
        /// LoadWidgets sets it. It supplies the frame image drawn in OnPaint and every control
        /// offset used by ArrangeElements.
        /// </summary>
        private ISkin skin;

        /// <summary>
        /// The order of steps matters. InitializeComponent creates the widget fields that the lists
        /// hold, and LoadWidgets needs the lists filled before it hooks events and loads settings.
        /// The controls stay hidden until Load has positioned them.
        /// </summary>
        public PhotoStackerForm()
        {
            
            log.Debug("Creating PhotoStackerForm");
            loading = true;

            InitializeComponent();
            this.DoubleBuffered = true;
            ToggleElementVisibility(false);

            m_Widgets = new List<Widget>();
            m_SettingsWidgets = new List<Widget> 
                                    {pictureSourceWidget1,
                                    arrangementWidget1, 
                                    backgroundWidget1,
                                    noZoneWidget1,
                                    timerWidget1,
                                    userSettingsWidget1};

            m_WidgetCircle = new CircularList();
            m_WidgetCircle.AddRange(m_SettingsWidgets);
            m_WidgetCircle.Reset();
            
            // Adding the widgets to pnlWidgets reparents them from the form. Their Left and Top
            // then become panel coordinates, which the slide methods set to 0, 214, 428 and so on.
            pnlWidgets.Controls.Add(pictureSourceWidget1);
            pnlWidgets.Controls.Add(arrangementWidget1);
            pnlWidgets.Controls.Add(backgroundWidget1);
            pnlWidgets.Controls.Add(noZoneWidget1);
            pnlWidgets.Controls.Add(timerWidget1);
            pnlWidgets.Controls.Add(userSettingsWidget1);
            m_Widgets.AddRange(m_SettingsWidgets);

            m_IWidgets = new List<IWidget>();
            m_IWidgets.Add(pictureSourceWidget1);
            m_IWidgets.Add(arrangementWidget1);
            m_IWidgets.Add(backgroundWidget1);
            m_IWidgets.Add(noZoneWidget1);
            m_IWidgets.Add(timerWidget1);
            m_IWidgets.Add(userSettingsWidget1);

            LoadWidgets();
            
            // The progress and status handlers check InvokeRequired, so these events may arrive on
            // a thread other than the UI thread.
            m_Generator.GenerateProgressChanged += m_Generator_GenerateProgressChanged;
            m_Generator.WorkStopped += new WorkStoppedEvent(m_Generator_WorkStopped);
            
            generateVisible = true;
            btnGenerate.Text = "GENERATE";
            btnGenerate.Refresh();

            log.Debug("Form created");
        }

        /// <summary>
        /// Maximizing comes first so ArrangeElements centres the frame on the final Width and
        /// Height. After slideIndex is reset to 0, the first SlideWidgetsLeft decrements it to -1,
        /// wraps it to 1, animates strip 1 and then lays out widgets from ring position 0.
        /// </summary>
        private void PhotoStackerForm_Load(object sender, EventArgs e)
        {
            log.Debug("Loading PhotoStackerForm");
            WindowState = FormWindowState.Maximized;
            ArrangeElements();
            CreateAnimateImages();
            loading = false;
            ToggleElementVisibility(true);
            slideIndex = 0;
            m_WidgetCircle.Reset();
            SlideWidgetsLeft();
            log.Debug("Form loaded");

            // The flag is saved at once, so the overlay appears on this launch only and later
            // launches skip it.
            UserSettings settings = (UserSettings)PhotoStackerController.LoadSettings(SettingsType.User);
            if( !settings.HasSeenInitialHelp )
            {
                showInitialHelp = true;
                settings.HasSeenInitialHelp = true;
                PhotoStackerController.SaveSettings(settings);
            }
        }

        /// <summary>
        /// This handler runs when the form has closed. A LicenseType.Pro user is never prompted.
        /// LicenseType.Unlicensed only has the prompt time stamped with now. Any other type is
        /// asked to compare editions when more than ten whole days have passed since the stored
        /// prompt time.
        /// </summary>
        private void PhotoStackerForm_Closed(object sender, EventArgs e)
        {
            LicenseType licenseType = PhotoStackerController.GetLicenseType();

            if( licenseType == LicenseType.Pro )
                return;

            // load settings, check how long since user was prompted to purchase pro.

            UserSettings settings = (UserSettings)PhotoStackerController.LoadSettings(SettingsType.User);
            DateTime now = DateTime.Now;

            if( licenseType == LicenseType.Unlicensed )
            {
                settings.LastPurchasePrompt = now;
                PhotoStackerController.SaveSettings(settings);
                return;
            }
            
            bool shouldPrompt = false;

            DateTime lastPrompt = settings.LastPurchasePrompt;
            TimeSpan diff = now.Subtract(lastPrompt);
            // Days counts whole days only. Example: a prompt 11 days and 2 hours ago gives 11,
            // which is over 10, so the user is prompted and now is saved. A prompt 10 days and 23
            // hours ago gives 10, so no prompt is shown.
            int days = diff.Days;

            log.Debug("It has been " + days + " day(s) since Basic user was prompted to compare Pro");

            if( days > 10 )
            {
                shouldPrompt = true;
                settings.LastPurchasePrompt = now;
                PhotoStackerController.SaveSettings(settings);
            }

            if( shouldPrompt )
            {
                if( MessageBox.Show("It looks like you've been using PhotoStacker Basic for a while.\n"
                    + "Would you like to compare the features available in the Pro Edition?",
                                                       "PhotoStacker Alert",
                                                       MessageBoxButtons.YesNo) == DialogResult.Yes )
                {
                    // A failure to open the page is logged and not shown, because the form is
                    // already closed.
                    try
                    {
                        System.Diagnostics.Process.Start("http://www.product-site.example/WhyGoPro.htm");
                    }
                    catch( Exception ex )
                    {
                        log.Error("Couldn't open PhotoStacker comparison page", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Each control goes to the frame corner plus its skin offset, so the layout follows the
        /// frame as the form size changes. The buttons are sized from their up-state image, and the
        /// widget panel is fixed at one page of 642 by 214.
        /// </summary>
        private void ArrangeElements()
        {
            log.Debug("ArrangeElements called");

            // This is the top-left corner of the skin frame centred in the form.
            // Example: form width 1920 and base width 900 give x = 510. Every skin location below
            // is an offset from this corner.
            Point frameCorner = new Point(
                (Width - skin.Base.Width)/2,
                (Height - skin.Base.Height)/2);

            // The form may not shrink below the frame, so the frame corner never goes negative
            // while the size holds.
            this.MinimumSize = skin.Base.Size;

            pnlWidgets.Width = WIDGET_AREA_WIDTH;
            pnlWidgets.Height = WIDGET_AREA_HEIGHT;

            Point loc = frameCorner;
            loc.Offset(skin.WidgetPanelLocation);
            pnlWidgets.Location = loc;
            // This puts the widget panel at the back of the z-order, so skin-placed controls that
            // overlap it draw above it.
            pnlWidgets.SendToBack();

            loc = frameCorner;
            loc.Offset(skin.CloseButtonLocation);
            btnClose.Location = loc;
            btnClose.Size = btnClose.WidgetImage.Size;

            loc = frameCorner;
            loc.Offset(skin.GenerateButtonLocation);
            btnGenerate.Location = loc;
            btnGenerate.Size = btnGenerate.WidgetImage.Size;

            loc = frameCorner;
            loc.Offset(skin.SaveButtonLocation);
            btnSave.Location = loc;
            btnSave.Size = btnSave.WidgetImage.Size;

            loc = frameCorner;
            loc.Offset(skin.FullScreenButtonLocation);
            btnFullScreen.Location = loc;
            btnFullScreen.Size = btnFullScreen.WidgetImage.Size;

            loc = frameCorner;
            loc.Offset(skin.HelpButtonLocation);
            btnHelp.Location = loc;
            btnHelp.Size = btnHelp.WidgetImage.Size;

            loc = frameCorner;
            loc.Offset(skin.LeftButtonLocation);
            btnLeft.Location = loc;
            btnLeft.Size = btnLeft.WidgetImage.Size;

            loc = frameCorner;
            loc.Offset(skin.MinimizeButtonLocation);
            btnMinimize.Location = loc;
            btnMinimize.Size = btnMinimize.WidgetImage.Size;

            loc = frameCorner;
            loc.Offset(skin.RightButtonLocation);
            btnRight.Location = loc;
            btnRight.Size = btnRight.WidgetImage.Size;

            progressbar.Size = skin.ProgressBarSize;

            loc = frameCorner;
            loc.Offset(skin.ProgressBarLocation);
            progressbar.Location = loc;

            lblStatus.Size = skin.StatusLabelSize;

            loc = frameCorner;
            loc.Offset(skin.StatusLabelLocation);
            lblStatus.Location = loc;
        }

        /// <summary>
        /// btnSave and btnFullScreen are not included here. Their visibility follows the generation
        /// results in Generate and UpdateProgress instead.
        /// </summary>
        private void ToggleElementVisibility(bool visible)
        {
            pnlWidgets.Visible = visible;
            btnLeft.Visible = visible;
            btnRight.Visible = visible;

            btnGenerate.Visible = visible;
            btnClose.Visible = visible;
            btnMinimize.Visible = visible;
            btnHelp.Visible = visible;

            progressbar.Visible = visible;
            lblStatus.Visible = visible;
        }

        /// <summary>
        /// This tests against the same centred rectangle that OnPaint draws the skin base into.
        /// Example: a 1920×1080 form and a 900×600 base give the rectangle (510, 240, 900, 600).
        /// Point (600, 300) is inside it, and point (100, 300) is outside.
        /// </summary>
        private bool MouseIsWithinInterface(Point location)
        {
            Point frameCorner = new Point(
                (Width - skin.Base.Width)/2,
                (Height - skin.Base.Height)/2);
            Size frameSize = skin.Base.Size;

            Rectangle frame = new Rectangle(frameCorner.X, frameCorner.Y, frameSize.Width, frameSize.Height); 

            return frame.Contains(location.X, location.Y);
        }

        /// <summary>
        /// The cursor becomes a hand only outside the frame and over a photo the cacher reports.
        /// Before any run produces a cacher, it stays at the default.
        /// </summary>
        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if( !interactivePanelAllowed )
                return;

            RenderedImageCacher cacher = m_Generator.GetRenderedImageCacher();

            Point location = e.Location;

            if( !MouseIsWithinInterface(location) && cacher != null && cacher.PointIsValidPhoto(location) )
            {
                Cursor = Cursors.Hand;
            }
            else
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// This holds the time of the last click on the form that passed the license gate.
        /// PnlPhoto_Click measures from it, and 0 means no pending click.
        /// </summary>
        private long clickTicks = 0;

        /// <summary>
        /// Any click clears the help overlay, even when the panel is not allowed. A click over a
        /// photo outside the frame opens pnlPhoto at form size, with the current background and the
        /// index of the photo under the point.
        /// </summary>
        private void MouseClickHandler(object sender, MouseEventArgs e)
        {
            if (showInitialHelp)
                fadeInitialHelp();

            if (!interactivePanelAllowed)
                return;

            clickTicks = DateTime.Now.Ticks;

            RenderedImageCacher cacher = m_Generator.GetRenderedImageCacher();

            Point location = e.Location;

            if( !MouseIsWithinInterface(location) && cacher != null && cacher.PointIsValidPhoto(location) )
            {
                Cursor = Cursors.Default;
                pnlPhoto.Size = Size;
                pnlPhoto.Visible = true;
                pnlPhoto.BringToFront();
                pnlPhoto.SetBackgroundImage(m_BackImage);
                pnlPhoto.SetPhoto(cacher, cacher.GetImageIndex(location));
            }
        }

        /// <summary>
        /// This resolves the photo under the point the same way as a single click, but runs the
        /// panel's link action instead of only showing the photo.
        /// </summary>
        private void MouseDoubleClickHandler(object sender, MouseEventArgs e)
        {
            if( !interactivePanelAllowed )
                return;

            RenderedImageCacher cacher = m_Generator.GetRenderedImageCacher();

            Point location = e.Location;

            if( !MouseIsWithinInterface(location) && cacher != null && cacher.PointIsValidPhoto(location) )
            {
                Cursor = Cursors.Default;
                pnlPhoto.SetPhoto(cacher, cacher.GetImageIndex(location));
                pnlPhoto.PerformLinkAction();
            }
        }

        // means errant clickage (double click followed by single click within 750ms) will not occur in photo panel
        private void PnlPhoto_Click(object sender, EventArgs e)
        {
            long now = DateTime.Now.Ticks;
            if (clickTicks > 0)
            {
                // Ticks are 100-nanosecond units, and TicksPerMillisecond is 10,000. Example: a
                // gap of 5,000,000 ticks is 500 ms, which is under 750, so the panel hides and
                // runs its link action.
                long mssince = (long)((now - clickTicks) / TimeSpan.TicksPerMillisecond);
                if (mssince < 750)
                {
                    pnlPhoto.Visible = false;
                    pnlPhoto.PerformLinkAction();
                }
                // It is cleared either way, so only the first panel click after each form click is
                // measured.
                clickTicks = 0;
            }
        }

        /// <summary>
        /// The first case that matches sets the limit. Examples: 25 pictures give 1, 45 give 2 and
        /// 100 give 5. At 400, pictureCount/20 gives 20. At the boundaries, 30 already gives 2 and
        /// 120 gives 6.
        /// </summary>
        private void CalculateRefreshInterval(int pictureCount)
        {
            refreshCount = 0;
            if (pictureCount < 30)
            {
                refreshLimit = 1;
            }
            else if (pictureCount < 60)
            {
                refreshLimit = 2;
            }
            else if (pictureCount < 120)
            {
                refreshLimit = 5;
            }
            else
            {
                refreshLimit = pictureCount/20;
            }
        }

        /// <summary>
        /// It is static and only feeds the debug log line. It counts every request, including ones
        /// ignored because a run is active.
        /// </summary>
        private static int generateCount = 0;

        /// <summary>
        /// A request during an active run is ignored. Save and full-screen stay hidden until the
        /// run reports completion. Settings come from the picture source, background and
        /// arrangement widgets at the moment of the click.
        /// </summary>
        private void Generate(bool isPreview)
        {
            log.Debug("Generate requested - running? " + m_Generator.IsRunning + " count: " + generateCount++);

            if (m_Generator.IsRunning)
                return;

            UpdateStatus("Generating wallpaper...", 0);

            btnSave.Visible = false;
            btnFullScreen.Visible = false;

            PictureSourceSettings pictureSourceSettings = (PictureSourceSettings)pictureSourceWidget1.GetSettings();
            BackgroundSettings backgroundSettings = (BackgroundSettings)backgroundWidget1.GetSettings();
            ArrangementSettings arrangementSettings = (ArrangementSettings)arrangementWidget1.GetSettings();

            // This is called before Start, so the counters are reset before the first progress
            // event can arrive.
            CalculateRefreshInterval(arrangementSettings.PictureCount);

            m_Generator.Initialize(backgroundSettings, arrangementSettings, pictureSourceSettings, null, isPreview);
            m_Generator.Start();
        }

        private void m_Generator_GenerateProgressChanged(object sender, GenerateProgressChangedEventArgs e)
        {
            UpdateProgress(e);
        }

        private delegate void UpdateProgressCallback(GenerateProgressChangedEventArgs e);

        /// <summary>
        /// Invoke is synchronous, so the generator's thread waits until the UI has handled each
        /// update. The full form repaints only when the count reaches the limit. Example with limit
        /// 2: events 1 and 2 raise the count to 2, event 3 repaints and leaves it at 1, and event 5
        /// repaints next.
        /// </summary>
        private void UpdateProgress(GenerateProgressChangedEventArgs e)
        {
            try
            {
                if (InvokeRequired)
                {
                    UpdateProgressCallback ucb = UpdateProgress;
                    Invoke(ucb, new object[] { e });
                    return;
                }
                UpdateStatus(e.Message, e.Progress);

                // This lock is the one OnPaint takes, so a frame is not replaced while it is being
                // drawn.
                lock (this)
                {
                    try
                    {
                        m_BackImage = e.Image;
                    }
                    catch (Exception){}
                }

                if( refreshCount >= refreshLimit )
                {
                    Refresh();
                    refreshCount = 0;
                }

                refreshCount++;

                if( e.IsComplete )
                {
                    log.Debug("Generate Complete");
                    // The finished collage is painted even when the last step skipped its repaint.
                    Refresh();
                    generateVisible = true;
                    btnGenerate.Text = "GENERATE";
                    btnGenerate.Refresh();
                    btnSave.Visible = true;
                    if (interactivePanelAllowed)
                    {
                        btnFullScreen.Visible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Problem updating generation status", ex);
            }
        }

        private delegate void UpdateStatusCallback(string message, int progress);

        /// <summary>
        /// A progress of -1 leaves the bar unchanged, which widget status messages rely on. The
        /// immediate Refresh calls make the label and bar update even while the UI thread is busy
        /// with the caller.
        /// </summary>
        private void UpdateStatus(string message, int progress)
        {
            if( InvokeRequired )
            {
                UpdateStatusCallback cb = UpdateStatus;
                Invoke(cb, new object[] { message, progress });
                return;
            }

            if( progress > -1 )
            {
                progressbar.Value = progress;
                progressbar.Refresh();
            }

            lblStatus.Text = message;
            lblStatus.Refresh();
        }

        /// <summary>
        /// When the generator stops, the label is emptied and the bar reset to 0.
        /// </summary>
        private void m_Generator_WorkStopped(object sender, EventArgs e)
        {
            UpdateStatus("", 0);
        }

        /// <summary>
        /// The skin loads first because each widget applies it here and ArrangeElements reads it
        /// later. noZoneWidget1 takes the NoZoneSettings carried inside the arrangement settings,
        /// not a settings type of its own.
        /// </summary>
        private void LoadWidgets()
        {
            skin = SkinLoader.LoadSkin();

            foreach (Widget widget in m_Widgets)
            {
                widget.StatusChanged += widget_StatusChanged;
                widget.DataChanged += widget_DataChanged;
                widget.LoadSkin(skin);
            }

            // configure for free version before settings are loaded...
            // the 'visible' flags are set there
            ConfigureWidgetsForLicense();
                        
            // load saved settings

            PictureSourceSettings pictureSourceSettings = (PictureSourceSettings)PhotoStackerController.LoadSettings(SettingsType.PictureSource);
            pictureSourceWidget1.LoadSettings(pictureSourceSettings);

            BackgroundSettings backSettings = (BackgroundSettings)PhotoStackerController.LoadSettings(SettingsType.Background);
            backgroundWidget1.LoadSettings(backSettings);

            ArrangementSettings arrangementSettings = (ArrangementSettings)PhotoStackerController.LoadSettings(SettingsType.Arrangement);
            arrangementWidget1.LoadSettings(arrangementSettings);
            noZoneWidget1.LoadSettings(arrangementSettings.NoZoneSettings);

            TimerSettings timerSettings = (TimerSettings)PhotoStackerController.LoadSettings(SettingsType.Timer);
            timerWidget1.LoadSettings(timerSettings);

            UserSettings userSettings = (UserSettings)PhotoStackerController.LoadSettings(SettingsType.User);
            userSettingsWidget1.LoadSettings(userSettings);

            arrangementWidget1.AddWidgetListener(pictureSourceWidget1);
            arrangementWidget1.AddWidgetListener(noZoneWidget1);
        }

        /// <summary>
        /// This can run again whenever the user-settings widget changes data. It recomputes
        /// interactivePanelAllowed and reconfigures every widget each time.
        /// </summary>
        private void ConfigureWidgetsForLicense()
        {
            LicenseType licenseType = PhotoStackerController.GetLicenseType();

            interactivePanelAllowed = ( licenseType != LicenseType.Basic );

            foreach (IWidget widget in m_IWidgets)
            {
                widget.ConfigureForLicense(licenseType);
            }
        }

        /// <summary>
        /// A background change replaces whatever is shown, including a finished collage, with a
        /// plain base built from the new settings, and Invalidate schedules the repaint. Every data
        /// change marks the strips stale.
        /// </summary>
        private void widget_DataChanged(object sender, EventArgs e)
        {
            log.Debug("Data changed for " + sender.GetType().ToString());

            if( sender is BackgroundWidget )
            {
                BackgroundWidget widget = (BackgroundWidget)sender;
                BackgroundSettings backSettings = (BackgroundSettings)widget.GetSettings();
                m_BackImage = BackgroundGenerator.CreateBackgroundBase(backSettings);
                Invalidate();
            }
            else if( sender is UserSettingsWidget )
            {
                // need to handle in case user did actually purchase the license between sessions
                ConfigureWidgetsForLicense();
            }

            dataChanged = true;
        }

        /// <summary>
        /// While a run is active, widget messages are dropped so they cannot overwrite the progress
        /// text.
        /// </summary>
        private void widget_StatusChanged(object sender, EventArgs e)
        {
            log.Debug("Widget status changed for " + sender.GetType().ToString());

            Widget widget = (Widget)sender;
            if (!m_Generator.IsRunning)
                UpdateStatus(widget.StatusMessage, -1);
        }

        /// <summary>
        /// This draws straight onto the panel through CreateGraphics and sleeps on the UI thread,
        /// so input waits until the slide ends. The delays are eleven of 10 ms and one of 20 ms,
        /// 130 ms in all. After the slide, six widgets are laid out from leftIndex. Example:
        /// leftIndex 3 puts ring positions 3, 4, 5, 0, 1, 2 at 0 to 1070, and only the first three
        /// fall within the 642-pixel panel.
        /// </summary>
        private void SlideWidgetsLeft()
        {
            if (loading)
                return;

            if (dataChanged )
            {
                dataChanged = false;
                CreateAnimateImages();
            }

            Graphics g = pnlWidgets.CreateGraphics();
                        
            slideIndex--;
            if (slideIndex <= -1)
                slideIndex = 1;

            Bitmap bitmap = m_AnimateImages[slideIndex];
            g.DrawImage(bitmap, new Point(0, 0));

            foreach (Widget widget in m_SettingsWidgets)
            {
                widget.Visible = false;
            }

            g.DrawImage(bitmap, new Point(0, 0));

            int startX = 0;
            int x = 0;
            int step = 58;
            int delay = 10;

            for (int i = 0; i < ANIMATE_SPEED; i++)
            {
                x = startX - i * step;
                g.DrawImage(bitmap, new Point(x, 0));
                System.Threading.Thread.Sleep(delay);
                if (i >= 10)
                    delay *= 2;
            }
            // The end offset of -642 leaves the second page of the strip in view.
            x = -WIDGET_AREA_WIDTH;
            g.DrawImage(bitmap, new Point(x, 0));

            // The ring is positioned explicitly because strip building and earlier slides leave it
            // somewhere else.
            m_WidgetCircle.Set(leftIndex);

            for (int i = 0, l = 0; i < 6; i++, l+=WIDGET_SIZE)
            {
                Widget widget = m_WidgetCircle.Current();
                m_WidgetCircle.Next();
                widget.Top = 0;
                widget.Left = l;
                widget.Visible = true;
            }

            g.DrawImage(bitmap, new Point(x, 0));
            g.Dispose();

            leftIndex += 3;
            if (leftIndex >= 6)
                leftIndex = 0;
        }

        /// <summary>
        /// This mirrors SlideWidgetsLeft, except that the strip is picked before slideIndex changes
        /// and moves from -642 to 0, so it ends on the strip's first page.
        /// </summary>
        private void SlideWidgetsRight()
        {
            if (loading)
                return;

            if (dataChanged)
            {
                dataChanged = false;
                CreateAnimateImages();
            }

            Graphics g = pnlWidgets.CreateGraphics();
            Bitmap bitmap = m_AnimateImages[slideIndex];

            slideIndex--;
            if (slideIndex <= -1)
                slideIndex = 1;

            g.DrawImage(bitmap, new Point(-WIDGET_AREA_WIDTH, 0));

            foreach (Widget widget in m_SettingsWidgets)
            {
                widget.Visible = false;
            }

            g.DrawImage(bitmap, new Point(-WIDGET_AREA_WIDTH, 0));

            int startX = -WIDGET_AREA_WIDTH;
            int x = 0;
            int step = 58;
            int delay = 10;

            for (int i = 0; i < ANIMATE_SPEED; i++)
            {
                x = startX + i * step;
                g.DrawImage(bitmap, new Point(x, 0));
                System.Threading.Thread.Sleep(delay);
                if (i >= 10)
                    delay *= 2;
            }
            x = 0;
            g.DrawImage(bitmap, new Point(x, 0));

            m_WidgetCircle.Set(leftIndex);

            for (int i = 0, l = 0; i < 6; i++, l+=WIDGET_SIZE) 
            {
                Widget widget = m_WidgetCircle.Current();
                m_WidgetCircle.Next();
                widget.Top = 0;
                widget.Left = l;
                widget.Visible = true;
            }

            g.DrawImage(bitmap, new Point(x, 0));
            g.Dispose();

            leftIndex += 3;
            if (leftIndex >= 6)
                leftIndex = 0;
        }

        /// <summary>
        /// Each strip is one widget-wide image per slot. The first widget goes into slot 0, and the
        /// loop then advances the ring six times, drawing from x = 214 onward. Example: strip 0
        /// holds widgets 0, 1, 2, 3, 4, 5 at 0 to 1070, and strip 1 starts at widget 3.
        /// </summary>
        private void CreateAnimateImages()
        {
            log.Debug("Creating animation images");
            lock ("locked")
            {
                int x = 0;

                // Each strip is two pages wide (1284 px). Strip 0 starts at widget 0 and strip 1
                // at widget 3. The slide methods depend on this layout. The strips they replace
                // are released.
                if (m_AnimateImages != null)
                    foreach (Bitmap strip in m_AnimateImages)
                        strip.Dispose();
                m_AnimateImages = new List<Bitmap>();
                for (int i = 0; i < 2; i++)
                {
                    m_WidgetCircle.Set(x);
                    Bitmap bitmap = new Bitmap(WIDGET_AREA_WIDTH * 2, WIDGET_AREA_HEIGHT);
                    Graphics g = Graphics.FromImage(bitmap);
                    g.Clear(pnlWidgets.BackColor);
                    int p = WIDGET_SIZE;
                    m_WidgetCircle.Current().DrawToBitmap(bitmap, new Rectangle(0, 0, WIDGET_SIZE, WIDGET_SIZE));
                    for (int j = 0; j < 6; j++)
                    {
                        m_WidgetCircle.Next();
                        Widget widget = m_WidgetCircle.Current();
                        widget.DrawToBitmap(bitmap, new Rectangle(p, 0, WIDGET_SIZE, WIDGET_SIZE));
                        p += WIDGET_SIZE;
                    }
                    g.Dispose();
                    x += 3; // WIDGET_AREA_WIDTH/WIDGET_SIZE
                    m_AnimateImages.Add(bitmap);
                }

                m_WidgetCircle.Set(slideIndex);
            }
        }

        /// <summary>
        /// The right arrow slides the content left, which brings the other page in from the right.
        /// </summary>
        private void btnRight_Click(object sender, EventArgs e)
        {
            SlideWidgetsLeft();
        }

        /// <summary>
        /// The left arrow slides the content right, so the strip's first page ends in view.
        /// </summary>
        private void btnLeft_Click(object sender, EventArgs e)
        {
            SlideWidgetsRight();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnMinimize_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }

        private void btnGenerate_Click(object sender, EventArgs e)
        {
            // generateVisible true means the button currently offers GENERATE. Stopping when
            // nothing is running, such as after a run that ended without completing, only puts
            // the button back to GENERATE.
            if (generateVisible)
            {
                btnGenerate.Text = "STOP";
                Generate(false);
            }
            else
            {
                btnGenerate.Text = "GENERATE";
                if ( !m_Generator.IsRunning )
                {
                    generateVisible = true;
                    btnGenerate.Refresh();
                    return;
                }
                m_Generator.Stop();
            }

            btnGenerate.Refresh();
            generateVisible = !generateVisible;
        }

        /// <summary>
        /// Nothing is generated here. Once the dialog is accepted, the generator's saved
        /// desktop.jpg is copied, overwriting any file with the chosen name. If that file does not
        /// exist yet, nothing happens.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();

            dialog.Title = "Save Desktop Image";
            dialog.DefaultExt = "jpg";
            dialog.Filter = "Jpeg Image (*.jpg)|*.jpg";
            dialog.FileName = "desktop.jpg";

            string desktopfolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            dialog.InitialDirectory = desktopfolder;

            // user has bothered to generate desktop image already, so we just need to copy it to desktop
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                Constants constants = PhotoStackerController.GetConstants();
                string desktopImage = Path.Combine(constants.UserFolder, "desktop.jpg");
                if (File.Exists(desktopImage))
                {
                    File.Copy(desktopImage, dialog.FileName, true);
                }
            }
        }

        /// <summary>
        /// This opens the photo panel the same way a photo click does, but passes index -1 instead
        /// of the index of a photo under the cursor.
        /// </summary>
        private void btnFullScreen_Click(object sender, EventArgs e)
        {

            RenderedImageCacher cacher = m_Generator.GetRenderedImageCacher();
            this.Cursor = Cursors.Default;
            pnlPhoto.Size = Size;
            pnlPhoto.Visible = true;
            pnlPhoto.BringToFront();
            pnlPhoto.SetBackgroundImage(m_BackImage);
            pnlPhoto.SetPhoto(cacher, -1);
        }

        /// <summary>
        /// Any failure to launch the page is reported in a message box, without logging.
        /// </summary>
        private void btnHelp_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.product-site.example/support.htm");
            }
            catch
            {
                MessageBox.Show("Error launching product-site.example");
            }
        }

        /// <summary>
        /// The layers paint in order: the collage or background, then the skin frame in the same
        /// centred rectangle the mouse test uses, then the help overlay. base.OnPaint runs last, so
        /// Paint subscribers draw on top.
        /// </summary>
        protected override void OnPaint( PaintEventArgs e )
        {
            e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            lock( this )
            {
                if( m_BackImage != null )
                {
                    e.Graphics.DrawImage(m_BackImage, new Point(0, 0));
                }
            }

            if( skin.Base != null )
            {
                Rectangle baseRect = new Rectangle((Width - skin.Base.Width)/2,
                                                   (Height - skin.Base.Height)/2,
                                                   skin.Base.Width,
                                                   skin.Base.Height);
                e.Graphics.DrawImage(skin.Base, baseRect);
            }

            if (showInitialHelp)
            {
                Image img = Resources.PhotoStacker_InitialHelp;
                int x = (Width - img.Width) / 2;
                int y = (Height - img.Height) / 2;

                ImageTools.DrawImageTransparent(e.Graphics, img, new Rectangle(x, y, img.Width, img.Height), initialHelpOpacity);
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// The synchronous Refresh repaints with opacity 0 while showInitialHelp is still true. The
        /// flag is cleared afterwards, so later paints skip the overlay entirely.
        /// </summary>
        private void fadeInitialHelp()
        {
            initialHelpOpacity = 0f;
            Refresh();

            showInitialHelp = false;
        }

        /// <summary>
        /// Only the designer container is disposed here. The animation strips and the background
        /// image are not released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // generated controls below
        private BackgroundWidget backgroundWidget1;
        private ArrangementWidget arrangementWidget1;
        private PictureSourceWidget pictureSourceWidget1;
        private ButtonWidget btnRight;
        private ButtonWidget btnLeft;
        private NoZoneWidget noZoneWidget1;
        private TimerWidget timerWidget1;
        /// <summary>
        /// This widget, the decoration widget and the print widget are created hidden and added to
        /// the form, but they are in none of the widget lists. The carousel, skin loading and
        /// settings loading all pass them by.
        /// </summary>
        private ScreenSaverWidget screenSaverWidget1;
        private DecorationWidget decorationWidget1;
        private PrintWidget printWidget1;
        private UserSettingsWidget userSettingsWidget1;
        private DBPanel pnlWidgets;
        private ButtonWidget btnGenerate;
        private ButtonWidget btnClose;
        private ButtonWidget btnMinimize;
        private ButtonWidget btnHelp;
        private ButtonWidget btnSave;
        private ButtonWidget btnFullScreen;
        private Util.Controls.CustomProgessBar progressbar;
        private Label lblStatus;
        private InteractivePhotoPanel pnlPhoto;
        private IContainer components;

        /// <summary>
        /// The designer positions set here are provisional. ArrangeElements moves the skin-placed
        /// controls, the constructor moves the six settings widgets into pnlWidgets, and the slide
        /// methods then place them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PhotoStackerForm));
            this.progressbar = new Dordebex.Util.Controls.CustomProgessBar();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnHelp = new Dordebex.PhotoStacker.PhotoStackerGUI.ButtonWidget();
            this.btnSave = new Dordebex.PhotoStacker.PhotoStackerGUI.ButtonWidget();
            this.btnFullScreen = new Dordebex.PhotoStacker.PhotoStackerGUI.ButtonWidget();
            this.btnMinimize = new Dordebex.PhotoStacker.PhotoStackerGUI.ButtonWidget();
            this.btnClose = new Dordebex.PhotoStacker.PhotoStackerGUI.ButtonWidget();
            this.btnGenerate = new Dordebex.PhotoStacker.PhotoStackerGUI.ButtonWidget();
            this.pnlWidgets = new Dordebex.PhotoStacker.PhotoStackerGUI.DBPanel();
            this.backgroundWidget1 = new Dordebex.PhotoStacker.PhotoStackerGUI.BackgroundWidget();
            this.arrangementWidget1 = new Dordebex.PhotoStacker.PhotoStackerGUI.ArrangementWidget();
            this.pictureSourceWidget1 = new Dordebex.PhotoStacker.PhotoStackerGUI.PictureSourceWidget();
            this.userSettingsWidget1 = new Dordebex.PhotoStacker.PhotoStackerGUI.UserSettingsWidget();
            this.timerWidget1 = new Dordebex.PhotoStacker.PhotoStackerGUI.TimerWidget();
            this.printWidget1 = new Dordebex.PhotoStacker.PhotoStackerGUI.PrintWidget();
            this.decorationWidget1 = new Dordebex.PhotoStacker.PhotoStackerGUI.DecorationWidget();
            this.screenSaverWidget1 = new Dordebex.PhotoStacker.PhotoStackerGUI.ScreenSaverWidget();
            this.noZoneWidget1 = new Dordebex.PhotoStacker.PhotoStackerGUI.NoZoneWidget();
            this.btnLeft = new Dordebex.PhotoStacker.PhotoStackerGUI.ButtonWidget();
            this.btnRight = new Dordebex.PhotoStacker.PhotoStackerGUI.ButtonWidget();
            this.pnlPhoto = new Dordebex.PhotoStacker.PhotoStackerGUI.InteractivePhotoPanel();
            this.SuspendLayout();
            // 
            // progressbar
            // 
            this.progressbar.Anchor = ((AnchorStyles)((AnchorStyles.Left | AnchorStyles.Right)));
            this.progressbar.BackColor = System.Drawing.Color.Transparent;
            this.progressbar.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progressbar.Location = new System.Drawing.Point(28, 749);
            this.progressbar.Name = "progressbar";
            this.progressbar.Size = new System.Drawing.Size(505, 10);
            this.progressbar.TabIndex = 22;
            this.progressbar.Value = 0;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((AnchorStyles)((AnchorStyles.Left | AnchorStyles.Right)));
            this.lblStatus.BackColor = System.Drawing.Color.Transparent;
            this.lblStatus.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.ForeColor = System.Drawing.Color.White;
            this.lblStatus.Location = new System.Drawing.Point(25, 728);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(478, 13);
            this.lblStatus.TabIndex = 23;
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnHelp
            // 
            this.btnHelp.BackColor = System.Drawing.Color.Black;
            this.btnHelp.Location = new System.Drawing.Point(764, 655);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.TabIndex = 21;
            this.btnHelp.WidgetClickImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.HelpDown;
            this.btnHelp.WidgetHoverImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.HelpOver;
            this.btnHelp.WidgetImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.HelpUp;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.Color.Black;
            this.btnSave.Location = new System.Drawing.Point(738, 655);
            this.btnSave.Name = "btnSave";
            this.btnSave.TabIndex = 22;
            this.btnSave.WidgetClickImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.SaveDown;
            this.btnSave.WidgetHoverImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.SaveOver;
            this.btnSave.WidgetImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.SaveUp;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            this.btnSave.Visible = false;
            // 
            // btnFullScreen
            // 
            this.btnFullScreen.BackColor = System.Drawing.Color.Black;
            this.btnFullScreen.Location = new System.Drawing.Point(712, 655);
            this.btnFullScreen.Name = "btnFullScreen";
            this.btnFullScreen.TabIndex = 22;
            this.btnFullScreen.WidgetClickImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.FullScreenDown;
            this.btnFullScreen.WidgetHoverImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.FullScreenOver;
            this.btnFullScreen.WidgetImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.FullScreenUp;
            this.btnFullScreen.Click += new System.EventHandler(this.btnFullScreen_Click);
            this.btnFullScreen.Visible = false;
            // 
            // btnMinimize
            // 
            this.btnMinimize.BackColor = System.Drawing.Color.Black;
            this.btnMinimize.Location = new System.Drawing.Point(796, 655);
            this.btnMinimize.Name = "btnMinimize";
            this.btnMinimize.TabIndex = 20;
            this.btnMinimize.WidgetClickImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.MinimizeDown;
            this.btnMinimize.WidgetHoverImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.MinimizeOver;
            this.btnMinimize.WidgetImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.MinimizeUp;
            this.btnMinimize.Click += new System.EventHandler(this.btnMinimize_Click);
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.Black;
            this.btnClose.Location = new System.Drawing.Point(828, 655);
            this.btnClose.Name = "btnClose";
            this.btnClose.TabIndex = 19;
            this.btnClose.WidgetClickImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.CloseDown;
            this.btnClose.WidgetHoverImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.CloseOver;
            this.btnClose.WidgetImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.CloseUp;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnGenerate
            // 
            this.btnGenerate.BackColor = System.Drawing.Color.Black;
            this.btnGenerate.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnGenerate.ForeColor = System.Drawing.Color.White;
            this.btnGenerate.Location = new System.Drawing.Point(745, 607);
            this.btnGenerate.Name = "btnGenerate";
            this.btnGenerate.TabIndex = 18;
            this.btnGenerate.Text = "GENERATE";
            this.btnGenerate.WidgetClickImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.GenerateDown;
            this.btnGenerate.WidgetHoverImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.GenerateOver;
            this.btnGenerate.WidgetImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.GenerateUp;
            this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
            // 
            // pnlWidgets
            // 
            this.pnlWidgets.BackColor = System.Drawing.Color.Black;
            this.pnlWidgets.Location = new System.Drawing.Point(764, 258);
            this.pnlWidgets.Name = "pnlWidgets";
            this.pnlWidgets.Size = new System.Drawing.Size(196, 100);
            this.pnlWidgets.TabIndex = 17;
            // 
            // backgroundWidget1
            // 
            this.backgroundWidget1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.backgroundWidget1.BackColor = System.Drawing.Color.Black;
            this.backgroundWidget1.Location = new System.Drawing.Point(504, 503);
            this.backgroundWidget1.Name = "backgroundWidget1";
            this.backgroundWidget1.Size = new System.Drawing.Size(213, 213);
            this.backgroundWidget1.TabIndex = 2;
            this.backgroundWidget1.WidgetImage = ((System.Drawing.Image)(resources.GetObject("backgroundWidget1.WidgetImage")));
            // 
            // arrangementWidget1
            // 
            this.arrangementWidget1.Anchor = AnchorStyles.Top;
            this.arrangementWidget1.BackColor = System.Drawing.Color.Black;
            this.arrangementWidget1.Location = new System.Drawing.Point(258, 503);
            this.arrangementWidget1.Name = "arrangementWidget1";
            this.arrangementWidget1.Size = new System.Drawing.Size(213, 213);
            this.arrangementWidget1.TabIndex = 3;
            this.arrangementWidget1.WidgetImage = ((System.Drawing.Image)(resources.GetObject("arrangementWidget1.WidgetImage")));
            // 
            // pictureSourceWidget1
            // 
            this.pictureSourceWidget1.BackColor = System.Drawing.Color.Black;
            this.pictureSourceWidget1.Location = new System.Drawing.Point(12, 503);
            this.pictureSourceWidget1.Name = "pictureSourceWidget1";
            this.pictureSourceWidget1.Size = new System.Drawing.Size(213, 213);
            this.pictureSourceWidget1.TabIndex = 4;
            this.pictureSourceWidget1.WidgetImage = ((System.Drawing.Image)(resources.GetObject("pictureSourceWidget1.WidgetImage")));
            // 
            // userSettingsWidget1
            // 
            this.userSettingsWidget1.BackColor = System.Drawing.Color.Black;
            this.userSettingsWidget1.Location = new System.Drawing.Point(504, 258);
            this.userSettingsWidget1.Name = "userSettingsWidget1";
            this.userSettingsWidget1.Size = new System.Drawing.Size(213, 213);
            this.userSettingsWidget1.TabIndex = 2;
            this.userSettingsWidget1.WidgetImage = ((System.Drawing.Image)(resources.GetObject("userSettingsWidget1.WidgetImage")));
            // 
            // timerWidget1
            // 
            this.timerWidget1.Anchor = AnchorStyles.Top;
            this.timerWidget1.BackColor = System.Drawing.Color.Black;
            this.timerWidget1.ForeColor = System.Drawing.Color.White;
            this.timerWidget1.Location = new System.Drawing.Point(504, 12);
            this.timerWidget1.Name = "timerWidget1";
            this.timerWidget1.Size = new System.Drawing.Size(213, 213);
            this.timerWidget1.TabIndex = 12;
            this.timerWidget1.WidgetImage = ((System.Drawing.Image)(resources.GetObject("timerWidget1.WidgetImage")));
            // 
            // printWidget1
            // 
            this.printWidget1.BackColor = System.Drawing.Color.Black;
            this.printWidget1.Location = new System.Drawing.Point(258, 258);
            this.printWidget1.Name = "printWidget1";
            this.printWidget1.Size = new System.Drawing.Size(213, 213);
            this.printWidget1.TabIndex = 0;
            this.printWidget1.Visible = false;
            this.printWidget1.WidgetImage = ((System.Drawing.Image)(resources.GetObject("printWidget1.WidgetImage")));
            // 
            // decorationWidget1
            // 
            this.decorationWidget1.BackColor = System.Drawing.Color.Black;
            this.decorationWidget1.Location = new System.Drawing.Point(12, 258);
            this.decorationWidget1.Name = "decorationWidget1";
            this.decorationWidget1.Size = new System.Drawing.Size(213, 213);
            this.decorationWidget1.TabIndex = 1;
            this.decorationWidget1.Visible = false;
            this.decorationWidget1.WidgetImage = ((System.Drawing.Image)(resources.GetObject("decorationWidget1.WidgetImage")));
            // 
            // screenSaverWidget1
            // 
            this.screenSaverWidget1.Anchor = AnchorStyles.Top;
            this.screenSaverWidget1.BackColor = System.Drawing.Color.Black;
            this.screenSaverWidget1.Location = new System.Drawing.Point(258, 12);
            this.screenSaverWidget1.Name = "screenSaverWidget1";
            this.screenSaverWidget1.Size = new System.Drawing.Size(213, 213);
            this.screenSaverWidget1.TabIndex = 13;
            this.screenSaverWidget1.Visible = false;
            this.screenSaverWidget1.WidgetImage = ((System.Drawing.Image)(resources.GetObject("screenSaverWidget1.WidgetImage")));
            // 
            // noZoneWidget1
            // 
            this.noZoneWidget1.BackColor = System.Drawing.Color.Black;
            this.noZoneWidget1.Location = new System.Drawing.Point(12, 12);
            this.noZoneWidget1.Name = "noZoneWidget1";
            this.noZoneWidget1.Size = new System.Drawing.Size(213, 213);
            this.noZoneWidget1.TabIndex = 11;
            this.noZoneWidget1.WidgetImage = ((System.Drawing.Image)(resources.GetObject("noZoneWidget1.WidgetImage")));
            // 
            // btnLeft
            // 
            this.btnLeft.BackColor = System.Drawing.Color.Black;
            this.btnLeft.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnLeft.Location = new System.Drawing.Point(745, 415);
            this.btnLeft.Name = "leftButtonWidget";
            this.btnLeft.TabIndex = 10;
            this.btnLeft.WidgetClickImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.LeftDown;
            this.btnLeft.WidgetHoverImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.LeftOver;
            this.btnLeft.WidgetImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.LeftUp;
            this.btnLeft.Click += new System.EventHandler(this.btnLeft_Click);
            this.btnLeft.Size = btnLeft.WidgetImage.Size;
            // 
            // btnRight
            // 
            this.btnRight.BackColor = System.Drawing.Color.Black;
            this.btnRight.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnRight.Location = new System.Drawing.Point(796, 415);
            this.btnRight.Name = "rightButtonWidget";
            this.btnRight.TabIndex = 9;
            this.btnRight.WidgetClickImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.RightDown;
            this.btnRight.WidgetHoverImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.RightOver;
            this.btnRight.WidgetImage = global::Dordebex.PhotoStacker.PhotoStackerGUI.Properties.DefaultSkin.RightUp;
            this.btnRight.Click += new System.EventHandler(this.btnRight_Click);
            // 
            // pnlPhoto
            // 
            this.pnlPhoto.Visible = false;
            this.pnlPhoto.Location = new System.Drawing.Point(0, 0);
            this.pnlPhoto.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.pnlPhoto.Click += new System.EventHandler(this.PnlPhoto_Click);
            // 
            // PhotoStackerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = ((AutoScaleMode)(AutoScaleMode.Font));
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(1083, 770);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.progressbar);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnFullScreen);
            this.Controls.Add(this.btnMinimize);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnGenerate);
            this.Controls.Add(this.pnlWidgets);
            this.Controls.Add(this.backgroundWidget1);
            this.Controls.Add(this.arrangementWidget1);
            this.Controls.Add(this.pictureSourceWidget1);
            this.Controls.Add(this.userSettingsWidget1);
            this.Controls.Add(this.timerWidget1);
            this.Controls.Add(this.printWidget1);
            this.Controls.Add(this.decorationWidget1);
            this.Controls.Add(this.screenSaverWidget1);
            this.Controls.Add(this.noZoneWidget1);
            this.Controls.Add(this.btnLeft);
            this.Controls.Add(this.btnRight);
            this.Controls.Add(this.pnlPhoto);
            this.FormBorderStyle = ((FormBorderStyle)(FormBorderStyle.None));
            this.Name = "PhotoStackerForm";
            this.Text = "PhotoStacker";
            this.Load += new System.EventHandler(this.PhotoStackerForm_Load);
            this.Closed += new System.EventHandler(this.PhotoStackerForm_Closed);
            this.MouseMove += new MouseEventHandler(MouseMoveHandler);
            this.MouseClick += new MouseEventHandler(MouseClickHandler);
            this.MouseDoubleClick += new MouseEventHandler(MouseDoubleClickHandler);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ResumeLayout(false);

		}
	}
}
