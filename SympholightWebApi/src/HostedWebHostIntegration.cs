using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Autofac;

using log4net;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Torverex.Contracts.Internal;

namespace SympholightWebApi
{
    /// <summary>
    /// The lifecycle that the web host integrations share: one host at a time, built and started
    /// under a lock; a host that fails to start is logged and disposed, leaving the integration off.
    /// </summary>
    public abstract class HostedWebHostIntegration : IWebHostBuilderIntegration
    {
        private readonly object _syncRoot = new object();
        private readonly ILog _log;
        private readonly string _startFailureMessage;
        private IHost _host;

        protected HostedWebHostIntegration(ILifetimeScope lifetimeScope, ILog log, string startFailureMessage)
        {
            LifetimeScope = lifetimeScope;
            _log = log;
            _startFailureMessage = startFailureMessage;
        }

        /// <summary>
        /// Gets the application scope that the host is built from.
        /// </summary>
        protected ILifetimeScope LifetimeScope { get; }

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
                    host = BuildHost(args, hasUrls);
                    host.Start();
                    _host = host;
                }
                catch (Exception e)
                {
                    _log.Error(_startFailureMessage, e);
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
        /// Creates the host builder of the integration. The program owns the process signals (its
        /// Ctrl+C handler shuts the core down, which stops the host through <see cref="Stop"/>), so
        /// the host does not take SIGINT/SIGTERM itself: .NET's console lifetime would swallow
        /// SIGTERM and stop only the host, leaving the program running.
        /// </summary>
        /// <param name="args">The host's arguments.</param>
        /// <returns>The host builder.</returns>
        protected static IHostBuilder CreateHostBuilder(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
                .ConfigureServices(services => services.AddSingleton<IHostLifetime, ProgramOwnedLifetime>());
        }

        /// <summary>
        /// Builds the host; it is started by <see cref="Start"/>.
        /// </summary>
        /// <param name="args">The host's arguments.</param>
        /// <param name="hasUrls">Whether the arguments name the URLs, so that the integration's own ports stay unset.</param>
        /// <returns>The host, not yet started.</returns>
        protected abstract IHost BuildHost(string[] args, bool hasUrls);

        /// <summary>
        /// A host lifetime that waits for nothing and listens to no signal.
        /// </summary>
        private sealed class ProgramOwnedLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task StopAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }
        }
    }
}
