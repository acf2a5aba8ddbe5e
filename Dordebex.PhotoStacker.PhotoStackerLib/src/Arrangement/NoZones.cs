/*
 * Turns the five block flags into rectangles for one screen size and tests a picture's rectangle
 * against all of them; the arrangers keep only the squares that IsFree accepts.
 */
using System.Collections.Generic;
using System.Drawing;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;

namespace Dordebex.PhotoStacker.PhotoStackerLib.Arrangement
{
    /// <summary>
    /// The blocked zones of a screen, laid out as NoZoneControl draws them.
    /// </summary>
    class NoZones
    {
        private List<Rectangle> m_Blocked = new List<Rectangle>();

        public NoZones(NoZoneSettings settings, Size screenSize, int zoneSize)
        {
            // With no settings the list stays empty, so IsFree returns true for every rectangle.
            if (settings == null)
            {
                return;
            }
            if (settings.BlockTop) m_Blocked.Add(new Rectangle(0, 0, screenSize.Width, zoneSize));
            if (settings.BlockLeft) m_Blocked.Add(new Rectangle(0, 0, zoneSize, screenSize.Height));
            if (settings.BlockRight) m_Blocked.Add(new Rectangle(screenSize.Width - zoneSize, 0, zoneSize, screenSize.Height));
            if (settings.BlockBottom) m_Blocked.Add(new Rectangle(0, screenSize.Height - zoneSize, screenSize.Width, zoneSize));
            if (settings.BlockMiddle)
            {
                // This is the area inside the edge bands: on a 1920 by 1080 screen with zoneSize
                // 250 it is (250, 250, 1420, 580).
                m_Blocked.Add(new Rectangle(zoneSize, zoneSize,
                    screenSize.Width - 2 * zoneSize, screenSize.Height - 2 * zoneSize));
            }
        }

        public bool IsFree(Rectangle picture)
        {
            foreach (Rectangle zone in m_Blocked)
            {
                // Rectangles that only share an edge do not intersect, so a picture at y =
                // zoneSize clears the top zone.
                if (zone.IntersectsWith(picture))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
