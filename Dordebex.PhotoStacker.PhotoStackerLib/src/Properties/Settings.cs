/*
 * Exposes read-only application values through one shared instance; every getter looks its own
 * name up in the ApplicationSettingsBase indexer and casts the result to the declared type.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib.Properties {
    /// <summary>
    ///   The library's application settings. Each default below holds until the program's config
    ///   file overrides it in its applicationSettings section.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that calls from several threads are serialized; the
        /// static initializer creates it once, when the type is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Application scope gives no setter here, so the value comes from the default or the
        /// config file and is not changed at run time.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400")]
        public int MaxAllowedPictureSize {
            get {
                // The indexer key must equal the property name exactly, because the base class
                // looks the value up by that name.
                return ((int)(this["MaxAllowedPictureSize"]));
            }
        }
        
        /// <summary>
        /// Together with MaxAllowedPictureSize the default range is 50 to 400; the two values are
        /// read independently of each other.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int MinAllowedPictureSize {
            get {
                return ((int)(this["MinAllowedPictureSize"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int MaxWallpaperPictures {
            get {
                return ((int)(this["MaxWallpaperPictures"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int MaxWebCachedImages {
            get {
                return ((int)(this["MaxWebCachedImages"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400")]
        public int MaxCachedImageSize {
            get {
                return ((int)(this["MaxCachedImageSize"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("250")]
        public int NoZoneWidth {
            get {
                return ((int)(this["NoZoneWidth"]));
            }
        }
        
        /// <summary>
        /// The default text goes through the Size type converter, so "100, 100" reads as a width of
        /// 100 and a height of 100.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100, 100")]
        public global::System.Drawing.Size ExcludedArtDisplaySize {
            get {
                return ((global::System.Drawing.Size)(this["ExcludedArtDisplaySize"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("03")]
        public string DownloadSource {
            get {
                return ((string)(this["DownloadSource"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FlickrAPIKey {
            get {
                return ((string)(this["FlickrAPIKey"]));
            }
        }
        
        /// <summary>
        /// Read as int, so the config value must be a whole number within Int32 range.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("52428800")]
        public int FlickrNetCacheSizeLimit {
            get {
                return ((int)(this["FlickrNetCacheSizeLimit"]));
            }
        }
    }
}
