/*
 * Settings class that adds no fields to SettingsBase.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib.Settings
{
    public class PrintSettings : SettingsBase
    {
    }
}
