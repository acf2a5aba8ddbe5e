/*
 * Fetches photo lists from the Flickr API for tags, groups or people, and hands each resulting
 * list to a FlickrDownloader that fills one cache folder. It then serves random cached files as
 * decorated images. Initialize either runs the online search or only registers the folders a
 * search would use, so earlier downloads can be counted offline. m_PhotoCollections maps each
 * relative folder to its photo list and drives both downloading and the file scan. The downloaders
 * run on their own threads, and completion is reported once the last of them stops. GetNextImage
 * needs Reset to have filled the file list first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Drawing;
using System.Reflection;
using System.Xml.Serialization;
using Garbera.Util;
using Garbera.Util.Threading;
using Garbera.Util.Files;
using Garbera.Util.Web;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;

using FlickrNet;
using Dordebex.Util;

namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    class FlickrCacher : Cacher
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Keys are relative folders such as "Tags/&lt;keywords&gt;" or "People/&lt;user&gt;". The
        /// value is null when only counting, or when a search found nothing, and no downloader is
        /// made for a null value.
        /// </summary>
        private Dictionary<string, Photos> m_PhotoCollections = new Dictionary<string, Photos>();
        /// <summary>
        /// Either the totals Flickr reported for the last search, or the number of files found on
        /// disk when no results were fetched.
        /// </summary>
        private long m_TotalPhotos;
        /// <summary>
        /// Files not yet shown since the last Reset. GetNextFilename removes each file it returns,
        /// so no file repeats until the list is reloaded.
        /// </summary>
        private List<string> m_Filenames;
        private FlickrSourceSettings m_FlickrSettings;
        private List<FlickrDownloader> m_Downloaders = new List<FlickrDownloader>();
        /// <summary>
        /// Guarded by the lock on m_Downloaders, so that WorkCompleted is raised once for each
        /// DoWork run.
        /// </summary>
        private bool m_CompletionRaised;

        public override void Initialize(PictureSourceSettings settings, string cacheLocation, int maxSize, bool beginImmediateCaching)
        {            
            base.Initialize(settings, cacheLocation, maxSize, beginImmediateCaching);

            // The check runs after the base call, so the base is initialized even when this
            // throws.
            if (settings.SourceType != SourceType.Flickr || settings.FlickrSourceSettings == null)
            {
                throw new InvalidOperationException("Flickr cacher must be initialized with Flickr SourceType and FlickrSourceSettings");
            }

            m_FlickrSettings = pictureSourceSettings.FlickrSourceSettings;

            Flickr.CacheSizeLimit = Properties.Settings.Default.FlickrNetCacheSizeLimit;
            // FlickrNet answers repeated identical API calls from its own cache for up to 24
            // hours.
            Flickr.CacheTimeout = new TimeSpan(24, 0, 0);

            // With immediate caching the Flickr API is queried. Otherwise only the folder names
            // are built and the files already on disk are counted.
            if (beginImmediateCaching)
            {
                SearchFlickr();
            } 
            else
            {
                ParseKeywordsForCounts();
            }
        }

        /// <summary>
        /// Builds the same folder keys that SearchFlickr would use, with null values, so a
        /// count-only start finds the folders of earlier downloads.
        /// </summary>
        private void ParseKeywordsForCounts()
        {
            m_PhotoCollections.Clear();
            string keywords = m_FlickrSettings.Keywords;
            if (string.IsNullOrEmpty(keywords))
            {
                m_TotalPhotos = 0;
                return;
            }

            List<string> parsedKeywords = KeywordParser.ParseKeywords(keywords);
            // Tags is the default. Tag keywords are not split but kept as one whole string, which
            // matches the single "Tags/" key that SearchFlickr adds.
            string containingDir = "Tags/";
            switch (m_FlickrSettings.SourceType)
            {
                case FlickrSourceType.Groups:
                    containingDir = "Groups/";
                    break;
                case FlickrSourceType.People:
                    containingDir = "People/";
                    break;
                default:
                    // tags are searched together, into one folder named after the whole string
                    parsedKeywords = new List<string>(new string[] { keywords });
                    break;
            }

            foreach (string key in parsedKeywords)
            {
                // Dictionary.Add throws on a duplicate key, so two keywords that clean to the same
                // folder name would fail here.
                m_PhotoCollections.Add(containingDir + FileSystemFunctions.ReplaceIllegalFilenameCharacters(key, "_"), null);
            }

            // Only the top level of each folder is counted, so thumbnails and metadata in the
            // subfolders are not included.
            m_TotalPhotos = LoadAvailableFilenames().Count;
        }

        private void SearchFlickr()
        {
            // NOTE: this accesses the Flickr API several times
            var flickr = new Flickr(PhotoStackerController.GetConstants().FlickrKey);

            log.Debug("Searching Flickr, using key: " + flickr.ApiKey);

            // Clearing lets a repeat search start fresh.
            m_TotalPhotos = 0;
            m_PhotoCollections.Clear();
            m_Downloaders.Clear();

            string keywords = m_FlickrSettings.Keywords;
            if (string.IsNullOrEmpty(keywords))
            {
                m_TotalPhotos = 0;
                return;
            }

            List<string> parsedKeywords = KeywordParser.ParseKeywords(keywords);

            // Each branch stores the raw keywords and the resolved ids on the settings before the
            // downloaders are built below.
            switch (m_FlickrSettings.SourceType)
            {
                case FlickrSourceType.People:
                    m_FlickrSettings.PeopleKeywords = keywords; // store this on the settings

                    m_FlickrSettings.People.Clear(); // remove cached people from settings

                    // loop through our list of keywords, find each user, then each user's public photos
                    foreach (string user in parsedKeywords)
                    {
                        try
                        {
                            string userToSearch = user;
                            string[] photoSetsToSearch = null;

                            // A keyword of the form "user%set1%set2" limits the search to the
                            // named photosets; the user name is not one of them.
                            if (user.Contains("%"))
                            {
                                // search for photos only in certain photosets
                                string[] splits = user.Split(new string[1] { "%" }, StringSplitOptions.RemoveEmptyEntries);
                                // With RemoveEmptyEntries, "alice%" splits to ["alice"], so it has
                                // fewer than two parts and the whole keyword, including "%", is
                                // searched as the user name. "alice%Trips%Pets" searches the user
                                // "alice" in the sets "Trips" and "Pets".
                                if (splits.Length >= 2)
                                {
                                    userToSearch = splits[0];
                                    photoSetsToSearch = new List<string>(splits).GetRange(1, splits.Length - 1).ToArray();
                                }
                            }

                            FoundUser foundUser = flickr.PeopleFindByUsername(userToSearch);

                            if (foundUser != null)
                            {
                                Photos photos = null;
                                m_FlickrSettings.People.Add(foundUser.UserId); // cache it in the settings

                                if (photoSetsToSearch != null)
                                {
                                    // Every photoset of the user is listed. Only those whose title
                                    // matches a requested name, ignoring case, have their photos
                                    // fetched.
                                    Photosets photoSets = flickr.PhotosetsGetList(foundUser.UserId);

                                    log.Debug("Looping through user photosets");

                                    photos = new Photos();
                                    photos.PhotoCollection = new PhotoCollection();
                                    photos.TotalPages = 1;

                                    foreach (Photoset set in photoSets.PhotosetCollection)
                                    {
                                        log.Debug("Photoset: " + set.Title);
                                        foreach (string psKeyword in photoSetsToSearch)
                                        {
                                            if (set.Title.Equals(psKeyword, StringComparison.OrdinalIgnoreCase))
                                            {
                                                Photo[] setPhotos = flickr.PhotosetsGetPhotos(set.PhotosetId);
                                                // This break leaves only the inner loop over
                                                // requested names, so the remaining photosets are
                                                // still checked.
                                                if (setPhotos == null) break;

                                                // hack to get the photo list working
                                                photos.PhotoCollection.AddRange(setPhotos);
                                                photos.TotalPhotos += setPhotos.Length;
                                                photos.PhotosPerPage = setPhotos.Length;
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without named sets, a single search returns up to
                                    // MaxWebCachedImages photos of the user.
                                    PhotoSearchOptions options = new PhotoSearchOptions(foundUser.UserId);
                                    options.PerPage = Properties.Settings.Default.MaxWebCachedImages;
                                    photos = flickr.PhotosSearch(options);
                                }

                                if (photos != null)
                                {
                                    // The folder is named after the whole keyword, set names
                                    // included, not after userToSearch. This keeps it equal to the
                                    // key that ParseKeywordsForCounts builds.
                                    m_PhotoCollections.Add("People/" + FileSystemFunctions.ReplaceIllegalFilenameCharacters(user, "_"), photos);
                                }
                            }
                        }
                        catch (FlickrException fe)
                        {
                            log.Error("Flickr search error", fe);
                        }
                    }
                    break;
                case FlickrSourceType.Groups:
                    m_FlickrSettings.GroupKeywords = keywords; // store this on the settings

                    m_FlickrSettings.Groups.Clear(); // remove cached groups from settings

                    // loop through our list of keywords, find each matching group, then the group's pool photos
                    foreach (string group in parsedKeywords)
                    {
                        // Search results only match loosely, so a group is used only when its
                        // trimmed name equals the keyword, ignoring case. Only the first such
                        // group is used.
                        GroupSearchResults searchResults = flickr.GroupsSearch(group);
                        foreach (GroupSearchResult fGroup in searchResults.Groups)
                        {
                            if (fGroup.GroupName.Trim().Equals(group, StringComparison.OrdinalIgnoreCase))
                            {
                                // found the matching group
                                m_FlickrSettings.Groups.Add(fGroup.GroupId);

                                var photos = flickr.GroupPoolGetPhotos(fGroup.GroupId, Properties.Settings.Default.MaxWebCachedImages, 1);

                                if (photos == null) break;

                                m_PhotoCollections.Add("Groups/" + FileSystemFunctions.ReplaceIllegalFilenameCharacters(group, "_"), photos);
                                break;
                            }
                        }
                    }
                    break;
                case FlickrSourceType.Tags:
                    m_FlickrSettings.TagKeywords = keywords; // store this on the settings

                    // search using tags
                    Photos tagResults = null;
                    try
                    {
                        // When the connection check fails, tagResults stays null and the cached
                        // folder path below is taken.
                        if (WebFunctions.IsConnectedToInternet())
                        {
                            tagResults = flickr.PhotosSearch(parsedKeywords.ToArray(), TagMode.AnyTag, "", Properties.Settings.Default.MaxWebCachedImages, 1);
                        }
                    }
                    catch (Exception e)
                    {
                        // time to use the cache!
                        log.Error("Flickr tag search error", e);
                    }

                    // Offline or failed (no results), the folder of earlier searches is still found
                    // and counted, with nothing to download.
                    m_PhotoCollections.Add("Tags/" + FileSystemFunctions.ReplaceIllegalFilenameCharacters(keywords, "_"), tagResults);
                    if (tagResults == null)
                    {
                        // The folder's files are counted here. The loop below skips this null
                        // entry and so adds nothing to that count.
                        m_TotalPhotos = LoadAvailableFilenames().Count;
                    }
                    
                    break;
            }

            // create a downloader for each photo collection
            foreach (string key in m_PhotoCollections.Keys)
            {
                if (m_PhotoCollections[key] == null) continue;

                // TotalPhotos is Flickr's figure for the whole result, which can be larger than
                // the number of photos each downloader actually fetches.
                m_TotalPhotos += m_PhotoCollections[key].TotalPhotos;

                // cachePath is concatenated directly, so it is expected to end with a separator.
                // The downloader creates the folder if it is missing.
                FlickrDownloader downloader = new FlickrDownloader(cachePath + key + "/", m_PhotoCollections[key]);
                m_Downloaders.Add(downloader);
            }

        }

        public override RenderedImageInfo GetNextImage(ArrangementInfo arrangementInfo)
        {
            ValidateInitialized();

            RenderedImageInfo imageInfo = new RenderedImageInfo();
            // This throws before the try when the list is empty, so the exception reaches the
            // caller instead of turning into a null result.
            string filename = GetNextFilename();
            Bitmap original = null;

            try
            {
                original = (Bitmap)Image.FromFile(filename);
                Bitmap decorated = ImageDecorator.GetDecoratedPicture(original, this.pictureSourceSettings, arrangementInfo);
                // The decorator draws into a new bitmap, so the loaded file can be released right
                // away. This unlocks the cache file that Image.FromFile held open.
                original.Dispose();

                imageInfo.image = decorated;
                imageInfo.data = filename;

                return imageInfo;
            }
            catch (Exception e)
            {
                log.Error("Error getting image", e);
                if (original != null) original.Dispose();
            }

            // Reached only when loading or decorating failed, in which case the caller receives
            // null.
            return null;

        }

        public override void StopAndJoin(bool doMaintenance)
        {
            ValidateInitialized();
            base.StopAndJoin();
        }

        protected override void BeforeStop()
        {
            // Each downloader is stopped and waited for in turn, in list order.
            foreach (FlickrDownloader downloader in m_Downloaders)
            {
                downloader.StopAndJoin();
            }
        }
        

        public override void Reset() 
        {
            ValidateInitialized();
            m_Filenames = LoadAvailableFilenames();
        }
        
        private string GetNextFilename()
        {
            if (m_Filenames.Count == 0) 
            {
                throw new InvalidOperationException("There are no files in the list");
            }

            // rand comes from the base Cacher. Picking a random index and removing it draws
            // without replacement, so with 3 files three calls return all three in random order
            // and a fourth call throws.
            int selectedIndex = rand.Next(0, m_Filenames.Count);
            string filename = m_Filenames[selectedIndex];
            m_Filenames.RemoveAt(selectedIndex);
            return filename;
        }

        public override int GetAvailableFileCount()
        {
            ValidateInitialized();
            // This is the figure stored by the last search or count, not a fresh scan.
            // GetAvailableCachedCount rescans the disk on every call.
            return (int)m_TotalPhotos; 
        }

        public override int GetAvailableCachedCount()
        {
            log.Debug("returning available cached count");
            return LoadAvailableFilenames().Count;
        }

        protected override void DoWork()
        {
            ValidateInitialized();

            log.Debug("Flickr cacher starting " + m_Downloaders.Count + " downloaders");
            m_CompletionRaised = false;

            foreach (FlickrDownloader downloader in m_Downloaders)
            {
                // If a stop is requested part way through, the remaining downloaders are never
                // started. They never report as running, so they do not block the completion
                // check.
                if (stopThread)
                {
                    break;
                }

                // The handler is attached before Start, so a downloader that finishes at once
                // cannot complete unseen.
                downloader.WorkCompleted += new WorkCompleteEvent(downloader_WorkCompleted);
                downloader.Start();
            }
        }

        /// <summary>
        /// Reports completion only once no downloader is still running. Each downloader raises its
        /// event on its own thread, so more than one may reach this point; the lock lets only the
        /// first of them report it.
        /// </summary>
        void downloader_WorkCompleted(object sender, EventArgs e)
        {
            lock (m_Downloaders)
            {
                foreach (FlickrDownloader downloader in m_Downloaders)
                {
                    if (downloader.IsRunning)
                    {
                        return;
                    }
                }

                if (m_CompletionRaised) return;
                m_CompletionRaised = true;
            }

            // This is raised outside the lock, so subscribers run without m_Downloaders held.
            RaiseWorkCompleted();
            
        }

        private List<string> LoadAvailableFilenames()
        {
            string[] keys = new string[m_PhotoCollections.Keys.Count];
            m_PhotoCollections.Keys.CopyTo(keys, 0);
            for (int i = 0; i < keys.Length; i++)
            {
                // Each key becomes an absolute folder path with a trailing separator, such as
                // cachePath + "Tags/cats/".
                keys[i] = cachePath + keys[i] + "/";
            }

            // TopDirectoryOnly leaves out the thumbs and meta subfolders that each downloader
            // creates.
            List<string> files = LoadAvailableFilenames(keys, SearchOption.TopDirectoryOnly);

            Dictionary<string, int> excludedPictures = PhotoStackerController.GetExcludedPictureList(PhotoStackerController.GetConstants().FlickrExcludedPicturesFilename);
            if (excludedPictures.Count == 0) return files;

            List<string> legitimatePictures = new List<string>();
            foreach (string file in files)
            {   
                // Exclusions are matched on the file name without its extension, so "photo.jpg" is
                // dropped when "photo" is listed.
                if (!excludedPictures.ContainsKey(Path.GetFileNameWithoutExtension(file)))
                {
                    legitimatePictures.Add(file);
                }
            }

            return legitimatePictures;
        }

        public override Image GetFullSizeImage(string filename)
        {
            log.Debug("retrieving flickr image: " + filename);
            Image fullSize = null;
            // attempt to get the original image
            string directory = Path.GetDirectoryName(filename);
            string shortName = Path.GetFileNameWithoutExtension(filename);
            // Metadata sits in a meta subfolder beside the cached file, where
            // FlickrDownloader.SaveMetadata writes it as <name>.xml.
            string metapath = Path.Combine(directory, "meta/");
            metapath = Path.Combine(metapath, shortName + ".xml");
            
            log.Debug("looking for meta file: " + metapath);

            if (File.Exists(metapath))
            {
                // good, file exists
                FlickrMetadata metaData = FlickrMetadata.Deserialize(metapath);
                string tmpPath = null;
                log.Debug("downloading file");
                try
                {                    
                    // The larger image is downloaded from the medium-size URL into a temporary
                    // file. If no metadata exists, the small cached file is returned as it is.
                    tmpPath = Path.GetTempFileName();
                    string url = metaData.MediumUrl;
                    WebClient webClient = new WebClient();
                    webClient.DownloadFile(url, tmpPath);
                    using (Image downloaded = Image.FromFile(tmpPath))
                    {
                        // The image is copied into a new Bitmap so that the downloaded Image can
                        // be disposed and its file released for deletion in the finally block.
                        fullSize = new Bitmap(downloaded);
                    }
                }
                catch (Exception e)
                {
                    log.Error("Couldn't load full image", e);
                }
                finally
                {
                    // cleanup
                    try
                    {
                        // If GetTempFileName failed, tmpPath is still null. File.Exists returns
                        // false for null, so nothing is deleted.
                        if (File.Exists(tmpPath))
                        {
                            File.Delete(tmpPath);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("Couldn't delete temp file", e);
                    }


                }
                
            }
            else
            {
                log.Debug("just loading cached file");
                try
                {
                    // An image loaded this way keeps the cached file locked until the caller
                    // disposes it.
                    fullSize = Image.FromFile(filename);
                }
                catch (Exception e)
                {
                    log.Error("Couldn't load full image", e);
                }
            }

            // The result is null if the download, the decode or the load failed.
            return fullSize;
        }
    }
}
