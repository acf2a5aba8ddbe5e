// Stand-in for Google's GData client (Google.GData.Client, .Photos, .Extensions and
// .Extensions.MediaRss) for the Picasa web service, which no package registry serves. Only the
// members that PhotoStacker calls. The service's data is a local folder, named by the environment
// variable PHOTOSTACKER_PICASA_DATA (default ~/PhotoStackerStubData/picasa): users/<user>/<album>/
// holds photos. A user feed (.../feed/api/user/<user>/) lists that user's photos, an "all" query
// matches the words of the photos' file names. URLs are file:// URLs of those files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Google.GData.Client;
using Google.GData.Extensions;
using Google.GData.Extensions.MediaRss;

namespace Google.GData.Client
{
    /// <summary>
    /// Unlike the GData client, which sends each query to the web service, Query here resolves the
    /// query's base URI to picture files under DataFolder. It sets TotalResults to every match and
    /// builds entries for at most NumberToRetrieve of them, each with content and one thumbnail
    /// pointing at the file itself.
    /// </summary>
    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message) : base(message)
        {
        }
    }

    public class AtomUri
    {
        public AtomUri(string content)
        {
            Content = content;
        }

        public string Content { get; private set; }
    }

    public class AtomPerson
    {
        public AtomPerson(string name, string uri)
        {
            Name = name;
            Uri = new AtomUri(uri);
        }

        public string Name { get; private set; }
        public AtomUri Uri { get; private set; }
    }
}

namespace Google.GData.Extensions
{
    /// <summary>
    /// The media:group of an entry: the photo itself and its thumbnails.
    /// </summary>
    public class MediaGroup
    {
        public MediaGroup()
        {
            Thumbnails = new List<MediaThumbnail>();
        }

        public MediaContent Content { get; set; }
        public List<MediaThumbnail> Thumbnails { get; private set; }
    }
}

namespace Google.GData.Extensions.MediaRss
{
    public class MediaContent
    {
        public MediaContent()
        {
            Attributes = new Dictionary<string, object>();
        }

        public Dictionary<string, object> Attributes { get; private set; }
    }

    public class MediaThumbnail : MediaContent
    {
    }
}

namespace Google.GData.Photos
{
    public class PicasaQuery
    {
        private readonly string m_BaseUri;

        public PicasaQuery(string baseUri)
        {
            m_BaseUri = baseUri;
        }

        public string Query { get; set; }
        public int NumberToRetrieve { get; set; }

        public Uri Uri
        {
            get
            {
                string uri = m_BaseUri;
                if (!string.IsNullOrEmpty(Query))
                {
                    // Uri carries only the q parameter in this stub, while GData's query also
                    // writes NumberToRetrieve into the URI as max-results; here that count is
                    // applied only inside PicasaService.Query.
                    uri += "?q=" + Uri.EscapeDataString(Query);
                }
                return new Uri(uri);
            }
        }

        internal string BaseUri
        {
            get { return m_BaseUri; }
        }
    }

    public class PhotoQuery : PicasaQuery
    {
        public PhotoQuery(string baseUri) : base(baseUri)
        {
        }
    }

    public class PicasaFeed
    {
        public PicasaFeed()
        {
            Entries = new List<PicasaEntry>();
            Authors = new List<AtomPerson>();
        }

        public List<PicasaEntry> Entries { get; private set; }
        public List<AtomPerson> Authors { get; private set; }
        public int TotalResults { get; set; }
    }

    public class PicasaEntry
    {
        public PicasaEntry()
        {
            Authors = new List<AtomPerson>();
            Media = new MediaGroup();
        }

        public PicasaFeed Feed { get; set; }
        public List<AtomPerson> Authors { get; private set; }
        public MediaGroup Media { get; private set; }
        internal string Title { get; set; }
        internal string AlbumId { get; set; }
        internal string Id { get; set; }
    }

    public class PhotoAccessor
    {
        private readonly PicasaEntry m_Entry;

        public PhotoAccessor(PicasaEntry entry)
        {
            m_Entry = entry;
        }

        public string PhotoTitle { get { return m_Entry.Title; } }
        public string PhotoSummary { get { return m_Entry.Title + " (" + m_Entry.AlbumId + ")"; } }
        public string AlbumId { get { return m_Entry.AlbumId; } }
        public string Id { get { return m_Entry.Id; } }
    }

    public class PicasaService
    {
        private const string USER_FEED = "/feed/api/user/";
        private const string ALL_FEED = "/feed/api/all";
        private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        public PicasaService(string applicationName)
        {
            ApplicationName = applicationName;
        }

        public string ApplicationName { get; private set; }

        public static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PHOTOSTACKER_PICASA_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PhotoStackerStubData"), "picasa");
                }
                return folder;
            }
        }

        public PicasaFeed Query(PicasaQuery query)
        {
            string uri = query.BaseUri;
            string usersFolder = Path.Combine(DataFolder, "users");
            PicasaFeed feed = new PicasaFeed();
            List<string[]> found = new List<string[]>();   // user, album, file

            int userPos = uri.IndexOf(USER_FEED, StringComparison.Ordinal);
            if (userPos >= 0)
            {
                string user = uri.Substring(userPos + USER_FEED.Length).Trim('/');
                string userFolder = Path.Combine(usersFolder, user);
                if (user.Length == 0 || !Directory.Exists(userFolder))
                {
                    throw new GDataRequestException("Unknown user: " + user);
                }
                feed.Authors.Add(Author(userFolder));
                found.AddRange(ListPhotos(userFolder));
            }
            else if (uri.EndsWith(ALL_FEED, StringComparison.Ordinal))
            {
                string[] words = SplitWords(query.Query ?? "");
                foreach (string userFolder in Directory.Exists(usersFolder) ? Directory.GetDirectories(usersFolder).OrderBy(f => f) : Enumerable.Empty<string>())
                {
                    found.AddRange(ListPhotos(userFolder).Where(p => SplitWords(Path.GetFileNameWithoutExtension(p[2])).Intersect(words).Any()));
                }
            }
            else
            {
                throw new GDataRequestException("Unsupported feed: " + uri);
            }

            feed.TotalResults = found.Count;
            int count = query.NumberToRetrieve > 0 ? query.NumberToRetrieve : found.Count;
            foreach (string[] photo in found.Take(count))
            {
                feed.Entries.Add(CreateEntry(feed, photo));
            }
            return feed;
        }

        private static PicasaEntry CreateEntry(PicasaFeed feed, string[] photo)
        {
            string url = new Uri(Path.GetFullPath(photo[2])).AbsoluteUri;
            PicasaEntry entry = new PicasaEntry();
            entry.Feed = feed;
            entry.Authors.Add(Author(photo[0]));
            entry.Title = Path.GetFileNameWithoutExtension(photo[2]);
            entry.AlbumId = photo[1];
            entry.Id = entry.Title;
            entry.Media.Content = new MediaContent();
            entry.Media.Content.Attributes["url"] = url;

            // The thumbnail here is the full picture: it has the same URL and the width and height
            // of the whole image, where Picasa listed scaled thumbnail images.
            MediaThumbnail thumbnail = new MediaThumbnail();
            thumbnail.Attributes["url"] = url;
            using (Image image = Image.FromFile(photo[2]))
            {
                thumbnail.Attributes["width"] = image.Width.ToString();
                thumbnail.Attributes["height"] = image.Height.ToString();
            }
            entry.Media.Thumbnails.Add(thumbnail);
            return entry;
        }

        private static AtomPerson Author(string userFolder)
        {
            return new AtomPerson(Path.GetFileName(userFolder), new Uri(Path.GetFullPath(userFolder)).AbsoluteUri);
        }

        private static IEnumerable<string[]> ListPhotos(string userFolder)
        {
            foreach (string album in Directory.GetDirectories(userFolder).OrderBy(f => f))
            {
                foreach (string file in Directory.GetFiles(album).OrderBy(f => f))
                {
                    if (PictureExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                    {
                        yield return new string[] { userFolder, Path.GetFileName(album), file };
                    }
                }
            }
        }

        private static string[] SplitWords(string text)
        {
            return text.ToLowerInvariant().Split(new char[] { ' ', '_', '-', '.', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
