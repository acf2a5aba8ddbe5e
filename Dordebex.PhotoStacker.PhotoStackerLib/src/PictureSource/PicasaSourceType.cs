/*
 * Two Picasa selection modes; People, value 0, is the default.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib.PictureSource
{
    public enum PicasaSourceType
    {
        People,
        Tags
    }
}
