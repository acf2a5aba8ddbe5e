/*
 * Sets the Windows desktop wallpaper by calling SystemParametersInfo in user32.dll with the
 * SPI_SETDESKWALLPAPER action and a file path. The constants mirror the Win32 SPI_ action codes
 * and SPIF_ flags. An exception raised by the interop call is logged and swallowed, so the caller
 * carries on whether or not the wallpaper changed.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dordebex.PhotoStacker.PhotoStackerLib
{
    class DesktopSetter
    {
        private const int SPI_GETBEEP = 0x0001;
        private const int SPI_SETBEEP = 0x0002;
        private const int SPI_GETMOUSE = 0x0003;
        private const int SPI_SETMOUSE = 0x0004;
        private const int SPI_GETBORDER = 0x0005;
        private const int SPI_SETBORDER = 0x0006;
        private const int SPI_GETKEYBOARDSPEED = 0x000A;
        private const int SPI_SETKEYBOARDSPEED = 0x000B;
        private const int SPI_LANGDRIVER = 0x000C;
        private const int SPI_ICONHORIZONTALSPACING = 0x000D;
        private const int SPI_GETSCREENSAVETIMEOUT = 0x000E;
        private const int SPI_SETSCREENSAVETIMEOUT = 0x000F;
        private const int SPI_GETSCREENSAVEACTIVE = 0x0010;
        private const int SPI_SETSCREENSAVEACTIVE = 0x0011;
        private const int SPI_GETGRIDGRANULARITY = 0x0012;
        private const int SPI_SETGRIDGRANULARITY = 0x0013;
        private const int SPI_SETDESKWALLPAPER = 0x0014;
        private const int SPI_SETDESKPATTERN = 0x0015;
        private const int SPI_GETKEYBOARDDELAY = 0x0016;
        private const int SPI_SETKEYBOARDDELAY = 0x0017;
        private const int SPI_ICONVERTICALSPACING = 0x0018;
        private const int SPI_GETICONTITLEWRAP = 0x0019;
        private const int SPI_SETICONTITLEWRAP = 0x001A;
        private const int SPI_GETMENUDROPALIGNMENT = 0x001B;
        private const int SPI_SETMENUDROPALIGNMENT = 0x001C;
        private const int SPI_SETDOUBLECLKWIDTH = 0x001D;
        private const int SPI_SETDOUBLECLKHEIGHT = 0x001E;
        private const int SPI_GETICONTITLELOGFONT = 0x001F;
        private const int SPI_SETDOUBLECLICKTIME = 0x0020;
        private const int SPI_SETMOUSEBUTTONSWAP = 0x0021;
        private const int SPI_SETICONTITLELOGFONT = 0x0022;
        private const int SPI_GETFASTTASKSWITCH = 0x0023;
        private const int SPI_SETFASTTASKSWITCH = 0x0024;
        /// <summary>
        /// SPIF_UPDATEINIFILE writes the change to the user profile so it persists.
        /// SPIF_SENDWININICHANGE broadcasts the setting change so running programs update.
        /// </summary>
        private const int SPIF_UPDATEINIFILE = 0x01;
        private const int SPIF_SENDWININICHANGE = 0x02;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// With CharSet.Auto the string is marshalled for the platform's default entry point, which
        /// on current Windows is the Unicode one.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Auto)]
        private static extern int SystemParametersInfo(
            uint uiAction,
            uint uiParam,
            String pvParam,
            uint fWinIni);

        /// <summary>
        /// uiParam is 0 because SPI_SETDESKWALLPAPER takes the path in pvParam. The call's returned
        /// status is not examined here. BackgroundGenerator passes the BMP it has just saved.
        /// </summary>
        public static void SetWallpaper(string filename)
        {
            try
            {
                SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, filename, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
            }
            catch (Exception e)
            {
                log.Error("Could not set desktop wallpaper", e);
            }
        }

    }
}
