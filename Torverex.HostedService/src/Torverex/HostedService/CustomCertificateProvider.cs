/*
 * Holds the root and server certificates for the web server in process-wide static state.
 * Initialize loads the root CA from the "config" folder under the user directory, or builds, saves
 * and reloads a new one, then issues a new server certificate, raises CurrentCertificateChanged
 * and marks itself initialized so later calls return at once. ServerCertificateSelector hands out
 * whatever CurrentCertificate holds when a connection asks, which is null before Initialize.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Torverex.Fundamentals;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.UserManagement;
using Microsoft.AspNetCore.Connections;

namespace Torverex.HostedService
{
    internal static class CustomCertificateProvider
    {
        private static bool _isInitialized;

        public static X509Certificate2? RootCertificate { get; private set; } = null;

        public static X509Certificate2? CurrentCertificate { get; private set; } = null;

        public static event EventHandler? CurrentCertificateChanged;

        /// <summary>
        /// Ignores the connection and the requested host name, so every TLS handshake gets the same
        /// certificate.
        /// </summary>
        public static Func<ConnectionContext, string, X509Certificate2?>? ServerCertificateSelector { get; } = (_, _) => CurrentCertificate;

        internal static void Initialize(IInstanceInformationProvider dataProvider)
        {
            if (_isInitialized)
            {
                return;
            }
            
            var configDirectoryName = Path.Combine(dataProvider.UserDirectory, "config");

            RootCertificate = Certificates.Load(configDirectoryName, dataProvider.InstanceId, "root_ca");
            if (RootCertificate is null)
            {
                // The name prefix is the entry assembly name, falling back to the executing
                // assembly when there is no entry assembly.
                RootCertificate = Certificates.BuildSelfSignedAuthorityCertificate(dataProvider.InstanceId, Assembly.GetEntryAssembly()?.GetName().Name ?? Assembly.GetExecutingAssembly().GetName().Name);

                // The result is ignored: if saving fails, this run still uses the new root, but
                // the next start builds a different one.
                Certificates.StoreLocalCertificate(RootCertificate, configDirectoryName, dataProvider.InstanceId, "root_ca");
                // Reloading through PFX gives the new root the same UserKeySet import as a root
                // loaded from disk.
                RootCertificate = Certificates.Load(RootCertificate);
            }

            // A new server certificate is issued on each initialization and is never written to
            // disk.
            CurrentCertificate = Certificates.GenerateServerCertificate(RootCertificate, dataProvider.InstanceId);
            CurrentCertificateChanged?.Invoke(null, EventArgs.Empty);
            _isInitialized = true;
        }
    }
}
