/*
 * Describes one slot in a wallpaper layout: its position, size, rotation, opacity, an
 * IgnoreThisSize flag and a SizeMultiplier. Every shorter constructor chains down to the
 * eight-argument one and fills in defaults. The class has no setters, so a slot cannot change once
 * it is built. BackgroundGenerator reads position, size, rotation and opacity from each slot when
 * it places a picture.
 */
using System.Drawing;

namespace Dordebex.PhotoStacker.PhotoStackerLib.Arrangement
{
    public class ArrangementInfo
    {
        private int m_Rotation;
        private float m_Opacity;
        private Point m_Location;
        private Size m_Size;
        private bool m_IgnoreThisSize;
        private float m_SizeMultiplier;

        /// <summary>
        /// Example: new ArrangementInfo(10, 20, 100, 80) gives Location (10, 20), Size 100x80,
        /// rotation 0, opacity 1, IgnoreThisSize false and SizeMultiplier 1.
        /// </summary>
        public ArrangementInfo(int x, int y, int width, int height)
            : this(x, y, width, height, 0)
        {
        }

        public ArrangementInfo(int x, int y, int width, int height, int rotation)
            : this(x, y, width, height, rotation, 1)
        {
        }

        public ArrangementInfo(int x, int y, int width, int height, int rotation, float opacity)
            : this(x, y, width, height, rotation, opacity, false, 1f)
        {
        }

        public ArrangementInfo(int x, int y, int width, int height, int rotation,
                                float opacity, bool ignoreThisSize, float sizeMultiplier)
        {
            m_Location = new Point(x, y);
            m_Size = new Size(width, height);
            m_Rotation = rotation;
            m_Opacity = opacity;
            m_IgnoreThisSize = ignoreThisSize;
            m_SizeMultiplier = sizeMultiplier;
        }

        /// <summary>
        /// X and Y read the same stored point that Location returns.
        /// </summary>
        public int X
        {
            get { return m_Location.X; }
        }

        public int Y
        {
            get { return m_Location.Y; }
        }

        public int Width
        {
            get { return m_Size.Width; }
        }

        public int Height
        {
            get { return m_Size.Height; }
        }

        public Point Location
        {
            get { return m_Location; }
        }

        public Size Size
        {
            get { return m_Size; }
        }

        /// <summary>
        /// Degrees, because BackgroundGenerator passes it straight to Matrix.Rotate.
        /// </summary>
        public int Rotation
        {
            get { return m_Rotation; }
        }

        /// <summary>
        /// BackgroundGenerator passes this to ImageTools.DrawImageTransparent when it draws the
        /// slot's picture.
        /// </summary>
        public float Opacity
        {
            get { return m_Opacity; }
        }

        public bool IgnoreThisSize
        {
            get { return m_IgnoreThisSize; }
        }

        public float SizeMultiplier
        {
            get { return m_SizeMultiplier; }
        }
    }
}
