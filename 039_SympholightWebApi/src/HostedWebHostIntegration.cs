using System;
using System.Linq;

using Autofac;

using log4net;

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
        /// Builds the host; it is started by <see cref="Start"/>.
        /// </summary>
        /// <param name="args">The host's arguments.</param>
        /// <param name="hasUrls">Whether the arguments name the URLs, so that the integration's own ports stay unset.</param>
        /// <returns>The host, not yet started.</returns>
        protected abstract IHost BuildHost(string[] args, bool hasUrls);
    }
}
