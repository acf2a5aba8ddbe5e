/*
 * Signature for handlers of progress-changed notifications during generation.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib
{
    public delegate void GenerateProgressChangedEvent(object sender, GenerateProgressChangedEventArgs e);
}
