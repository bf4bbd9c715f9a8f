using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Torverex.Fundamentals;

/// <summary>
/// AES-256 (CBC, PKCS7) encryption of texts with a key and IV derived from a password and a salt (PBKDF2, SHA-256).
/// </summary>
public static class AesEncryption {
    private const int Iterations = 10000;

    /// <summary>
    /// Encrypts a text.
    /// </summary>
    public static byte[] Encrypt(string plainText, byte[] password, byte[] salt) {
        using var aes       = CreateAes(password, salt);
        using var encryptor = aes.CreateEncryptor();
        byte[]    data      = Encoding.UTF8.GetBytes(plainText);

        return encryptor.TransformFinalBlock(data, 0, data.Length);
    }

    /// <summary>
    /// Decrypts a text encrypted by <see cref="Encrypt"/>; throws <see cref="CryptographicException"/> for wrong data or password.
    /// </summary>
    public static string Decrypt(byte[] cipherData, byte[] password, byte[] salt) {
        using var aes       = CreateAes(password, salt);
        using var decryptor = aes.CreateDecryptor();

        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherData, 0, cipherData.Length));
    }

    private static Aes CreateAes(byte[] password, byte[] salt) {
        byte[] keyMaterial = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 48);
        var    aes         = Aes.Create();
        aes.Mode    = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        aes.Key     = keyMaterial[..32];
        aes.IV      = keyMaterial[32..];
        return aes;
    }
}
