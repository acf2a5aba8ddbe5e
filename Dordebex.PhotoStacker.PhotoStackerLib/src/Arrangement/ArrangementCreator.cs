/*
 * Returns the list of slots for a layout. It picks an arranger from the layout style and hands it
 * the same settings. Tiled uses TiledArranger. Scattered and any other value use
 * ScatteredArranger.
 */
using System.Collections.Generic;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;

namespace Dordebex.PhotoStacker.PhotoStackerLib.Arrangement
{
    class ArrangementCreator
    {
        public static List<ArrangementInfo> GetArrangement(ArrangementSettings settings)
        {
            IArranger arranger = null;
            switch (settings.LayoutStyle)
            {
                case LayoutStyle.Tiled:
                    arranger = new TiledArranger();
                    break;
                case LayoutStyle.Scattered:
                    arranger = new ScatteredArranger();
                    break;
                default:
                    arranger = new ScatteredArranger();
                    break;

            }
            return arranger.GetArrangement(settings);
        }
    }
}
