/*
 * Builds the application's file paths and a few configured limits, all through one instance
 * created when the type is first used. The constructor works out a per-user folder under the
 * roaming application data folder and the folder holding the executing assembly. It then creates
 * the Local, iTunes and Flickr cache folders and the tile folder if they are missing. Each path
 * property joins a base folder with the subfolder and file name constants below, so every folder
 * path ends in a slash. The limit properties read Properties.Settings.Default on every access.
 * LicenseKey and AllowAutoUpdateCheck load user settings through PhotoStackerController on every
 * access.
 */
using System;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using System.IO;
using System.Drawing;
using System.Reflection;

namespace Dordebex.PhotoStacker.PhotoStackerLib
{
    public class Constants
    {
        /// <summary>
        /// This runs once, from the m_Instance initializer. Directory.CreateDirectory also creates
        /// missing parent folders, so the user folder and Cache folder come into being here. The
        /// Picasa cache folder is not created here. An exception thrown here surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        private Constants()
        {
            // The special folder path has no trailing slash, so USER_SUBFOLDER starts with a
            // slash. Every path built from it ends in a slash, so file names are added
            // straight on.
            m_UserFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                                    + USER_SUBFOLDER;
            // A slash is added so the exe folder matches the user folder and subfolder names
            // join on directly.
            m_ExeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/";
            if (!Directory.Exists(LocalCachePath))
            {
                Directory.CreateDirectory(LocalCachePath);
            }
            if (!Directory.Exists(iTunesCachePath))
            {
                Directory.CreateDirectory(iTunesCachePath);
            }
            if (!Directory.Exists(FlickrCachePath))
            {
                Directory.CreateDirectory(FlickrCachePath);
            }
            if (!Directory.Exists(TileStoragePath))
            {
                Directory.CreateDirectory(TileStoragePath);
            }
        }
        
        /// <summary>
        /// Every caller receives the same instance, so the paths are fixed for the life of the
        /// process.
        /// </summary>
        public static Constants GetInstance()
        {
            return m_Instance;
        }

        /// <summary>
        /// The folder constants end in a slash so that they join directly onto one another and onto
        /// file names.
        /// </summary>
        private const string USER_SUBFOLDER = @"/Dordebex/PhotoStacker/";
        private const string CACHE_SUBFOLDER = @"Cache/";
        private const string ITUNES_CACHE_SUBFOLDER = @"iTunes/";
        private const string LOCAL_CACHE_SUBFOLDER = @"Local/";
        private const string FLICKR_CACHE_SUBFOLDER = @"Flickr/";
        private const string PICASA_CACHE_SUBFOLDER = @"Picasa/";
        private const string TILE_STORAGE_SUBFOLDER = @"Tiles/";
        private const string ITUNES_EXCLUDED_ART_FILENAME = "excluded_album_art.txt";
        private const string FLICKR_EXCLUDED_PICTURES_FILENAME = "excluded_flickr_pictures.txt";
        private const string PICASA_EXCLUDED_PICTURES_FILENAME = "excluded_picasa_pictures.txt";
        private const string LOCAL_CACHED_IMAGE_KEYS_FILENAME = "local_cached_image_keys.txt";
        private const string AUTO_UPDATE_FILENAME = "Update.xml";
        private const string BACKGROUND_PICTURE_COPY_FILENAME = "background_picture.jpg";
        private string m_UserFolder;
        private string m_ExeFolder;
        /// <summary>
        /// Static initializers run in textual order, so this runs before log is assigned; the
        /// constructor must not use log.
        /// </summary>
        private static Constants m_Instance = new Constants();

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string UserFolder
        {
            get { return m_UserFolder; }
        }

        /// <summary>
        /// The tile folder is the only path here built on the executable's folder; all other paths
        /// sit under the user folder.
        /// </summary>
        public string TileStoragePath
        {
            get { return m_ExeFolder + TILE_STORAGE_SUBFOLDER; }
        }

        public string CachePath
        {
            get { return m_UserFolder + CACHE_SUBFOLDER; }
        }

        /// <summary>
        /// Example: the application data folder followed by "/Dordebex/PhotoStacker/Cache/iTunes/".
        /// </summary>
        public string iTunesCachePath
        {
            get { return CachePath + ITUNES_CACHE_SUBFOLDER; }
        }

        public string LocalCachePath
        {
            get { return CachePath + LOCAL_CACHE_SUBFOLDER; }
        }

        public string FlickrCachePath
        {
            get { return CachePath + FLICKR_CACHE_SUBFOLDER; }
        }

        public string PicasaCachePath
        {
            get { return CachePath + PICASA_CACHE_SUBFOLDER; }
        }
        
        /// <summary>
        /// The copy sits in the user folder. BackgroundGenerator falls back to it when the chosen
        /// background picture file is missing.
        /// </summary>
        public string BackgroundPictureCopyFilename
        {
            get { return UserFolder + BACKGROUND_PICTURE_COPY_FILENAME; }
        }

        public string iTunesExcludedArtFilename
        {
            get { return CachePath + ITUNES_EXCLUDED_ART_FILENAME; }
        }

        public string FlickrExcludedPicturesFilename
        {
            get { return CachePath + FLICKR_EXCLUDED_PICTURES_FILENAME; }
        }

        public string PicasaExcludedPicturesFilename
        {
            get { return CachePath + PICASA_EXCLUDED_PICTURES_FILENAME; }
        }

        public string LocalCachedImagesFilename
        {
            get { return CachePath + LOCAL_CACHED_IMAGE_KEYS_FILENAME; }
        }

        public string AutoUpdateFilename
        {
            get { return UserFolder + AUTO_UPDATE_FILENAME; }
        }

        /// <summary>
        /// The user settings are loaded again on every read, so a changed key is picked up without
        /// restarting.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                UserSettings settings = (UserSettings)PhotoStackerController.LoadSettings(SettingsType.User);
                return settings.LicenseKey;
            }
        }
        
        public int MaxPictureSize
        {
            get
            { 
                return Properties.Settings.Default.MaxAllowedPictureSize; 
            }
        }

        public int MinPictureSize
        {
            get
            {
                return Properties.Settings.Default.MinAllowedPictureSize;
            }
        }

        public int MaxWallpaperPictures
        {
            get
            {
                return Properties.Settings.Default.MaxWallpaperPictures;
            }
        }

        public int MaxWebCachedImages
        {
            get
            {
                return Properties.Settings.Default.MaxWebCachedImages;
            }
        }

        /// <summary>
        /// Returns the NoZoneWidth setting under the name NoZoneSize.
        /// </summary>
        public int NoZoneSize
        {
            get
            {
                return Properties.Settings.Default.NoZoneWidth;
            }
        }

        public Size ExcludedPictureThumbSize
        {
            get
            {
                return Properties.Settings.Default.ExcludedArtDisplaySize;
            }
        }

        public string DownloadSource
        {
            get
            {
                return Properties.Settings.Default.DownloadSource;
            }
        }

        /// <summary>
        /// Like LicenseKey, this reloads the user settings on each read.
        /// </summary>
        public bool AllowAutoUpdateCheck
        {
            get
            {
                UserSettings settings = (UserSettings)PhotoStackerController.LoadSettings(SettingsType.User);
                return settings.AllowAutoUpdateCheck;
            }
        }

        public string FlickrKey
        {
            get
            {
                return Properties.Settings.Default.FlickrAPIKey;
            }
        }
    }
}
