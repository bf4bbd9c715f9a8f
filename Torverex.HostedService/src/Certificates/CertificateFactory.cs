using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Torverex.Fundamentals;
using Torverex.Fundamentals.Net;

namespace Certificates
{
    /// <summary>
    /// Provides methods to generate X509Certificate and save them to local storage.
    /// </summary>
    static class CertificateFactory
    {
        /// <summary>
        /// Key passed to AesEncryption when deriving PFX passwords. SaveCertificate and
        /// LoadCertificate must use the same key, or files written earlier can no longer be opened.
        /// </summary>
        static readonly byte[] certificateKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        
        /// <summary>
        /// Generates a new X509 root certificate.
        /// </summary>
        /// <param name="instanceId">The instance identifier (UUID) in the certificate.</param>
        /// <param name="instanceName">The instance name.</param>
        internal static X509Certificate2 CreateSelfSignedCertificate(Guid instanceId, string instanceName)
        {
            // Example: with no instance name this is "CN=ROOT_CA_<id>"; with name "svc" it is
            // "CN=ROOT_CA_[svc_<id>]". The same string becomes the Windows friendly name.
            string caName = string.IsNullOrEmpty(instanceName) ? string.Format("CN=ROOT_CA_{0}", instanceId) : string.Format("CN=ROOT_CA_[{0}_{1}]", instanceName, instanceId);
            X500DistinguishedName dn = new X500DistinguishedName("CN=" + caName);

            using (RSA rsa = RSA.Create(4096))
            {
                var request = new CertificateRequest(dn, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                // Critical CA constraint with path length 0: this root may sign end-entity
                // certificates such as the host certificate, but no intermediate CAs.
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(certificateAuthority: true, hasPathLengthConstraint: true, pathLengthConstraint: 0, critical: true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
                // The subject key identifier is the 16 bytes of instanceId, which ties the root to
                // its instance.
                request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(instanceId.ToByteArray(), false));

                // Backdated by one year so clients with skewed clocks still accept it. The end
                // date is fixed rather than relative to now.
                var cert = request.CreateSelfSigned(new DateTimeOffset(DateTime.UtcNow.AddYears(-1)), new DateTimeOffset(new DateTime(2037, 1, 1, 0, 0, 0, DateTimeKind.Utc)));

                // FriendlyName can only be set on Windows; other platforms throw
                // PlatformNotSupportedException.
                if (OperatingSystem.IsWindows())
                {
                    cert.FriendlyName = caName;
                }

                return cert;
            }
        }

        /// <summary>
        /// Generates a new certificate signed with the specified root certificate.
        /// </summary>
        /// <param name="rootCertificate">Root certificate used to sign the returned certificate.</param>
        /// <param name="instanceName">Name of the instance.</param>
        internal static X509Certificate2 CreateHostCertificate(X509Certificate2 rootCertificate, string instanceName)
        {
            // The name becomes the subject CN, so null or empty is rejected.
            if (string.IsNullOrEmpty(instanceName))
                throw new ArgumentNullException("Invalid instance name.");

            SubjectAlternativeNameBuilder sanBuilder = new SubjectAlternativeNameBuilder();

            // Every IPv4 address of every adapter goes into the SAN, so clients connecting by any
            // local IPv4 address match the certificate.
            foreach (var ai in NetworkInfo.Adapters)
            {
                foreach (var ipv4 in ai.Ipv4Addresses)
                {
                    sanBuilder.AddIpAddress(ipv4.Item1);
                }
            }

            // instanceName itself appears only in the CN, not in the SAN. The machine name is
            // added only when it differs from it, ignoring case.
            if(!string.Equals(instanceName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                sanBuilder.AddDnsName(Environment.MachineName);

            // A failed host name lookup is ignored; the certificate is still issued without that
            // name.
            try
            {
                string hostName = Dns.GetHostName();
                if (!string.Equals(hostName, instanceName, StringComparison.OrdinalIgnoreCase))
                    sanBuilder.AddDnsName(hostName);
            }
            catch(Exception) { }

            X500DistinguishedName dn = new X500DistinguishedName("CN=" + instanceName);

            using (RSA rsa = RSA.Create(4096))
            {
                var request = new CertificateRequest(dn, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DataEncipherment, false));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                    new OidCollection {
                            new Oid("1.3.6.1.5.5.7.3.1"), // Server authentication
                            new Oid("1.3.6.1.5.5.7.3.2")  // Client authentication
                    }, false));
                request.CertificateExtensions.Add(sanBuilder.Build(false));

                // Valid from one day ago for 365 days from now. The serial number is the 16 random
                // bytes of a new GUID. Signing needs the private key of rootCertificate.
                var cert = request.Create(rootCertificate, new DateTimeOffset(DateTime.UtcNow.AddDays(-1d)), new DateTimeOffset(DateTime.UtcNow.AddDays(365d)), Guid.NewGuid().ToByteArray());
                
                if (OperatingSystem.IsWindows())
                    cert.FriendlyName = instanceName;

                // Create returns a certificate without a private key. CopyWithPrivateKey attaches
                // rsa, and the PFX round trip with a throwaway password reloads the key into the
                // user key set, so the result does not depend on rsa, which is disposed when the
                // using block ends.
                string pwd = Guid.NewGuid().ToString();

                return new X509Certificate2(cert.CopyWithPrivateKey(rsa).Export(X509ContentType.Pfx, pwd), pwd, X509KeyStorageFlags.UserKeySet);
            }
        }

        /// <summary>
        /// Persist a X509Certificate2 to local file system, encrypting the private key if the certificate has one.
        /// </summary>
        /// <param name="cert">Certificate to persist.</param>
        /// <param name="destinationPath">Destination path on the local file system.</param>
        /// <param name="instanceId">The unique identifier of the instance where the certificate will be saved.</param>
        /// <param name="fileName">Name of the file to be created without extention.</param>
        internal static bool SaveCertificate(X509Certificate2 cert, string destinationPath, Guid instanceId, string fileName)
        {
            // The password is derived from fileName and instanceId, and LoadCertificate derives it
            // the same way. Renaming the file or changing the instance id makes it unreadable.
            string encPass = Convert.ToBase64String(AesEncryption.Encrypt(fileName, instanceId.ToByteArray(), certificateKey));
            byte[] data = cert.Export(X509ContentType.Pfx, encPass);

            // Only file errors return false. Export failures above still throw.
            try
            {
                // FileMode.Create overwrites an existing file of the same name.
                using (var fs = new System.IO.FileStream(System.IO.Path.Combine(destinationPath, fileName + ".aex"), System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                {
                    fs.Write(data);
                    return true;
                }
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads a previously stored X509Certificate2 persisted using the SaveCertificate method.
        /// </summary>
        /// <param name="sourcePath">Source path on the local file system.</param>
        /// <param name="instanceId">The unique identifier of the instance where the certificate is stored.</param>
        /// <param name="fileName">Name of the file within the source path to load without the extension.</param>
        internal static X509Certificate2 LoadCertificate(string sourcePath, Guid instanceId, string fileName)
        {
            string encPass = Convert.ToBase64String(AesEncryption.Encrypt(fileName, instanceId.ToByteArray(), certificateKey));

            // A missing file, a wrong password or corrupt data all return null instead of
            // throwing.
            try
            {
                return new X509Certificate2(System.IO.File.ReadAllBytes(System.IO.Path.Combine(sourcePath, fileName + ".aex")), encPass, X509KeyStorageFlags.UserKeySet);
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an independent instance with its own key storage in the user key set, or null
        /// for null input.
        /// </summary>
        internal static X509Certificate2 CloneCertificate(X509Certificate2 source)
        {
            if (source == null)
                return null;

            string pwd = Guid.NewGuid().ToString();
            return new X509Certificate2(source.Export(X509ContentType.Pfx, pwd), pwd, X509KeyStorageFlags.UserKeySet);
        }
    }
}
