/*
 * Holds the layout choices for a wallpaper: picture count, picture size, rotation range, opacity,
 * layout style, square pictures and no-zone settings. Each field has a default set in its
 * initializer. The default picture size is half of Constants.MaxPictureSize, so building these
 * settings also creates the Constants instance. Two static helpers use the primary screen's size
 * to convert between a tile count and a tile side length.
 */
using System;
using System.Drawing;
using System.Reflection;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using System.Windows.Forms;

namespace Dordebex.PhotoStacker.PhotoStackerLib.Settings
{
    public class ArrangementSettings : SettingsBase
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private int m_PictureCount = 10;
        /// <summary>
        /// This reads the configured maximum when the object is constructed, not each time
        /// PictureSize is read.
        /// </summary>
        private int m_PictureSize = PhotoStackerController.GetConstants().MaxPictureSize / 2;
        private int m_RotationRange = 20;
        private float m_PictureOpacity = 1;
        private LayoutStyle m_LayoutStyle = LayoutStyle.Scattered;
        private bool m_ForceSquarePictures;
        private NoZoneSettings m_NoZoneSettings = new NoZoneSettings();
        
        
        public int PictureCount
        {
            get { return m_PictureCount; }
            set { m_PictureCount = value; }
        }

        public int PictureSize
        {
            get { return m_PictureSize; }
            set { m_PictureSize = value; }
        }

        public int RotationRange
        {
            get { return m_RotationRange; }
            set { m_RotationRange = value; }
        }

        public float PictureOpacity
        {
            get { return m_PictureOpacity; }
            set { m_PictureOpacity = value; }
        }

        public LayoutStyle LayoutStyle
        {
            get { return m_LayoutStyle; }
            set { m_LayoutStyle = value; }
        }

        public bool ForceSquarePictures
        {
            get { return m_ForceSquarePictures; }
            set { m_ForceSquarePictures = value; }
        }

        public NoZoneSettings NoZoneSettings
        {
            get { return m_NoZoneSettings; }
            set { m_NoZoneSettings = value; }
        }

        /// <summary>
        /// Finds a square tile side that fills the screen width exactly with whole columns, using
        /// roughly count tiles. If the grid is larger than count, it drops a row and recomputes
        /// from that. Example on 1920x1080 with count 10: space per picture is 207360, side 455, 4
        /// columns, size 480, 3 rows. 12 is more than 10, so rows become 2, the cell is 540,
        /// columns 3, and the result is 640.
        /// </summary>
        public static int GetTiledPictureSizeFromCount(int count)
        {
            log.Debug("Calculating tile size from count: " + count);
            Size ScreenSize = Screen.PrimaryScreen.Bounds.Size;
            log.Debug("Screensize: " + ScreenSize.ToString());
            double ScreenSpace = ScreenSize.Width * ScreenSize.Height;
            double presumedSpacePerPicture = ScreenSpace / count;
            int sideLength = (int)Math.Sqrt(presumedSpacePerPicture);

            int colCount = ScreenSize.Width / sideLength;
            if (colCount < 1) colCount = 1;
            // Ceiling makes the columns cover the full width, at the cost of up to a pixel of
            // overlap past the edge.
            int size = (int)Math.Ceiling((float)ScreenSize.Width / (float)colCount);

            log.Debug("Initial cols: " + colCount);
            int rowCount = (int)Math.Ceiling((float)ScreenSize.Height / (float)size);
            if (rowCount < 1) rowCount = 1;
            log.Debug("Initial rows: " + rowCount);

            int cellSize;
            if (colCount * rowCount > count)
            {
                rowCount = ScreenSize.Height / size;
                cellSize = (int)Math.Ceiling((float)ScreenSize.Height / (float)rowCount);
                colCount = ScreenSize.Width / cellSize;
                if (colCount < 1) colCount = 1;
                size = (int)Math.Ceiling((float)ScreenSize.Width / (float)colCount);
            }

            log.Debug("Final colCount: " + colCount);
            log.Debug("Final rowCount: " + rowCount);
            log.Debug("Final size: " + size.ToString());

            return size;
        }

        /// <summary>
        /// Divides screen area by tile area and drops the remainder, ignoring how tiles fit into
        /// rows. Example: 1920x1080 with size 480 gives 2073600 / 230400 = 9.
        /// </summary>
        public static int GetTiledPictureCountFromSize(int size)
        {
            Size ScreenSize = Screen.PrimaryScreen.Bounds.Size;
            double ScreenSpace = ScreenSize.Width * ScreenSize.Height;
            int count = (int)(ScreenSpace / (size * size));
            return count;
        }
    }
}
