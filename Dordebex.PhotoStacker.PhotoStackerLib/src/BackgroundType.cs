/*
 * Background kinds with explicit values 0, 1 and 2, so reordering the members leaves each number
 * unchanged.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider;
using Dordebex.PhotoStacker.PhotoStackerLib.Properties;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using log4net;
using Garbera.Licensing;

namespace Dordebex.PhotoStacker.PhotoStackerLib
{
    public enum BackgroundType
    {
        Color = 0,
        Tile = 1,
        Picture = 2
    }
}
