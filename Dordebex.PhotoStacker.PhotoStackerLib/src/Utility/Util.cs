namespace Dordebex.PhotoStacker.PhotoStackerLib.Utility
{
    public class Util
    {
        /// <summary>
        /// A folder name shortened for display: at most maxLength characters, keeping its end.
        /// For example "/home/user/Pictures/Holidays" at 20 gives "...Pictures/Holidays".
        /// </summary>
        public static string GetTruncatedFolderName(string folderName, int maxLength)
        {
            if (string.IsNullOrEmpty(folderName) || folderName.Length <= maxLength)
            {
                return folderName;
            }
            return "..." + folderName.Substring(folderName.Length - (maxLength - 3));
        }
    }
}
