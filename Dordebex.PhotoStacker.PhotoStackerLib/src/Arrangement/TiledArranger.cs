using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;

namespace Dordebex.PhotoStacker.PhotoStackerLib.Arrangement
{
    /// <summary>
    /// Lays unrotated PictureSize squares in a grid from the top-left corner over the whole
    /// screen; the last row and column may run past the screen edge. Squares that touch a blocked
    /// zone are left out.
    /// </summary>
    class TiledArranger : IArranger
    {
        public List<ArrangementInfo> GetArrangement(ArrangementSettings settings)
        {
            Size screenSize = Screen.PrimaryScreen.Bounds.Size;
            NoZones noZones = new NoZones(settings.NoZoneSettings, screenSize, PhotoStackerController.GetConstants().NoZoneSize);
            int size = settings.PictureSize;
            List<ArrangementInfo> locations = new List<ArrangementInfo>();

            for (int y = 0; y < screenSize.Height; y += size)
            {
                for (int x = 0; x < screenSize.Width; x += size)
                {
                    if (noZones.IsFree(new Rectangle(x, y, size, size)))
                    {
                        locations.Add(new ArrangementInfo(x, y, size, size, 0, settings.PictureOpacity));
                    }
                }
            }
            return locations;
        }
    }
}
