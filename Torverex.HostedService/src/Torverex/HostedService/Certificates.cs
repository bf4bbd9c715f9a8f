/*
 * Creates, persists and reloads the certificates for the hosted web server: a self-signed RSA 4096
 * root authority, and a server certificate issued by it that covers this machine's IPv4 addresses
 * and names. Certificates are saved as "<name>.pfx" files. The export password is derived from the
 * name and the instance id through AesEncryption with the shared salt, so reading a file back
 * needs the same id and name. Loaded certificates are imported from PFX with UserKeySet.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Torverex.Fundamentals;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Devices.Network;
using Microsoft.Extensions.Hosting;

namespace Torverex.HostedService
{
    internal static class Certificates
    {
        /// <summary>
        /// Store and Load must use the same salt, or the derived passphrase will not match.
        /// </summary>
        private static readonly byte[] _salt = [ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 ];

        internal static X509Certificate2 BuildSelfSignedAuthorityCertificate(Guid instanceId, string? namePrefix)
        {
            // With prefix "App" the name is "App <id>"; without a prefix it is "<id> Root CA".
            var name = string.IsNullOrEmpty(namePrefix) ? $"{instanceId} Root CA" : $"{namePrefix} {instanceId}";

            var x500name = new X500DistinguishedName("CN=" + name);

            using var rsa = RSA.Create(4096);
            // The critical basic constraint marks a CA with path length 0, so it can sign
            // end-entity certificates but not intermediate CAs; the key usage allows only
            // certificate signing, and the subject key identifier is the 16 instance id bytes.
            var request = new CertificateRequest(x500name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            {
                CertificateExtensions =
                {
                    new X509BasicConstraintsExtension(true, true, 0, true),
                    new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true),
                    new X509SubjectKeyIdentifierExtension(instanceId.ToByteArray(), false),
                }
            };

            // Valid from one year before now until a fixed end date.
            var result = request.CreateSelfSigned(new DateTimeOffset(DateTime.UtcNow.AddYears(-1)), new DateTimeOffset(new DateTime(2037, 1, 1, 0, 0, 0, DateTimeKind.Utc)));

            // FriendlyName can only be set on Windows; other platforms throw
            // PlatformNotSupportedException.
            if (OperatingSystem.IsWindows())
            {
                result.FriendlyName = name;
            }

            return result;
        }

        internal static X509Certificate2 GenerateServerCertificate(X509Certificate2 issuerCertificate, Guid instanceId)
        {
            var name = $"{instanceId} Server Certificate";

            var subjectAlternativeNames = new SubjectAlternativeNameBuilder();

            foreach (var adapterInfo in NetworkInfo.Adapters)
            {
                foreach (var localAddress in adapterInfo.Ipv4Addresses)
                {
                    subjectAlternativeNames.AddIpAddress(localAddress.address);
                }
            }

            subjectAlternativeNames.AddDnsName(Environment.MachineName);
            subjectAlternativeNames.AddDnsName("localhost");

            subjectAlternativeNames.AddIpAddress(System.Net.IPAddress.Parse("127.0.0.1"));

            // If the host name lookup fails, the certificate is still built without that entry.
            try
            {
                subjectAlternativeNames.AddDnsName(System.Net.Dns.GetHostName());
            }
            catch (Exception) { }

            var x500name = new X500DistinguishedName("CN=" + name);

            using RSA rsa = RSA.Create(4096);

            // An end-entity certificate whose extended key usages are TLS server and client
            // authentication.
            var request = new CertificateRequest(x500name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            {
                CertificateExtensions =
                {
                    new X509BasicConstraintsExtension(false, false, 0, true),
                    new X509KeyUsageExtension(X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, false),
                    new X509EnhancedKeyUsageExtension(new OidCollection
                    {
                            new Oid("1.3.6.1.5.5.7.3.1"),
                            new Oid("1.3.6.1.5.5.7.3.2")
                    }, false),
                    subjectAlternativeNames.Build(),
                }
            };

            // The issuer must hold a private key. Validity runs from one day ago for 365 days, and
            // the serial number is 16 random GUID bytes.
            var result = request.Create(issuerCertificate, new DateTimeOffset(DateTime.UtcNow.AddDays(-1)), new DateTimeOffset(DateTime.UtcNow.AddDays(365)), Guid.NewGuid().ToByteArray());

            if (OperatingSystem.IsWindows())
            {
                result.FriendlyName = name;
            }

            var passphrase = Guid.NewGuid().ToString();
            // Create returns a certificate without a private key, so the RSA key is attached
            // first; the PFX round trip with a throwaway passphrase gives a certificate whose key
            // is not tied to the rsa instance disposed when the method returns.
            return new X509Certificate2(result.CopyWithPrivateKey(rsa).Export(X509ContentType.Pfx, passphrase), passphrase, X509KeyStorageFlags.UserKeySet);
        }

        /// <summary>
        /// The export happens outside the try, so export errors propagate, while file errors such
        /// as a missing directory return false; an existing file is overwritten.
        /// </summary>
        internal static bool StoreLocalCertificate(X509Certificate2 certificate, string targetDirectory, Guid key, string name)
        {
            var passphrase = Convert.ToBase64String(AesEncryption.Encrypt(name, key.ToByteArray(), _salt));

            var certBytes = certificate.Export(X509ContentType.Pfx, passphrase);

            try
            {
                using var fileStream = new FileStream(Path.Combine(targetDirectory, name + ".pfx"), FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough);
                fileStream.Write(certBytes);
                fileStream.Flush();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null on any failure, including a missing file or a passphrase mismatch from a
        /// different key or name.
        /// </summary>
        internal static X509Certificate2? Load(string storageDirectory, Guid key, string name)
        {
            var passphrase = Convert.ToBase64String(AesEncryption.Encrypt(name, key.ToByteArray(), _salt));
            
            try
            {
                var certBytes = File.ReadAllBytes(Path.Combine(storageDirectory, name + ".pfx"));
                return new X509Certificate2(certBytes, passphrase, X509KeyStorageFlags.UserKeySet);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for null input; otherwise returns a new instance round-tripped through PFX
        /// with a random passphrase, so it is imported with UserKeySet like a file-loaded
        /// certificate.
        /// </summary>
        internal static X509Certificate2? Load(X509Certificate2 volatileData)
        {
            if (volatileData is not { })
            {
                return null;
            }
            var passphrase = Guid.NewGuid().ToString();

            var certBytes = volatileData.Export(X509ContentType.Pfx, passphrase);
            return new X509Certificate2(certBytes, passphrase, X509KeyStorageFlags.UserKeySet);
        }
    }
}
