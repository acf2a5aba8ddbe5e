// Stand-in for iTunesLib, iTunes' COM library (iTunes is a host program that can't be had).
// Only the members that PhotoStacker calls. The library is a local folder, named by the
// environment variable PHOTOSTACKER_ITUNES_LIBRARY (default ~/PhotoStackerStubData/itunes):
// <artist>/<album>/ holds the album's track files and its cover picture.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace iTunesLib
{
    /// <summary>
    /// Where iTunesAppClass in iTunes' COM library connects to the running program, here one object
    /// stands for the application, its browser window, the library playlist and the track list,
    /// filled once from folders in its constructor. Setting Minimized only stores a flag and
    /// minimizes no window.
    /// </summary>
    public interface iTunesApp
    {
        IITBrowserWindow BrowserWindow { get; }
        IITLibraryPlaylist LibraryPlaylist { get; }
    }

    public interface IITBrowserWindow
    {
        bool Minimized { get; set; }
    }

    public interface IITLibraryPlaylist
    {
        IITTrackCollection Tracks { get; }
    }

    public interface IITTrackCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IITTrack
    {
        string Album { get; }
        string Artist { get; }
        string Name { get; }
        IITArtworkCollection Artwork { get; }
    }

    public interface IITArtworkCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IITArtwork
    {
        void SaveArtworkToFile(string filePath);
    }

    public class iTunesAppClass : iTunesApp, IITBrowserWindow, IITLibraryPlaylist, IITTrackCollection
    {
        private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };
        private readonly List<IITTrack> m_Tracks = new List<IITTrack>();

        /// <summary>
        /// Reads the library folder: every file that is not a picture is a track of its album.
        /// </summary>
        public iTunesAppClass()
        {
            string library = LibraryFolder;
            if (!Directory.Exists(library))
            {
                return;
            }
            foreach (string artist in Directory.GetDirectories(library).OrderBy(f => f))
            {
                foreach (string album in Directory.GetDirectories(artist).OrderBy(f => f))
                {
                    string[] files = Directory.GetFiles(album).OrderBy(f => f).ToArray();
                    // Every track of an album shares this one cover list, while in iTunes each
                    // track carries its own artwork.
                    List<IITArtwork> covers = files.Where(IsPicture).Select(f => (IITArtwork)new Artwork(f)).ToList();
                    foreach (string track in files.Where(f => !IsPicture(f)))
                    {
                        m_Tracks.Add(new Track(Path.GetFileName(album), Path.GetFileName(artist),
                            Path.GetFileNameWithoutExtension(track), new ArtworkCollection(covers)));
                    }
                }
            }
        }

        public static string LibraryFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PHOTOSTACKER_ITUNES_LIBRARY");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PhotoStackerStubData"), "itunes");
                }
                return folder;
            }
        }

        public IITBrowserWindow BrowserWindow { get { return this; } }
        public bool Minimized { get; set; }
        public IITLibraryPlaylist LibraryPlaylist { get { return this; } }
        public IITTrackCollection Tracks { get { return this; } }
        public int Count { get { return m_Tracks.Count; } }

        public IEnumerator GetEnumerator()
        {
            return m_Tracks.GetEnumerator();
        }

        private static bool IsPicture(string filename)
        {
            return PictureExtensions.Contains(Path.GetExtension(filename).ToLowerInvariant());
        }

        private class Track : IITTrack
        {
            public Track(string album, string artist, string name, IITArtworkCollection artwork)
            {
                Album = album;
                Artist = artist;
                Name = name;
                Artwork = artwork;
            }

            public string Album { get; private set; }
            public string Artist { get; private set; }
            public string Name { get; private set; }
            public IITArtworkCollection Artwork { get; private set; }
        }

        private class ArtworkCollection : IITArtworkCollection
        {
            private readonly List<IITArtwork> m_Artwork;

            public ArtworkCollection(List<IITArtwork> artwork)
            {
                m_Artwork = artwork;
            }

            public int Count { get { return m_Artwork.Count; } }

            public IEnumerator GetEnumerator()
            {
                return m_Artwork.GetEnumerator();
            }
        }

        private class Artwork : IITArtwork
        {
            private readonly string m_Filename;

            public Artwork(string filename)
            {
                m_Filename = filename;
            }

            public void SaveArtworkToFile(string filePath)
            {
                File.Copy(m_Filename, filePath, true);
            }
        }
    }
}
