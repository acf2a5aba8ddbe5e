/*
 * Extracts the fields the cacher needs from one Picasa feed entry and exposes them read-only. The
 * constructor takes the author from the feed for a People search and from the entry for a Tags
 * search, and derives the author ID from the author URI. It reads title, summary, album and photo
 * IDs through PhotoAccessor and takes the full-size URL from the media content. It then keeps the
 * URL of the largest listed thumbnail. Any failure is logged and rethrown, so the constructor
 * never returns a partly filled object.
 */
using System;
using Google.GData.Photos;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;
using Google.GData.Extensions.MediaRss;
using log4net;
using System.Reflection;
using Google.GData.Extensions;
using Google.GData.Client;

namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    public class PicasaPhoto
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string m_ThumbUrl;
        private string m_FullPhotoUrl;
        private string m_Title;
        private string m_Author;
        private string m_AuthorId;
        private string m_AuthorURI;
        private string m_Summary;
        private string m_WebUrl;
        private string m_AlbumId;
        private string m_PhotoId;

        public PicasaPhoto(PicasaEntry entry, PicasaSourceType searchType)
        {
            log.Debug("Creating photo object");

            try
            {
                AtomPerson person = null;
                // For any other search type person stays null, and the next line throws into the
                // catch, which logs and rethrows.
                switch (searchType)
                {
                    case PicasaSourceType.People:
                        // Uses the first author of the feed the entry came from.
                        person = entry.Feed.Authors[0];
                        break;
                    case PicasaSourceType.Tags:
                        person = entry.Authors[0];
                        break;
                }

                m_Author = person.Name;
                m_AuthorURI = person.Uri.Content;
                // The ID is the text after the last "/"; a URI ending in "x/y/ann" gives "ann",
                // and a URI with no "/" gives the whole string, because LastIndexOf returns -1 and
                // Substring starts at 0.
                m_AuthorId = m_AuthorURI.Substring(m_AuthorURI.LastIndexOf("/") + 1);


                PhotoAccessor pa = new PhotoAccessor(entry);
                m_Title = pa.PhotoTitle;
                m_Summary = pa.PhotoSummary;
                m_AlbumId = pa.AlbumId;
                m_PhotoId = pa.Id;
                this.m_FullPhotoUrl = entry.Media.Content.Attributes["url"].ToString();

                MediaThumbnail selectedTh = null;

                // Keeps the thumbnail whose larger side beats the best so far. Thumbnails of
                // 72x48, 144x96 and 288x192 are each selected in turn, ending with the last one at
                // selectedSize 288. A missing size attribute makes int.Parse throw, so the
                // constructor fails.
                int selectedSize = 0;
                foreach (MediaThumbnail th in entry.Media.Thumbnails)
                {
                    int h = int.Parse(th.Attributes["width"] as string);
                    int w = int.Parse(th.Attributes["height"] as string);
                    if (h > selectedSize || w > selectedSize)
                    {
                        selectedTh = th;
                        selectedSize = Math.Max(h, w);
                    }
                }

                // With no thumbnails listed, ThumbUrl stays null.
                if (selectedTh != null)
                {
                    this.m_ThumbUrl = selectedTh.Attributes["url"].ToString();
                }
            }
            catch(Exception ex)
            {
                log.Error("Problem creating photo", ex);
                throw ex;
            }
        }

        public string ThumbUrl
        {
            get
            {
                return m_ThumbUrl;
            }
        }

        public string FullPhotoUrl
        {
            get
            {
                return m_FullPhotoUrl;
            }
        }

        public string Title
        {
            get
            {
                return m_Title;
            }
        }

        public string Author
        {
            get
            {
                return m_Author;
            }
        }

        public string AuthorId
        {
            get
            {
                return m_AuthorId;
            }
        }

        public string AuthorURI
        {
            get
            {
                return m_AuthorURI;
            }
        }

        public string Summary
        {
            get
            {
                return m_Summary;
            }
        }

        public string WebUrl
        {
            get
            {
                return m_WebUrl;
            }
        }

        public string AlbumId
        {
            get { return m_AlbumId; }
        }

        public string PhotoId
        {
            get { return m_PhotoId; }
        }
    }
}
