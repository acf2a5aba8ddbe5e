/*
 * Reaches PhotoStackerChanger's TimerManager by reflection and checks that its timer interval
 * comes from the saved TimerSettings. It also checks that ChangeWallpaperNow, while licences come
 * out as Trial, replaces no image manager, leaves the generator stopped and writes no desktop.bmp.
 */
using System;
using System.IO;
using System.Reflection;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Xunit;

namespace PhotoStacker.Tests
{
    public class ChangerTests
    {
        [Fact]
        public void TimerTakesItsIntervalFromTheSavedSettingsAndATrialTickEndsAtTheGate()
        {
            Library.Clean();
            TimerSettings saved = new TimerSettings();
            saved.Hours = 1;
            saved.Minutes = 5;
            PhotoStackerController.SaveSettings(saved);

            Type managerType = Type.GetType("PhotoStackerChanger.TimerManager, PhotoStackerChanger");
            object manager = managerType.GetMethod("GetInstance").Invoke(null, null);
            System.Timers.Timer timer = (System.Timers.Timer)managerType
                .GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            // 1 hour 5 minutes is 65 × 60 × 1000 = 3,900,000 ms.
            Assert.Equal(65 * 60 * 1000, timer.Interval);

            PhotoStackerController.SetImageManager(Library.Local(Library.PictureFolder(1), false));
            ImageManager before = PhotoStackerController.GetImageManager();
            // The bitmap is deleted first, so its absence afterwards shows that nothing was saved.
            File.Delete(Library.C.UserFolder + "desktop.bmp");
            managerType.GetMethod("ChangeWallpaperNow").Invoke(manager, null);
            Assert.Same(before, PhotoStackerController.GetImageManager());
            Assert.False(PhotoStackerController.GetBackgroundGenerator().IsRunning);
            Assert.False(File.Exists(Library.C.UserFolder + "desktop.bmp"));
        }
    }
}
