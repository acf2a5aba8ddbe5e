/*
 * Builds, once per process, a tree of sample data under a new temporary folder and points the
 * library at it through four process environment variables. The tree holds solid pictures, one
 * .jpg file that is not an image, copies of two pictures under a groups folder, and album folders
 * with text .mp3 files, two with cover art and one without. Root does all of this lazily, so
 * reading Root or WallpaperFile first also sets the variables. InstallITunes adds or removes a
 * registry key under the current user.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.Win32;

namespace PhotoStacker.Tests
{
    /// <summary>
    /// Local data for the stand-ins, made once per test run, and the settings that point the
    /// stand-ins at it.
    /// </summary>
    static class StandInData
    {
        /// <summary>
        /// Null until Root first runs; afterwards every read returns the same folder, so the data
        /// is made only once.
        /// </summary>
        private static string m_Root;

        public static string Root
        {
            get
            {
                if (m_Root == null)
                {
                    m_Root = TestSupport.NewFolder("standins");
                    string flickr = Path.Combine(m_Root, "flickr");
                    // Pictures come in landscape, portrait and square sizes, one of them in a
                    // nested Holidays folder.
                    TestSupport.MakePicture(Path.Combine(flickr, "people", "alice", "sunset_beach.jpg"), 320, 240, Color.Orange);
                    TestSupport.MakePicture(Path.Combine(flickr, "people", "alice", "city_night.jpg"), 240, 320, Color.Navy);
                    TestSupport.MakePicture(Path.Combine(flickr, "people", "alice", "Holidays", "beach_party.jpg"), 300, 300, Color.Yellow);
                    TestSupport.MakePicture(Path.Combine(flickr, "people", "carol", "forest_walk.jpg"), 300, 200, Color.Green);
                    // Plain text under a .jpg name, so the tree holds a picture file that cannot
                    // be decoded.
                    File.WriteAllText(Path.Combine(flickr, "people", "carol", "broken_photo.jpg"), "not a picture");
                    // CreateDirectory returns the DirectoryInfo whose FullName is the copy target;
                    // the next line relies on the Beaches folder made here, and both copies repeat
                    // pictures found under people.
                    File.Copy(Path.Combine(flickr, "people", "alice", "sunset_beach.jpg"), Path.Combine(Directory.CreateDirectory(Path.Combine(flickr, "groups", "Beaches")).FullName, "sunset_beach.jpg"));
                    File.Copy(Path.Combine(flickr, "people", "carol", "forest_walk.jpg"), Path.Combine(flickr, "groups", "Beaches", "forest_walk.jpg"));

                    string picasa = Path.Combine(m_Root, "picasa", "users");
                    TestSupport.MakePicture(Path.Combine(picasa, "bob", "Trip", "mountain_lake.jpg"), 320, 200, Color.SkyBlue);
                    TestSupport.MakePicture(Path.Combine(picasa, "bob", "Trip", "old_forest.jpg"), 200, 320, Color.DarkGreen);
                    TestSupport.MakePicture(Path.Combine(picasa, "dave", "Home", "lake_house.jpg"), 300, 300, Color.Brown);

                    string itunes = Path.Combine(m_Root, "itunes");
                    TestSupport.MakePicture(Path.Combine(itunes, "Artist A", "Album One", "cover.jpg"), 300, 300, Color.Red);
                    File.WriteAllText(Path.Combine(itunes, "Artist A", "Album One", "01 First Song.mp3"), "track");
                    TestSupport.MakePicture(Path.Combine(itunes, "Artist B", "Album Two", "folder.jpg"), 300, 300, Color.Blue);
                    File.WriteAllText(Path.Combine(itunes, "Artist B", "Album Two", "01 Intro.mp3"), "track");
                    File.WriteAllText(Path.Combine(itunes, "Artist B", "Album Two", "02 Outro.mp3"), "track");
                    // An album with a track and no picture file.
                    Directory.CreateDirectory(Path.Combine(itunes, "Artist C", "No Art"));
                    File.WriteAllText(Path.Combine(itunes, "Artist C", "No Art", "01 Plain.mp3"), "track");

                    // The variables are set for this process only, and only after every file
                    // exists.
                    Environment.SetEnvironmentVariable("PHOTOSTACKER_FLICKR_DATA", flickr);
                    Environment.SetEnvironmentVariable("PHOTOSTACKER_PICASA_DATA", Path.Combine(m_Root, "picasa"));
                    Environment.SetEnvironmentVariable("PHOTOSTACKER_ITUNES_LIBRARY", itunes);
                    Environment.SetEnvironmentVariable("PHOTOSTACKER_WALLPAPER_FILE", Path.Combine(m_Root, "wallpaper.txt"));
                }
                return m_Root;
            }
        }

        /// <summary>
        /// Goes through Root so the environment variables are set; the path matches
        /// PHOTOSTACKER_WALLPAPER_FILE, but no file is created here.
        /// </summary>
        public static string WallpaperFile
        {
            get { return Path.Combine(Root, "wallpaper.txt"); }
        }

        /// <summary>
        /// What the iTunes stand-in's install step does: the key that iTunes' installer makes.
        /// </summary>
        public static void InstallITunes(bool installed)
        {
            // CreateSubKey opens the key when it already exists and Close releases the handle;
            // with false, DeleteSubKeyTree does not throw when the key is absent, so either call
            // can be repeated.
            if (installed)
            {
                Registry.CurrentUser.CreateSubKey("Software\\Apple Computer, Inc.\\iTunes").Close();
            }
            else
            {
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Apple Computer, Inc.\\iTunes", false);
            }
        }
    }
}
