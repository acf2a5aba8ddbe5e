/*
 * A settings bag of plain get and set properties over their own fields, with no checks or links
 * between the values.
 */
using System.Collections.Generic;

namespace Dordebex.PhotoStacker.PhotoStackerLib.PictureSource
{
    public class PicasaSourceSettings
    {
        private string m_Keywords;
        private PicasaSourceType m_SourceType;
        /// <summary>
        /// People starts as an empty list rather than null, but the setter accepts any list, null
        /// included, and stores that same list object, so later changes made through the caller's
        /// reference show here too.
        /// </summary>
        private List<string> m_People = new List<string>();
        private string m_PeopleKeywords;
        private string m_TagKeywords;

        public string Keywords
        {
            get { return m_Keywords; }
            set { m_Keywords = value; }
        }

        public PicasaSourceType SourceType
        {
            get { return m_SourceType; }
            set { m_SourceType = value; }
        }

        public List<string> People
        {
            get { return m_People; }
            set { m_People = value; }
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
    }
}
