/*
 * Tests the picture sources end to end: each test starts from Library.Clean, points
 * PhotoStackerController at a local folder, iTunes, Flickr or Picasa source through
 * SetImageManager, and checks what lands in the cache, mostly through Library.CachedCount. Where
 * SetImageManager gets true as its second argument, the test polls with TestSupport.WaitUntil
 * before asserting, since the pictures arrive while the test goes on. The one-argument form is
 * checked at once against what is already cached. All tests share the controller's single image
 * manager, so each call replaces the one before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Garbera.Util.Files;
using Xunit;

namespace PhotoStacker.Tests
{
    public class CacherTests
    {
        /// <summary>
        /// Writes the names one per line into an exclusion list. The tests then expect the cached
        /// count to drop at once, with no new image manager set.
        /// </summary>
        private static void Exclude(string listFile, params string[] names)
        {
            FileSystemFunctions.WriteFileLines(listFile, new List<string>(names));
        }

        [Fact]
        public void LocalCacherIndexesPicturesAndSubfolders()
        {
            Library.Clean();
            string folder = Library.PictureFolder(3);
            TestSupport.MakePicture(Path.Combine(folder, "sub", "deep.jpg"), 100, 100, System.Drawing.Color.Red);

            // The second argument of Library.Local decides whether subfolders count: three
            // top-level pictures give 3, and with it set, the sub/deep.jpg made above makes 4.
            PhotoStackerController.SetImageManager(Library.Local(folder, false));
            Assert.Equal(3, Library.CachedCount());
            PhotoStackerController.SetImageManager(Library.Local(folder, true));
            Assert.Equal(4, Library.CachedCount());
            // The index is read only once caching has ended and StopCaching(true) has run; it then
            // holds one line per picture, 4 in all.
            TestSupport.WaitUntil(() => !PhotoStackerController.GetImageManager().IsCaching(), 30);
            PhotoStackerController.GetImageManager().StopCaching(true);

            string[] index = File.ReadAllLines(Library.C.LocalCachedImagesFilename);
            Assert.Equal(4, index.Length);
            // Each index line has four '|' fields, and the second names the cached copy inside
            // LocalCachePath.
            string[] fields = index[0].Split('|');
            Assert.Equal(4, fields.Length);
            Assert.True(File.Exists(Path.Combine(Library.C.LocalCachePath, fields[1])));
        }

        [Fact]
        public void LocalCacherRejectsABadIndexFileAndAnEmptyFolder()
        {
            Library.Clean();
            // A line whose last two fields are words rather than numbers makes SetImageManager
            // throw FormatException, so the index is read while the manager is being set.
            File.WriteAllText(Library.C.LocalCachedImagesFilename, "a.jpg|1.jpg|wide|high\n");
            Assert.Throws<FormatException>(() => PhotoStackerController.SetImageManager(Library.Local(Library.PictureFolder(1), false)));
            // Deleting the index lets the empty folder below start without the bad line.
            File.Delete(Library.C.LocalCachedImagesFilename);
            PhotoStackerController.SetImageManager(Library.Local(Library.PictureFolder(0), false));
            Assert.Equal(0, Library.CachedCount());
            // With nothing cached, asking for an image throws InvalidOperationException; only the
            // unreadable file below gives null instead.
            Assert.Throws<InvalidOperationException>(() => PhotoStackerController.GetImageManager().GetNextImage(new Dordebex.PhotoStacker.PhotoStackerLib.Arrangement.ArrangementInfo(0, 0, 10, 10)));

            // A file that is no picture gives no image rather than an error.
            string broken = TestSupport.NewFolder("broken");
            File.WriteAllText(Path.Combine(broken, "broken.jpg"), "not a picture");
            PhotoStackerController.SetImageManager(Library.Local(broken, false));
            Assert.Null(PhotoStackerController.GetImageManager().GetNextImage(new Dordebex.PhotoStacker.PhotoStackerLib.Arrangement.ArrangementInfo(0, 0, 10, 10)));
        }

        [Fact]
        public void ITunesCoversAreExtractedAndExcluded()
        {
            Library.Clean();
            string root = StandInData.Root;
            StandInData.InstallITunes(true);
            PictureSourceSettings settings = new PictureSourceSettings(SourceType.iTunes);
            PhotoStackerController.SetImageManager(settings, true);
            TestSupport.WaitUntil(() => !PhotoStackerController.GetImageManager().IsCaching(), 30);

            // Two albums give two cached covers. Album_One is expected at the top of the cache,
            // and Album_Two also under thumbs and full, with its metadata under meta.
            Assert.Equal(2, Library.CachedCount());
            string cache = Library.C.iTunesCachePath;
            Assert.True(File.Exists(Path.Combine(cache, "Album_One.jpg")));
            Assert.True(File.Exists(Path.Combine(cache, "thumbs", "Album_Two.jpg")));
            Assert.True(File.Exists(Path.Combine(cache, "full", "Album_Two.jpg")));
            iTunesMetadata meta = iTunesMetadata.Deserialize(Path.Combine(cache, "meta", "Album_Two.xml"));
            Assert.Equal("Artist B", meta.Artist);

            // Excluding Album_One by its name without extension drops the count from 2 to 1.
            Exclude(Library.C.iTunesExcludedArtFilename, "Album_One");
            Assert.Equal(1, Library.CachedCount());
        }

        [Fact]
        public void ITunesWithoutTheInstallExtractsNothing()
        {
            Library.Clean();
            string root = StandInData.Root;
            StandInData.InstallITunes(false);
            // With iTunes reported as not installed, a caching run ends with nothing cached.
            Assert.False(PhotoStackerController.iTunesIsInstalled());
            PhotoStackerController.SetImageManager(new PictureSourceSettings(SourceType.iTunes), true);
            TestSupport.WaitUntil(() => !PhotoStackerController.GetImageManager().IsCaching(), 30);
            Assert.Equal(0, Library.CachedCount());
            // Puts the install back for the tests that follow.
            StandInData.InstallITunes(true);
        }

        private static PictureSourceSettings Flickr(FlickrSourceType type, string keywords)
        {
            PictureSourceSettings settings = new PictureSourceSettings(SourceType.Flickr);
            settings.FlickrSourceSettings.SourceType = type;
            settings.FlickrSourceSettings.Keywords = keywords;
            return settings;
        }

        [Fact]
        public void FlickrSearchesDownloadIntoTheCache()
        {
            Library.Clean();
            string root = StandInData.Root;
            // After SetImageManager, the settings' People list holds only alice: the name with no
            // match is dropped from the same settings object that was passed in.
            PictureSourceSettings people = Flickr(FlickrSourceType.People, "alice, nobody");
            PhotoStackerController.SetImageManager(people, true);
            TestSupport.WaitUntil(() => Library.CachedCount() == 3, 30);
            Assert.Equal(new[] { "alice" }, people.FlickrSourceSettings.People);
            string folder = Path.Combine(Library.C.FlickrCachePath, "People", "alice");
            // The thumbnail and then the metadata follow each download.
            TestSupport.WaitUntil(() => File.Exists(Path.Combine(folder, "meta", "city_night.xml")), 30);
            Assert.True(File.Exists(Path.Combine(folder, "thumbs", "city_night.jpg")));
            FlickrMetadata meta = FlickrMetadata.Deserialize(Path.Combine(folder, "meta", "city_night.xml"));
            Assert.Equal("alice", meta.User);
            Assert.Equal("city_night", meta.Title);

            // Only the named photoset of the user.
            PhotoStackerController.SetImageManager(Flickr(FlickrSourceType.People, "alice%Holidays"), true);
            // The user%photoset form narrows the cache count to the single picture of that set.
            TestSupport.WaitUntil(() => Library.CachedCount() == 1, 30);

            // A download that is no picture leaves nothing in the cache for later runs to skip.
            PhotoStackerController.SetImageManager(Flickr(FlickrSourceType.People, "carol"), true);
            TestSupport.WaitUntil(() => File.Exists(Path.Combine(Library.C.FlickrCachePath, "People", "carol", "meta", "forest_walk.xml")), 30);
            Assert.Equal(1, Library.CachedCount());

            PictureSourceSettings groups = Flickr(FlickrSourceType.Groups, "beaches");
            PhotoStackerController.SetImageManager(groups, true);
            TestSupport.WaitUntil(() => Library.CachedCount() == 2, 30);
            // The group keyword "beaches" comes back as "Beaches", the group's own spelling.
            Assert.Equal(new[] { "Beaches" }, groups.FlickrSourceSettings.Groups);

            PhotoStackerController.SetImageManager(Flickr(FlickrSourceType.Tags, "beach"), true);
            TestSupport.WaitUntil(() => Library.CachedCount() == 2, 30);
            Assert.Equal(2, PhotoStackerController.GetImageManager().GetAvailableImageCount());
            // Several tags share one folder, online and offline.
            PhotoStackerController.SetImageManager(Flickr(FlickrSourceType.Tags, "beach, night"), true);
            TestSupport.WaitUntil(() => Library.CachedCount() == 3, 30);
            PhotoStackerController.SetImageManager(Flickr(FlickrSourceType.Tags, "beach, night"));
            Assert.Equal(3, Library.CachedCount());

            // Offline counting finds the same cache, less the excluded pictures.
            PhotoStackerController.SetImageManager(Flickr(FlickrSourceType.Tags, "beach"));
            Assert.Equal(2, PhotoStackerController.GetImageManager().GetAvailableImageCount());
            Exclude(Library.C.FlickrExcludedPicturesFilename, "beach_party");
            Assert.Equal(1, Library.CachedCount());
            // An empty tag list finds nothing, even with pictures cached for other tags.
            PhotoStackerController.SetImageManager(Flickr(FlickrSourceType.Tags, ""));
            Assert.Equal(0, Library.CachedCount());
        }

        private static PictureSourceSettings Picasa(PicasaSourceType type, string keywords)
        {
            PictureSourceSettings settings = new PictureSourceSettings(SourceType.Picasa);
            settings.PicasaSourceSettings.SourceType = type;
            settings.PicasaSourceSettings.Keywords = keywords;
            return settings;
        }

        [Fact]
        public void PicasaSearchesDownloadIntoTheCache()
        {
            Library.Clean();
            string root = StandInData.Root;
            // Two pictures are expected from "bob, nobody", all of them from bob. For a name with
            // no user folder, the Picasa service throws GDataRequestException.
            PictureSourceSettings people = Picasa(PicasaSourceType.People, "bob, nobody");
            PhotoStackerController.SetImageManager(people, true);
            TestSupport.WaitUntil(() => Library.CachedCount() == 2, 30);
            Assert.Equal(2, PhotoStackerController.GetImageManager().GetAvailableImageCount());
            string folder = Path.Combine(Library.C.PicasaCachePath, "People", "bob");
            TestSupport.WaitUntil(() => File.Exists(Path.Combine(folder, "meta", "old_forest.xml")), 30);
            Assert.True(File.Exists(Path.Combine(folder, "thumbs", "old_forest.jpg")));
            PicasaMetadata meta = PicasaMetadata.Deserialize(Path.Combine(folder, "meta", "old_forest.xml"));
            Assert.Equal("bob", meta.User);
            // AlbumId is the album folder's name under users/bob, as PicasaService fills it.
            Assert.Equal("Trip", meta.AlbumId);

            // Of the two feeds the Picasa service supports, tags can only use the all feed, which
            // matches words of file names. For example, lake_house splits on '_' into lake and
            // house, and so meets the tag lake.
            PhotoStackerController.SetImageManager(Picasa(PicasaSourceType.Tags, "lake"), true);
            TestSupport.WaitUntil(() => Library.CachedCount() == 2, 30);
            PhotoStackerController.SetImageManager(Picasa(PicasaSourceType.Tags, "lake, forest"), true);
            TestSupport.WaitUntil(() => Library.CachedCount() == 3, 30);
            PhotoStackerController.SetImageManager(Picasa(PicasaSourceType.Tags, "lake, forest"));
            Assert.Equal(3, Library.CachedCount());
            PhotoStackerController.SetImageManager(Picasa(PicasaSourceType.Tags, "lake"));
            // Excluding lake_house drops the two lake pictures to 1.
            Exclude(Library.C.PicasaExcludedPicturesFilename, "lake_house");
            Assert.Equal(1, Library.CachedCount());
        }
    }
}
