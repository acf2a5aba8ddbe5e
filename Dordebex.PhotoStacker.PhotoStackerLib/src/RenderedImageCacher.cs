using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;
using log4net;

namespace Dordebex.PhotoStacker.PhotoStackerLib
{
    /// <summary>
    /// Remembers where each picture of a generation was drawn, so a point on the collage leads
    /// back to its picture, its description and its link.
    /// </summary>
    public class RenderedImageCacher
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ImageManager m_ImageManager;
        private SourceType m_SourceType;
        private List<Matrix> m_Transforms = new List<Matrix>();
        private List<Rectangle> m_Rectangles = new List<Rectangle>();
        private List<string> m_Data = new List<string>();

        public RenderedImageCacher(ImageManager imageManager)
        {
            m_ImageManager = imageManager;
            m_SourceType = imageManager.GetSourceType();
        }

        /// <summary>
        /// Records a drawn picture with the transform and rectangle used to draw it.
        /// </summary>
        public void AddImage(Matrix matrix, Rectangle rectangle, string data)
        {
            m_Transforms.Add(matrix.Clone());
            m_Rectangles.Add(rectangle);
            m_Data.Add(data);
        }

        public bool PointIsValidPhoto(Point point)
        {
            return GetImageIndex(point) >= 0;
        }

        /// <summary>
        /// The topmost (last drawn) picture under the point, or -1 for none.
        /// </summary>
        public int GetImageIndex(Point point)
        {
            for (int i = m_Transforms.Count - 1; i >= 0; i--)
            {
                Matrix inverse = m_Transforms[i].Clone();
                inverse.Invert();
                PointF[] points = { point };
                inverse.TransformPoints(points);
                if (m_Rectangles[i].Contains(Point.Round(points[0])))
                {
                    return i;
                }
            }
            return -1;
        }

        public Image GetImage(int index)
        {
            return m_ImageManager.GetFullSizeImage(m_Data[index]);
        }

        /// <summary>
        /// Describes the picture from the metadata file in the meta folder beside it; a local
        /// picture, or one without metadata, is described by its file name.
        /// </summary>
        public string GetImageInformation(int index)
        {
            string filename = m_Data[index];
            string metaFile = GetMetadataFilename(filename);
            switch (m_SourceType)
            {
                case SourceType.Flickr:
                    FlickrMetadata flickr = FlickrMetadata.Deserialize(metaFile);
                    if (flickr != null)
                    {
                        return "\"" + flickr.Title + "\" by " + flickr.User;
                    }
                    break;
                case SourceType.Picasa:
                    PicasaMetadata picasa = PicasaMetadata.Deserialize(metaFile);
                    if (picasa != null)
                    {
                        return "\"" + picasa.Title + "\" by " + picasa.User;
                    }
                    break;
                case SourceType.iTunes:
                    iTunesMetadata album = iTunesMetadata.Deserialize(metaFile);
                    if (album != null)
                    {
                        return album.Album + " by " + album.Artist;
                    }
                    break;
            }
            return Path.GetFileName(filename);
        }

        public string GetLinkText()
        {
            switch (m_SourceType)
            {
                case SourceType.Flickr:
                    return "View this photo on Flickr";
                case SourceType.Picasa:
                    return "View this photo on Picasa";
                default:
                    return "Open this picture";
            }
        }

        /// <summary>
        /// Opens the photo's web page for Flickr and Picasa, and the picture file itself for local
        /// pictures and album art.
        /// </summary>
        public void PerformLinkAction(int index)
        {
            string target = GetLinkTarget(index);
            log.Debug("Opening link: " + target);
            try
            {
                Process.Start(target);
            }
            catch (Exception ex)
            {
                log.Error("Could not open " + target, ex);
            }
        }

        private string GetLinkTarget(int index)
        {
            string filename = m_Data[index];
            string metaFile = GetMetadataFilename(filename);
            string url = null;
            switch (m_SourceType)
            {
                case SourceType.Flickr:
                    FlickrMetadata flickr = FlickrMetadata.Deserialize(metaFile);
                    if (flickr != null) url = flickr.WebUrl;
                    break;
                case SourceType.Picasa:
                    PicasaMetadata picasa = PicasaMetadata.Deserialize(metaFile);
                    if (picasa != null) url = string.IsNullOrEmpty(picasa.WebUrl) ? picasa.LargeUrl : picasa.WebUrl;
                    break;
            }
            return string.IsNullOrEmpty(url) ? filename : url;
        }

        private static string GetMetadataFilename(string filename)
        {
            return Path.Combine(Path.Combine(Path.GetDirectoryName(filename), "meta"),
                Path.GetFileNameWithoutExtension(filename) + ".xml");
        }
    }
}
