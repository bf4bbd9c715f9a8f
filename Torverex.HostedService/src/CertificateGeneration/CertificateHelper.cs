/*
 * Creates and stores X.509 certificates for an instance. CreateSelfSignedCertificate builds a
 * self-signed CA certificate from an instance id and an optional name. IssueServerCertificate uses
 * such an issuer to sign a server certificate and returns it with its private key attached.
 * ExportEncryptedPfx and LoadEncryptedCertificate write and read PFX files whose password is
 * recomputed from the name and instance id on each call instead of being stored. The only shared
 * state is PasswordKey.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Torverex.Fundamentals;
using Torverex.Fundamentals.Net;

namespace CertificateGeneration
{
    internal static class CertificateHelper
    {
        /// <summary>
        /// Key passed to AesEncryption.Encrypt when deriving PFX passwords. Export and load both
        /// use it, so changing it stops LoadEncryptedCertificate from reproducing the passwords of
        /// files already written.
        /// </summary>
        private static readonly byte[] PasswordKey = new byte[]
            { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        internal static X509Certificate2 CreateSelfSignedCertificate(Guid instanceId, String name)
        {
            // Without a name, only the instance id is formatted into the subject; with a name,
            // both go in.
            String subjectName = String.IsNullOrEmpty(name) ? String.Format(Strings.Decoder.Get(~746189932 ^ -746190209), instanceId) : String.Format(Strings.Decoder.Get(-1071725962 ^ 836715907 ^ -238975441), name, instanceId);
            X500DistinguishedName distinguishedName = new X500DistinguishedName(Strings.Decoder.Get(unchecked((Int32)(-1964247248 + 262871068)) ^ -1701376694) + subjectName);

            using (RSA rsa = RSA.Create(4096))
            {
                // The critical basic constraints mark a CA with path length 0, so it can sign
                // end-entity certificates like those from IssueServerCertificate but no further
                // CAs. The subject key identifier is the instance id's 16 bytes, so it repeats for
                // the same instance. Validity starts one year before now and runs to a fixed UTC
                // end.
                X509Certificate2 certificate = new CertificateRequest(distinguishedName, rsa,
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                {
                    CertificateExtensions =
                    {
                        new X509BasicConstraintsExtension(true, true, 0, true),
                        new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true),
                        new X509SubjectKeyIdentifierExtension(instanceId.ToByteArray(), false),
                    },
                }.CreateSelfSigned(new DateTimeOffset(DateTime.UtcNow.AddYears(-1)),
                    new DateTimeOffset(new DateTime(2037, 1, 1, 0, 0, 0, DateTimeKind.Utc)));

                // The FriendlyName setter works only on Windows and throws
                // PlatformNotSupportedException elsewhere, hence the guard.
                if (OperatingSystem.IsWindows())
                {
                    certificate.FriendlyName = subjectName;
                }

                return certificate;
            }
        }

        internal static X509Certificate2 IssueServerCertificate(X509Certificate2 issuer, String hostName)
        {
            // An empty host name is rejected with ArgumentNullException, the same as null.
            if (String.IsNullOrEmpty(hostName))
            {
                throw new ArgumentNullException(Strings.Decoder.Get(-1027688197 ^ -1027687701));
            }

            SubjectAlternativeNameBuilder sanBuilder = new SubjectAlternativeNameBuilder();

            // Only the first address of each IPv4 pair from each adapter becomes an IP entry.
            foreach (AdapterInfo adapter in NetworkInfo.Adapters)
            {
                foreach ((IPAddress, IPAddress) address in adapter.Ipv4Addresses)
                {
                    sanBuilder.AddIpAddress(address.Item1);
                }
            }

            if (!String.Equals(hostName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                sanBuilder.AddDnsName(Environment.MachineName);
            }

            sanBuilder.AddDnsName(Strings.Decoder.Get(1840438161 ^ 1840437689));
            sanBuilder.AddIpAddress(IPAddress.Parse(Strings.Decoder.Get(-1429215151 ^ -1429214609)));

            // If Dns.GetHostName throws, the error is ignored and the certificate is still issued
            // without that entry.
            try
            {
                String dnsHostName = Dns.GetHostName();

                if (!String.Equals(dnsHostName, hostName, StringComparison.OrdinalIgnoreCase))
                {
                    sanBuilder.AddDnsName(dnsHostName);
                }
                // ReSharper disable once EmptyGeneralCatchClause
            }
            catch (Exception)
            {
            }

            X500DistinguishedName distinguishedName = new X500DistinguishedName(Strings.Decoder.Get(1681709277 << 2 ^ -1863097998) + hostName);

            using (RSA rsa = RSA.Create(4096))
            {
                // The certificate is a non-CA leaf with a 16-byte random serial, valid from one
                // day before now to 365 days after. It is signed with the issuer's key, so issuer
                // must carry its private key.
                X509Certificate2 certificate = new CertificateRequest(distinguishedName, rsa,
                        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    {
                        CertificateExtensions =
                        {
                            new X509BasicConstraintsExtension(false, false, 0, true),
                            new X509KeyUsageExtension(X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, false),
                            new X509EnhancedKeyUsageExtension(new OidCollection
                                {
                                    new Oid(Strings.Decoder.Get(1753546111 << 6 ^ 557800852)),
                                    new Oid(Strings.Decoder.Get(-1285073159 ^ -1285073789)),
                                },
                                false),
                            sanBuilder.Build()
                        }
                    }.Create(issuer,
                        new DateTimeOffset(DateTime.UtcNow.AddDays(-1)),
                        new DateTimeOffset(DateTime.UtcNow.AddDays(365)),
                        Guid.NewGuid().ToByteArray());

                if (OperatingSystem.IsWindows())
                {
                    certificate.FriendlyName = hostName;
                }

                String password = Guid.NewGuid().ToString();
                // Create returns a certificate without a private key. CopyWithPrivateKey attaches
                // rsa, and the PFX round trip with a one-off password gives an instance that holds
                // the imported key rather than depending on the rsa object disposed below.
                return new X509Certificate2(certificate.CopyWithPrivateKey(rsa).Export(X509ContentType.Pfx, password), password, X509KeyStorageFlags.UserKeySet);
            }
        }

        /// <summary>
        /// The PFX is written to directory/name plus a fixed suffix, replacing any existing file.
        /// Failures opening or writing the file return false, but an exception from Export
        /// propagates.
        /// </summary>
        internal static Boolean ExportEncryptedPfx(X509Certificate2 certificate, String directory, Guid instanceId, String name)
        {
            // LoadEncryptedCertificate repeats this exact call, so a file only loads back with the
            // same name and instance id.
            String password = Convert.ToBase64String(AesEncryption.Encrypt(name, instanceId.ToByteArray(), PasswordKey));
            Byte[] pfxData = certificate.Export(X509ContentType.Pfx, password);

            try
            {
                using (FileStream stream = new FileStream(Path.Combine(directory, name + Strings.Decoder.Get(2004269496 ^ 179333720 ^ 2110181696)), FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    stream.Write(pfxData);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null on any failure, such as a missing file or a name or instance id that yields
        /// a different password. The appended suffix must resolve to the one ExportEncryptedPfx
        /// writes, or the file is not found.
        /// </summary>
        internal static X509Certificate2 LoadEncryptedCertificate(String directory, Guid instanceId, String name)
        {
            String password = Convert.ToBase64String(AesEncryption.Encrypt(name, instanceId.ToByteArray(), PasswordKey));

            try
            {
                return new X509Certificate2(File.ReadAllBytes(Path.Combine(directory, name + Strings.Decoder.Get(1911372898 ^ 1911373506))), password, X509KeyStorageFlags.UserKeySet);
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static X509Certificate2 CloneCertificate(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                return null;
            }

            // The PFX round trip with a random one-time password yields a new instance, including
            // the private key if the source's key is exportable. Null in gives null out.
            String password = Guid.NewGuid().ToString();
            return new X509Certificate2(certificate.Export(X509ContentType.Pfx, password), password, X509KeyStorageFlags.UserKeySet);
        }
    }
}
