/*
 * Drives the database service through RedisService and raises ServiceStatusChanged as it goes.
 * StartDatabase stops a running or paused service and copies the database password from the
 * application configuration into RedisConfiguration. It then rewrites the configuration file in
 * the machine-wide folder and starts the service again, so each start picks up the current
 * password. StopDatabase only stops the service. Both return false when the service is not
 * installed and true otherwise. Failures in stopping, writing or starting surface as exceptions.
 */
using System;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using log4net;

namespace Torverex.Sympholight.Engine.Management.Database
{
    internal class RedisManagement : IDisposable, IDatabaseManagement
    {
        private readonly ILog _logger;

        private readonly ISympholightConfigurationInternal _sympholightConfiguration;

        private bool _disposedValue = false;

        /// <summary>
        /// Owned by this object and disposed with it.
        /// </summary>
        private readonly RedisService _service = new RedisService();

        /// <summary>
        /// Reused across starts. Only Password is refreshed from the application configuration;
        /// Port keeps its default.
        /// </summary>
        private readonly RedisConfiguration _configuration = new RedisConfiguration();

        public RedisManagement(ILog logger, ISympholightConfigurationInternal sympholightConfiguration)
        {
            _logger = logger;
            _sympholightConfiguration = sympholightConfiguration;
        }

        public bool StartDatabase()
        {
            // The status is read once. A stopped service needs no action here and falls through to
            // configuring and starting.
            switch (_service.Status)
            {
                case ServiceStatus.NotInstalled:
                    _logger.Error("The database service is not installed on the system or cannot be found.");
                    ServiceStatusChanged?.Invoke(this, new ValueEventArgs<ServiceStatus>(_service.Status));
                    return false;

                case ServiceStatus.Running:
                case ServiceStatus.Paused:
                    // StopPending is announced before Stop blocks, which can take up to the
                    // service's one-minute timeout.
                    ServiceStatusChanged?.Invoke(this, new ValueEventArgs<ServiceStatus>(ServiceStatus.StopPending));
                    _service.Stop();
                    break;
            }

            ConfigureDatabase();

            // Uses the same folder and default file name that RedisService uses to locate the
            // server process off Windows.
            _configuration.SaveConfiguration(RedisConfiguration.DefaultPathService);

            _service.Start();

            _logger.Info("Database service is running.");
            // Reports the status read after Start has waited for the service to run.
            ServiceStatusChanged?.Invoke(this, new ValueEventArgs<ServiceStatus>(_service.Status));

            return true;
        }

        public bool StopDatabase()
        {
            // A stopped service falls through and returns true without raising an event.
            switch (_service.Status)
            {
                case ServiceStatus.NotInstalled:
                    _logger.Error("The database service is not installed on the system or cannot be found.");
                    ServiceStatusChanged?.Invoke(this, new ValueEventArgs<ServiceStatus>(_service.Status));
                    return false;

                case ServiceStatus.Running:
                case ServiceStatus.Paused:
                    ServiceStatusChanged?.Invoke(this, new ValueEventArgs<ServiceStatus>(ServiceStatus.StopPending));
                    _service.Stop();
                    ServiceStatusChanged?.Invoke(this, new ValueEventArgs<ServiceStatus>(_service.Status));
                    break;
            }

            return true;
        }

        public event EventHandler<ValueEventArgs<ServiceStatus>>? ServiceStatusChanged;

        private void ConfigureDatabase()
        {
            _configuration.Password = _sympholightConfiguration.GetDatabasePassword();
        }

        #region IDisposable Support

        /// <summary>
        /// _disposedValue makes repeated calls dispose the service only once. There is no
        /// finalizer, so disposing is always true when this runs.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _service.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
