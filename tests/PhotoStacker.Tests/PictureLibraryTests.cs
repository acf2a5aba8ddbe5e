/*
 * Tests run the PhotoStacker library against shared state held through PhotoStackerController:
 * saved settings in the user folder, the cache folders and the image manager. Library.Clean resets
 * that state, and the settings tests call it first so each starts without saved values.
 * SettingsTests save and load TimerSettings and ArrangementSettings, check the fallback when a
 * settings file is not valid XML, and check the licence key path. ArrangementTests build
 * ArrangementSettings, reach ArrangementCreator.GetArrangement by reflection, and check counts,
 * positions, rotation and blocked zones against a 1280 by 1024 primary screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Garbera.Licensing;
using Xunit;

namespace PhotoStacker.Tests
{
    /// <summary>
    /// Helpers shared by the tests; every member goes through the static PhotoStackerController, so
    /// they all act on the one process-wide state.
    /// </summary>
    static class Library
    {
        public static Constants C
        {
            // Fetched anew on each access and never held here; the licence test reads LicenseKey
            // through it right after SaveSettings.
            get { return PhotoStackerController.GetConstants(); }
        }

        /// <summary>
        /// Empties the caches, the exclusion lists and the saved settings.
        /// </summary>
        public static void Clean()
        {
            // Reading Root builds the sample data and sets the PHOTOSTACKER_* environment
            // variables on first use, so they exist before any source or cache is touched; the
            // value is not used further.
            string root = StandInData.Root;
            // The manager can be null before anything has created it; when present, caching is
            // stopped before its folders are deleted.
            if (PhotoStackerController.GetImageManager() != null)
            {
                PhotoStackerController.GetImageManager().StopCaching();
            }
            // Each per-source cache folder is removed with its contents and recreated empty, so
            // later code can write into it at once.
            foreach (string folder in new[] { C.FlickrCachePath, C.PicasaCachePath, C.iTunesCachePath, C.LocalCachePath })
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
            }
            // Only files directly in CachePath are deleted; its subfolders are left alone.
            foreach (string file in Directory.GetFiles(C.CachePath)) File.Delete(file);
            // Removing every *Settings.xml means the next LoadSettings finds no saved values from
            // an earlier test.
            foreach (string file in Directory.GetFiles(C.UserFolder, "*Settings.xml")) File.Delete(file);
        }

        public static PictureSourceSettings Local(string folder, bool subfolders)
        {
            PictureSourceSettings settings = new PictureSourceSettings(SourceType.Local);
            settings.LocalSourceSettings.SourcePath = folder;
            settings.LocalSourceSettings.IncludeSubfolders = subfolders;
            return settings;
        }

        /// <summary>
        /// Makes count solid JPEGs named picture0.jpg upward in a new folder; widths step by 10
        /// from 200 and the red channel by 40 mod 256, so for i = 7 the picture is 270 by 150 with
        /// red 24, and no two files match.
        /// </summary>
        public static string PictureFolder(int count)
        {
            string folder = TestSupport.NewFolder("pictures");
            for (int i = 0; i < count; i++)
            {
                TestSupport.MakePicture(Path.Combine(folder, "picture" + i + ".jpg"), 200 + 10 * i, 150, Color.FromArgb(40 * i % 256, 100, 200));
            }
            return folder;
        }

        public static int CachedCount()
        {
            return PhotoStackerController.GetImageManager().GetAvailableCachedCount();
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void SettingsSaveLoadAndFallBackToDefaults()
        {
            Library.Clean();
            TimerSettings timer = new TimerSettings();
            timer.Hours = 2;
            timer.Minutes = 15;
            timer.SettingsUse = TimerSettings.SettingsUseType.Random;
            PhotoStackerController.SaveSettings(timer);
            ArrangementSettings arrangement = new ArrangementSettings();
            arrangement.NoZoneSettings.BlockLeft = true;
            arrangement.LayoutStyle = LayoutStyle.Tiled;
            PhotoStackerController.SaveSettings(arrangement);

            // Loading both types back checks that saving the arrangement did not disturb the timer
            // values saved before it.
            TimerSettings loaded = (TimerSettings)PhotoStackerController.LoadSettings(SettingsType.Timer);
            Assert.Equal(2, loaded.Hours);
            Assert.Equal(15, loaded.Minutes);
            Assert.Equal(TimerSettings.SettingsUseType.Random, loaded.SettingsUse);
            ArrangementSettings loadedArrangement = (ArrangementSettings)PhotoStackerController.LoadSettings(SettingsType.Arrangement);
            Assert.True(loadedArrangement.NoZoneSettings.BlockLeft);
            Assert.Equal(LayoutStyle.Tiled, loadedArrangement.LayoutStyle);

            // Text that is not XML in TimerSettings.xml makes LoadSettings fall back to defaults,
            // where Minutes is expected to be 30.
            File.WriteAllText(Path.Combine(Library.C.UserFolder, "TimerSettings.xml"), "<not settings");
            Assert.Equal(30, ((TimerSettings)PhotoStackerController.LoadSettings(SettingsType.Timer)).Minutes);
            // NoZone was never saved on its own in this test, so BlockMiddle comes back false.
            Assert.False(((NoZoneSettings)PhotoStackerController.LoadSettings(SettingsType.NoZone)).BlockMiddle);
        }

        [Fact]
        public void LicenceStandInRefusesEveryKey()
        {
            Library.Clean();
            UserSettings user = new UserSettings();
            user.LicenseKey = "ABCD-EFGH-IJKL";
            PhotoStackerController.SaveSettings(user);
            // The saved key shows up through Constants at once, yet GetLicenseType still reports
            // Trial.
            Assert.Equal("ABCD-EFGH-IJKL", Library.C.LicenseKey);
            Assert.Equal(LicenseType.Trial, PhotoStackerController.GetLicenseType());
        }
    }

    public class ArrangementTests
    {
        /// <summary>
        /// Sets only the three values the tests vary; the tiled case passes count 0 and still gets
        /// 42 tiles, so the grid follows PictureSize.
        /// </summary>
        private static ArrangementSettings Settings(LayoutStyle style, int size, int count)
        {
            ArrangementSettings settings = new ArrangementSettings();
            settings.LayoutStyle = style;
            settings.PictureSize = size;
            settings.PictureCount = count;
            return settings;
        }

        [Fact]
        public void TiledGridCoversTheScreenFromTheTopLeft()
        {
            Size screen = Screen.PrimaryScreen.Bounds.Size;
            // Every expected number below holds only for a 1280 by 1024 primary screen; on any
            // other display this assertion fails first.
            Assert.Equal(new Size(1280, 1024), screen);
            List<ArrangementInfo> tiles = ArrangerFor(Settings(LayoutStyle.Tiled, 200, 0));
            // 7 columns by 6 rows; the last ones run past the edge.
            Assert.Equal(42, tiles.Count);
            Assert.Equal(new Point(0, 0), tiles[0].Location);
            Assert.Equal(new Point(1200, 1000), tiles[41].Location);
            Assert.All(tiles, t => Assert.Equal(0, t.Rotation));
            Assert.All(tiles, t => Assert.Equal(new Size(200, 200), t.Size));
            // These static helpers give 32 for size 200 and 256 for count 20, which differs from
            // the 42 tiles the arranger itself places.
            Assert.Equal(32, ArrangementSettings.GetTiledPictureCountFromSize(200));
            Assert.Equal(256, ArrangementSettings.GetTiledPictureSizeFromCount(20));
        }

        [Fact]
        public void ScatteredKeepsCountRotationAndProportions()
        {
            ArrangementSettings settings = Settings(LayoutStyle.Scattered, 150, 30);
            settings.RotationRange = 10;
            List<ArrangementInfo> pictures = ArrangerFor(settings);
            Assert.Equal(30, pictures.Count);
            // Rotation stays within plus or minus RotationRange, and every picture lies wholly
            // inside the screen.
            Assert.All(pictures, p => Assert.InRange(p.Rotation, -10, 10));
            Assert.All(pictures, p => Assert.True(p.IgnoreThisSize));
            Assert.All(pictures, p => Assert.True(new Rectangle(0, 0, 1280, 1024).Contains(new Rectangle(p.Location, p.Size))));
            // ForceSquarePictures turns IgnoreThisSize off for every picture.
            settings.ForceSquarePictures = true;
            Assert.All(ArrangerFor(settings), p => Assert.False(p.IgnoreThisSize));
        }

        [Fact]
        public void NoPictureLandsInABlockedZone()
        {
            // NoZoneSize is the width of each blocked strip; the left zone is that wide at full
            // height, and the middle zone is the screen inset by it on all four sides, so for zone
            // z it spans x from z to 1280 - z.
            int zone = Library.C.NoZoneSize;
            foreach (LayoutStyle style in new[] { LayoutStyle.Tiled, LayoutStyle.Scattered })
            {
                ArrangementSettings settings = Settings(style, 100, 40);
                settings.NoZoneSettings.BlockLeft = true;
                settings.NoZoneSettings.BlockMiddle = true;
                List<ArrangementInfo> pictures = ArrangerFor(settings);
                Assert.NotEmpty(pictures);
                foreach (ArrangementInfo p in pictures)
                {
                    Rectangle r = new Rectangle(p.Location, p.Size);
                    Assert.False(r.IntersectsWith(new Rectangle(0, 0, zone, 1024)), style + " " + r);
                    Assert.False(r.IntersectsWith(new Rectangle(zone, zone, 1280 - 2 * zone, 1024 - 2 * zone)), style + " " + r);
                }
            }
            ArrangementSettings everything = Settings(LayoutStyle.Scattered, 100, 10);
            // With all five zones blocked no space is left, and GetArrangement returns an empty
            // list instead of failing.
            everything.NoZoneSettings.BlockTop = everything.NoZoneSettings.BlockBottom = everything.NoZoneSettings.BlockLeft
                = everything.NoZoneSettings.BlockRight = everything.NoZoneSettings.BlockMiddle = true;
            Assert.Empty(ArrangerFor(everything));
        }

        /// <summary>
        /// The arrangement that BackgroundGenerator asks ArrangementCreator for.
        /// </summary>
        private static List<ArrangementInfo> ArrangerFor(ArrangementSettings settings)
        {
            // The type is looked up by full name and GetArrangement invoked as a static method
            // with a null target; if either is renamed, GetType or GetMethod returns null and the
            // call throws NullReferenceException.
            return (List<ArrangementInfo>)typeof(ArrangementInfo).Assembly
                .GetType("Dordebex.PhotoStacker.PhotoStackerLib.Arrangement.ArrangementCreator")
                .GetMethod("GetArrangement").Invoke(null, new object[] { settings });
        }
    }
}
