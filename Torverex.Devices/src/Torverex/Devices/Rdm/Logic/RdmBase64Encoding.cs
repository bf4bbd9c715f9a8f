/*
 * Converts strings to and from Base64 over their UTF-8 bytes; null input is treated as empty and
 * gives an empty result, and Base64Decode throws FormatException on malformed input.
 */
using System;
using System.Text;

namespace Torverex.Devices.Rdm.Logic
{
    internal class RdmBase64Encoding
    {
        public static string Base64Encode(string plainText)
        {
            plainText = plainText ?? "";
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        public static string Base64Decode(string base64EncodedData)
        {
            base64EncodedData = base64EncodedData ?? "";
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
