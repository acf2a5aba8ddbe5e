/*
 * Holds Flickr source options: a mode choosing people, groups or tags, lists of names, a keyword
 * string for each category and a key. All are public get/set properties, which the XML serializer
 * writes and reads when PictureSourceSettings is saved and loaded.
 */
using System.Collections.Generic;

namespace Dordebex.PhotoStacker.PhotoStackerLib.PictureSource
{
    /// <summary>
    /// People is the default mode since it has value 0.
    /// </summary>
    public enum FlickrSourceType
    {
        People,
        Groups,
        Tags
    }

    public class FlickrSourceSettings
    {
        /// <summary>
        /// General keyword string, compared in PictureSourceSettings.Equals along with the mode and
        /// the people, tag and group keywords.
        /// </summary>
        private string m_Keywords;
        private FlickrSourceType m_SourceType;
        private List<string> m_People;
        private List<string> m_Groups;
        private List<string> m_Favorites;
        private List<string> m_Contacts;
        /// <summary>
        /// The keyword strings start null, not empty; PictureSourceSettings.Equals compares them
        /// with string !=, so null and empty count as different.
        /// </summary>
        private string m_PeopleKeywords;
        private string m_TagKeywords;
        private string m_GroupKeywords;
        private string m_FavoritesKeywords;
        private string m_ContactKeywords;
        /// <summary>
        /// No default; stays null until set.
        /// </summary>
        private string m_FlickrKey;

        /// <summary>
        /// Creates all four lists so callers can add names without a null check; a setter can still
        /// replace a list, including with null.
        /// </summary>
        public FlickrSourceSettings()
        {
            m_Contacts = new List<string>();
            m_Favorites = new List<string>();
            m_Groups = new List<string>();
            m_People = new List<string>();
        }

        public string Keywords
        {
            get { return m_Keywords; }
            set { m_Keywords = value; }
        }

        public FlickrSourceType SourceType
        {
            get { return m_SourceType; }
            set { m_SourceType = value; }
        }

        public List<string> People
        {
            get { return m_People; }
            set { m_People = value; }
        }

        public List<string> Groups
        {
            get { return m_Groups; }
            set { m_Groups = value; }
        }

        public List<string> Favorites
        {
            get { return m_Favorites; }
            set { m_Favorites = value; }
        }

        public List<string> Contacts
        {
            get { return m_Contacts; }
            set { m_Contacts = value; }
        }

        public string PeopleKeywords
        {
            get { return m_PeopleKeywords; }
            set { m_PeopleKeywords = value; }
        }

        public string TagKeywords
        {
            get { return m_TagKeywords; }
            set { m_TagKeywords = value; }
        }

        public string GroupKeywords
        {
            get { return m_GroupKeywords; }
            set { m_GroupKeywords = value; }
        }

        public string FavoritesKeywords
        {
            get { return m_FavoritesKeywords; }
            set { m_FavoritesKeywords = value; }
        }

        public string ContactKeywords
        {
            get { return m_ContactKeywords; }
            set { m_ContactKeywords = value; }
        }

        public string FlickrKey
        {
            get { return m_FlickrKey; }
            set { m_FlickrKey = value; }
        }
    }
}
