using System;
using System.IO;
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
    public class StaticFileWebserver : HostedWebHostIntegration
    {
        private const string PublicFolderName = "public_html";

        public StaticFileWebserver(ILifetimeScope lifetimeScope)
            : base(lifetimeScope, LogManager.GetLogger(typeof(StaticFileWebserver)), "The static file webserver could not be started.")
        {
        }

        /// <inheritdoc />
        protected override IHost BuildHost(string[] args, bool hasUrls)
        {
            ISympholightConfigurationInternal configuration = LifetimeScope.Resolve<ISympholightConfigurationInternal>();
            string publicDirectory = Path.Combine(configuration.UserStorageDirectory, PublicFolderName);
            Directory.CreateDirectory(publicDirectory);

            return CreateHostBuilder(args)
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
