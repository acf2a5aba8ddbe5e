/*
 * Stores what is known about one cached Picasa photo: the full image URL, the thumbnail URL used
 * for the cached copy, the web page URL, title, author name and ID, album ID and photo ID.
 * FromPhoto copies these from a PicasaPhoto. Serialize and Deserialize round-trip the object
 * through an XML file with XmlSerializer, which relies on the public parameterless constructor and
 * the read/write properties. PicasaDownloader writes one such file per photo into the cache's meta
 * folder, and PicasaCacher.GetFullSizeImage reads it back to fetch LargeUrl.
 */
using System;
using Dordebex.PhotoStacker.PhotoStackerLib.Properties;
using System.Xml.Serialization;
using System.IO;
using log4net;
using System.Reflection;

namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    public class PicasaMetadata
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string user;
        private string mediumUrl;
        private string largeUrl;
        private string title;
        private DateTime dateUploaded;
        private string webUrl;
        private string m_AlbumId;
        private string m_PhotoId;
        private string m_AuthorId;

        public string User
        {
            get { return user; }
            set { user = value; }
        }

        public string MediumUrl
        {
            get { return mediumUrl; }
            set { mediumUrl = value; }
        }

        public string LargeUrl
        {
            get { return largeUrl; }
            set { largeUrl = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public DateTime DateUploaded
        {
            get { return dateUploaded; }
            set { dateUploaded = value; }
        }

        public string WebUrl
        {
            get { return webUrl; }
            set { webUrl = value; }
        }

        public string AlbumId
        {
            get
            {
                return m_AlbumId;
            }
            set
            {
                m_AlbumId = value;
            }
        }

        public string PhotoId
        {
            get
            {
                return m_PhotoId;
            }
            set
            {
                m_PhotoId = value;
            }
        }

        public string AuthorId
        {
            get
            {
                return m_AuthorId;
            }
            set
            {
                m_AuthorId = value;
            }
        }

        /// <summary>
        /// LargeUrl takes FullPhotoUrl and MediumUrl takes ThumbUrl; GetFullSizeImage depends on
        /// LargeUrl holding the full-size image address.
        /// </summary>
        public static PicasaMetadata FromPhoto(PicasaPhoto photo)
        {
            PicasaMetadata fd = new PicasaMetadata();
            fd.LargeUrl = photo.FullPhotoUrl;
            fd.MediumUrl = photo.ThumbUrl;
            fd.WebUrl = photo.WebUrl;
            fd.Title = photo.Title;
            fd.User = photo.Author;
            fd.AuthorId = photo.AuthorId;
            fd.AlbumId = photo.AlbumId;
            fd.PhotoId = photo.PhotoId;

            return fd;
        }

        /// <summary>
        /// Returns null for a missing file (not logged) or for a read or parse failure (logged), so
        /// callers must check before using the result.
        /// </summary>
        public static PicasaMetadata Deserialize(string filename)
        {
            PicasaMetadata fd = null;
            if (!File.Exists(filename))
            {
                return fd;
            }

            FileStream fs = null;
            try
            {
                fs = new FileStream(filename, FileMode.Open);
                XmlSerializer ser = new XmlSerializer(typeof(PicasaMetadata));

                fd = (PicasaMetadata)ser.Deserialize(fs);
            }
            catch (Exception e)
            {
                log.Error("Problem loading picasa metadata for: " + filename, e);
            }
            finally
            {
                // fs is null if opening failed, so only a stream that was actually opened is
                // closed.
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return fd;
        }

        /// <summary>
        /// Overwrites the target because of FileMode.Create. Errors are logged and not thrown, so a
        /// failed save does not stop the download loop that calls it.
        /// </summary>
        public void Serialize(string filename)
        {
            XmlSerializer ser = new XmlSerializer(this.GetType());
            FileStream fs = null;
            try
            {
                fs = new FileStream(filename, FileMode.Create);
                ser.Serialize(fs, this);
            }
            catch (Exception e)
            {
                log.Error("Problem saving picasa metadata", e);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
    }
}
