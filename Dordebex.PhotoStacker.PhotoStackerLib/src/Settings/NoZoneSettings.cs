namespace Dordebex.PhotoStacker.PhotoStackerLib.Settings
{
    /// <summary>
    /// The screen zones that generated pictures keep out of: the four edge zones are
    /// Constants.NoZoneSize pixels wide along their screen edges, and the middle zone is the area
    /// inside them.
    /// </summary>
    public class NoZoneSettings : SettingsBase
    {
        private bool m_BlockTop;
        private bool m_BlockLeft;
        private bool m_BlockRight;
        private bool m_BlockBottom;
        private bool m_BlockMiddle;

        public bool BlockTop
        {
            get { return m_BlockTop; }
            set { m_BlockTop = value; }
        }

        public bool BlockLeft
        {
            get { return m_BlockLeft; }
            set { m_BlockLeft = value; }
        }

        public bool BlockRight
        {
            get { return m_BlockRight; }
            set { m_BlockRight = value; }
        }

        public bool BlockBottom
        {
            get { return m_BlockBottom; }
            set { m_BlockBottom = value; }
        }

        public bool BlockMiddle
        {
            get { return m_BlockMiddle; }
            set { m_BlockMiddle = value; }
        }
    }
}
