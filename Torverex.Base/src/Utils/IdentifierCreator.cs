using System;
using System.Text;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Creates identifiers from display names.
    /// </summary>
    public static class IdentifierCreator
    {
        /// <summary>
        /// Creates an identifier from a display name: letters and digits are kept, every word
        /// starts upper case and all other characters are dropped ("color temp (K)" gives
        /// "ColorTempK"). An identifier that would start with a digit gets a leading underscore.
        /// </summary>
        /// <param name="prettyString">The display name.</param>
        /// <returns>The identifier.</returns>
        public static string CreateIdentifierFromPrettyString(string prettyString)
        {
            if (prettyString == null)
            {
                throw new ArgumentNullException(nameof(prettyString));
            }

            StringBuilder identifier = new StringBuilder(prettyString.Length + 1);
            bool isWordStart = true;
            foreach (char c in prettyString)
            {
                if (char.IsLetterOrDigit(c) || c == '_')
                {
                    identifier.Append(isWordStart ? char.ToUpperInvariant(c) : c);
                    isWordStart = false;
                }
                else
                {
                    isWordStart = true;
                }
            }

            if (identifier.Length > 0 && char.IsDigit(identifier[0]))
            {
                identifier.Insert(0, '_');
            }

            return identifier.ToString();
        }
    }
}
