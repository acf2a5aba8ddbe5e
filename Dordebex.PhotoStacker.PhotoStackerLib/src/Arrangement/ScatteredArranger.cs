using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;

namespace Dordebex.PhotoStacker.PhotoStackerLib.Arrangement
{
    /// <summary>
    /// Places PictureCount pictures at random on the screen, each turned within plus or minus
    /// RotationRange degrees. A picture keeps its own proportions unless ForceSquarePictures. A
    /// picture whose square finds no place outside the blocked zones is left out.
    /// </summary>
    class ScatteredArranger : IArranger
    {
        private const int MAX_TRIES = 200;
        private static Random m_Random = new Random();

        public List<ArrangementInfo> GetArrangement(ArrangementSettings settings)
        {
            Size screenSize = Screen.PrimaryScreen.Bounds.Size;
            NoZones noZones = new NoZones(settings.NoZoneSettings, screenSize, PhotoStackerController.GetConstants().NoZoneSize);
            int size = settings.PictureSize;
            List<ArrangementInfo> locations = new List<ArrangementInfo>();

            for (int i = 0; i < settings.PictureCount; i++)
            {
                for (int tries = 0; tries < MAX_TRIES; tries++)
                {
                    int x = m_Random.Next(0, Math.Max(1, screenSize.Width - size + 1));
                    int y = m_Random.Next(0, Math.Max(1, screenSize.Height - size + 1));
                    if (noZones.IsFree(new Rectangle(x, y, size, size)))
                    {
                        int rotation = m_Random.Next(-settings.RotationRange, settings.RotationRange + 1);
                        locations.Add(new ArrangementInfo(x, y, size, size, rotation, settings.PictureOpacity,
                                                          !settings.ForceSquarePictures, 1f));
                        break;
                    }
                }
            }
            return locations;
        }
    }
}
