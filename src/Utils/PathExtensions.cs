/*
 * Builds companion file paths by appending a fixed extension to a base path, one helper for each
 * kind of derived file.
 */
namespace CommonResource.Utils
{
    public static class PathExtensions
    {
        /// <summary>
        /// Nothing is stripped first, so "a.jpg" becomes "a.jpg.pcam1".
        /// </summary>
        public static string OriginalPath(this string path)
        {
            return path + ".pcam1";
        }
        public static string ThumbnailPath(this string path)
        {
            return path + ".pcam2";
        }
        public static string ScalePath(this string path)
        {
            return path + ".pcam3";
        }
        public static string AnnotationsPath(this string path)
        {
            return path + ".pcam4";
        }
    }
}
