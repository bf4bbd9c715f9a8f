using System;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;

using Autofac;

using log4net;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;

using Torverex.Contracts.Internal;

namespace SympholightWebApi
{
    /// <summary>
    /// Serves the files of the user storage's "public_html" folder on the static file webserver
    /// port, registered as the "StaticFileWebserver" web host integration. When a password is
    /// configured, every request needs it through HTTP Basic authentication.
    /// </summary>
    public class StaticFileWebserver : IWebHostBuilderIntegration
    {
        private const string PublicFolderName = "public_html";

        private static readonly ILog Log = LogManager.GetLogger(typeof(StaticFileWebserver));

        private readonly object _syncRoot = new object();
        private readonly ILifetimeScope _lifetimeScope;
        private IHost _host;

        public StaticFileWebserver(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope;
        }

        /// <inheritdoc />
        public bool IsRunning
        {
            get
            {
                lock (_syncRoot)
                {
                    return _host != null;
                }
            }
        }

        /// <inheritdoc />
        public void Start(string[] args)
        {
            lock (_syncRoot)
            {
                if (_host != null)
                {
                    return;
                }

                args = args ?? new string[0];
                bool hasUrls = args.Any(a => a.StartsWith("--urls", StringComparison.OrdinalIgnoreCase));
                IHost host = null;
                try
                {
                    ISympholightConfigurationInternal configuration = _lifetimeScope.Resolve<ISympholightConfigurationInternal>();
                    string publicDirectory = Path.Combine(configuration.UserStorageDirectory, PublicFolderName);
                    Directory.CreateDirectory(publicDirectory);

                    host = Host.CreateDefaultBuilder(args)
                        .ConfigureWebHostDefaults(webBuilder =>
                        {
                            if (!hasUrls)
                            {
                                webBuilder.UseKestrel(options => options.ListenAnyIP(configuration.StaticFileWebserverPort));
                            }
                            webBuilder.Configure(app =>
                            {
                                app.Use(async (context, next) =>
                                {
                                    if (!IsAuthorized(context.Request, configuration))
                                    {
                                        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                                        context.Response.Headers["WWW-Authenticate"] = "Basic realm=\"Sympholight\"";
                                        return;
                                    }
                                    await next();
                                });
                                var fileProvider = new PhysicalFileProvider(publicDirectory);
                                app.UseDefaultFiles(new DefaultFilesOptions { FileProvider = fileProvider });
                                app.UseStaticFiles(new StaticFileOptions { FileProvider = fileProvider });
                            });
                        })
                        .Build();
                    host.Start();
                    _host = host;
                }
                catch (Exception e)
                {
                    Log.Error("The static file webserver could not be started.", e);
                    host?.Dispose();
                }
            }
        }

        /// <inheritdoc />
        public void Stop()
        {
            lock (_syncRoot)
            {
                if (_host == null)
                {
                    return;
                }

                try
                {
                    _host.StopAsync(TimeSpan.FromSeconds(5)).GetAwaiter().GetResult();
                }
                finally
                {
                    _host.Dispose();
                    _host = null;
                }
            }
        }

        /// <summary>
        /// Without a configured password every request is let through; otherwise the Basic
        /// credentials must match the configured user name and password.
        /// </summary>
        private static bool IsAuthorized(HttpRequest request, ISympholightConfigurationInternal configuration)
        {
            if (string.IsNullOrEmpty(configuration.StaticFileWebserverPassword))
            {
                return true;
            }

            if (!AuthenticationHeaderValue.TryParse(request.Headers["Authorization"], out var header) ||
                !string.Equals(header.Scheme, "Basic", StringComparison.OrdinalIgnoreCase) ||
                string.IsNullOrEmpty(header.Parameter))
            {
                return false;
            }

            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter));
            }
            catch (FormatException)
            {
                return false;
            }

            int separator = credentials.IndexOf(':');
            return separator >= 0 &&
                   credentials.Substring(0, separator) == (configuration.StaticFileWebserverUsername ?? string.Empty) &&
                   credentials.Substring(separator + 1) == configuration.StaticFileWebserverPassword;
        }
    }
}
