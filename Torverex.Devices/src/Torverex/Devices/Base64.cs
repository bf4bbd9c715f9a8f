using System;
using System.Text;

namespace Torverex.Devices
{
    /// <summary>
    /// This class provides functions to convert between Strings and a Base64 encoded variant.
    /// </summary>
    sealed class Base64
    {
        public static string Encode(string plainText)
        {
            // A null input is treated as an empty string, so Encode never throws on null.
            plainText = plainText ?? "";
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        public static string Decode(string base64EncodedData)
        {
            // A null input is treated as empty; malformed Base64 still throws FormatException.
            base64EncodedData = base64EncodedData ?? "";
            byte[] base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
