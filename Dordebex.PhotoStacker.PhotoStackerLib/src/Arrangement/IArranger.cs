using System.Collections.Generic;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;

namespace Dordebex.PhotoStacker.PhotoStackerLib.Arrangement
{
    public enum LayoutStyle
    {
        Tiled,
        Scattered
    }

    /// <summary>
    /// Returns a list of where to draw a list of pictures. Doesn't touch the files at all.
    /// </summary>
    interface IArranger
    {
        /// <summary>
        /// Returns positions only; implementations must not read or change the picture files.
        /// </summary>
        List<ArrangementInfo> GetArrangement(ArrangementSettings settings);
    }
}
