/*
 * Holds how the base of the wallpaper is painted: the background type, a solid colour kept as an
 * int array of red, green and blue, a tile file path, a picture file path and the picture's
 * opacity (default 0.5). getBackgroundColor and setBackgroundColor convert between the stored
 * array and System.Drawing.Color.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib.Settings
{
    public class BackgroundSettings : SettingsBase
    {
        private int[] m_BackgroundColor = { 25, 25, 25 };
        private BackgroundType m_BackgroundType;
        private string m_BackgroundTile;
        private string m_BackgroundPicture;
        private float m_PictureOpacity = 0.5f;

        public BackgroundType BackgroundType
        {
            get { return m_BackgroundType; }
            set { m_BackgroundType = value; }
        }

        public int[] BackgroundColor
        {
            get { return m_BackgroundColor; }
            set { m_BackgroundColor = value; }
        }

        public string BackgroundTile
        {
            get { return m_BackgroundTile; }
            set { m_BackgroundTile = value; }
        }

        public string BackgroundPicture
        {
            get { return m_BackgroundPicture; }
            set { m_BackgroundPicture = value; }
        }

        public float PictureOpacity
        {
            get { return m_PictureOpacity; }
            set { m_PictureOpacity = value; }
        }

        public System.Drawing.Color getBackgroundColor()
        {
            // If the array has fewer than three entries, the result is black. Entries after the
            // third are ignored. A value outside 0 to 255 makes Color.FromArgb throw.
            if (m_BackgroundColor.Length < 3)
            {
                return System.Drawing.Color.Black;
            }
            return System.Drawing.Color.FromArgb(m_BackgroundColor[0],
                                                m_BackgroundColor[1],
                                                m_BackgroundColor[2]);
        }

        /// <summary>
        /// Alpha is dropped. A new array replaces the old one, so code still holding the old array
        /// does not see the change.
        /// </summary>
        public void setBackgroundColor(System.Drawing.Color newColor)
        {
            int[] newSettings = new int[3];
            newSettings[0] = newColor.R;
            newSettings[1] = newColor.G;
            newSettings[2] = newColor.B;
            BackgroundColor = newSettings;
        }

    }
}
