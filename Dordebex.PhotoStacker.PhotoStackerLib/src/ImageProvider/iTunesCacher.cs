using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using log4net;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Dordebex.Util.Imaging;
using Garbera.Util.Files;
using iTunesLib;
using System.Drawing.Imaging;
using System.Drawing;

namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    /// <summary>
    /// A cacher used for iTunes album art.  Note that this cacher excludes
    /// all art that is listed in the excluded art list.
    /// </summary>
    class iTunesCacher : Cacher
    {
        /// <summary>Logger instance.</summary>
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private List<double> retTimes = new List<double>();
        /// <summary>List of available filenames.</summary>
        private List<string> m_Filenames;
        /// <summary>Thumb size</summary>
        private int thumbSize = PhotoStackerController.GetConstants().ExcludedPictureThumbSize.Width;
        /// <summary>Local path to album art thumbnails.</summary>
        private string thumbPath = "thumbs";
        /// <summary>Local path to full-size album art.</summary>
        private string fullSizePath = "full";
        /// <summary>Local path to album metadata.</summary>
        private string metaPath = "meta";
        /// <summary>Whether or not to allow iTunes updates.</summary>
        private bool m_AllowiTunesUpdate;

        /// <summary>
        /// Initializes the iTunes cacher.
        /// </summary>
        /// <param name="settings">Picture source settings</param>
        /// <param name="cacheLocation">Cache location</param>
        /// <param name="maxSize">Maximum cached image size</param>
        /// <param name="beginImmediateCaching">Whether or not to begin immediate caching</param>
        public override void Initialize(PictureSourceSettings settings,
            string cacheLocation, int maxSize, bool beginImmediateCaching)
        {
            // The base call runs before the source-type check, so a mismatched settings object
            // still reaches the base before the exception is thrown.
            base.Initialize(settings, cacheLocation, maxSize, beginImmediateCaching);
            if (settings.SourceType != SourceType.iTunes
                || settings.iTunesSourceSettings == null)
            {
                throw new InvalidOperationException("iTunes cacher must be "
                    + "initialized with iTunes SourceType and iTunesSourceSettings");
            }

            // If no iTunes, just abort
            if (!PhotoStackerController.iTunesIsInstalled())
            {
                // Returning here leaves IsInitialized unset and the subfolder paths uncombined, so
                // every later call that validates initialization will fail for this instance.
                return;
            }

            // Make sure that the cache exists
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }
            // The thumbnails directory
            thumbPath = Path.Combine(cachePath, thumbPath);
            // Full-size art
            fullSizePath = Path.Combine(cachePath, fullSizePath);
            // Metadata
            metaPath = Path.Combine(cachePath, metaPath);

            // Create the directories if they don't already exist
            if (!Directory.Exists(thumbPath))
            {
                Directory.CreateDirectory(thumbPath);
            }
            if (!Directory.Exists(fullSizePath))
            {
                Directory.CreateDirectory(fullSizePath);
            }
            if (!Directory.Exists(metaPath))
            {
                Directory.CreateDirectory(metaPath);
            }

            // This flag lets DoWork launch iTunes through COM even when it is not already running;
            // without it, caching is skipped unless iTunes is open.
            m_AllowiTunesUpdate = beginImmediateCaching;
            IsInitialized = true;
            // Reset must follow IsInitialized, because it calls ValidateInitialized and then fills
            // the filename list from the cache folder.
            Reset();
        }

        /// <summary>
        /// Return the next image file
        /// </summary>
        /// <param name="arrangementInfo">The arrangement for the next image</param>
        /// <returns>The next image file</returns>
        public override RenderedImageInfo GetNextImage(ArrangementInfo arrangementInfo)
        {
            ValidateInitialized();
            // Each pick removes the name from the list, so a cycle shows every cached album once
            // before Reset refills it; an empty list throws.
            string filename = GetNextFilename();
            Bitmap originalImage = null;

            try
            {
                // Image.FromFile keeps the file open until disposal, so the source bitmap is
                // disposed once the decorated copy exists.
                originalImage = (Bitmap)Image.FromFile(filename);
                Bitmap decoratedImage = ImageDecorator.GetDecoratedPicture(originalImage, pictureSourceSettings,
                    arrangementInfo);
                originalImage.Dispose();
                RenderedImageInfo retval = new RenderedImageInfo();
                retval.image = decoratedImage;
                retval.data = filename;
                return retval;
            }
            catch (Exception ex)
            {
                log.Error("Error getting image", ex);
                if (originalImage != null) originalImage.Dispose();
            }
            // A load or decoration failure yields null rather than an exception, and the filename
            // is already consumed from the list.
            return null;
        }

        /// <summary>
        /// Stops and joins this cacher.
        /// </summary>
        public override void StopAndJoin(bool doMaintenance)
        {
            ValidateInitialized();
            // No maintenance is done here; the doMaintenance flag is ignored for album art.
            base.StopAndJoin();
        }

        /// <summary>
        /// Perform the work in the thread.
        /// </summary>
        protected override void DoWork()
        {
            log.Debug("Beginning iTunes caching");
            // Don't bother if iTunes isn't running
            // Don't want to launch it here - that will take a while
            if (!iTunesIsRunning() && !m_AllowiTunesUpdate)
            {
                return;
            }

            log.Debug("Passed allow iTunes criteria - starting work");

            // Reset reloads the list from disk, so albums cached in earlier runs are seeded into
            // the duplicate check below.
            Reset();

            // Create a dictionary of existing album art
            log.Debug("Creating duplicate album art list");
            Dictionary<string, string> foundFilenameList =
                new Dictionary<string, string>(m_Filenames.Count);

            // Load everything into the duplicate checker
            foreach (string filename in m_Filenames)
            {
                // Keys are bare file names, matching the album-derived names built below, so an
                // album already on disk is not saved again.
                foundFilenameList.Add(Path.GetFileName(filename),
                    null);
            }

            iTunesApp app = null;
            IITLibraryPlaylist sourcePlaylist = null;
            IITTrackCollection trackCollection = null;
            IITTrack track = null;
            try
            {
                // Connect to iTunes
                app = new iTunesAppClass();
                // Creating the COM application object starts iTunes if needed; minimizing keeps
                // its window out of the way of the display.
                app.BrowserWindow.Minimized = true;
                // Get the library
                sourcePlaylist = app.LibraryPlaylist;
                trackCollection = sourcePlaylist.Tracks;
                log.Debug("track count: " + trackCollection.Count);

                // Only walk the tracks if there are any
                if (trackCollection.Count > 0)
                {
                    // Walk the tracks
                    IEnumerator trackEnumerator = trackCollection.GetEnumerator();
                    trackEnumerator.Reset();
                    while (trackEnumerator.MoveNext())
                    {
                        // Checked once per track so a stop request ends the walk quickly; COM
                        // objects obtained so far are still released below.
                        if (stopThread)
                        {
                            break;
                        }
                        track = (IITTrack)trackEnumerator.Current;

                        // Obtain the album name for this artwork
                        string filename = track.Album;
                        log.Debug("Trying album: " + filename);

                        // Need an album name
                        if (!string.IsNullOrEmpty(filename))
                        {
                            // Different albums that map to the same name after these replacements
                            // share one cache file, and only the first one with artwork is kept.
                            // For example, "A B" and "A_B" both become "A_B.jpg".
                            filename = filename.Replace(" ", "_");
                            filename = FileSystemFunctions
                                .ReplaceIllegalFilenameCharacters(filename, "-") + ".jpg";

                            // Keep going only if filename doesn't exist in the dictionary
                            if (!foundFilenameList.ContainsKey(filename))
                            {
                                // Get the artwork for this track
                                IITArtworkCollection artworkCollection = track.Artwork;

                                // The name is recorded only when artwork exists, so a later track
                                // of the same album can still supply art if this one has none.
                                if (artworkCollection.Count > 0)
                                {
                                    // Recorded before the save attempt, so an album whose save
                                    // fails is not retried during this run.
                                    foundFilenameList.Add(filename, null);

                                    // We'll save the first artwork as a JPEG into the right directories
                                    string fullFilename = Path.Combine(cachePath, filename);
                                    string thumbPathFilename = Path.Combine(thumbPath, filename);
                                    string fullSizePathFilename = Path.Combine(fullSizePath, filename);
                                    log.Debug("Saving: " + fullFilename);

                                    // Get the first artwork
                                    IEnumerator artworkEnumerator = artworkCollection.GetEnumerator();
                                    artworkEnumerator.Reset();
                                    artworkEnumerator.MoveNext();
                                    IITArtwork artwork = (IITArtwork)artworkEnumerator.Current;
                                    Bitmap img = null;
                                    Image fullImg = null;
                                    Image thumbImg = null;
                                    try
                                    {
                                        // Save and release the artwork COM object
                                        if (artwork != null)
                                        {
                                            // The lock serializes the writes to the three folders
                                            // with other code locking this instance.
                                            lock (this)
                                            {
                                                // Save the full-size file
                                                artwork.SaveArtworkToFile(fullSizePathFilename);

                                                // The saved original is reloaded from disk and
                                                // scaled twice: once to maxSize for display and once
                                                // to the excluded-picture thumb width.
                                                img = (Bitmap)Image.FromFile(fullSizePathFilename);

                                                // Scale the regular and thumb images
                                                fullImg = ImageTools.GetScaledImage(img, maxSize);
                                                thumbImg = ImageTools.GetScaledImage(img, thumbSize);
                                                img.Dispose();

                                                // Save the regular file
                                                fullImg.Save(fullFilename, ImageFormat.Jpeg);
                                                fullImg.Dispose();

                                                // Save the thumb
                                                thumbImg.Save(thumbPathFilename, ImageFormat.Jpeg);
                                                thumbImg.Dispose();

                                                // Save metadata
                                                string metaFile = Path.Combine(metaPath,
                                                    Path.GetFileNameWithoutExtension(filename) + ".xml");
                                                iTunesMetadata meta = new iTunesMetadata();
                                                meta.Album = track.Album;
                                                meta.Artist = track.Artist;
                                                meta.Track = track.Name;
                                                // The metadata file shares the image's base name
                                                // with an .xml extension, so the art and its
                                                // metadata can be paired by name.
                                                meta.Serialize(metaFile);
                                            }
                                        }
                                    }
                                    catch (System.Runtime.InteropServices.COMException ce)
                                    {
                                        log.Error("Problem saving artwork from iTunes", ce);
                                        log.Error("Error code: " + ce.ErrorCode);
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("Non-iTunes problem with artwork save", ex);
                                    }
                                    finally
                                    {
                                        // The bitmaps are released after a failed scale or save too.
                                        if (img != null) img.Dispose();
                                        if (fullImg != null) fullImg.Dispose();
                                        if (thumbImg != null) thumbImg.Dispose();
                                        try
                                        {
                                            // Releasing is attempted even after a failed save;
                                            // errors are swallowed so one bad artwork does not
                                            // stop the walk.
                                            ReleaseComObject(artwork);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                // Done with the artwork collection
                                ReleaseComObject(artworkCollection);
                            }
                        }
                        // Done with the track
                        ReleaseComObject(track);
                    }
                }

                // Release track collection object
                ReleaseComObject(sourcePlaylist);
                // After a COMException above, the catch below releases these.
                ReleaseComObject(trackCollection);
                // Release iTunes object
                ReleaseComObject(app);
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                log.Error("Fatal error with iTunes", ce);
                log.Error("Error code: " + ce.ErrorCode);
                ReleaseComObject(track);
                ReleaseComObject(sourcePlaylist);
                ReleaseComObject(trackCollection);
                ReleaseComObject(app);
            }
            log.Debug("Caching complete");
            // Raised even after a fatal COM error, so listeners always learn that the pass has
            // ended.
            RaiseWorkCompleted();
        }

        /// <summary>
        /// Reset the cacher
        /// </summary>
        public override void Reset()
        {
            log.Debug("Resetting cacher");
            ValidateInitialized();

            // An empty cache path leaves the previous list untouched rather than scanning the
            // working directory.
            if (string.IsNullOrEmpty(cachePath))
            {
                return;
            }

            m_Filenames = LoadAvailableFilenames();
        }

        /// <summary>
        /// Get an exact count of how many files are available for caching -
        /// not how many are cached!
        /// </summary>
        /// <returns>The available local file count for caching</returns>
        public override int GetAvailableFileCount()
        {
            ValidateInitialized();
            // Each call rescans the folder and reapplies exclusions, so the result reflects the
            // disk at this moment.
            return (LoadAvailableFilenames().Count);
        }

        /// <summary>
        /// Gets a count for number of files available (in this case,
        /// impossible to know for sure) for caching.
        /// </summary>
        /// <returns>
        /// The available cached file count for this cacher.
        /// This count does not guarantee that any count of album art
        /// will be cached, it is only used to notify the user of
        /// available album art.
        /// </returns>
        public override int GetAvailableCachedCount()
        {
            return GetAvailableFileCount();
        }

        /// <summary>
        /// Get the next path/filename of an image.
        /// </summary>
        /// <returns>The next path and filename</returns>
        private string GetNextFilename()
        {
            // Callers must Reset or wait for caching once the list is drained; an empty list
            // throws instead of returning null.
            if (m_Filenames.Count == 0)
            {
                throw new InvalidOperationException("There are no files in the list");
            }

            // Select randomly
            int selectedIndex = rand.Next(0, m_Filenames.Count);
            // Get name
            string filename = m_Filenames[selectedIndex];
            // Remove name
            m_Filenames.RemoveAt(selectedIndex);

            return (filename);
        }

        /// <summary>
        /// Load the list of filenames into memory 
        /// </summary>
        private List<string> LoadAvailableFilenames()
        {
            // Load the  files that exist
            List<string> possibleAlbums = LoadAvailableFilenames(cachePath, SearchOption.TopDirectoryOnly);

            // Load the exclusion list
            Dictionary<string, int> exclusions =
                PhotoStackerController.GetExcludedPictureList(
                PhotoStackerController.GetConstants().iTunesExcludedArtFilename);

            if (exclusions.Count == 0)
            {
                // With no exclusions, the scanned list is returned as is, skipping the copy.
                return (possibleAlbums);
            }

            List<string> finalAlbums = new List<string>();

            // Remove the  files that have been excluded
            foreach (string name in possibleAlbums)
            {
                // Exclusion keys are base names without extension, so "Album.jpg" is hidden by an
                // entry "Album".
                if (!exclusions.ContainsKey(Path.GetFileNameWithoutExtension(name)))
                {
                    finalAlbums.Add(name);
                }
            }

            return (finalAlbums);
        }

        /// <summary>
        /// Releases an iTunes object; only a COM object has anything to release.
        /// </summary>
        private static void ReleaseComObject(object o)
        {
            if (o != null && System.Runtime.InteropServices.Marshal.IsComObject(o))
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(o);
            }
        }

        /// <summary>
        /// Check if iTunes is running.
        /// </summary>
        /// <returns>True if iTunes is running, otherwise false</returns>
        private bool iTunesIsRunning()
        {
            try
            {
                // Get all running processes
                System.Diagnostics.Process[] runningProcesses =
                    System.Diagnostics.Process.GetProcesses();

                // Loop through this massive list
                foreach (System.Diagnostics.Process proc in runningProcesses)
                {
                    // Success!
                    if (proc.ProcessName == "iTunes")
                    {
                        // The name is compared exactly and case-sensitively against the process
                        // name, which carries no extension.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Couldn't check iTunes run status", ex);
            }
            // No iTunes found - return false
            return false;
        }

        /// <summary>
        /// Get a full-size image from a thumbnail filename
        /// </summary>
        /// <param name="filename">The thumbnail filename</param>
        /// <returns>The full-size image</returns>
        public override Image GetFullSizeImage(string filename)
        {
            // We're getting a thumb - need to get the full size path
            string fileNoPath = Path.GetFileName(filename);
            // Thumbnail and cached names match the full-size names, so only the folder changes.
            string fullPath = Path.Combine(fullSizePath, fileNoPath);
            log.Debug("Getting full-size album image: " + fullPath);

            if (!File.Exists(fullPath))
            {
                log.Debug("full size doesn't exist - trying for cached size");
                // Falls back to the scaled copy when the original art was never saved or has been
                // deleted.
                fullPath = filename;
            }

            Image fullImage = null;
            try
            {
                fullImage = Image.FromFile(fullPath);
            }
            catch (Exception ex)
            {
                log.Error("Couldn't load full artwork", ex);
            }
            // Null on failure; callers must check before use.
            return fullImage;
        }
    }
}
