using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using log4net;
using System.Reflection;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Dordebex.Util.Imaging;
using Garbera.Util.Files;

namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    /// <summary>
    /// Class for caching local images.
    /// </summary>
    class LocalCacher : Cacher
    {
        /// <summary>Logger instance.</summary>
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>Source path for images.</summary>
        private string m_SourcePath;
        /// <summary>Whether or not to include subfolders.</summary>
        private bool m_IncludeSubfolders;
        /// <summary>Image info sorted by local filename.</summary>
        private Dictionary<string, ImageInfo> m_CachedImageInfo;
        /// <summary>Cached filenames already in use.</summary>
        private Dictionary<string, int> m_CacheDups;
        /// <summary>Name of file containing cached image list.</summary>
        private string m_CachedFileListName;
        /// <summary>List of available filenames.</summary>
        private List<string> m_Filenames;

        /// <summary>
        /// Initializes the local cacher.
        /// </summary>
        /// <param name="settings">Picture source settings</param>
        /// <param name="cacheLocation">Cache location</param>
        /// <param name="maxSize">Maximum cached image size</param>
        /// <param name="beginImmediateCaching">Whether or not to begin immediate caching</param>
        public override void Initialize(PictureSourceSettings settings,
            string cacheLocation, int maxSize, bool beginImmediateCaching)
        {
            base.Initialize(settings, cacheLocation, maxSize, beginImmediateCaching);
            if (settings.SourceType != SourceType.Local || settings.LocalSourceSettings == null)
            {
                throw new InvalidOperationException("Local cacher must be initialized with "
                    + "Local SourceType and LocalSourceSettings");
            }
            // The cache folder holds the flat randomly named copies; the index file is at a
            // separate constant path.
            cachePath = cacheLocation;
            m_SourcePath = settings.LocalSourceSettings.SourcePath;
            m_IncludeSubfolders = settings.LocalSourceSettings.IncludeSubfolders;
            if (string.IsNullOrEmpty(m_SourcePath))
            {
                throw new ArgumentException("Source path cannot be null");
            }
            // Get the cached file list name
            m_CachedFileListName = PhotoStackerController.GetConstants().LocalCachedImagesFilename;

            // Make sure that the cache location exists
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }

            // The index must be loaded before Reset and before any caching, because duplicate
            // checks and lookups depend on both dictionaries.
            LoadImageList();
            Reset();
        }

        /// <summary>
        /// Reset the cacher
        /// </summary>
        public override void Reset()
        {
            ValidateInitialized();
            SearchOption subfolderOption;
            if (m_IncludeSubfolders)
            {
                subfolderOption = SearchOption.AllDirectories;
            }
            else
            {
                subfolderOption = SearchOption.TopDirectoryOnly;
            }
            List<string> sourcePaths = new List<string>();
            sourcePaths.Add(m_SourcePath);
            // The list holds source paths, not cache names; GetNextImage maps each one to its
            // cached copy.
            m_Filenames = LoadAvailableFilenames(sourcePaths, subfolderOption);
        }

        /// <summary>
        /// Get an exact count of how many files are available for caching - not how many are cached!
        /// </summary>
        /// <returns>The available local file count for caching</returns>
        public override int GetAvailableFileCount()
        {
            ValidateInitialized();
            SearchOption subfolderOption;
            if (m_IncludeSubfolders)
            {
                subfolderOption = SearchOption.AllDirectories;
            }
            else
            {
                subfolderOption = SearchOption.TopDirectoryOnly;
            }
            List<string> sourcePaths = new List<string>();
            sourcePaths.Add(m_SourcePath);
            return (LoadAvailableFilenames(sourcePaths, subfolderOption).Count);
        }

        /// <summary>
        /// Get an an exact count of how many files are available for caching - not how many are cached!
        /// Not available for local images - returns the same available count instead of total cached count.
        /// </summary>
        /// <returns>The available cached file count</returns>
        public override int GetAvailableCachedCount()
        {
            return (GetAvailableFileCount());
        }

        /// <summary>
        /// Get the next path/filename of an image.
        /// </summary>
        /// <returns>The next path and filename</returns>
        private string GetNextFilename()
        {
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
        /// Gets the next image, either from the cache or directly from the local filesystem
        /// </summary>
        /// <param name="arrangementInfo">The arrangement for the next image</param>
        /// <returns>The next image</returns>
        public override RenderedImageInfo GetNextImage(ArrangementInfo arrangementInfo)
        {
            ValidateInitialized();
            string filename = GetNextFilename();
            log.Debug("Getting image: " + filename);
            ImageInfo ii;

            // Cache this image if it hasn't been cached yet.  This allows caching to happen
            // fast.
            lock (this)
            {
                // Caching on demand under the lock lets the display show an image before the
                // background pass reaches it.
                if (!m_CachedImageInfo.ContainsKey(filename))
                {
                    CacheImage(filename);
                }

                m_CachedImageInfo.TryGetValue(filename, out ii);
            }

            // If CacheImage failed silently, no entry exists and there is no image to give.
            if (ii == null)
            {
                log.Debug("Could not cache image: " + filename);
                return null;
            }
            string cachedFilename = ii.CacheFilename;
            string fullFilename = Path.Combine(cachePath, cachedFilename);
            try
            {
                Bitmap tempImage = (Bitmap)Image.FromFile(fullFilename);
                Bitmap theBitmap = ImageDecorator.GetDecoratedPicture(tempImage, pictureSourceSettings,
                    arrangementInfo);
                tempImage.Dispose();

                RenderedImageInfo retval = new RenderedImageInfo();
                retval.image = theBitmap;
                retval.data = filename;
                return retval;
            }
            catch (Exception ex)
            {
                // Load failures are logged only at debug level here, unlike the album-art cacher.
                log.Debug("Error getting image", ex);
            }
            return null;
        }

        /// <summary>
        /// Stop this thread and join with PhotoStacker thread.
        /// </summary>
        public override void StopAndJoin(bool doMaintenance)
        {
            ValidateInitialized();
            base.StopAndJoin();

            // Only do this at shutdown
            if (doMaintenance)
            {
                // Cleanup only at shutdown so missing sources are not stat'ed on every stop.
                CleanCache();
            }
            // The index is saved on every stop so that on-demand caches made since the last pass
            // survive.
            SaveImageList();
        }

        /// <summary>
        /// Do the work in the thread
        /// </summary>
        protected override void DoWork()
        {
            long beginTime = DateTime.Now.Ticks;
            ValidateInitialized();
            SearchOption subfolderOption;
            if (m_IncludeSubfolders)
            {
                subfolderOption = SearchOption.AllDirectories;
            }
            else
            {
                subfolderOption = SearchOption.TopDirectoryOnly;
            }
            // Only the .jpg pattern is cached, whatever the base scan in Reset returns.
            string[] foundFiles = Directory.GetFiles(m_SourcePath, "*.jpg", subfolderOption);
            for (int i = 0; i < foundFiles.Length; i++)
            {
                if (stopThread)
                {
                    break;
                }
                // Keys are full source paths, so a moved file is cached again under a new random
                // name. The lock is the one GetNextImage takes when it caches on demand.
                lock (this)
                {
                    if (!m_CachedImageInfo.ContainsKey(foundFiles[i]))
                    {
                        CacheImage(foundFiles[i]);
                    }
                }
            }
            lock (this)
            {
                SaveImageList();
            }
            long endTime = DateTime.Now.Ticks;
            log.Debug("Caching complete - cache time: " +
                (endTime - beginTime) / 10000.0 + " milliseconds");
            RaiseWorkCompleted();
        }

        /// <summary>
        /// Cleans the cache by removing entries without any corresponding files.
        /// </summary>
        private void CleanCache()
        {
            log.Debug("Cleaning cache");
            // Walk the hashtable
            string[] keys = new string[m_CachedImageInfo.Count];
            // Keys are copied first because entries are removed while iterating.
            m_CachedImageInfo.Keys.CopyTo(keys, 0);
            for (int i = 0; i < keys.Length; i++)
            {
                // File doesn't exist - remove it from memory and disk
                if (!File.Exists(keys[i]))
                {
                    ImageInfo ii;
                    m_CachedImageInfo.TryGetValue(keys[i], out ii);
                    string cachedFilename = ii.CacheFilename;
                    string fullFilename = cachePath + @"/" + cachedFilename;
                    try
                    {
                        File.Delete(fullFilename);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error deleting file " + fullFilename, ex);
                    }
                    // The name stays in m_CacheDups, so a freed random name is not handed out
                    // again this session.
                    m_CachedImageInfo.Remove(keys[i]);
                }
            }
        }

        /// <summary>
        /// Load the image list map from a flat-file into memory.
        /// If this fails, then the dictionary shall be initialized but empty.
        /// </summary>
        private void LoadImageList()
        {
            m_CachedImageInfo = new Dictionary<string, ImageInfo>();
            m_CacheDups = new Dictionary<string, int>();
            if (!File.Exists(m_CachedFileListName))
            {
                return;
            }
            TextFileReader reader = new TextFileReader();
            TextFile textFile = reader.LoadFile(m_CachedFileListName, false, '|');

            for (int i = 0; i < textFile.Records.Count; i++)
            {
                FileRecord fr = textFile.Records[i];
                string localFilename = fr.Fields[0];
                string cacheFilename = fr.Fields[1];
                // Two-field records from older index files default to 320×320; only four-field
                // records carry a real size.
                int width = 320;
                int height = 320;
                if (fr.Fields.Count == 4)
                {
                    // A non-numeric size throws out of LoadImageList and so out of Initialize.
                    width = int.Parse(fr.Fields[2]);
                    height = int.Parse(fr.Fields[3]);
                }
                localFilename = localFilename.Trim();
                cacheFilename = cacheFilename.Trim();
                if (!string.IsNullOrEmpty(localFilename) && !string.IsNullOrEmpty(cacheFilename))
                {
                    ImageInfo ii = new ImageInfo();
                    ii.OriginalFilename = localFilename;
                    ii.CacheFilename = cacheFilename;
                    ii.Width = width;
                    ii.Height = height;
                    // A repeated source path or cache name in the file throws on Add and aborts
                    // the load.
                    m_CachedImageInfo.Add(localFilename, ii);
                    m_CacheDups.Add(cacheFilename, 0);
                }
            }
        }

        /// <summary>
        /// Save the image list map to a flat-file on disk.
        /// </summary>
        private void SaveImageList()
        {
            StreamWriter write = null;
            try
            {
                // FileMode.Create truncates the old index, so a failure partway leaves a partial
                // list, and the error is swallowed.
                write = new StreamWriter(new FileStream(m_CachedFileListName,
                    FileMode.Create, FileAccess.Write));
                string[] filenames = new string[m_CachedImageInfo.Count];
                m_CachedImageInfo.Keys.CopyTo(filenames, 0);
                for (int i = 0; i < filenames.Length; i++)
                {
                    ImageInfo ii;
                    if (m_CachedImageInfo.TryGetValue(filenames[i], out ii))
                    {
                        // Fields are separated by '|', matching the reader; a path containing '|'
                        // would break the record into too many fields.
                        write.WriteLine(filenames[i] + "|" + ii.CacheFilename + "|"
                            + ii.Width + "|" + ii.Height);
                    }
                }
            }
            catch (Exception)
            {
                // Fail silently
            }
            finally
            {
                if (write != null)
                {
                    write.Close();
                }
            }
        }

        /// <summary>
        /// Cache an image based on its filename
        /// </summary>
        /// <param name="filename">Image full path filename</param>
        private void CacheImage(string filename)
        {
            Bitmap originalImage = null;
            Bitmap resizedImage = null;
            try
            {
                // Any load, scale or save failure leaves no entry, so the file is retried on the
                // next pass or request.
                originalImage = (Bitmap)Image.FromFile(filename);
                resizedImage = ImageTools.GetScaledImage(originalImage, maxSize);
                originalImage.Dispose();

                // Get random filename
                string randomFilename = CreateRandomFilename();

                // Save new file
                resizedImage.Save(Path.Combine(cachePath, randomFilename), ImageFormat.Jpeg);

                // Set up ImageInfo and save it
                ImageInfo ii = new ImageInfo();
                ii.OriginalFilename = filename;
                ii.CacheFilename = randomFilename;
                ii.Width = resizedImage.Width;
                ii.Height = resizedImage.Height;
                m_CachedImageInfo.Add(filename, ii);
                // Registering the name keeps CreateRandomFilename from reusing it.
                m_CacheDups.Add(randomFilename, 0);

                resizedImage.Dispose();
            }
            catch (Exception)
            {
                // Fail silently, with the bitmaps released
                if (originalImage != null) originalImage.Dispose();
                if (resizedImage != null) resizedImage.Dispose();
            }
        }

        /// <summary>
        /// Create a random filename that's not already being used.
        /// </summary>
        /// <returns>A random filename</returns>
        private string CreateRandomFilename()
        {
            int newFilename;
            string returnFilename;

            // Keep generating filenames until we don't find a dup
            do
            {
                // Names are non-negative integers below int.MaxValue plus ".jpg"; the loop ends
                // once it finds one not in m_CacheDups.
                newFilename = rand.Next(0, int.MaxValue);
                returnFilename = newFilename.ToString() + ".jpg";
            } while (m_CacheDups.ContainsKey(returnFilename));

            return (returnFilename);
        }

        /// <summary>
        /// Returns the full-size image from the given filename
        /// </summary>
        /// <param name="filename">The filename</param>
        /// <returns>The full-size image</returns>
        public override Image GetFullSizeImage(string filename)
        {
            log.Debug("Getting full-size local image: " + filename);
            Image fullImage = null;
            try
            {
                // Loads the original source file, not the cached copy; null on failure.
                fullImage = Image.FromFile(filename);
            }
            catch (Exception ex)
            {
                log.Error("Couldn't load full image", ex);
            }
            return fullImage;
        }
    }
}
