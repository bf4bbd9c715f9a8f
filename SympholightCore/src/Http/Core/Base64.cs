using System;

namespace SympholightCore.Http.Core
{
    /// <summary>
    /// Converts the Base64 form in which password hashes are stored.
    /// </summary>
    internal static class Base64
    {
        /// <summary>
        /// Decodes a Base64 string; malformed input throws <see cref="FormatException"/>.
        /// </summary>
        public static byte[] Decode(string base64EncodedData)
        {
            return Convert.FromBase64String(base64EncodedData ?? string.Empty);
        }
    }
}
