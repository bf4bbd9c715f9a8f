/*
 * Produces the render engine's database connection settings as an encrypted file. The host, port,
 * SSL flag and password are formatted as text lines and encrypted with AES in CBC mode with PKCS7
 * padding. The ciphertext is written after a short plaintext header that names the cipher and
 * gives the plaintext length. Callers set the properties and then call SaveConfiguration with a
 * folder that already exists. The file is named by DefaultConfigFilename unless another name is
 * passed.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Torverex.Sympholight.Engine.Management.RenderEngine
{
    internal class RenderEngineConfiguration
    {
        public const string DefaultConfigFilename = "redis";

        /// <summary>
        /// Key passed to the encryptor. Its length has to match the 256-bit KeySize set below.
        /// </summary>
        private static readonly byte[] _aesKey = {
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Initialization vector for CBC mode. Its length has to match the 128-bit block size.
        /// </summary>
        private static readonly byte[] _aesIv = {
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00
        };

        public static readonly string DefaultPathNonService = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "torverex", "config");

        public static readonly string DefaultPathService = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torverex", "config");

        public string DatabaseHost { get; set; }

        public string DatabasePassword { get; set; }

        public int DatabasePort { get; set; }

        public bool DatabaseSslSupport { get; set; }

        /// <param name="path">Configuration path</param>
        public void SaveConfiguration(string path)
        {
            SaveConfiguration(path, DefaultConfigFilename);
        }

        public void SaveConfiguration(string path, string filename)
        {
            // Both checks throw before anything on disk is touched. The folder is never created
            // here.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                throw new ArgumentException(Properties.Resources.ArgumentExceptionInvalidOrNonExistentPath, nameof(path));
            }

            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException(Properties.Resources.ArgumentExceptionFilenameIsNullOrEmpty, nameof(filename));
            }

            var filePath = Path.Combine(path, filename);

            if (File.Exists(filePath))
            {
                var attrs = File.GetAttributes(filePath);

                if (attrs.HasFlag(FileAttributes.Directory))
                {
                    filePath = Path.Combine(filePath, DefaultConfigFilename);
                }
                else
                {
                    // Needed because File.OpenWrite does not truncate. Writing over a longer
                    // existing file would otherwise leave its old trailing bytes after the new
                    // content.
                    File.Delete(filePath);
                }
            }

            using (var fileStream = File.OpenWrite(filePath))
            {
                var content = GetEncodedConfiguration();
                fileStream.Write(content, 0, content.Length);
            }
        }

        private byte[] GetEncodedConfiguration()
        {
            // The plaintext lines are host, port, ssl and password, separated by \n with no
            // trailing newline. The bool prints as True or False, and a null password leaves the
            // value empty.
            var content = Encoding.UTF8.GetBytes(
                $"host: {(DatabaseHost ?? "127.0.0.1")}\n" +
                        $"port: {DatabasePort}\n" +
                        $"ssl: {DatabaseSslSupport}\n" +
                               $"password: {DatabasePassword}");

            // The length is the plaintext byte count, not the ciphertext size. PKCS7 always pads
            // to the next multiple of 16, so 50 plaintext bytes give 64 bytes of ciphertext, and
            // 48 bytes also give 64.
            var body = Encoding.UTF8.GetBytes(
                $"AES-256\n" +
                $"length: {content.Length}\n");

            using (var secret = new MemoryStream())
            {
                using (var aesAlgo = new AesManaged())
                {
                    aesAlgo.Mode = CipherMode.CBC;
                    aesAlgo.Padding = PaddingMode.PKCS7;
                    // 2 << 7 is 256 bits and 2 << 6 is 128 bits.
                    aesAlgo.KeySize = 2 << 7;
                    aesAlgo.BlockSize = 2 << 6;
                    // Disposing the CryptoStream writes the final padded block, so it must close
                    // before ToArray reads the buffer. MemoryStream.ToArray still works after the
                    // stream is closed.
                    using (var cs = new CryptoStream(secret, aesAlgo.CreateEncryptor(_aesKey, _aesIv), CryptoStreamMode.Write))
                    {
                        cs.Write(content, 0, content.Length);
                    }
                    var encoded = secret.ToArray();

                    // The result holds the header bytes first, with the ciphertext directly after
                    // them.
                    var buffer = new byte[body.Length + encoded.Length];

                    Buffer.BlockCopy(body, 0, buffer, 0, body.Length);
                    Buffer.BlockCopy(encoded, 0, buffer, body.Length, encoded.Length);
                    return buffer;
                }
            }
        }
    }
}
