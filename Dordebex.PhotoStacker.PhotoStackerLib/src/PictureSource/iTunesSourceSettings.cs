/*
 * Two switches for the iTunes source, exposed as read/write properties.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib.PictureSource
{
    public class iTunesSourceSettings
    {
        /// <summary>
        /// Starts true; AllowEmptyCdCases keeps the bool default of false.
        /// </summary>
        private bool m_IncludeCdCase = true;
        private bool m_AllowEmptyCdCases;

        public bool IncludeCdCase
        {
            get { return m_IncludeCdCase; }
            set { m_IncludeCdCase = value; }
        }

        public bool AllowEmptyCdCases
        {
            get { return m_AllowEmptyCdCases; }
            set { m_AllowEmptyCdCases = value; }
        }
    }
}
