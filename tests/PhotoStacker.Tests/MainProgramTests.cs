/*
 * End-to-end tests of the main window. Each test opens PhotoStackerForm through Gui.Open with its
 * chosen settings already saved, then acts as the user would: it sets control values or calls
 * private handlers through reflection, and answers modal dialogs through Gui.OnNextDialog,
 * registered before the call that opens them because that call blocks. Results are read back from
 * saved settings through PhotoStackerController.LoadSettings, from private fields, or from cache
 * folders and the wallpaper file. Downloads and generation run in the background, so tests wait
 * with TestSupport.WaitUntil. Most tests close the form in finally through Gui.Close, which also
 * unhooks it from the shared background generator.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Dordebex.PhotoStacker.PhotoStackerGUI;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Garbera.Util.Files;
using Xunit;

namespace PhotoStacker.Tests
{
    public class MainProgramTests
    {
        /// <summary>
        /// Reads a private control field by name, searching the form's type and its base types.
        /// </summary>
        private static Control Widget(PhotoStackerForm form, string name)
        {
            return Gui.Get<Control>(form, name);
        }

        /// <summary>
        /// Waits for the metadata that the cachers write after each picture and its thumbnail.
        /// </summary>
        private static void WaitForFiles(string folder, int count)
        {
            // Waits, with a limit of 30, until the folder exists and holds exactly count files.
            TestSupport.WaitUntil(() => Directory.Exists(folder) && Directory.GetFiles(folder).Length == count, 30);
        }

        private static T Load<T>(SettingsType type) where T : SettingsBase
        {
            return (T)PhotoStackerController.LoadSettings(type);
        }

        [Fact]
        public void StartLoadsTheSkinTheWidgetsAndTheirSavedSettings()
        {
            // The saved settings are a folder of 2 local pictures, a 45-minute timer, and a
            // UserSettings saved after Gui.Open's own, which replaces it. Only LastPurchasePrompt
            // is set there, so HasSeenInitialHelp keeps its default, and the form is expected to
            // show the initial help.
            string folder = Library.PictureFolder(2);
            PictureSourceSettings source = Library.Local(folder, false);
            TimerSettings timer = new TimerSettings();
            timer.Minutes = 45;
            UserSettings firstStart = new UserSettings();
            firstStart.LastPurchasePrompt = DateTime.Now;
            PhotoStackerForm form = Gui.Open(source, timer, firstStart);
            try
            {
                // A 700x330 frame centred in the form: for a width W, its left edge is (W - 700) /
                // 2. Every named control must lie inside it.
                Rectangle frame = new Rectangle((form.Width - 700) / 2, (form.Height - 330) / 2, 700, 330);
                foreach (string name in new[] { "pnlWidgets", "btnClose", "btnGenerate", "btnHelp", "btnLeft", "btnMinimize", "btnRight", "progressbar", "lblStatus" })
                {
                    Assert.True(frame.Contains(Widget(form, name).Bounds), name);
                }
                // The widget panel is 642x214 and holds 6 widgets; the screen-saver widget is not
                // shown.
                Assert.Equal(new Size(642, 214), Widget(form, "pnlWidgets").Size);
                Assert.Equal(6, Widget(form, "pnlWidgets").Controls.Count);
                Assert.Equal(45, Gui.Get<NumericUpDown>(Widget(form, "timerWidget1"), "numMinutes").Value);
                Assert.Equal("2 pictures available", Gui.Get<Label>(Widget(form, "pictureSourceWidget1"), "lblPictureCount").Text);
                Assert.False(Widget(form, "screenSaverWidget1").Visible);
                Assert.True(Gui.Get<bool>(form, "showInitialHelp"));
            }
            finally
            {
                Gui.Close(form);
            }
            // Closing saved HasSeenInitialHelp as true.
            Assert.True(Load<UserSettings>(SettingsType.User).HasSeenInitialHelp);
            // This form is created directly instead of through Gui.Open, so the settings saved by
            // the first run are kept, and it must not show the initial help again.
            form = new PhotoStackerForm();
            form.Show();
            Gui.Pump(200);
            Assert.False(Gui.Get<bool>(form, "showInitialHelp"));
            Gui.Close(form);
        }

        [Fact]
        public void MyComputerFolderIsChosenAndCounted()
        {
            PhotoStackerForm form = Gui.Open();
            try
            {
                string folder = Library.PictureFolder(3);
                Control widget = Widget(form, "pictureSourceWidget1");
                // Registered before the link click, because the click opens the folder browser
                // modally. The answer sets the path on the widget's own FolderBrowserDialog and
                // then accepts with OK.
                Gui.OnNextDialog(dialog =>
                {
                    Gui.Get<FolderBrowserDialog>(widget, "fld").SelectedPath = folder;
                    dialog.DialogResult = DialogResult.OK;
                });
                Gui.Call(widget, "LinkChooseFolderLinkClicked", null, null);
                // The widget counts the chosen folder's 3 pictures, saves the folder as the local
                // source path, and raises the arrangement track bar's maximum to 3.
                Assert.Equal("3 pictures available", Gui.Get<Label>(widget, "lblPictureCount").Text);
                Assert.Equal(folder, Load<PictureSourceSettings>(SettingsType.PictureSource).LocalSourceSettings.SourcePath);
                Assert.Equal(3, Gui.Get<Dordebex.Util.Controls.CustomTrackBar>(Widget(form, "arrangementWidget1"), "trkPictureCount").Maximum);
            }
            finally
            {
                Gui.Close(form);
            }
        }

        [Fact]
        public void ITunesIsRefusedBeforeItsInstall()
        {
            // The InstallITunes switch is turned off before the form opens and back on in finally,
            // so later tests see it on.
            StandInData.InstallITunes(false);
            PhotoStackerForm form = Gui.Open();
            try
            {
                Control widget = Widget(form, "pictureSourceWidget1");
                string message = null;
                // Takes the first non-empty label text in the message box, falls back to its
                // caption, and closes it.
                Gui.OnNextDialog(dialog => { message = Gui.FindAll<Label>(dialog).ConvertAll(l => l.Text).Find(t => t.Length > 0) ?? dialog.Text; dialog.Close(); });
                // Choosing the source at index 1 while its InstallITunes switch is off shows the
                // message, puts the selection back to index 0 and leaves the saved SourceType as
                // Local.
                Gui.Get<ComboBox>(widget, "cboPictureSource").SelectedIndex = 1;
                Gui.Pump(200);
                Assert.Equal(0, Gui.Get<ComboBox>(widget, "cboPictureSource").SelectedIndex);
                Assert.Equal(SourceType.Local, Load<PictureSourceSettings>(SettingsType.PictureSource).SourceType);
            }
            finally
            {
                Gui.Close(form);
                StandInData.InstallITunes(true);
            }
        }

        [Fact]
        public void ITunesAlbumArtIsExtractedAndManaged()
        {
            StandInData.InstallITunes(true);
            // HasRunITunes is left at its default, and this UserSettings replaces the one Gui.Open
            // saved, so the selection below counts as the first use of that source.
            UserSettings neverRan = new UserSettings();
            neverRan.HasSeenInitialHelp = true;
            neverRan.LastPurchasePrompt = DateTime.Now;
            PhotoStackerForm form = Gui.Open(neverRan);
            try
            {
                Control widget = Widget(form, "pictureSourceWidget1");
                // On first use, the selection starts extraction in the background and enables
                // itimer to watch it; the saved SourceType switches at once.
                Gui.Get<ComboBox>(widget, "cboPictureSource").SelectedIndex = 1;
                // The extraction that the first use starts goes on, watched by its monitor.
                Assert.True(Gui.Get<Timer>(widget, "itimer").Enabled);
                Assert.Equal(SourceType.iTunes, Load<PictureSourceSettings>(SettingsType.PictureSource).SourceType);
                // Waits for 2 cached pictures and their 2 metadata files, which are written after
                // each picture and its thumbnail; the first use is then saved as HasRunITunes.
                TestSupport.WaitUntil(() => Library.CachedCount() == 2, 30);
                WaitForFiles(Path.Combine(Library.C.iTunesCachePath, "meta"), 2);
                Assert.True(Load<UserSettings>(SettingsType.User).HasRunITunes);

                List<string> shown = new List<string>();
                // The manage dialog lists one item per album. Unchecking the first item and
                // closing the dialog writes that album's name, with its space turned into an
                // underscore, to the exclusion file and drops its picture from the cache, leaving
                // 1.
                Gui.OnNextDialog(dialog =>
                {
                    ListView list = Gui.Find<ListView>(dialog);
                    foreach (ListViewItem item in list.Items) shown.Add(item.Text);
                    list.Items[0].Checked = false;
                    dialog.Close();
                });
                Gui.Call(widget, "LinkManageAlbumArtClicked", null, null);
                Assert.Equal(new[] { "Album One", "Album Two" }, shown);
                Assert.Equal(new[] { "Album_One" }, FileSystemFunctions.LoadFileLines(Library.C.iTunesExcludedArtFilename));
                Assert.Equal(1, Library.CachedCount());
            }
            finally
            {
                Gui.Close(form);
            }
        }

        [Fact]
        public void FlickrSearchDownloadsAndPicturesAreManaged()
        {
            PhotoStackerForm form = Gui.Open();
            try
            {
                Control widget = Widget(form, "pictureSourceWidget1");
                // Source index 3 with query type index 2 and a typed name. The update button
                // reports 3 pictures before the downloads end, then they are cached under People
                // plus the typed name, each with its metadata file.
                Gui.Get<ComboBox>(widget, "cboPictureSource").SelectedIndex = 3;
                Gui.Get<ComboBox>(widget, "cboFlickrType").SelectedIndex = 2;
                Gui.Get<TextBox>(widget, "txtFlickrParameters").Text = "alice";
                Gui.Click(widget, "btnUpdateFlickr_Click");
                Assert.Equal("3 pictures at Flickr", Gui.Get<Label>(widget, "lblPictureCount").Text);
                TestSupport.WaitUntil(() => Library.CachedCount() == 3, 30);
                WaitForFiles(Path.Combine(Library.C.FlickrCachePath, "People", "alice", "meta"), 3);

                // Unchecking one of the 3 items adds exactly one line to the exclusion file and
                // leaves 2 cached pictures.
                Gui.OnNextDialog(dialog =>
                {
                    ListView list = Gui.Find<ListView>(dialog);
                    Assert.Equal(3, list.Items.Count);
                    list.Items[1].Checked = false;
                    dialog.Close();
                });
                Gui.Call(widget, "LinkManageFlickrLinkClicked", null, null);
                Assert.Single(FileSystemFunctions.LoadFileLines(Library.C.FlickrExcludedPicturesFilename));
                Assert.Equal(2, Library.CachedCount());
            }
            finally
            {
                Gui.Close(form);
            }
        }

        [Fact]
        public void PicasaSearchDownloadsAndPicturesAreManaged()
        {
            PhotoStackerForm form = Gui.Open();
            try
            {
                Control widget = Widget(form, "pictureSourceWidget1");
                // Source index 2 with query type 0 and the tag "lake". The update reports 2
                // pictures, which are cached under Tags/lake with their metadata.
                Gui.Get<ComboBox>(widget, "cboPictureSource").SelectedIndex = 2;
                Gui.Get<ComboBox>(widget, "cboPicasaType").SelectedIndex = 0;
                Gui.Get<TextBox>(widget, "txtPicasaParameters").Text = "lake";
                Gui.Click(widget, "BtnUpdatePicasaClick");
                Assert.Equal("2 pictures at Picasa", Gui.Get<Label>(widget, "lblPictureCount").Text);
                TestSupport.WaitUntil(() => Library.CachedCount() == 2, 30);
                WaitForFiles(Path.Combine(Library.C.PicasaCachePath, "Tags", "lake", "meta"), 2);

                // Unchecking one of the 2 listed pictures takes it out of the cache, leaving 1.
                Gui.OnNextDialog(dialog =>
                {
                    ListView list = Gui.Find<ListView>(dialog);
                    Assert.Equal(2, list.Items.Count);
                    list.Items[0].Checked = false;
                    dialog.Close();
                });
                Gui.Click(widget, "LinkManagePicasaClick");
                Assert.Equal(1, Library.CachedCount());
            }
            finally
            {
                Gui.Close(form);
            }
        }

        [Fact]
        public void TiledArrangementTakesItsSizeFromTheCount()
        {
            // A saved count of 20 from a folder of 30. Choosing layout index 1 saves
            // LayoutStyle.Tiled, with PictureSize taken from GetTiledPictureSizeFromCount(20).
            ArrangementSettings arrangement = new ArrangementSettings();
            arrangement.PictureCount = 20;
            PhotoStackerForm form = Gui.Open(Library.Local(Library.PictureFolder(30), false), arrangement);
            try
            {
                Gui.Get<ComboBox>(Widget(form, "arrangementWidget1"), "cboLayoutStyle").SelectedIndex = 1;
                ArrangementSettings saved = Load<ArrangementSettings>(SettingsType.Arrangement);
                Assert.Equal(LayoutStyle.Tiled, saved.LayoutStyle);
                Assert.Equal(ArrangementSettings.GetTiledPictureSizeFromCount(20), saved.PictureSize);
            }
            finally
            {
                Gui.Close(form);
            }
        }

        [Fact]
        public void BackgroundColourPictureAndTile()
        {
            PhotoStackerForm form = Gui.Open();
            try
            {
                Control widget = Widget(form, "backgroundWidget1");
                // Sets the colour on the widget's own ColorDialog before accepting. The choice is
                // saved as the array {200, 10, 20} and repaints the form's back image, so a pixel
                // of it matches the colour.
                Gui.OnNextDialog(dialog => { Gui.Get<ColorDialog>(widget, "cld").Color = Color.FromArgb(200, 10, 20); dialog.DialogResult = DialogResult.OK; });
                Gui.Click(widget, "pnlColorDisplay_Click");
                Assert.Equal(new[] { 200, 10, 20 }, Load<BackgroundSettings>(SettingsType.Background).BackgroundColor);
                using (Bitmap back = new Bitmap(Gui.Get<Image>(form, "m_BackImage")))
                    Assert.Equal(Color.FromArgb(200, 10, 20).ToArgb(), back.GetPixel(5, 5).ToArgb());

                string picture = TestSupport.MakePicture(Path.Combine(TestSupport.NewFolder("bg"), "bg.jpg"), 200, 100, Color.Green);
                Gui.Get<ComboBox>(widget, "cboBackgroundType").SelectedIndex = 1;
                // The answer replaces whatever file name the widget's OpenFileDialog currently
                // shows with the full path of the new green 200x100 picture; the saved settings
                // switch to Picture with that path.
                Gui.OnNextDialog(dialog => ChooseFile(dialog, Path.GetFileName(Gui.Get<OpenFileDialog>(widget, "ofd").FileName), picture));
                Gui.Click(widget, "pnlPictureDisplay_Click");
                BackgroundSettings saved = Load<BackgroundSettings>(SettingsType.Background);
                Assert.Equal(BackgroundType.Picture, saved.BackgroundType);
                Assert.Equal(picture, saved.BackgroundPicture);

                Gui.Get<ComboBox>(widget, "cboBackgroundType").SelectedIndex = 2;
                // Type index 2 opens the tile chooser. Selecting the second tile and running its
                // OK handler saves BackgroundType.Tile and the path of tile_grey.jpg in the tile
                // storage folder.
                Gui.OnNextDialog(dialog =>
                {
                    ListView tiles = Gui.Find<ListView>(dialog);
                    tiles.Items[1].Selected = true;
                    Gui.Click(dialog, "btnOK_Click");
                });
                Gui.Click(widget, "PnlTileDisplayClick");
                saved = Load<BackgroundSettings>(SettingsType.Background);
                Assert.Equal(BackgroundType.Tile, saved.BackgroundType);
                Assert.Equal(Path.Combine(Library.C.TileStoragePath, "tile_grey.jpg"), saved.BackgroundTile);
            }
            finally
            {
                Gui.Close(form);
            }
        }

        [Fact]
        public void NoZoneClicksBlockZones()
        {
            PhotoStackerForm form = Gui.Open();
            try
            {
                // OnMouseClick is called directly with control coordinates. A click at (5, 60)
                // blocks the left zone and one at (80, 60) blocks the middle; the top zone stays
                // open.
                Control control = Gui.Get<Control>(Widget(form, "noZoneWidget1"), "noZoneControl1");
                Gui.Call(control, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 60, 0));
                Gui.Call(control, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 80, 60, 0));
                NoZoneSettings saved = Load<ArrangementSettings>(SettingsType.Arrangement).NoZoneSettings;
                Assert.True(saved.BlockLeft);
                Assert.True(saved.BlockMiddle);
                Assert.False(saved.BlockTop);
            }
            finally
            {
                Gui.Close(form);
            }
        }

        /// <summary>
        /// Types a full file name into a file dialog's name box and presses its accept button.
        /// </summary>
        private static void ChooseFile(Form dialog, string shownName, string filename)
        {
            // Any ComboBox or TextBox showing shownName gets the full path instead; if none
            // matches, the dialog is still accepted with its name unchanged.
            foreach (Control box in Gui.FindAll<ComboBox>(dialog)) if (box.Text == shownName) box.Text = filename;
            foreach (Control box in Gui.FindAll<TextBox>(dialog)) if (box.Text == shownName) box.Text = filename;
            dialog.AcceptButton.PerformClick();
        }

        private static void WaitForGeneration(PhotoStackerForm form)
        {
            // Waits, with a limit of 60, for the shared generator to stop, then pumps messages for
            // 300 ms before the button text and the images are read.
            TestSupport.WaitUntil(() => !PhotoStackerController.GetBackgroundGenerator().IsRunning, 60);
            Gui.Pump(300);
        }

        [Fact]
        public void GenerateDrawsShowsAndSetsTheWallpaperAndStopEndsARun()
        {
            ArrangementSettings arrangement = new ArrangementSettings();
            arrangement.PictureCount = 8;
            PhotoStackerForm form = Gui.Open(Library.Local(Library.PictureFolder(8), false), arrangement);
            try
            {
                // The wallpaper file is deleted first, so finding it again shows that this run set
                // the wallpaper.
                File.Delete(StandInData.WallpaperFile);
                Gui.Click(form, "btnGenerate_Click");
                // The button reads STOP while a run goes on and GENERATE after it. A finished run
                // shows the save and full-screen buttons, leaves a 1280x1024 back image, and
                // records desktop.bmp in the user folder as the wallpaper next to desktop.jpg.
                Assert.Equal("STOP", Widget(form, "btnGenerate").Text);
                WaitForGeneration(form);
                Assert.Equal("GENERATE", Widget(form, "btnGenerate").Text);
                Assert.True(Widget(form, "btnSave").Visible);
                Assert.True(Widget(form, "btnFullScreen").Visible);
                Assert.Equal(new Size(1280, 1024), Gui.Get<Image>(form, "m_BackImage").Size);
                Assert.Equal(Library.C.UserFolder + "desktop.bmp", File.ReadAllText(StandInData.WallpaperFile).Trim());
                Assert.True(File.Exists(Library.C.UserFolder + "desktop.jpg"));

                // STOP straight after GENERATE: the run ends without a new wallpaper.
                File.Delete(StandInData.WallpaperFile);
                ArrangementSettings many = (ArrangementSettings)Gui.Call(Widget(form, "arrangementWidget1"), "GetSettings");
                many.PictureCount = 8;
                // StopOnFirstPicture stops the generator at its first progress event. It is
                // unhooked in finally so that later runs go through, and the stopped run writes no
                // wallpaper.
                PhotoStackerController.GetBackgroundGenerator().GenerateProgressChanged += StopOnFirstPicture;
                try
                {
                    Gui.Click(form, "btnGenerate_Click");
                    WaitForGeneration(form);
                }
                finally
                {
                    PhotoStackerController.GetBackgroundGenerator().GenerateProgressChanged -= StopOnFirstPicture;
                }
                Assert.False(File.Exists(StandInData.WallpaperFile));

                // That run ended without completing: STOP puts the button back, and GENERATE runs.
                Gui.Click(form, "btnGenerate_Click");
                Assert.Equal("GENERATE", Widget(form, "btnGenerate").Text);
                Gui.Click(form, "btnGenerate_Click");
                WaitForGeneration(form);
                Assert.True(File.Exists(StandInData.WallpaperFile));
            }
            finally
            {
                Gui.Close(form);
            }
        }

        /// <summary>
        /// Stops the shared generator when its first progress event arrives.
        /// </summary>
        private static void StopOnFirstPicture(object sender, GenerateProgressChangedEventArgs e)
        {
            PhotoStackerController.GetBackgroundGenerator().Stop();
        }

        [Fact]
        public void SaveFullScreenAndPhotoDescriptions()
        {
            string folder = Library.PictureFolder(1);
            PhotoStackerForm form = Gui.Open(Library.Local(folder, false));
            try
            {
                // Mouse events come in client coordinates, wherever the window stands.
                form.Location = new Point(60, 40);
                Gui.Pump(100);
                // A single 200x200 slot at (100, 100). The generator is started directly with one
                // local picture, not through the button.
                List<ArrangementInfo> slot = new List<ArrangementInfo> { new ArrangementInfo(100, 100, 200, 200) };
                BackgroundGenerator generator = PhotoStackerController.GetBackgroundGenerator();
                generator.Initialize(new BackgroundSettings(), new ArrangementSettings(), Library.Local(folder, false), slot, false);
                generator.Start();
                WaitForGeneration(form);

                string target = Path.Combine(TestSupport.NewFolder("saved"), "wallpaper.jpg");
                // Replaces the save dialog's offered desktop.jpg with the target path; the save
                // writes the file there.
                Gui.OnNextDialog(dialog => ChooseFile(dialog, "desktop.jpg", target));
                Gui.Click(form, "btnSave_Click");
                Assert.True(File.Exists(target));

                Gui.Click(form, "btnFullScreen_Click");
                Control panel = Gui.Get<Control>(form, "pnlPhoto");
                Assert.True(panel.Visible);
                // A client click at (110, 110) falls inside the only slot, so the full-screen
                // panel opens picture 0, which the cacher describes as picture0.jpg.
                Gui.Call(form, "MouseClickHandler", null, new MouseEventArgs(MouseButtons.Left, 1, 110, 110, 0));
                Assert.Equal(0, Gui.Get<int>(panel, "m_PhotoIndex"));
                Assert.NotNull(Gui.Get<Image>(panel, "m_Photo"));
                RenderedImageCacher cacher = generator.GetRenderedImageCacher();
                Assert.Equal("picture0.jpg", cacher.GetImageInformation(0));
                Gui.Call(panel, "PerformLinkAction");
                // A click on the close sign in the corner hides the full-screen view.
                Gui.Pump(100);
                Rectangle close = Gui.Get<Rectangle>(panel, "closeClickRectangle");
                // Clicks 2 pixels inside the panel's close rectangle; the panel must hide.
                Gui.Call(panel, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, close.X + 2, close.Y + 2, 0));
                Assert.False(panel.Visible);
            }
            finally
            {
                Gui.Close(form);
            }
        }

        /// <summary>
        /// The widgets in the order they stand in the panel from its left edge.
        /// </summary>
        private static List<string> Page(PhotoStackerForm form)
        {
            // Only widgets whose left edge is under the panel width of 642 are on screen; sorting
            // by Left gives their order from left to right.
            List<Control> shown = new List<Control>();
            foreach (Control c in Widget(form, "pnlWidgets").Controls)
                if (c.Left < 642) shown.Add(c);
            shown.Sort((a, b) => a.Left.CompareTo(b.Left));
            return shown.ConvertAll(c => c.Name);
        }

        [Fact]
        public void PagesSlideThreeWidgetsAtATime()
        {
            PhotoStackerForm form = Gui.Open();
            try
            {
                List<string> first = new List<string> { "pictureSourceWidget1", "arrangementWidget1", "backgroundWidget1" };
                List<string> second = new List<string> { "noZoneWidget1", "timerWidget1", "userSettingsWidget1" };
                Assert.Equal(first, Page(form));
                // Each slide moves three widgets. Right from the second page wraps to the first,
                // and left from the first wraps to the second.
                Gui.Click(form, "btnRight_Click");
                Assert.Equal(second, Page(form));
                Gui.Click(form, "btnRight_Click");
                Assert.Equal(first, Page(form));
                Gui.Click(form, "btnLeft_Click");
                Assert.Equal(second, Page(form));

                // The hover image stays once the mouse has entered a button.
                Control right = Widget(form, "btnRight");
                // Calls OnMouseEnter without a leave, draws the button to a bitmap and checks one
                // pixel of the drawn image.
                Gui.Call(right, "OnMouseEnter", EventArgs.Empty);
                using (Bitmap shot = new Bitmap(right.Width, right.Height))
                {
                    right.DrawToBitmap(shot, new Rectangle(0, 0, shot.Width, shot.Height));
                    Assert.Equal(0x70, shot.GetPixel(2, 2).R);
                }
            }
            finally
            {
                Gui.Close(form);
            }
        }

        [Fact]
        public void ClosePromptsATrialUserOnceInTenDays()
        {
            UserSettings user = new UserSettings();
            user.HasSeenInitialHelp = true;
            // LastPurchasePrompt is 11 days old, so the close handler asks once. It is answered
            // No, and the prompt date is saved as today.
            user.LastPurchasePrompt = DateTime.Now.AddDays(-11);
            PhotoStackerForm form = Gui.Open(user);
            string prompt = null;
            Gui.OnNextDialog(dialog => { prompt = dialog.Text; dialog.DialogResult = DialogResult.No; });
            Gui.Click(form, "btnClose_Click");
            Gui.Close(form);
            Assert.Equal("PhotoStacker Alert", prompt);
            Assert.Equal(DateTime.Today, Load<UserSettings>(SettingsType.User).LastPurchasePrompt.Date);

            // Exactly 10 days old gives no prompt, since no answer is registered and a prompt
            // would block. The saved date stays 10 days back.
            user.LastPurchasePrompt = DateTime.Now.AddDays(-10);
            PhotoStackerController.SaveSettings(user);
            form = new PhotoStackerForm();
            form.Show();
            Gui.Pump(200);
            Gui.Close(form);
            Assert.Equal(DateTime.Today.AddDays(-10), Load<UserSettings>(SettingsType.User).LastPurchasePrompt.Date);
        }

        [Fact]
        public void TimerWidgetSavesItsIntervalAndStartsAndStopsTheChanger()
        {
            PhotoStackerForm form = Gui.Open();
            Control widget = Widget(form, "timerWidget1");
            try
            {
                Gui.Get<NumericUpDown>(widget, "numHours").Value = 2;
                // Each change saves at once, with no save button: hours become 2 and settings use
                // index 1 saves Random.
                Gui.Get<ComboBox>(widget, "cboSettingsUse").SelectedIndex = 1;
                TimerSettings saved = Load<TimerSettings>(SettingsType.Timer);
                Assert.Equal(2, saved.Hours);
                Assert.Equal(TimerSettings.SettingsUseType.Random, saved.SettingsUse);

                Assert.False(PhotoStackerController.IsPhotoStackerChangerRunning());
                // The link starts the changer and then stops it, and the link and state texts
                // follow. finally kills any PhotoStackerChanger process still running, so later
                // tests start without one.
                Gui.Call(widget, "linkStartStop_LinkClicked", null, null);
                Assert.True(PhotoStackerController.IsPhotoStackerChangerRunning());
                Assert.Equal("Stop Auto-Changer", Gui.Get<LinkLabel>(widget, "linkStartStop").Text);
                Gui.Call(widget, "linkStartStop_LinkClicked", null, null);
                Assert.False(PhotoStackerController.IsPhotoStackerChangerRunning());
                Assert.Equal("The Auto-Changer is stopped", Gui.Get<Label>(widget, "lblChangerState").Text);
            }
            finally
            {
                foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcessesByName("PhotoStackerChanger")) p.Kill();
                Gui.Close(form);
            }
        }

        [Fact]
        public void UserSettingsSaveTheKeyAndTheLicenceIsCheckedAgain()
        {
            PhotoStackerForm form = Gui.Open();
            try
            {
                Control widget = Widget(form, "userSettingsWidget1");
                Gui.Get<CheckBox>(widget, "chkAutoUpdate").Checked = false;
                Gui.Get<TextBox>(widget, "txtLicenseKey").Text = "PRO-1234-5678";
                // The licence label is blanked before the save, so its new text shows that the
                // save checked the licence again; the typed key leaves it as a trial. The
                // initial-help flag survives the save.
                Gui.Get<Label>(widget, "lblLicense").Text = "";
                Gui.Click(widget, "btnSaveSettings_Click");
                UserSettings saved = Load<UserSettings>(SettingsType.User);
                Assert.Equal("PRO-1234-5678", saved.LicenseKey);
                Assert.False(saved.AllowAutoUpdateCheck);
                Assert.True(saved.HasSeenInitialHelp);
                Assert.Equal("License: Trial", Gui.Get<Label>(widget, "lblLicense").Text);
            }
            finally
            {
                Gui.Close(form);
            }
        }

        [Fact]
        public void HelpButtonAndEveryWidgetsHelpTextAndLink()
        {
            PhotoStackerForm form = Gui.Open();
            try
            {
                // Every widget's header carries tooltip help other than the "No help available"
                // text, and each header's click handler runs.
                foreach (string name in new[] { "pictureSourceWidget1", "arrangementWidget1", "backgroundWidget1", "noZoneWidget1", "timerWidget1", "userSettingsWidget1" })
                {
                    Control widget = Widget(form, name);
                    Label header = Gui.Get<Label>(widget, "headerLabel");
                    string help = Gui.Get<ToolTip>(widget, "helpToolTip").GetToolTip(header);
                    Assert.False(string.IsNullOrEmpty(help) || help == "No help available", name);
                    Gui.Click(widget, "headerLabel_Click");
                }
                // Without a browser the button says so in a message box.
                Gui.OnNextDialog(dialog => dialog.Close());
                Gui.Click(form, "btnHelp_Click");
                Gui.Pump(200);
            }
            finally
            {
                Gui.Close(form);
            }
        }

        [Fact]
        public void RefreshIntervalFollowsThePictureCount()
        {
            PhotoStackerForm form = Gui.Open();
            try
            {
                // Pairs of picture count and expected refreshLimit: 10 gives 1, 45 gives 2, 100
                // gives 5 and 200 gives 10.
                foreach (int[] pair in new[] { new[] { 10, 1 }, new[] { 45, 2 }, new[] { 100, 5 }, new[] { 200, 10 } })
                {
                    Gui.Call(form, "CalculateRefreshInterval", pair[0]);
                    Assert.Equal(pair[1], Gui.Get<int>(form, "refreshLimit"));
                }
            }
            finally
            {
                Gui.Close(form);
            }
        }
    }
}
