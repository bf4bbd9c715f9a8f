using Autofac;
using Autofac.Extensions.DependencyInjection;

using log4net;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

using Torverex.Contracts.Internal;

namespace SympholightWebApi
{
    /// <summary>
    /// Hosts the REST API in Kestrel, registered as the "RestApi" web host integration. The host's
    /// services are a child scope of the application container, so the controllers get the
    /// program's services. Without "--urls" in the arguments it listens on port 5000 (HTTP) and
    /// 5001 (HTTPS) as the configuration enables them.
    /// </summary>
    public class WebApiLibrary : HostedWebHostIntegration
    {
        private const int HttpPort = 5000;
        private const int HttpsPort = 5001;

        // A port in use or a missing certificate leaves the REST API off.
        public WebApiLibrary(ILifetimeScope lifetimeScope)
            : base(lifetimeScope, LogManager.GetLogger(typeof(WebApiLibrary)), "The REST API could not be started.")
        {
        }

        /// <inheritdoc />
        protected override IHost BuildHost(string[] args, bool hasUrls)
        {
            return CreateHostBuilder(args)
                .UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(LifetimeScope))
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                    // The entity binders of the PUT routes read the request body synchronously.
                    webBuilder.ConfigureKestrel(options => options.AllowSynchronousIO = true);
                    if (!hasUrls)
                    {
                        ISympholightConfigurationInternal configuration = LifetimeScope.Resolve<ISympholightConfigurationInternal>();
                        webBuilder.UseKestrel(options =>
                        {
                            if (configuration.EnableRestHttp)
                            {
                                options.ListenAnyIP(HttpPort);
                            }
                            if (configuration.EnableRestHttps)
                            {
                                // The uploaded certificate when one is configured, else Kestrel's default one.
                                if (configuration.UseOwnSslCertificate && !string.IsNullOrEmpty(configuration.SslCertificateFilename))
                                {
                                    options.ListenAnyIP(HttpsPort, listenOptions => listenOptions.UseHttps(configuration.SslCertificateFilename, configuration.GetSslCertificatePassword()));
                                }
                                else
                                {
                                    options.ListenAnyIP(HttpsPort, listenOptions => listenOptions.UseHttps());
                                }
                            }
                        });
                    }
                })
                .Build();
        }
    }
}
