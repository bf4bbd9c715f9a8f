using System.IO;

namespace SympholightWebApi.Controllers.Utils
{
    /// <summary>
    /// Utilities for handling / converting / checking file paths.
    /// </summary>
    public static class FilePathHelper
    {
        /// <summary>
        /// Validates the specified relative path.
        /// </summary>
        /// <param name="relativePath">The path to validate.</param>
        /// <returns>True if the path is not rooted and does not contain relative paths outside of the given root.</returns>
        public static bool ValidateRelativePath(string relativePath)
        {
            // Invalid path characters are checked first so that IsPathRooted is only called on
            // strings it can parse.
            var validates = relativePath.IndexOfAny(Path.GetInvalidPathChars()) < 0;

            if (validates)
            {
                try
                {
                    // Any "..", even inside a name like "a..b", is refused, which is stricter than
                    // detecting parent segments only.
                    validates = !Path.IsPathRooted(relativePath) && !relativePath.Contains("..");
                }
                catch
                {
                    validates = false;
                }
            }

            return validates;
        }
    }
}
