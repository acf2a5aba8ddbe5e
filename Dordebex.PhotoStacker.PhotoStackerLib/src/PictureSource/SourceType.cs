/*
 * Picture source kinds; Local has value 0, the field default.
 */
namespace Dordebex.PhotoStacker.PhotoStackerLib.PictureSource
{
    public enum SourceType
    {
        Local,
        Flickr,
        iTunes,
        Picasa
    }
}
