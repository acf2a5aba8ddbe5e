// Stand-in for FlickrNet, the Flickr web service's client, which no package registry serves.
// Only the members that PhotoStacker calls. The service's data is a local folder, named by the
// environment variable PHOTOSTACKER_FLICKR_DATA (default ~/PhotoStackerStubData/flickr):
// people/<user name>/ holds that user's photos and its subfolders are photosets, and
// groups/<group name>/ holds the group's pool. Photo URLs are file:// URLs of those files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FlickrNet
{
    public enum TagMode
    {
        AnyTag,
        AllTags
    }

    public class FlickrException : Exception
    {
        public FlickrException(string message) : base(message)
        {
        }
    }

    public class Flickr
    {
        private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        /// <summary>
        /// Stored but never read in this stub, while FlickrNet uses these to limit its cache of
        /// downloaded responses.
        /// </summary>
        public static long CacheSizeLimit { get; set; }
        public static TimeSpan CacheTimeout { get; set; }

        public string ApiKey { get; set; }

        /// <summary>
        /// Only stored in this stub; the real service rejects calls made with an invalid key.
        /// </summary>
        public Flickr(string apiKey)
        {
            ApiKey = apiKey;
        }

        public static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PHOTOSTACKER_FLICKR_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PhotoStackerStubData"), "flickr");
                }
                return folder;
            }
        }

        /// <summary>
        /// The user id is the path of the user's folder below people/.
        /// </summary>
        public FoundUser PeopleFindByUsername(string username)
        {
            return new FoundUser(FindFolder("people", username, "User not found: " + username));
        }

        public Person PeopleGetInfo(string userId)
        {
            return new Person(Path.GetFileName(UserFolder(userId)));
        }

        public Photosets PhotosetsGetList(string userId)
        {
            Photosets sets = new Photosets();
            foreach (string folder in Directory.GetDirectories(UserFolder(userId)).OrderBy(f => f))
            {
                sets.PhotosetCollection.Add(new Photoset(Path.GetFileName(folder), userId + "/" + Path.GetFileName(folder)));
            }
            return sets;
        }

        public Photo[] PhotosetsGetPhotos(string photosetId)
        {
            string folder = Path.Combine(Path.Combine(DataFolder, "people"), photosetId);
            if (!Directory.Exists(folder))
            {
                throw new FlickrException("Photoset not found: " + photosetId);
            }
            string userId = photosetId.Substring(0, photosetId.IndexOf('/'));
            return ListPictures(folder, SearchOption.TopDirectoryOnly).Select(f => new Photo(f, userId)).ToArray();
        }

        /// <summary>
        /// All of the user's photos, those in photosets included.
        /// </summary>
        public Photos PhotosSearch(PhotoSearchOptions options)
        {
            List<Photo> found = ListPictures(UserFolder(options.UserId), SearchOption.AllDirectories)
                .Select(f => new Photo(f, options.UserId)).ToList();
            return Page(found, options.PerPage, options.Page);
        }

        /// <summary>
        /// Matches the tags against the words of every photo's file name, people and groups alike.
        /// </summary>
        public Photos PhotosSearch(string[] tags, TagMode tagMode, string text, int perPage, int page)
        {
            List<Photo> found = new List<Photo>();
            foreach (string user in ListFolders("people"))
            {
                found.AddRange(ListPictures(user, SearchOption.AllDirectories).Select(f => new Photo(f, Path.GetFileName(user))));
            }
            foreach (string group in ListFolders("groups"))
            {
                found.AddRange(ListPictures(group, SearchOption.AllDirectories).Select(f => new Photo(f, OwnerOf(f))));
            }
            found = found.Where(p => MatchesTags(p.Title, tags, tagMode))
                .GroupBy(p => Path.GetFileName(p.SmallUrl)).Select(g => g.First()).ToList();
            return Page(found, perPage, page);
        }

        public GroupSearchResults GroupsSearch(string text)
        {
            GroupSearchResults results = new GroupSearchResults();
            foreach (string group in ListFolders("groups"))
            {
                string name = Path.GetFileName(group);
                if (name.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    results.Groups.Add(new GroupSearchResult(name, name));
                }
            }
            return results;
        }

        public Photos GroupPoolGetPhotos(string groupId, int perPage, int page)
        {
            string folder = FindFolder("groups", groupId, "Group not found: " + groupId);
            return Page(ListPictures(folder, SearchOption.AllDirectories).Select(f => new Photo(f, OwnerOf(f))).ToList(), perPage, page);
        }

        /// <summary>
        /// A pool photo belongs to the user whose folder holds a file of the same name.
        /// </summary>
        private static string OwnerOf(string filename)
        {
            foreach (string user in ListFolders("people"))
            {
                if (ListPictures(user, SearchOption.AllDirectories).Any(f => Path.GetFileName(f) == Path.GetFileName(filename)))
                {
                    return Path.GetFileName(user);
                }
            }
            return null;
        }

        private static bool MatchesTags(string title, string[] tags, TagMode tagMode)
        {
            string[] words = title.ToLowerInvariant().Split(new char[] { ' ', '_', '-', '.', ',' }, StringSplitOptions.RemoveEmptyEntries);
            Func<string, bool> hasTag = tag => words.Contains(tag.Trim().ToLowerInvariant());
            return tagMode == TagMode.AllTags ? tags.All(hasTag) : tags.Any(hasTag);
        }

        private static Photos Page(List<Photo> found, int perPage, int page)
        {
            // A page size above 500 is used in full here, while the service caps a page at 500
            // photos.
            if (perPage <= 0)
            {
                perPage = 100;
            }
            if (page <= 0)
            {
                page = 1;
            }
            Photos photos = new Photos();
            // TotalPages rounds up, so 250 photos at 100 a page give 3; a page past the end comes
            // back empty rather than failing.
            photos.PhotoCollection = new PhotoCollection();
            photos.PhotoCollection.AddRange(found.Skip((page - 1) * perPage).Take(perPage));
            photos.TotalPhotos = found.Count;
            photos.PhotosPerPage = perPage;
            photos.TotalPages = (found.Count + perPage - 1) / perPage;
            return photos;
        }

        private static string UserFolder(string userId)
        {
            return FindFolder("people", userId, "Unknown user id: " + userId);
        }

        private static string FindFolder(string kind, string name, string error)
        {
            foreach (string folder in ListFolders(kind))
            {
                if (string.Equals(Path.GetFileName(folder), name == null ? null : name.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return folder;
                }
            }
            throw new FlickrException(error);
        }

        private static IEnumerable<string> ListFolders(string kind)
        {
            string folder = Path.Combine(DataFolder, kind);
            return Directory.Exists(folder) ? Directory.GetDirectories(folder).OrderBy(f => f) : Enumerable.Empty<string>();
        }

        internal static IEnumerable<string> ListPictures(string folder, SearchOption option)
        {
            return Directory.GetFiles(folder, "*", option)
                .Where(f => PictureExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f);
        }
    }

    public class FoundUser
    {
        public FoundUser(string userId)
        {
            UserId = Path.GetFileName(userId);
        }

        public string UserId { get; private set; }
    }

    public class Person
    {
        public Person(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; private set; }
    }

    public class Photoset
    {
        public Photoset(string title, string photosetId)
        {
            Title = title;
            PhotosetId = photosetId;
        }

        public string Title { get; private set; }
        public string PhotosetId { get; private set; }
    }

    public class PhotosetCollection : List<Photoset>
    {
    }

    public class Photosets
    {
        public Photosets()
        {
            PhotosetCollection = new PhotosetCollection();
        }

        public PhotosetCollection PhotosetCollection { get; set; }
    }

    public class GroupSearchResult
    {
        public GroupSearchResult(string groupName, string groupId)
        {
            GroupName = groupName;
            GroupId = groupId;
        }

        public string GroupName { get; private set; }
        public string GroupId { get; private set; }
    }

    public class GroupSearchResults
    {
        public GroupSearchResults()
        {
            Groups = new List<GroupSearchResult>();
        }

        public List<GroupSearchResult> Groups { get; private set; }
    }

    public class PhotoSearchOptions
    {
        public PhotoSearchOptions(string userId)
        {
            UserId = userId;
            Page = 1;
        }

        public string UserId { get; set; }
        public int PerPage { get; set; }
        public int Page { get; set; }
    }

    public class PhotoCollection : List<Photo>
    {
    }

    public class Photos
    {
        public PhotoCollection PhotoCollection { get; set; }
        public int TotalPages { get; set; }
        public int TotalPhotos { get; set; }
        public int PhotosPerPage { get; set; }
    }

    /// <summary>
    /// One picture file: its URLs are the file's own file:// URL, its title the file name.
    /// </summary>
    public class Photo
    {
        public Photo(string filename, string userId)
        {
            string url = new Uri(Path.GetFullPath(filename)).AbsoluteUri;
            SmallUrl = url;
            MediumUrl = url;
            LargeUrl = url;
            WebUrl = url;
            Title = Path.GetFileNameWithoutExtension(filename);
            DateUploaded = File.GetLastWriteTime(filename);
            UserId = userId;
        }

        public string SmallUrl { get; private set; }
        public string MediumUrl { get; private set; }
        public string LargeUrl { get; private set; }
        public string Title { get; private set; }
        public DateTime DateUploaded { get; private set; }
        public string WebUrl { get; private set; }
        public string UserId { get; private set; }
    }
}
