/*
 * Holds an original file name, a cache file name, and a width and height. The properties only get
 * and set their fields, with no checks and no logic.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    class ImageInfo
    {
        private string m_OriginalFilename;
        private string m_CacheFilename;
        private int m_Width;
        private int m_Height;

        public string OriginalFilename
        {
            get { return m_OriginalFilename; }
            set { m_OriginalFilename = value; }
        }
        public string CacheFilename
        {
            get { return m_CacheFilename; }
            set { m_CacheFilename = value; }
        }
        public int Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }
        public int Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }
    }
}
