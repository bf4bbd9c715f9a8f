using System;
using System.Text;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Converts Base64-encoded text back to plain text.
    /// </summary>
    public static class Base64
    {
        /// <summary>
        /// Decodes Base64 text into a string of the given encoding. A null input is treated as
        /// empty; malformed Base64 throws a <see cref="FormatException"/>.
        /// </summary>
        /// <param name="base64EncodedData">The Base64 text.</param>
        /// <param name="encoding">The encoding of the decoded bytes.</param>
        /// <returns>The decoded text.</returns>
        public static string Decode(string base64EncodedData, Encoding encoding)
        {
            return encoding.GetString(Decode(base64EncodedData));
        }

        /// <summary>
        /// Decodes Base64 text into its bytes. A null input is treated as empty; malformed Base64
        /// throws a <see cref="FormatException"/>.
        /// </summary>
        /// <param name="base64EncodedData">The Base64 text.</param>
        /// <returns>The decoded bytes.</returns>
        public static byte[] Decode(string base64EncodedData)
        {
            return Convert.FromBase64String(base64EncodedData ?? string.Empty);
        }
    }
}
