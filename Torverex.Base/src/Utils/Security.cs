using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Helpers for secure strings and for the symmetric encryption of stored passwords.
    /// </summary>
    public static class Security
    {
        /// <summary>
        /// Copies a plain string into a new read-only <see cref="SecureString"/>; null gives an
        /// empty one.
        /// </summary>
        public static SecureString ConvertToSecureString(string value)
        {
            SecureString secureString = new SecureString();
            if (value != null)
            {
                foreach (char c in value)
                {
                    secureString.AppendChar(c);
                }
            }

            secureString.MakeReadOnly();
            return secureString;
        }

        /// <summary>
        /// Returns the plain text of a <see cref="SecureString"/>.
        /// </summary>
        public static string ConvertToUnsecureString(SecureString secureString)
        {
            if (secureString == null)
            {
                throw new ArgumentNullException(nameof(secureString));
            }

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Encrypts a text (UTF-8) with AES in CBC mode.
        /// </summary>
        /// <param name="plainText">The text to encrypt.</param>
        /// <param name="key">The AES key (16, 24 or 32 bytes).</param>
        /// <param name="iv">The initialization vector (16 bytes).</param>
        /// <returns>The cipher bytes.</returns>
        public static byte[] EncryptNew(string plainText, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
            using (MemoryStream stream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Decrypts bytes encrypted by <see cref="EncryptNew"/>.
        /// </summary>
        /// <param name="cipherBytes">The cipher bytes.</param>
        /// <param name="key">The AES key.</param>
        /// <param name="iv">The initialization vector.</param>
        /// <returns>The plain text.</returns>
        public static string DecryptNew(byte[] cipherBytes, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            using (MemoryStream stream = new MemoryStream(cipherBytes))
            using (CryptoStream cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
            using (StreamReader reader = new StreamReader(cryptoStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
