using System.Security;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Extension form of the <see cref="Security"/> helpers for <see cref="SecureString"/>.
    /// </summary>
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Returns the plain text of a <see cref="SecureString"/>.
        /// </summary>
        public static string ConvertToUnsecureString(this SecureString secureString)
        {
            return Security.ConvertToUnsecureString(secureString);
        }
    }
}
