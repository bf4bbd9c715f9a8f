/*
 * Runs the program as a service by building a generic host with layered configuration, file,
 * distributed and optional console logging, all collected services, and an optional Kestrel web
 * host whose HTTPS certificate comes from CustomCertificateProvider. Run builds the host, stores
 * it in _host, resolves start-up services and then blocks in the host's Run. If Kestrel fails to
 * bind because the address is in use, Run sets the disable flag and calls itself, which builds a
 * new host without the web server. Pause, Continue and Stop act on the _host and _serviceScope
 * left by the latest Run, so they do nothing before the first Build.
 */
using System.Diagnostics.CodeAnalysis;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Logging;
using Torverex.Fundamentals.UserManagement;
using Torverex.HostedService.ServiceInterop;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Configuration;
using Microsoft.Extensions.Logging.Console;

namespace Torverex.HostedService
{

    /// <summary>
    /// Adapts the generic host to the service manager's start, pause, continue and stop calls. One
    /// instance keeps its state across the recursive Run after a bind failure.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal sealed class GenericHostedService : IWin32Service
    {

        /// <summary>
        /// Created once per instance, so a recursive Run offers the same password again.
        /// </summary>
        private readonly string _tempPassword = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Set only on an address-in-use failure and never cleared, so the web server stays off for
        /// the rest of this instance's life.
        /// </summary>
        private bool _forceDisableWebserver;
        /// <summary>
        /// Reassigned by every Run. The HTTPS defaults callback and the pause, continue and stop
        /// methods read it.
        /// </summary>
        private IHost? _host;
        private ServiceScope? _serviceScope;
        /// <summary>
        /// Carried into the next Run so LogStart can report why the web server was dropped.
        /// </summary>
        private Exception? _webserverException;

        public GenericHostedService([DisallowNull] string serviceName, [DisallowNull] string serviceDisplayName, string serviceDescription, string serviceDependencies)
        {
            // Only the service name is checked at run time. The other values are stored as given,
            // even null.
            ServiceName = serviceName ?? throw new ArgumentNullException(nameof(serviceName));
            ServiceDisplayName = serviceDisplayName;
            ServiceDescription = serviceDescription;
            ServiceDependencies = serviceDependencies;
        }

        public string ServiceName { get; }

        public string ServiceDisplayName { get; }

        public string ServiceDescription { get; }

        public string ServiceDependencies { get; }

        /// <summary>
        /// Pause and resume only reach hosted services that implement IInterruptibleHostedService.
        /// </summary>
        public bool CanPauseAndResume => true;

        public void Run(IServiceManager serviceManager, string[] args, bool isInteractive)
        {
            // Start-pending is reported with a 3-second wait hint, before the host is built.
            serviceManager.ReportStatus(ServiceState.StartPending, 0, 3 * 1000);

            // Computed once per Run and captured by the configuration and logging lambdas below.
            var userDataDirectory = ServiceInstanceInformationProvider.GetUserDirectory();

            var builder = Host.CreateDefaultBuilder(args)
                .UseContentRoot(AppContext.BaseDirectory)

                .ConfigureAppConfiguration(
                    (context, configBuilder) =>
                    {
                        // The generic host gets the display name, while the web host below sets
                        // ServiceName, so the two environments can report different application
                        // names.
                        context.HostingEnvironment.ApplicationName = ServiceDisplayName;

                        // Service settings come from "<ServiceName>.json" in the user data
                        // directory, layered on top of the default configuration sources.
                        _ = configBuilder.Add(new DistributedDataConfigurationSource(userDataDirectory, ServiceName + ".json"));
                    })
                .ConfigureLogging(
                    logging =>
                    {
                        _ = logging
                            .ClearProviders()

                            .AddFile(fileLogging =>
                            {
                                // The ??= keeps any directory that is already set and falls back
                                // to logs/<ServiceName> under the user data directory.
                                fileLogging.LogDirectory ??= Path.Combine(userDataDirectory, "logs", ServiceName);
                                // The file name uses the last dot-separated part of the service
                                // name plus local start time, for example
                                // "Worker_2024-01-31_08-05-09.log" for "Company.Worker".
                                fileLogging.FileNameFormatter = _ => $"{ServiceName.Split('.').Last()}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.log";
                            })
                            .AddDistributedLogger();

                        // A console logger is added only when running interactively, not when
                        // running as a service.
                        if (isInteractive)
                        {
                            // Lets SimpleConsoleFormatterOptions be bound from the console
                            // provider's logging configuration.
                            LoggerProviderOptions.RegisterProviderOptions<SimpleConsoleFormatterOptions, ConsoleLoggerProvider>(logging.Services);
                            _ = logging
                                .AddConsole(options =>
                                {
                                    // The console uses the formatter whose registered name matches
                                    // this string.
                                    options.FormatterName = nameof(ConsoleLogFormatter);
                                })
                                .AddConsoleFormatter<ConsoleLogFormatter, SimpleConsoleFormatterOptions>();
                        }
                    })
                .ConfigureServices(ServiceConfigurator.CollectAndAddAll)
                .ConfigureServices(MqttServerService.ConfigureStandalone);

            // After a port conflict, _forceDisableWebserver keeps the web host out of the rebuilt
            // host.
            var useWebServer = WebHostStartup.UseWebServer() && !_forceDisableWebserver;
            // When this is false, Kestrel is never configured, so the certificate provider is not
            // initialized and no root certificate is published.
            if (useWebServer)
            {
                _ = builder.ConfigureWebHost(
                    webBuilder =>
                    {
                        _ = webBuilder
                            .UseContentRoot(AppContext.BaseDirectory)
                            .CaptureStartupErrors(true)
                            .ConfigureAppConfiguration(
                                (context, _) =>
                                {
                                    context.HostingEnvironment.ApplicationName = ServiceName;
                                })
                            .UseKestrel(
                                (builderContext, options) =>
                                {
                                    // Endpoints come from the "WebServer" section. Because
                                    // reloadOnChange is false, edits to that section need a
                                    // restart.
                                    options.Configure(builderContext.Configuration.GetSection("WebServer"), reloadOnChange: false);
                                })
                            .ConfigureKestrel(
                                options =>
                                {
                                    // Responses carry no Server header.
                                    options.AddServerHeader = false;

                                    options.ConfigureHttpsDefaults(
                                        https =>
                                        {
                                            // This callback runs while Kestrel binds, which
                                            // happens after Build assigns _host. That ordering is
                                            // why _host is dereferenced without a null check here.
                                            CustomCertificateProvider.Initialize(_host!.Services.GetRequiredService<IInstanceInformationProvider>());

                                            if (CustomCertificateProvider.RootCertificate is not null)
                                            {
                                                // The root is published in PEM form so clients can
                                                // fetch and trust the CA.
                                                _host.Services.GetRequiredService<RootCertificatePublisher>().CurrentRootCertificateData = System.Text.Encoding.UTF8.GetBytes(System.Security.Cryptography.PemEncoding.Write("CERTIFICATE", CustomCertificateProvider.RootCertificate.RawData));
                                            }

                                            // Every HTTPS endpoint asks the shared selector for
                                            // each handshake, so it sees a replaced
                                            // CurrentCertificate without being rebound.
                                            https.ServerCertificateSelector = CustomCertificateProvider.ServerCertificateSelector;
                                        });
                                })
                            .UseStartup<WebHostStartup>();
                    });
            }

            if (isInteractive)
            {
                // With the console lifetime, Ctrl+C stops the host. Suppressing status messages
                // keeps the host's startup banner off the console.
                _ = builder.UseConsoleLifetime(options =>
                {
                    options.SuppressStatusMessages = true;
                });
            }

            // Build must come before any service is resolved, and it must assign _host before Run
            // starts Kestrel, because the HTTPS callback reads _host.
            _host = builder.Build();

            // Running is reported before the host actually starts, so a later bind failure happens
            // after the service manager already sees the service as running.
            serviceManager.ReportStatus(ServiceState.Running, 0, 0);

            try
            {
                // InstanceType is set only when the registered provider is the concrete
                // ServiceInstanceInformationProvider. Any other implementation is left unchanged.
                if (_host.Services.GetRequiredService<IInstanceInformationProvider>() is ServiceInstanceInformationProvider information)
                {
                    information.InstanceType = ServiceDisplayName;
                }

                // Resolved before Run so the pause, continue and stop methods can log. As an
                // IDisposable singleton it is disposed with the host, which logs shutdown
                // completion.
                _serviceScope = _host.Services.GetRequiredService<ServiceScope>();
                _serviceScope.LogStart(ServiceDisplayName, _forceDisableWebserver, _webserverException);

                // A per-process random password is offered to each authorization provider. Whether
                // it is applied is up to each provider.
                _host.Services.GetService<IEnumerable<IUserAuthorization>>()?.ToList().ForEach(auth => auth.SetTemporaryAdminPasswordIfNeeded(_tempPassword));

                // Trigger repositories to load
                _ = _host.Services.GetRequiredService<IEnumerable<DistributedRepository>>();

                // Blocks until the host stops. Kestrel binds here, so an address-in-use failure
                // surfaces from this call. The host is disposed before the call returns.
                _host.Run();
            }
            catch (System.IO.IOException e) when (e.InnerException is AddressInUseException)
            {
                // For example, a first Run whose port is taken ends up here. The flag is set, and
                // the second Run builds a host without ConfigureWebHost and logs the warning.
                _forceDisableWebserver = true;
                _webserverException = e;
                // The nested Run reports StartPending and Running to the service manager again,
                // then blocks in its own host.
                Run(serviceManager, args, isInteractive);
            }
        }

        public void Pause(IServiceManager serviceManager)
        {
            _serviceScope?.LogPause();
            // Only hosted services that implement IInterruptibleHostedService are paused. Other
            // services keep running.
            var pausableServices = _host?.Services.GetServices<IHostedService>().OfType<IInterruptibleHostedService>().ToArray();
            if (pausableServices is not null)
            {
                foreach (var service in pausableServices)
                {
                    service.Pause();
                }
            }
        }

        public void Continue(IServiceManager serviceManager)
        {
            _serviceScope?.LogContinue();
            // Mirrors Pause, so only the same interruptible services are resumed.
            var pausableServices = _host?.Services.GetServices<IHostedService>().OfType<IInterruptibleHostedService>().ToArray();
            if (pausableServices is not null)
            {
                foreach (var service in pausableServices)
                {
                    service.Continue();
                }
            }
        }

        public void Stop(IServiceManager serviceManager)
        {
            // The stop message is logged before shutdown is requested. It is skipped when no host
            // has been built yet.
            _serviceScope?.LogStop();
            // StopAsync is not awaited, so Stop returns before shutdown finishes. Run returns once
            // the host exits.
            _host?.StopAsync();
        }

        /// <summary>
        /// Shared lifecycle logger for the host. Its Dispose, called when the container is
        /// disposed, writes the final shutdown message.
        /// </summary>
        [SingletonService]
        private sealed class ServiceScope : IDisposable
        {
            private readonly ILogger _logger;
            private string? _serviceDisplayName;

            /// <summary>
            /// Keeps the public constructors for trimming, since the container creates this type by
            /// reflection.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(DynamicallyAccessedMemberTypes.PublicConstructors, typeof(ServiceScope))]
            public ServiceScope(ILoggerFactory loggerFactory)
            {
                // The logger category name is taken from a resource string.
                _logger = loggerFactory.CreateLogger(Properties.Resources.Service_Logger);
            }

            public void Dispose()
            {
                // If LogStart never ran, the display name passed to the message is null.
                _logger.LogInformation(Properties.Resources.ServiceShutdownComplete, _serviceDisplayName);
            }

            /// <summary>
            /// This also stores the display name that the later pause, resume, stop and shutdown
            /// messages use. It logs a warning with the bind error when the web server was
            /// disabled.
            /// </summary>
            public void LogStart(string serviceDisplayName, bool forceDisableWebserver, Exception? webserverException)
            {
                var systemVersion = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3);

                // Stored first so that both branches leave the name for the later pause, resume,
                // stop and shutdown messages.
                _serviceDisplayName = serviceDisplayName;
                if (!forceDisableWebserver)
                {
                    // The version is passed with a leading space, such as " 2.5.1", or as an empty
                    // string when it is unknown.
                    _logger.LogInformation(Properties.Resources.ServiceStarting, serviceDisplayName, systemVersion != null ? $" {systemVersion}" : string.Empty);
                    return;
                }
                // When no bind exception was recorded, an empty string stands in for the error
                // message.
                _logger.LogWarning(Properties.Resources.ServiceStartingWithoutWebserver, serviceDisplayName, webserverException?.Message ?? string.Empty);
            }

            public void LogPause()
            {
                _logger.LogInformation(Properties.Resources.ServicePausing, _serviceDisplayName);
            }

            public void LogContinue()
            {
                _logger.LogInformation(Properties.Resources.ServiceResuming, _serviceDisplayName);
            }

            public void LogStop()
            {
                _logger.LogInformation(Properties.Resources.ServiceStopping, _serviceDisplayName);
            }
        }
    }
}
