using System;
using System.Linq;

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
    public class WebApiLibrary : IWebHostBuilderIntegration
    {
        private const int HttpPort = 5000;
        private const int HttpsPort = 5001;

        private static readonly ILog Log = LogManager.GetLogger(typeof(WebApiLibrary));

        private readonly object _syncRoot = new object();
        private readonly ILifetimeScope _lifetimeScope;
        private IHost _host;

        public WebApiLibrary(ILifetimeScope lifetimeScope)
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
                    host = Host.CreateDefaultBuilder(args)
                        .UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(_lifetimeScope))
                        .ConfigureWebHostDefaults(webBuilder =>
                        {
                            webBuilder.UseStartup<Startup>();
                            if (!hasUrls)
                            {
                                ISympholightConfigurationInternal configuration = _lifetimeScope.Resolve<ISympholightConfigurationInternal>();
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
                    host.Start();
                    _host = host;
                }
                catch (Exception e)
                {
                    // A port in use or a missing certificate leaves the REST API off.
                    Log.Error("The REST API could not be started.", e);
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
    }
}
