/*
 * Makes unique scratch folders and solid-colour JPEGs under the temp folder, and polls a condition
 * while pumping Windows messages. The assembly attribute runs tests one at a time, since they
 * share settings files, caches, environment variables and the registry.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotoStacker.Tests
{
    /// <summary>
    /// Scratch folders and pictures that the tests make for themselves.
    /// </summary>
    static class TestSupport
    {
        public static string NewFolder(string name)
        {
            // The GUID in N format gives a fresh 32-digit name on each call; the folders are not
            // deleted afterwards.
            string folder = Path.Combine(Path.Combine(Path.GetTempPath(), "photostacker-tests"), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string MakePicture(string filename, int width, int height, Color color)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(filename, ImageFormat.Jpeg);
            }
            return filename;
        }

        /// <summary>
        /// Polls every 20 ms, running DoEvents so messages posted to this thread are handled;
        /// condition is called repeatedly, including once after the deadline, before the assertion
        /// fails with "timed out".
        /// </summary>
        public static void WaitUntil(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition(), "timed out");
        }
    }
}
