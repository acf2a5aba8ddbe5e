/*
 * Folder and subfolder choice for the local source; both start at their type defaults here, and
 * PictureSourceSettings fills in a My Pictures path.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib.PictureSource
{
    public class LocalSourceSettings
    {
        private string m_SourcePath;
        private bool m_IncludeSubfolders;

        public string SourcePath
        {
            get { return m_SourcePath; }
            set { m_SourcePath = value; }
        }

        public bool IncludeSubfolders
        {
            get { return m_IncludeSubfolders; }
            set { m_IncludeSubfolders = value; }
        }
    }
}
