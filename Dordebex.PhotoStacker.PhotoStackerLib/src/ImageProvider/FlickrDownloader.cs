/*
 * Downloads the small-size version of each photo in one Flickr result list into a single cache
 * folder, on its own worker thread. For every new file it also writes a JPEG thumbnail to a thumbs
 * subfolder and an XML metadata file to a meta subfolder. Files that already exist are skipped,
 * and the loop stops after MaxWebCachedImages photos, or earlier if a stop is requested. It always
 * ends by raising WorkCompleted, which FlickrCacher waits for from every downloader.
 */
using System;
using System.IO;
using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using Garbera.Util.Threading;
using Dordebex.Util.Imaging;
using FlickrNet;

namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    class FlickrDownloader : ThreadWorker
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private string m_cachePath;
        private Photos m_photos;

        /// <summary>
        /// Thumbnails are scaled to the width of the ExcludedPictureThumbSize constant.
        /// </summary>
        private int thumbSize = PhotoStackerController.GetConstants().ExcludedPictureThumbSize.Width;
        private string thumbPath = "thumbs";
        private string metaPath = "meta";

        public FlickrDownloader(string cachePath, Photos photos)
        {
            log.Debug("New Flickr downloader created, with cachePath: " + cachePath);
            m_cachePath = cachePath;
            m_photos = photos;
            // The relative names become subfolders of the cache path. CreateDirectory also creates
            // any missing parent folders, so the cache folder itself exists after construction.
            thumbPath = Path.Combine(cachePath, thumbPath);
            metaPath = Path.Combine(cachePath, metaPath);

            if (!Directory.Exists(thumbPath))
            {
                Directory.CreateDirectory(thumbPath);
            }

            if (!Directory.Exists(metaPath))
            {
                Directory.CreateDirectory(metaPath);
            }
        }
           
        protected override void DoWork()
        {
            log.Debug("Starting Flickr downloads");
            WebClient webClient = new WebClient();
            if (!Directory.Exists(m_cachePath))
            {
                Directory.CreateDirectory(m_cachePath);
            }

            int numberDownloaded = 0;
            // With no photo list, it still raises completion at once, so a waiting cacher is not
            // left hanging.
            if (m_photos == null)
            {
                webClient.Dispose();
                RaiseWorkCompleted();
                return;
            }

            log.Debug(m_photos.PhotoCollection.Count + " photos to download");
            foreach (Photo photo in m_photos.PhotoCollection)
            {
                if (stopThread) break;
                
                string url = photo.SmallUrl;
                
                // The cache name is the last segment of the small URL. The thumbnail and the
                // metadata file reuse this name, and FlickrCacher later finds the metadata by it.
                string filename = Path.GetFileName(url);
                string filepath = Path.Combine(m_cachePath, filename);
                string thumbpath = Path.Combine(thumbPath, filename);

                // check if we need to download this image
                if (!File.Exists(filepath))
                {
                    Bitmap original = null;
                    Bitmap thumb = null;
                    try
                    {
                        webClient.DownloadFile(url, filepath);
                        original = (Bitmap)Image.FromFile(filepath);
                        thumb = ImageTools.GetScaledImage(original, thumbSize);
                        original.Dispose();
                        log.Debug("saving: " + thumbpath);
                        thumb.Save(thumbpath, System.Drawing.Imaging.ImageFormat.Jpeg);
                        thumb.Dispose();

                        // let's write out some metadata
                        SaveMetadata(filename, photo);
                    }
                    catch (Exception e)
                    {
                        log.Error("Download error", e);
                        if (original != null) original.Dispose();
                        if (thumb != null) thumb.Dispose();
                        // the half-made entry goes, so that the next run downloads it again
                        File.Delete(filepath);
                    }
                }                
                
                // Every photo visited counts, whether it was downloaded, already cached or failed.
                // With a limit of 50 and 30 photos already present, at most 20 more downloads are
                // attempted before the loop ends.
                numberDownloaded++;
                // The denominator is the configured maximum, not the size of the photo list.
                RaiseStatusChanged("Downloaded image " + numberDownloaded + " of " + Properties.Settings.Default.MaxWebCachedImages);

                // only download as many images as we have specified
                if (numberDownloaded >= Properties.Settings.Default.MaxWebCachedImages) break;
            }

            log.Debug("Completed Flickr downloads, got " + numberDownloaded + " images");
            webClient.Dispose();
            RaiseWorkCompleted();
        }

        private void SaveMetadata(string filename, Photo photo)
        {
            // Written as meta/<name>.xml, where FlickrCacher.GetFullSizeImage looks for it.
            string pathToMeta = Path.Combine(metaPath, Path.GetFileNameWithoutExtension(filename) + ".xml");
            FlickrMetadata metadata = FlickrMetadata.FromPhoto(photo);
            metadata.Serialize(pathToMeta);
        }
    }
}
