/*
 * Settings groups; the controller maps each to a class, file and default instance.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib.Settings
{
    public enum SettingsType
    {
        Arrangement,
        NoZone,
        PictureSource,
        Background,
        Timer,
        User,
        Screensaver,
        Decoration,
        Print
    }
}
