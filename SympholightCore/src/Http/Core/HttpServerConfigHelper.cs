using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Torverex.Contracts.Internal;
using log4net;

namespace SympholightCore.Http.Core
{
    /// <summary>
    /// Helper class for the HTTP server configuration.
    /// </summary>

    public static class HttpServerConfigHelper
    {
        private static ILog _log;

        private static ILog Log
        {
            get { return _log ?? (_log = LogManager.GetLogger("Log", "HTTP Server")); }

        }

        /// <summary>
        /// Reconfigures the HttpServer instance according to the given setup.
        /// </summary>
        /// <param name="webServer">HttpServer instance. Must not be <c>null</c>.</param>
        /// <param name="configuration">Configuration instance.</param>
        /// <param name="forceEnableWebserver">Whether the server will be enabled regardless.
        /// Default is <c>false</c>.</param>
        public static void ReconfigureHttpServer(HttpServer webServer, ISympholightConfigurationInternal configuration,
                                                               bool forceEnableWebserver = false)
        {
            // A change of address or port needs a stop and a new URL reservation. Other changes
            // only refresh the user below.
            bool hasChanged = configuration.WebserverIpAddress != webServer.NetworkInterface ||
                              !(configuration.WebserverPort == webServer.Port);

            // Stop the webserver if it is running.
            if (webServer.IsRunning)
            {
                // The server must be stopped before NetworkInterface and Port are set, because
                // their setters throw while it runs.
                if (hasChanged || !configuration.IsWebserverEnabled)
                {
                    try
                    {
                        webServer.Stop();
                    }
                    catch (HttpException)
                    {
                    }
                }
            }

            // Configure web server.
            if (hasChanged)
            {
                // These strings use the same "+" wildcard as HttpServer.Start, so the reservation
                // matches the prefix the listener registers.
                string oldValue = $"http://{(webServer.NetworkInterface == "0.0.0.0" ? "+" : webServer.NetworkInterface)}:{webServer.Port}/";
                string newValue = $"http://{(configuration.WebserverIpAddress == "0.0.0.0" ? "+" : configuration.WebserverIpAddress)}:{configuration.WebserverPort}/";

                // If the old URL was reserved, one utility call deletes it and adds the new URL;
                // otherwise only the new URL is added.
                if (UrlAclQueryValue(oldValue))
                {
                    UrlAclAddDeleteValue(oldValue, newValue);
                }
                else
                {
                    UrlAclAddValue(newValue);
                }

                webServer.NetworkInterface = configuration.WebserverIpAddress;
                webServer.Port = configuration.WebserverPort;
            }

            // Start the web server if configured accordingly.
            if (!webServer.IsRunning && (configuration.IsWebserverEnabled || forceEnableWebserver))
            {
                // An unchanged address may still lack its reservation, so it is checked and added
                // before starting.
                if (!hasChanged)
                {
                    string value = $"http://{(webServer.NetworkInterface == "0.0.0.0" ? "+" : webServer.NetworkInterface)}:{webServer.Port}/";

                    if (!UrlAclQueryValue(value))
                    {
                        UrlAclAddValue(value);
                    }
                }

                // A failed start is logged and not thrown, so reconfiguration completes and the
                // user list below is still rebuilt.
                try
                {
                    webServer.Start();
                }
                catch (HttpException ex)
                {
                    Log.Error("Unable to start the web server.", ex);
                }
            }

            // Only one user is allowed at one time.
            webServer.ClearUsers();

            // With an empty password no user is added, so HasUsers stays false. The password is
            // passed to AddUser, which expects a Base64 hash.
            if (!string.IsNullOrEmpty(configuration.Password))
            {
                // An empty user name falls back to "admin".
                webServer.AddUser(!string.IsNullOrEmpty(configuration.Username) 
                    ? configuration.Username : "admin", configuration.Password);
            }
        }

        /// <summary>
        /// Ensures a valid URL access control list for the webserver that is being used by Windows HTTP Server API.
        /// </summary>
        /// <remarks>This requires administrator permissions to call the UrlAclUtility. The result is <c>true</c>
        /// if the ACL requirements are met, <c>false</c> otherwise.</remarks>
        public static bool EnsureValidUrlAcl(ISympholightConfigurationInternal configuration)
        {
            // URL reservations exist only on Windows; other platforms count as always valid.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return true;

            // UrlAclUtility.exe is a console program that can be called in the command line to set the ACL.
            var exeToInstall = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) ?? ".",
                                            "UrlAclUtility.exe");
            var value = $"http://{(configuration.WebserverIpAddress == "0.0.0.0" ? "+" : configuration.WebserverIpAddress)}:{configuration.WebserverPort}/";

            if (File.Exists(exeToInstall))
            {
                // WaitForExit blocks the caller until the utility finishes.
                var proc = Process.Start(new ProcessStartInfo(exeToInstall, "/E:" + QuoteArgument(value)) { UseShellExecute = true });
                if (proc != null)
                {
                    proc.WaitForExit();

                    // Only exit code 0 returns true. Any other code, a missing utility or a
                    // process that fails to start returns false.
                    switch (proc.ExitCode)
                    {
                        case 0:
                            return true;
                        case 1:
                            Log.Error("The permissions for the web server are not set properly. Please try other settings in the Settings dialog.");
                            break;
                        case 2:
                            Log.Error("Unable to set the permissions for the web server. Administrator permissions are required to change the access control list.");
                            break;
                        case 3:
                            Log.Error("The permissions for the web server are not set properly. Please try other settings in the Settings dialog.");
                            break;
                    }
                }
            }

            return false;
        }

        private static string QuoteArgument(string value)
        {
            // Embedded quotes are stripped so the value stays a single argument. A null value
            // becomes an empty quoted string.
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        private static bool UrlAclQueryValue(string value)
        {
            // Returning true off Windows makes ReconfigureHttpServer skip adding a reservation
            // there.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return true;

            // UrlAclUtility.exe is a console program that can be called in the command line to set the ACL.
            var exeToQuery = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) ?? ".",
                                            "UrlAclUtility.exe");

            if (File.Exists(exeToQuery))
            {
                // Check whether we need to add, modify or remove the url acl.
                Process proc = Process.Start(new ProcessStartInfo(exeToQuery, "/Q:" + QuoteArgument(value)) { UseShellExecute = true });

                if (proc != null)
                {
                    proc.WaitForExit();

                    // Any unlisted exit code, or a missing utility, counts as not registered and
                    // leads the caller to add the URL.
                    switch (proc.ExitCode)
                    {
                        case 0: // Url already registered.
                            return true;
                        case 1: // Url not recognized.
                        case 2: // Wrong use of the URL.
                            return false;
                    }
                }
            }
            
            return false;
        }

        private static void UrlAclAddValue(string value)
        {
            // Reservation failures are only logged, not reported to the caller; Start then fails
            // later if the URL is still not reserved.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            // UrlAclUtility.exe is a console program that can be called in the command line to set the ACL.
            var exeToInstall = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) ?? ".",
                                            "UrlAclUtility.exe");


            if (File.Exists(exeToInstall))
            {
                Process proc = Process.Start(new ProcessStartInfo(exeToInstall, "/A:" + QuoteArgument(value)) { UseShellExecute = true });

                if (proc != null)
                {
                    proc.WaitForExit();

                    switch (proc.ExitCode)
                    {
                        case 0:
                            break;
                        case 1:
                            Log.Error("Unable to set the permissions for the web server.");
                            break;
                        case 2:
                            Log.Error("Unable to set the permissions for the web server. Administrator permissions are required to change the access control list.");
                            break;
                        case 3:
                            Log.Error("Unable to set the permissions for the web server.");
                            break;
                    }
                }
            }
        }

        private static void UrlAclAddDeleteValue(string valueToDelete, string valueToAdd)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            // UrlAclUtility.exe is a console program that can be called in the command line to set the ACL.
            var exeToInstall = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) ?? ".",
                                            "UrlAclUtility.exe");

            if (File.Exists(exeToInstall))
            {
                // Delete and add go in one call, so the utility handles both the old and the new
                // URL in a single run.
                Process proc =
                    Process.Start(new ProcessStartInfo(exeToInstall, "/D:" + QuoteArgument(valueToDelete) + " /A:" + QuoteArgument(valueToAdd))
                    {
                        UseShellExecute = true
                    });

                if (proc != null)
                {
                    proc.WaitForExit();

                    switch (proc.ExitCode)
                    {
                        case 0:
                            break;
                        case 1:
                            Log.Error("Unable to set the permissions for the web server.");
                            break;
                        case 2:
                            Log.Error("Unable to set the permissions for the web server. Administrator permissions are required to change the access control list.");
                            break;
                        case 3:
                            Log.Error("Unable to set the permissions for the web server.");
                            break;
                    }
                }
            }
        }
    }
}
