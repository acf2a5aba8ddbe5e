/*
 * Declares a settings type that adds nothing to SettingsBase.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib.Settings
{
    public class DecorationSettings : SettingsBase
    {
    }
}
