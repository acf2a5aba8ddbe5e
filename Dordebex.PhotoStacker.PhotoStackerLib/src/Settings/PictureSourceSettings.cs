/*
 * Settings for where pictures come from: SourceType picks the active source, and one sub-settings
 * object per source is created up front, so none is null after construction. The controller loads
 * and saves this class as XML through public get/set properties and the parameterless constructor.
 * Equals compares SourceType and then only the fields of the active source, while Clone builds a
 * new instance from the current values.
 */
using System;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;

namespace Dordebex.PhotoStacker.PhotoStackerLib.Settings
{
    public class PictureSourceSettings : SettingsBase, ICloneable
    {
        private SourceType m_SourceType;
        private iTunesSourceSettings m_iTunesSourceSettings = new iTunesSourceSettings();
        private LocalSourceSettings m_LocalSourceSettings = new LocalSourceSettings();
        private FlickrSourceSettings m_FlickrSourceSettings = new FlickrSourceSettings();

        /// <summary>
        /// Defaults to the local source; XmlSerializer needs this parameterless constructor.
        /// </summary>
        public PictureSourceSettings() : this(SourceType.Local)
        {
        }

        /// <summary>
        /// The local path starts at the user's My Pictures folder whatever source is chosen; field
        /// initializers have already created all sub-settings before this body runs.
        /// </summary>
        public PictureSourceSettings(SourceType source)
        {
            m_SourceType = source;
            m_LocalSourceSettings.SourcePath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        }

        public SourceType SourceType
        {
            get { return m_SourceType; }
            set { m_SourceType = value; }
        }

        public iTunesSourceSettings iTunesSourceSettings
        {
            get { return m_iTunesSourceSettings; }
            set { m_iTunesSourceSettings = value; }
        }

        public LocalSourceSettings LocalSourceSettings
        {
            get { return m_LocalSourceSettings; }
            set { m_LocalSourceSettings = value; }
        }

        public FlickrSourceSettings FlickrSourceSettings
        {
            get { return m_FlickrSourceSettings; }
            set { m_FlickrSourceSettings = value; }
        }

        public PicasaSourceSettings PicasaSourceSettings
        {
            get { return m_PicasaSourceSettings; }
            set { m_PicasaSourceSettings = value; }
        }

        /// <summary>
        /// Though declared after the properties, this initializer runs with the others before any
        /// constructor body.
        /// </summary>
        private PicasaSourceSettings m_PicasaSourceSettings = new PicasaSourceSettings();

        /// <summary>
        /// SourceType is copied, and the iTunes, local and Flickr objects are assigned by
        /// reference, so the clone shares those objects with the original and changes to their
        /// fields show in both.
        /// </summary>
        public object Clone()
        {
            PictureSourceSettings newSettings = new PictureSourceSettings();
            newSettings.SourceType = this.SourceType;
            newSettings.iTunesSourceSettings = this.iTunesSourceSettings;
            newSettings.LocalSourceSettings = this.LocalSourceSettings;
            newSettings.FlickrSourceSettings = this.FlickrSourceSettings;
            return newSettings;
        }

        /// <summary>
        /// obj is cast directly, so null throws NullReferenceException and another type throws
        /// InvalidCastException. Only the active source's fields are compared: two Local settings
        /// with the same path and subfolder flag are equal even if their Flickr keywords differ.
        /// String fields use string !=, which compares text, not references.
        /// </summary>
        public override bool Equals(object obj)
        {
            PictureSourceSettings compareSettings = (PictureSourceSettings)obj;

            if (compareSettings.m_SourceType != this.m_SourceType)
            {
                return false;
            }

            switch (m_SourceType)
            {
                // For Flickr only the mode and four keyword strings are compared; the name lists,
                // FavoritesKeywords, ContactKeywords and FlickrKey are not.
                case SourceType.Flickr:
                    if (compareSettings.FlickrSourceSettings.SourceType != this.FlickrSourceSettings.SourceType)
                    {
                        return false;
                    }
                    if (compareSettings.FlickrSourceSettings.Keywords != this.FlickrSourceSettings.Keywords)
                    {
                        return false;
                    }
                    if (compareSettings.FlickrSourceSettings.GroupKeywords != this.FlickrSourceSettings.GroupKeywords)
                    {
                        return false;
                    }
                    if (compareSettings.FlickrSourceSettings.PeopleKeywords != this.FlickrSourceSettings.PeopleKeywords)
                    {
                        return false;
                    }
                    if (compareSettings.FlickrSourceSettings.TagKeywords != this.FlickrSourceSettings.TagKeywords)
                    {
                        return false;
                    }
                    break;
                case SourceType.Picasa:
                    if (compareSettings.PicasaSourceSettings.SourceType != this.PicasaSourceSettings.SourceType)
                    {
                        return false;
                    }
                    if (compareSettings.PicasaSourceSettings.Keywords != this.PicasaSourceSettings.Keywords)
                    {
                        return false;
                    }
                    if (compareSettings.PicasaSourceSettings.PeopleKeywords != this.PicasaSourceSettings.PeopleKeywords)
                    {
                        return false;
                    }
                    if (compareSettings.PicasaSourceSettings.TagKeywords != this.PicasaSourceSettings.TagKeywords)
                    {
                        return false;
                    }
                    break;
                case SourceType.iTunes:
                    if (compareSettings.iTunesSourceSettings.AllowEmptyCdCases != this.iTunesSourceSettings.AllowEmptyCdCases)
                    {
                        return false;
                    }
                    if (compareSettings.iTunesSourceSettings.IncludeCdCase != this.iTunesSourceSettings.IncludeCdCase)
                    {
                        return false;
                    }
                    break;
                // A different SourcePath string, including one differing only in case, makes the
                // settings unequal.
                case SourceType.Local:
                    if (compareSettings.LocalSourceSettings.SourcePath != this.LocalSourceSettings.SourcePath)
                    {
                        return false;
                    }
                    if (compareSettings.LocalSourceSettings.IncludeSubfolders != this.LocalSourceSettings.IncludeSubfolders)
                    {
                        return false;
                    }
                    break;
            }

            return true;
        }
    }
}
