/*
 * Drives the shared BackgroundGenerator through whole runs and checks the progress events, the
 * saved desktop.bmp and desktop.jpg, the wallpaper that was set, the three background types,
 * stopping early, and how RenderedImageCacher finds pictures by point. Each test goes through
 * Generate, which attaches handlers, starts the run and blocks until WorkCompleted, so the
 * assertions see finished output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Xunit;

namespace PhotoStacker.Tests
{
    public class GenerationTests
    {
        /// <summary>
        /// Progress collects every event in order; Completed is set by WorkCompleted and waited on
        /// by Generate.
        /// </summary>
        private class Run
        {
            public List<GenerateProgressChangedEventArgs> Progress = new List<GenerateProgressChangedEventArgs>();
            public ManualResetEvent Completed = new ManualResetEvent(false);
        }

        /// <summary>
        /// One GENERATE as the main window runs it: the image manager first, then the shared
        /// generator initialized and started.
        /// </summary>
        private static Run Generate(BackgroundSettings background, ArrangementSettings arrangement, string folder,
                                    List<ArrangementInfo> locations, bool stopAtFirstPicture)
        {
            PhotoStackerController.SetImageManager(Library.Local(folder, false));
            BackgroundGenerator generator = PhotoStackerController.GetBackgroundGenerator();
            Run run = new Run();
            GenerateProgressChangedEvent progress = (s, e) =>
            {
                run.Progress.Add(e);
                // Stopping inside the first progress event is how StopEndsARunEarlyWithoutSaving
                // interrupts a run after one picture.
                if (stopAtFirstPicture) generator.Stop();
            };
            Garbera.Util.Threading.WorkCompleteEvent completed = (s, e) => run.Completed.Set();
            generator.GenerateProgressChanged += progress;
            generator.WorkCompleted += completed;
            try
            {
                // Initialize gets its own Local manager for the same folder, separate from the one
                // set on the controller above.
                generator.Initialize(background, arrangement, Library.Local(folder, false), locations, false);
                generator.Start();
                // WorkCompleted alone is not taken as the end: IsRunning is also polled for up to
                // 5 s after it.
                Assert.True(run.Completed.WaitOne(60000));
                TestSupport.WaitUntil(() => !generator.IsRunning, 5);
            }
            finally
            {
                // The generator is shared across runs, so the handlers are removed even after a
                // failed wait; otherwise they would pile up and keep filling old Run objects.
                generator.GenerateProgressChanged -= progress;
                generator.WorkCompleted -= completed;
            }
            return run;
        }

        private static string Desktop
        {
            get { return Library.C.UserFolder + "desktop.bmp"; }
        }

        [Fact]
        public void GenerationDrawsSavesAndSetsTheWallpaper()
        {
            Library.Clean();
            File.Delete(StandInData.WallpaperFile);
            ArrangementSettings arrangement = new ArrangementSettings();
            arrangement.PictureCount = 5;
            arrangement.PictureSize = 150;
            Run run = Generate(new BackgroundSettings(), arrangement, Library.PictureFolder(6), null, false);

            // Five pictures give five "Drawing image n of 5" events plus one final event carrying
            // the finished 1280×1024 image, 6 in all.
            Assert.Equal(6, run.Progress.Count);
            Assert.Equal("Drawing image 1 of 5", run.Progress[0].Message);
            Assert.True(run.Progress[5].IsComplete);
            Assert.Equal(new Size(1280, 1024), run.Progress[5].Image.Size);
            Assert.True(File.Exists(Desktop));
            Assert.True(File.Exists(Library.C.UserFolder + "desktop.jpg"));
            // The wallpaper file records the path of the bitmap that was set.
            Assert.Equal(Desktop, File.ReadAllText(StandInData.WallpaperFile).Trim());
        }

        [Fact]
        public void BackgroundsColourTileAndPicture()
        {
            Library.Clean();
            string empty = Library.PictureFolder(0);
            ArrangementSettings none = new ArrangementSettings();
            BackgroundSettings colour = new BackgroundSettings();
            colour.setBackgroundColor(Color.FromArgb(10, 200, 30));
            Generate(colour, none, empty, null, false);
            // (640, 512) is the centre of the 1280×1024 desktop, and with no pictures it shows the
            // plain colour.
            using (Bitmap b = new Bitmap(Desktop)) Assert.Equal(Color.FromArgb(10, 200, 30).ToArgb(), b.GetPixel(640, 512).ToArgb());

            BackgroundSettings tile = new BackgroundSettings();
            tile.BackgroundType = BackgroundType.Tile;
            tile.BackgroundTile = TestSupport.MakePicture(Path.Combine(TestSupport.NewFolder("tile"), "tile.jpg"), 64, 64, Color.White);
            Generate(tile, none, empty, null, false);
            // 1280 and 1024 are multiples of 64, so the bottom-right pixel (1279, 1023) lies in
            // the last of 20 × 16 white tiles.
            using (Bitmap b = new Bitmap(Desktop)) Assert.True(b.GetPixel(1279, 1023).R > 240);

            BackgroundSettings picture = new BackgroundSettings();
            picture.BackgroundType = BackgroundType.Picture;
            picture.PictureOpacity = 1f;
            picture.BackgroundPicture = TestSupport.MakePicture(Path.Combine(TestSupport.NewFolder("bg"), "bg.jpg"), 400, 300, Color.Black);
            Generate(picture, none, empty, null, false);
            // A black 400×300 picture at full opacity darkens the centre, so red stays under 20.
            using (Bitmap b = new Bitmap(Desktop)) Assert.True(b.GetPixel(640, 512).R < 20);
        }

        [Fact]
        public void StopEndsARunEarlyWithoutSaving()
        {
            Library.Clean();
            File.Delete(Desktop);
            List<ArrangementInfo> slots = new List<ArrangementInfo>();
            // Ten overlapping 100×100 slots at 50 px steps, so a run that got through would send
            // far more events than the 1 or 2 allowed below.
            for (int i = 0; i < 10; i++) slots.Add(new ArrangementInfo(i * 50, i * 50, 100, 100));
            Run run = Generate(new BackgroundSettings(), new ArrangementSettings(), Library.PictureFolder(10), slots, true);
            // Stop is asked in the first event, so one more may arrive before the run ends.
            // Neither event is complete, and no desktop is saved.
            Assert.InRange(run.Progress.Count, 1, 2);
            Assert.DoesNotContain(run.Progress, p => p.IsComplete);
            Assert.False(File.Exists(Desktop));
        }

        [Fact]
        public void RenderedPicturesAreFoundTopmostFirstAndDescribed()
        {
            Library.Clean();
            string folder = Library.PictureFolder(2);
            List<ArrangementInfo> slots = new List<ArrangementInfo>
            {
                new ArrangementInfo(100, 100, 200, 200),
                new ArrangementInfo(200, 200, 200, 200)
            };
            ArrangementSettings arrangement = new ArrangementSettings();
            arrangement.ForceSquarePictures = true;
            Generate(new BackgroundSettings(), arrangement, folder, slots, false);

            RenderedImageCacher cacher = PhotoStackerController.GetBackgroundGenerator().GetRenderedImageCacher();
            // (250, 250) lies in both slots, 100–300 and 200–400, and the topmost slot 1 wins.
            // (150, 150) lies only in slot 0, and (1000, 900) lies in none, giving -1.
            Assert.Equal(1, cacher.GetImageIndex(new Point(250, 250)));
            Assert.Equal(0, cacher.GetImageIndex(new Point(150, 150)));
            Assert.Equal(-1, cacher.GetImageIndex(new Point(1000, 900)));
            Assert.False(cacher.PointIsValidPhoto(new Point(50, 50)));
            Assert.StartsWith("picture", cacher.GetImageInformation(1));
            Assert.Equal("Open this picture", cacher.GetLinkText());
            // GetImage returns the picture at 150 px high, not at its 200 px slot size.
            using (Image full = cacher.GetImage(0)) Assert.Equal(150, full.Height);
        }
    }
}
