/*
 * Holds a product's version record, parsed from a "major.minor[.increment][b]" string into numeric
 * parts, along with a name, description and product URL. Deserialize loads it as XML from a local
 * file or an http/https address. Because XmlSerializer sets Version through its setter, the
 * parsing runs again on load, so the numeric parts follow the loaded text. CompareTo then orders
 * two records by major, minor, increment and finally the beta flag.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Net;

namespace Garbera.Updater
{
    public class VersionInfo : IComparable<VersionInfo>
    {
        #region Constants
        private const string VERSION_DELIMITER = ".";
        #endregion 

        private string m_Version;
        /// <summary>
        /// Only ParseVersion sets these; with no public setter, XmlSerializer does not write the
        /// parsed parts, only the Version text they come from.
        /// </summary>
        private int m_MajorVersion;
        private int m_MinorVersion;
        private int m_Increment;
        private bool m_IsBeta;
        private string m_ProductName;
        private string m_Description;
        private string m_ProductURL;

        public string Version
        {
            get { return m_Version; }
            // Every assignment reparses, which keeps the numeric fields consistent with the text;
            // text that int.Parse cannot read makes it throw here.
            set 
            { 
                m_Version = value; 
                ParseVersion();
            }
        }
        public int MajorVersion
        {
            get { return m_MajorVersion; }
        }
        public int MinorVersion
        {
            get { return m_MinorVersion; }
        }
        public int Increment
        {
            get { return m_Increment; }
        }
        public bool IsBeta
        {
            get { return m_IsBeta; }
        }

        public string ProductName
        {
            get { return m_ProductName; }
            set { m_ProductName = value; }
        }
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }
        public string ProductURL
        {
            get { return m_ProductURL; }
            set { m_ProductURL = value; }
        }

        private void ParseVersion()
        {
            // Null or empty text sets every part to -1, so such a record compares below any parsed
            // version.
            if (string.IsNullOrEmpty(m_Version))
            {
                m_MajorVersion = -1;
                m_MinorVersion = -1;
                m_Increment = -1;
                m_IsBeta = false;

                return;
            }

            int endPos;
            // A trailing "b" or "B" marks a beta, and endPos stops before it so the letter is left
            // out of the numeric parts.
            if (m_Version.ToLower().EndsWith("b"))
            {
                m_IsBeta = true;
                endPos = m_Version.Length - 1;
            }
            else
            {
                m_IsBeta = false;
                endPos = m_Version.Length;
            }

            int firstIndexOfDelim = m_Version.IndexOf(VERSION_DELIMITER);
            int secondIndexOfDelim = m_Version.IndexOf(VERSION_DELIMITER, firstIndexOfDelim + 1);
            // a major.minor version has no increment part: it counts as 0
            if (secondIndexOfDelim < 0)
                secondIndexOfDelim = endPos;

            m_MajorVersion = int.Parse(m_Version.Substring(0, firstIndexOfDelim));
            m_MinorVersion = int.Parse(m_Version.Substring(firstIndexOfDelim + 1, secondIndexOfDelim - firstIndexOfDelim - 1));
            // Example "1.2.3b": endPos is 5 and the delimiters sit at 1 and 3, giving major 1,
            // minor 2, and an increment read from the one character at index 4, so 3. For "1.2b"
            // the second delimiter becomes endPos 3, the minor part is "2", and the increment is
            // 0.
            m_Increment = secondIndexOfDelim < endPos ? int.Parse(m_Version.Substring(secondIndexOfDelim + 1, endPos - secondIndexOfDelim - 1)) : 0;
        }

        #region Serialize / Deserialize

        /// <summary>
        /// Serializes current VersionInfo object into file
        /// </summary>
        /// <param name="filename">full path of outupt xml file</param>
        /// <returns>true if can serialize and save into file; 
        ///          false otherwise.</returns>
        public bool Serialize(string filename)
        {
            // Returns false instead of throwing when the file cannot be created or written; the
            // stream is still closed in finally.
            bool success = true;

            XmlSerializer serializer = null;
            FileStream fs = null;

            try
            {
                serializer = new XmlSerializer(typeof(VersionInfo));
                fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
                serializer.Serialize(fs, this);
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return success;
        }

        /// <summary>
        /// Create VersionInfo object from serialized file or http url
        /// </summary>
        /// <param name="filename">full path of input xml file, or http url</param>
        /// <returns>If successful, return VersionInfo object;
        ///          otherwise, return null.</returns>
        public static VersionInfo Deserialize(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException("Filename cannot be null or empty");
            }

            Stream reader = null;
            VersionInfo versionInfo = null;

            try
            {
                if (filename.StartsWith("http://") || filename.StartsWith("https://"))
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(filename);
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    reader = response.GetResponseStream();
                }
                else
                {
                    reader = new FileStream(filename, FileMode.Open, FileAccess.Read);
                }

                XmlSerializer mySerializer = new XmlSerializer(typeof(VersionInfo));
                versionInfo = (VersionInfo)mySerializer.Deserialize(reader);
            }
            catch
            {
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            // Any failure in fetching, opening or parsing is swallowed, so callers get null rather
            // than an exception; only an empty name throws.
            return versionInfo;
        }
        #endregion

        #region IComparable<VersionInfo> Members

        /// <summary>
        /// Returns 1, -1 or 0 from the first part that differs. For example, 1.2.3 against 1.10.0
        /// gives -1 because minor 2 is below 10, which an ordinal comparison of the raw strings
        /// would reverse.
        /// </summary>
        public int CompareTo(VersionInfo other)
        {
            #region MajorVersion
            // major version is highest
            if (this.MajorVersion > other.MajorVersion)
                return 1;

            if (this.MajorVersion < other.MajorVersion)
                return -1;
            #endregion

            #region MinorVersion
            // if major version the same, headto minor version
            if (this.MinorVersion > other.MinorVersion)
                return 1;

            if (this.MinorVersion < other.MinorVersion)
                return -1;
            #endregion

            #region Increment
            // if Minor version the same, headto Increment
            if (this.Increment > other.Increment)
                return 1;

            if (this.Increment < other.Increment)
                return -1;
            #endregion

            #region IsBeta
            // if Major, Minor, increment the same, beta is lower
            if (this.IsBeta == true && other.IsBeta == false)
                return -1;

            if (this.IsBeta == false && other.IsBeta == true)
                return 1;
            #endregion

            return 0;  // must be the same
        }

        #endregion
    }
}
