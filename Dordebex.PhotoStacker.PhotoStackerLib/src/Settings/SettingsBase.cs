namespace Dordebex.PhotoStacker.PhotoStackerLib.Settings
{
    /// <summary>
    /// Base of every settings group; PhotoStackerController writes each group to its own XML file
    /// with XmlSerializer.
    /// </summary>
    public abstract class SettingsBase
    {
    }
}
