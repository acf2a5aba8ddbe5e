/*
 * Adds nothing to SettingsBase; still saved under its own file.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib.Settings
{
    public class ScreensaverSettings : SettingsBase
    {
    }
}
