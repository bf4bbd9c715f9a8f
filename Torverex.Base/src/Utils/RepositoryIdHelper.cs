using System;
using Torverex.Base.Properties;

// ReSharper disable once CheckNamespace
namespace Torverex.Base.Utils
{
    public static class RepositoryIdHelper
    {
        /// <summary>
        /// Converts the first 8 bytes of the guid into a long.
        /// </summary>
        /// <param name="uid">The unique identifier.</param>
        /// <returns>
        /// A <see cref="long" /> containing the first 8 bytes of the GUID as a signed integer.
        /// </returns>
        public static long GetIdentifierFromGuid(Guid uid)
        {
            // Reads the first 8 bytes of ToByteArray, whose first fields are little-endian, as a
            // little-endian long.
            return BitConverter.ToInt64(uid.ToByteArray(), 0);
        }

        /// <summary>
        /// Converts a guid into a couplefiletemplate identifier string.
        /// </summary>
        /// <param name="uid">The unique id.</param>
        /// <returns>A template identifier string.</returns>
        public static string GetIdentifierStringFromGuid(Guid uid)
        {
            // Negative ids print as 16 hex digits in two's complement, e.g. -1 gives
            // "FFFFFFFFFFFFFFFF".
            var signedId = GetIdentifierFromGuid(uid);
            // apparently Convert.ToString("X") converts to unsigned binary
            return $"{signedId:X}";
        }

        /// <summary>
        /// Converts an identifier string back into a long.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns><see cref="Int64" /> of identifier string.</returns>
        public static long GetIdFromIdentifierString(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException(Resources.ArgumentNullOrEmpty, "identifier");
            }
            // Base-16 Convert.ToInt64 accepts the two's complement form, so the string from
            // GetIdentifierStringFromGuid converts back to the same long.
            return Convert.ToInt64(identifier, 16);
        }
    }
}
