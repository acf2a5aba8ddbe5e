/*
 * Supplies pictures to the arrangement code from a local cache of Picasa photos that background
 * workers fill. Cacher is the abstract contract, and Initialize must run before any member that
 * calls ValidateInitialized. PicasaCacher turns the keyword setting into cache subfolders, queries
 * Picasa for entries and gives each subfolder's photo list to a PicasaDownloader. Its DoWork
 * starts those downloaders and raises its own WorkCompleted once none is still running. Reset
 * snapshots the cached .jpg files, and GetNextImage draws from that snapshot at random without
 * repeats, decorating each image for the arrangement.
 */
using System;
using System.Collections.Generic;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using System.IO;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using System.Drawing;
using Dordebex.Util.Imaging;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;
using Garbera.Util.Web;
using Dordebex.Util;
using Google.GData.Photos;
using Google.GData.Client;
using Google.GData.Extensions.MediaRss;
using Garbera.Util.Threading;
using System.Net;
using log4net;
using System.Reflection;
using Dordebex.PhotoStacker.PhotoStackerLib.Properties;
using System.Drawing.Imaging;

namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    #region Cachers

    /// <summary>
    /// Base for cachers that run as ThreadWorkers; subclasses fill folders under cachePath and
    /// serve images from them.
    /// </summary>
    internal abstract class Cacher:ThreadWorker
    {
        /// <summary>
        /// Used by subclasses to pick the next cached file at random.
        /// </summary>
        protected Random rand = new Random();
        protected PictureSourceSettings pictureSourceSettings;
        protected int maxSize;
        protected string cachePath;

        public abstract RenderedImageInfo GetNextImage(ArrangementInfo arrangementInfo);
        public abstract void StopAndJoin(bool doMaintenance);
        public abstract void Reset();
        public abstract int GetAvailableFileCount();
        public abstract int GetAvailableCachedCount();
        public abstract Image GetFullSizeImage(string filename);

        private bool m_IsInitialized;
        protected bool IsInitialized
        {
            get { return m_IsInitialized; }
            set { m_IsInitialized = value; }
        }

        protected void ValidateInitialized()
        {
            if (!m_IsInitialized)
            {
                throw new InvalidOperationException("Cacher has not been initialized");
            }
        }

        /// <summary>
        /// Single-folder overload: wraps the folder in a list and defers to the collection
        /// overload.
        /// </summary>
        protected List<string> LoadAvailableFilenames(string folder, SearchOption so)
        {
            List<string> folders = new List<string>();
            folders.Add(folder);
            return LoadAvailableFilenames(folders, so);
        }

        /// <summary>
        /// Collects *.jpg paths from each folder that exists and skips missing folders silently, so
        /// an absent or empty cache gives an empty list rather than an error.
        /// </summary>
        protected List<string> LoadAvailableFilenames(ICollection<string> folders, SearchOption so)
        {
            List<string> filenames = new List<string>();

            string[] files;
            foreach (string folder in folders)
            {
                if (Directory.Exists(folder))
                {
                    files = Directory.GetFiles(folder, "*.jpg", so);

                    filenames.AddRange(files);
                }
            }

            return filenames;
        }

        /// <summary>
        /// Checks a null settings object, an empty cache path and a non-positive size before
        /// storing anything, so a rejected call leaves the cacher uninitialized;
        /// beginImmediateCaching is left to overrides.
        /// </summary>
        public virtual void Initialize(PictureSourceSettings settings, string cacheLocation, int maxSize, bool beginImmediateCaching)
        {
            if (settings==null || string.IsNullOrEmpty(cacheLocation) || maxSize <= 0)
            {
                throw new ArgumentException("Cannot have null paths or max size <= 0");
            }
            this.pictureSourceSettings = settings;
            this.maxSize = maxSize;
            this.cachePath = cacheLocation;
            this.IsInitialized = true;
        }
    }

    /// <summary>
    /// m_PhotoCollections maps a relative cache subfolder, "People/" or "Tags/" plus a sanitized
    /// name, to the photos found for it; each key becomes one downloader and one folder to scan.
    /// </summary>
    internal class PicasaCacher : Cacher
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Value reported by GetAvailableFileCount: the sum of the feeds' TotalResults after a
        /// search, or the number of cached files when only counting.
        /// </summary>
        private long m_TotalPhotos = 0;
        private Dictionary<string, List<PicasaPhoto>> m_PhotoCollections = new Dictionary<string, List<PicasaPhoto>>();
        private List<string> m_Filenames;
        private List<PicasaDownloader> m_Downloaders = new List<PicasaDownloader>();
        private bool m_CompletionRaised;

        private PicasaSourceSettings m_PicasaSettings;

        /// <summary>
        /// Base validation runs first, so settings is known to be non-null here. With
        /// beginImmediateCaching the web search runs now and prepares downloaders; otherwise only
        /// the existing cache folders are counted, and that path adds no downloader.
        /// </summary>
        public override void Initialize(PictureSourceSettings settings, string cacheLocation, int maxSize, bool beginImmediateCaching)
        {
            base.Initialize(settings, cacheLocation, maxSize, beginImmediateCaching);

            //validate our input
            if (settings.SourceType != PictureSource.SourceType.Picasa || settings.PicasaSourceSettings == null)
            {
                throw new InvalidOperationException("Picasa cacher must be initialized with Picasa SourceType and PicasaSourceSettings");
            }

            this.m_PicasaSettings = this.pictureSourceSettings.PicasaSourceSettings;

            if (beginImmediateCaching)
            {
                SearchPicasa();//do this just to keep from having to wait during reset
            }
            else
            {
                ParseKeywordsForCounts();
            }
        }

        /// <summary>
        /// Rebuilds the folder keys without network access. For People each parsed keyword gets its
        /// own folder; for any other source type the whole keyword string becomes one folder. For
        /// example, tag keywords "cats dogs" give a single key, "Tags/" plus the sanitized whole
        /// string, rather than one key per word.
        /// </summary>
        private void ParseKeywordsForCounts()
        {
            this.m_TotalPhotos = 0;
            m_PhotoCollections.Clear();

            string keywords = m_PicasaSettings.Keywords;
            // With no keywords the map stays empty, so the count is zero and later file lists are
            // empty.
            if (string.IsNullOrEmpty(keywords))
            {
                return;
            }

            List<string> keywordList = KeywordParser.ParseKeywords(keywords);

            string subFolder = "Tags/";
            PicasaSourceType searchType = m_PicasaSettings.SourceType;
            if (searchType == PicasaSourceType.People)
            {
                subFolder = "People/";
            }
            else
            {
                // tags are searched together, into one folder named after the whole string
                keywordList = new List<string>(new string[] { keywords });
            }

            foreach (string keyword in keywordList)
            {
                // Values are null here because LoadAvailableFilenames uses only the keys;
                // Dictionary.Add throws if two keywords sanitize to the same name.
                m_PhotoCollections.Add(subFolder +
                    Garbera.Util.Files.FileSystemFunctions.ReplaceIllegalFilenameCharacters(keyword, "_"), null);
            }

            // Counts only files already on disk, after exclusions, since no search was made.
            m_TotalPhotos = LoadAvailableFilenames().Count;
        }

        /// <summary>
        /// Clears counts, collections and downloaders, queries Picasa for each keyword and then
        /// creates one downloader per collection. It also writes the keywords back into the
        /// settings' PeopleKeywords or TagKeywords, and for People it clears the settings' People
        /// list.
        /// </summary>
        private void SearchPicasa()
        {
            log.Debug("Searching Picasa");
            this.m_TotalPhotos = 0;

            m_PhotoCollections.Clear();
            m_Downloaders.Clear();

            string keywords = m_PicasaSettings.Keywords;
            if (string.IsNullOrEmpty(keywords))
            {
                return;
            }

            List<string> keywordList = KeywordParser.ParseKeywords(keywords);

            // The string passed is the application name sent with each request.
            PicasaService picasaService = new PicasaService("PhotoStacker");

            switch (m_PicasaSettings.SourceType)
            {
                case PicasaSourceType.People:
                    m_PicasaSettings.PeopleKeywords = keywords;
                    m_PicasaSettings.People.Clear();
                    foreach (string keyword in keywordList)
                    {
                        List<PicasaPhoto> photos = new List<PicasaPhoto>();

                        // One feed per user name: the keyword becomes the user segment of the feed
                        // path, and at most MaxWebCachedImages entries are requested.
                        PicasaQuery query = new PhotoQuery("http://picasaweb.google.com/data/feed/api/user/" + keyword + "/");
                        query.NumberToRetrieve = Properties.Settings.Default.MaxWebCachedImages;
                        log.Debug("Query: " + query.Uri.ToString());

                        try
                        {
                            PicasaFeed feed = (PicasaFeed)picasaService.Query(query);
                            log.Debug("Picasa feed count: " + feed.Entries.Count);
                            log.Debug("Total results for query: " + feed.TotalResults);
                            // TotalResults is the server's count of matches and can exceed the
                            // entries returned, so the reported file count can be larger than what
                            // ever gets cached.
                            this.m_TotalPhotos += feed.TotalResults;

                            if (feed != null && feed.Entries.Count > 0)
                            {
                                foreach (PicasaEntry p in feed.Entries)
                                {
                                    PicasaPhoto ppe = new PicasaPhoto(p, PicasaSourceType.People);
                                    photos.Add(ppe);
                                }
                            }

                            // The collection is added even when the feed had no entries, so its
                            // folder is still created and scanned.
                            if (photos != null)
                            {
                                m_PhotoCollections.Add("People/"
                                  + Garbera.Util.Files.FileSystemFunctions.ReplaceIllegalFilenameCharacters(keyword, "_"), photos);
                            }
                        }
                        catch (GDataRequestException requestException)
                        {
                            // Only GDataRequestException is caught per user, so a failing name is
                            // skipped and the loop goes on; any other exception leaves
                            // SearchPicasa before the downloaders are created.
                            log.Error("Failure searching for user \"" + keyword + "\", probably incorrect username", requestException);
                        }
                    }
                    break;
                // Tags are queried one at a time against the all-users feed, but every tag's
                // results go into one list and one folder named after the whole keyword string,
                // matching the key ParseKeywordsForCounts builds.
                case PicasaSourceType.Tags:
                    this.m_PicasaSettings.TagKeywords = keywords;
                    List<PicasaPhoto> tagPhotos = new List<PicasaPhoto>();
                    try
                    {
                        // Tag searches are skipped entirely when offline, leaving an empty list;
                        // an error in the loop is logged and ends it.
                        if(WebFunctions.IsConnectedToInternet())
                        {
                            foreach (string tag in keywordList)
                            {

                                PicasaQuery query = new PhotoQuery("http://picasaweb.google.com/data/feed/api/all");
                                query.Query = tag;
                                query.NumberToRetrieve = Properties.Settings.Default.MaxWebCachedImages;
                                log.Debug("Query: " + query.Uri.ToString());

                                PicasaFeed feed = (PicasaFeed)picasaService.Query(query);
                                log.Debug("Picasa feed count: " + feed.Entries.Count);
                                log.Debug("Total results for query: " + feed.TotalResults);
                                this.m_TotalPhotos += feed.TotalResults;

                                if (feed != null && feed.Entries.Count > 0)
                                {
                                    foreach (PicasaEntry p in feed.Entries)
                                    {
                                        PicasaPhoto ppe = new PicasaPhoto(p, PicasaSourceType.Tags);
                                        tagPhotos.Add(ppe);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("Picasa tag search error", e);
                    }

                    // The tag collection is added after the try, even when it is empty, so the
                    // folder exists for later counts.
                    if (tagPhotos != null)
                    {
                        m_PhotoCollections.Add("Tags/" +
                        Garbera.Util.Files.FileSystemFunctions.ReplaceIllegalFilenameCharacters(keywords, "_"),
                        tagPhotos);
                    }
                    break;
            }

            log.Debug("Adding to downloaders");
            // Each downloader writes into cachePath + key + "/", the same folder
            // LoadAvailableFilenames scans later; the downloader constructor creates its
            // subfolders at once.
            foreach (string key in m_PhotoCollections.Keys)
            {
                PicasaDownloader downloader = new PicasaDownloader(cachePath + key + "/", m_PhotoCollections[key]);
                m_Downloaders.Add(downloader);
            }
        }

        /// <summary>
        /// GetNextFilename is called outside the try, so an empty list (before Reset, or once every
        /// file is used) throws InvalidOperationException to the caller, while load and decoration
        /// failures are logged and give null.
        /// </summary>
        public override RenderedImageInfo GetNextImage(ArrangementInfo arrangementInfo)
        {
            ValidateInitialized();

            string filename = GetNextFilename();
            Bitmap originalImage = null;

            try
            {
                // An image loaded with FromFile keeps its file locked until disposed, so the
                // original is released as soon as the decorated copy exists.
                originalImage = (Bitmap)Bitmap.FromFile(filename);

                Bitmap b = ImageDecorator.GetDecoratedPicture(originalImage, pictureSourceSettings, arrangementInfo);

                originalImage.Dispose();

                RenderedImageInfo rii = new RenderedImageInfo();
                rii.image = b;
                rii.data = filename;
                return rii;
            }
            catch (Exception ex)
            {
                log.Error("Error getting image", ex);
                if (originalImage != null) originalImage.Dispose();
            }

            return null;
        }

        public override void StopAndJoin(bool doMaintenance)
        {
            ValidateInitialized();

            base.StopAndJoin();
        }

        /// <summary>
        /// Stops and joins the downloaders that DoWork started, in list order.
        /// </summary>
        protected override void BeforeStop()
        {
            foreach (PicasaDownloader d in m_Downloaders)
            {
                d.StopAndJoin();
            }
        }

        /// <summary>
        /// Takes a fresh snapshot of the cached files; GetNextFilename consumes it, so Reset must
        /// run before the first GetNextImage and again once the list is used up.
        /// </summary>
        public override void Reset()
        {
            ValidateInitialized();

            this.m_Filenames = LoadAvailableFilenames();
        }

        /// <summary>
        /// Picks and removes a random entry, so each file is returned at most once per Reset. With
        /// 3 files, rand.Next(0, 3) yields 0 to 2; after three calls the list is empty and a fourth
        /// call throws.
        /// </summary>
        private string GetNextFilename()
        {
            if (m_Filenames.Count == 0)
            {
                throw new InvalidOperationException("There are no files in the list");
            }
  
            int index = rand.Next(0, m_Filenames.Count);
            string retVal = m_Filenames[index];
            m_Filenames.RemoveAt(index);
            return retVal;
        }

        /// <summary>
        /// Returns the count from the last search or count, cast from long; this is not necessarily
        /// the number of files on disk.
        /// </summary>
        public override int GetAvailableFileCount()
        {
            ValidateInitialized();
            return (int)this.m_TotalPhotos;
        }

        /// <summary>
        /// Scans the cache folders and the exclusion list on each call, so the count reflects
        /// downloads still in progress.
        /// </summary>
        public override int GetAvailableCachedCount()
        {
            log.Debug("returning available cached count");
            return LoadAvailableFilenames().Count;
        }

        /// <summary>
        /// Starts each downloader and returns without waiting; completion arrives later through
        /// downloader_WorkCompleted. The flag is reset first so a completion from an earlier run
        /// does not block this one. With no downloaders nothing raises WorkCompleted, and a stop
        /// request between starts leaves the remaining downloaders unstarted.
        /// </summary>
        protected override void DoWork()
        {
            ValidateInitialized();

            log.Debug("Picasa cacher starting " + this.m_Downloaders.Count + " downloaders");
            m_CompletionRaised = false;
            foreach (PicasaDownloader p in m_Downloaders)
            {
                if (this.stopThread)
                {
                    break;
                }

                p.WorkCompleted += new WorkCompleteEvent(downloader_WorkCompleted);
                p.Start();
            }
        }

        /// <summary>
        /// Raises completion only once no downloader is still running; the lock lets only the
        /// first downloader that finds them all done raise it.
        /// </summary>
        private void downloader_WorkCompleted(object sender, EventArgs e)
        {
            lock (m_Downloaders)
            {
                foreach (PicasaDownloader p in m_Downloaders)
                {
                    if (p.IsRunning)
                    {
                        return;
                    }
                }

                if (m_CompletionRaised) return;
                m_CompletionRaised = true;
            }

            this.RaiseWorkCompleted();
        }

        /// <summary>
        /// Turns each collection key into a full folder path, lists the .jpg files at the top level
        /// of that folder, and drops any whose name without extension appears in the exclusion
        /// dictionary.
        /// </summary>
        private List<string> LoadAvailableFilenames()
        {
            string[] directories = new string[m_PhotoCollections.Keys.Count];
            m_PhotoCollections.Keys.CopyTo(directories, 0);

            for(int x = 0; x< directories.Length; x++)
            {
                // cachePath is joined by plain concatenation, so it must end with a path separator
                // for these folders to match the ones the downloaders write.
                directories[x] = this.cachePath + directories[x] + "/";
            }

            //don't do recursive searches, especially not on large collections because we'll always
            //get the same images in every micro picture
            List<string> filenames = LoadAvailableFilenames(directories, SearchOption.TopDirectoryOnly);

            // Exclusions are keyed by bare file name, which for downloaded photos is the photo ID.
            Dictionary<string, int> excludedPictures = PhotoStackerController.GetExcludedPictureList(PhotoStackerController.GetConstants().PicasaExcludedPicturesFilename);
            if (excludedPictures.Count == 0)
            {
                return filenames;
            }

            List<string> filteredList = new List<string>();
            foreach (string picture in filenames)
            {
                if (!excludedPictures.ContainsKey(Path.GetFileNameWithoutExtension(picture)))
                {
                    filteredList.Add(picture);
                }
            }

            return filteredList;
        }

        /// <summary>
        /// If a matching XML file exists in the image folder's meta subfolder, the LargeUrl it
        /// records is downloaded to a temp file; otherwise the given file is loaded from disk. Any
        /// failure is logged and yields null. That includes a metadata file that fails to parse,
        /// because its null result throws inside the try.
        /// </summary>
        public override Image GetFullSizeImage(string filename)
        {
            log.Debug("retrieving picasa image: " + filename);
            Image retVal = null;
            string directoryName = Path.GetDirectoryName(filename);
            string pictureName = Path.GetFileNameWithoutExtension(filename);


            string metadataPath = Path.Combine(directoryName, "meta/");
            metadataPath = Path.Combine(metadataPath, pictureName + ".xml");

            log.Debug("looking for meta file: " + metadataPath);

            //if this exists we're in picasa land
            if (File.Exists(metadataPath))
            {
                PicasaMetadata data = PicasaMetadata.Deserialize(metadataPath);

                string tempFile = null;
                log.Debug("downloading file");
                try
                {
                    tempFile = Path.GetTempFileName();
                    string url = data.LargeUrl;

                    WebClient wc = new WebClient();
                    log.Debug("starting download of " + url);
                    wc.DownloadFile(url, tempFile);
                    using (Image downloaded = Image.FromFile(tempFile))
                    {
                        // Copying into a new Bitmap releases the lock that FromFile holds, so the
                        // temp file can be deleted in the finally block.
                        retVal = new Bitmap(downloaded);
                    }
                }
                catch (Exception e)
                {
                    log.Error("Couldn't load full image", e);
                }
                finally
                {
                    try
                    {
                        if (File.Exists(tempFile))
                        {
                            File.Delete(tempFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("Couldn't delete temp file", ex);
                    }
                }

            }
            else
            {
                log.Debug("just loading cached file");
                try
                {
                    // On this path the returned image keeps the cached file open until the caller
                    // disposes it.
                    retVal = Image.FromFile(filename);
                }
                catch (Exception e)
                {
                    log.Error("Couldn't load full image", e);
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Fills one collection folder. For each photo not yet cached, it saves the chosen thumbnail
    /// URL's image as PhotoId plus extension, a copy scaled to the excluded-picture thumb width
    /// under thumbs, and the photo's metadata under meta.
    /// </summary>
    internal class PicasaDownloader : ThreadWorker
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string m_cachePath;
        private List<PicasaPhoto> m_photos;
        /// <summary>
        /// Read from the shared constants when each instance is created.
        /// </summary>
        private int thumbSize = PhotoStackerController.GetConstants().ExcludedPictureThumbSize.Width;
        private string thumbPath = "thumbs";
        private string metaPath = "meta";

        public PicasaDownloader(string cachePath, List<PicasaPhoto> photos)
        {
            log.Debug("New Picasa downloader created, with cachePath: " + cachePath);
            this.m_cachePath = cachePath;
            this.m_photos = photos;

            // Combining keeps thumbs and meta inside the collection folder, and CreateDirectory
            // also creates the collection folder itself along with any missing parents.
            thumbPath = Path.Combine(cachePath, thumbPath);
            metaPath = Path.Combine(cachePath, metaPath);

            if (!Directory.Exists(thumbPath))
            {
                Directory.CreateDirectory(thumbPath);
            }

            if (!Directory.Exists(metaPath))
            {
                Directory.CreateDirectory(metaPath);
            }
        }

        protected override void DoWork()
        {
            log.Debug("Starting Picasa downloads");
            WebClient wc = new WebClient();

            if (!Directory.Exists(m_cachePath))
            {
                Directory.CreateDirectory(m_cachePath);
            }

            int count = 0;
            // A null photo list still raises completion, so PicasaCacher's check of running
            // downloaders can finish.
            if (this.m_photos == null)
            {
                wc.Dispose();
                RaiseWorkCompleted();
                return;
            }
            log.Debug(m_photos.Count + " photos to download");


            foreach (PicasaPhoto pp in m_photos)
            {
                if (this.stopThread)
                {
                    break;
                }
                string imageUrl = pp.ThumbUrl;
                string extension = Path.GetExtension(pp.ThumbUrl);
                string filename = pp.PhotoId + extension;
                string localCopyPath = Path.Combine(m_cachePath, filename);
                string thumbPathFile = Path.Combine(thumbPath, filename);

                // Files already present are not downloaded again but still count toward the limit
                // below. With MaxWebCachedImages at 50 and 50 photos already cached, the loop ends
                // after 50 passes without downloading.
                if (!File.Exists(localCopyPath))
                {
                    Bitmap orig = null;
                    Bitmap b = null;
                    try
                    {
                        wc.DownloadFile(imageUrl, localCopyPath);

                        orig = (Bitmap)Image.FromFile(localCopyPath);
                        b = ImageTools.GetScaledImage(orig, thumbSize);
                        // Disposed before the thumb is saved, so the downloaded file is not held
                        // open.
                        orig.Dispose();

                        //save thumb
                        log.Debug("saving: " + thumbPathFile);
                        b.Save(thumbPathFile, ImageFormat.Jpeg);
                        b.Dispose();

                        //save meta (do after thumb is saved so we know to use the path)
                        SaveMetadata(filename, pp);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Download error", ex);
                        if (orig != null) orig.Dispose();
                        if (b != null) b.Dispose();
                        // the half-made entry goes, so that the next run downloads it again
                        File.Delete(localCopyPath);
                    }
                }

                // Skipped and failed photos also increment count, so the limit caps attempts, not
                // successful downloads.
                count++;
                RaiseStatusChanged("Downloaded image " + count + " of " + Properties.Settings.Default.MaxWebCachedImages);

                // only download as many images as we have specified
                if (count >= Properties.Settings.Default.MaxWebCachedImages)
                {
                    break;
                }
            }

            log.Debug("Completed Picasa downloads, got " + count + " images");
            wc.Dispose();
            RaiseWorkCompleted();
        }

        /// <summary>
        /// The XML file shares the image's base name; that is how PicasaCacher.GetFullSizeImage
        /// finds it from an image path.
        /// </summary>
        private void SaveMetadata(string filename, PicasaPhoto photo)
        {
            string newFilename = Path.Combine(metaPath, Path.GetFileNameWithoutExtension(filename) + ".xml");
            PicasaMetadata metadata = PicasaMetadata.FromPhoto(photo);

            //doesn't even matter if it doesn't exist
            metadata.Serialize(newFilename);
        }
    }
    #endregion
}
