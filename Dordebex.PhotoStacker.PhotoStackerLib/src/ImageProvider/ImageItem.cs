/*
 * Pairs a key string with a file name. Both properties only get and set their fields.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    class ImageItem
    {
        private string m_key;
        private string m_filename;

        public string Key
        {
            get { return m_key; }
            set { m_key = value; }
        }
        public string Filename
        {
            get { return m_filename; }
            set { m_filename = value; }
        }
    }
}
