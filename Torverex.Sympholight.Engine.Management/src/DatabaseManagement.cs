namespace Torverex.Sympholight.Engine.Management {
    using System;

    /// <summary>
    /// Owns the service runtime and keeps a single status-change handler field. Every path that
    /// changes or checks service state also notifies listeners.
    /// </summary>
    internal sealed class DatabaseManagement : System.IDisposable, global::Torverex.Contracts.Internal.IDatabaseManagement
    {
        private readonly global::log4net.ILog _logger;
        private readonly global::Torverex.Contracts.Internal.ISympholightConfigurationInternal _sympholightConfiguration;
        /// <summary>
        /// Created with the instance. If the database service is not installed, the runtime reports
        /// Error rather than throwing here.
        /// </summary>
        private readonly WindowsServiceRuntime _windowsServiceRuntime = new WindowsServiceRuntime();
        private readonly RedisServiceConfiguration _redisServiceConfiguration = new RedisServiceConfiguration();

        /// <summary>
        /// Read only through the event accessors and null-conditional invokes, so raising with no
        /// subscribers is a no-op.
        /// </summary>
        private EventHandler<global::Torverex.Contracts.Internal.Common.ValueEventArgs<global::Torverex.Contracts.Internal.ServiceStatus>> _serviceStatusChangedDoNotAccessDirectly;

        private bool _isDisposed;

        public DatabaseManagement(global::log4net.ILog logger, global::Torverex.Contracts.Internal.ISympholightConfigurationInternal sympholightConfiguration)
        {
            _logger = logger;
            _sympholightConfiguration = sympholightConfiguration;
        }

        /// <summary>
        /// Returns false only when the service is missing. Otherwise it writes the configuration
        /// and starts the service, and any failure surfaces as an exception from Start.
        /// </summary>
        public bool StartDatabase()
        {
            switch (_windowsServiceRuntime.ServiceStatus)
            {
                // Error means no service controller exists, so Start would throw. Listeners still
                // get the Error status before the method returns false.
                case global::Torverex.Contracts.Internal.ServiceStatus.Error:
                    _logger.Error(EmbeddedStrings.Get(1465));
                    _serviceStatusChangedDoNotAccessDirectly?.Invoke(this, new global::Torverex.Contracts.Internal.Common.ValueEventArgs<global::Torverex.Contracts.Internal.ServiceStatus>(_windowsServiceRuntime.ServiceStatus));
                    return false;
                // Running or Paused raises Initializing first, so listeners see a transition
                // before the status read after Start. Stopped falls through with no early event.
                case global::Torverex.Contracts.Internal.ServiceStatus.Running:
                case global::Torverex.Contracts.Internal.ServiceStatus.Paused:
                    _serviceStatusChangedDoNotAccessDirectly?.Invoke(this, new global::Torverex.Contracts.Internal.Common.ValueEventArgs<global::Torverex.Contracts.Internal.ServiceStatus>(global::Torverex.Contracts.Internal.ServiceStatus.Initializing));
                    break;
            }

            // The password must be on the configuration before Write, or the written file would
            // carry the previous or default value.
            PopulateDatabaseCredentials();
            // The configuration is written before Start so the service reads the current password
            // when it launches.
            _redisServiceConfiguration.Write(RedisServiceConfiguration.WINDOWS_REDIS_CONFIG_PATH);
            _windowsServiceRuntime.Start();

            _logger.Info(EmbeddedStrings.Get(1609));
            // The status is re-read after Start has waited for Running. A timeout throws before
            // this event is raised.
            _serviceStatusChangedDoNotAccessDirectly?.Invoke(this, new global::Torverex.Contracts.Internal.Common.ValueEventArgs<global::Torverex.Contracts.Internal.ServiceStatus>(_windowsServiceRuntime.ServiceStatus));

            return true;
        }

        /// <summary>
        /// Returns true even when the service was already stopped. In that case no event is raised
        /// and Stop is not called.
        /// </summary>
        public bool StopDatabase()
        {
            switch (_windowsServiceRuntime.ServiceStatus)
            {
                case global::Torverex.Contracts.Internal.ServiceStatus.Error:
                    _logger.Error(EmbeddedStrings.Get(1465));
                    _serviceStatusChangedDoNotAccessDirectly?.Invoke(this, new global::Torverex.Contracts.Internal.Common.ValueEventArgs<global::Torverex.Contracts.Internal.ServiceStatus>(_windowsServiceRuntime.ServiceStatus));
                    return false;
                case global::Torverex.Contracts.Internal.ServiceStatus.Running:
                case global::Torverex.Contracts.Internal.ServiceStatus.Paused:
                    _serviceStatusChangedDoNotAccessDirectly?.Invoke(this, new global::Torverex.Contracts.Internal.Common.ValueEventArgs<global::Torverex.Contracts.Internal.ServiceStatus>(global::Torverex.Contracts.Internal.ServiceStatus.Initializing));

                    // Stop blocks for up to one minute waiting for Stopped, and throws if the
                    // service cannot stop.
                    _windowsServiceRuntime.Stop();

                    _serviceStatusChangedDoNotAccessDirectly?.Invoke(this, new global::Torverex.Contracts.Internal.Common.ValueEventArgs<global::Torverex.Contracts.Internal.ServiceStatus>(_windowsServiceRuntime.ServiceStatus));
                    break;
            }

            return true;
        }

        public event EventHandler<global::Torverex.Contracts.Internal.Common.ValueEventArgs<global::Torverex.Contracts.Internal.ServiceStatus>> ServiceStatusChanged
        {
            add { _serviceStatusChangedDoNotAccessDirectly += value; }
            remove { _serviceStatusChangedDoNotAccessDirectly -= value; }
        }

        /// <summary>
        /// Called on every start, so a changed stored password takes effect on the next
        /// StartDatabase.
        /// </summary>
        private void PopulateDatabaseCredentials()
        {
            _redisServiceConfiguration.Password = _sympholightConfiguration.GetDatabasePassword();
        }

        /// <summary>
        /// Guarded by a flag, so repeated Dispose calls release the runtime once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _windowsServiceRuntime.Dispose();
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
