using System.Drawing;

namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    /// <summary>
    /// One decorated picture handed out by a cacher, with the data (its file name) that
    /// RenderedImageCacher keeps to find the picture again.
    /// </summary>
    public class RenderedImageInfo
    {
        public Image image;
        public string data;
    }
}
