/*
 * Starts and stops the render engine service through RenderEngineService. Before each start it
 * stops a running or paused service and copies the database address, port, SSL flag and password
 * from the application configuration into RenderEngineConfiguration. It then writes the encrypted
 * settings file to the machine-wide folder, so the service starts with current settings. Both
 * operations return false when the service is not installed and true otherwise, and failures
 * propagate as exceptions. Unlike the database manager, it raises no status events.
 */
using System;
using Torverex.Contracts.Internal;
using log4net;

namespace Torverex.Sympholight.Engine.Management.RenderEngine
{
    internal class RenderEngineManagement : IDisposable, IRenderEngineManagement
    {
        private readonly ILog _logger;

        private readonly ISympholightConfigurationInternal _sympholightConfiguration;

        /// <summary>
        /// Reused across starts. ConfigureRenderEngine overwrites every property before each save.
        /// </summary>
        private readonly RenderEngineConfiguration _configuration = new RenderEngineConfiguration();

        /// <summary>
        /// Owned by this object and disposed with it.
        /// </summary>
        private readonly RenderEngineService _service = new RenderEngineService();

        private bool disposedValue;

        public RenderEngineManagement(ILog logger, ISympholightConfigurationInternal sympholightConfiguration)
        {
            _logger = logger;
            _sympholightConfiguration = sympholightConfiguration;
        }

        public bool StartRenderEngine()
        {
            // A stopped service falls straight through to configuring and starting.
            switch (_service.Status)
            {
                case ServiceStatus.NotInstalled:
                    _logger.Error(
                        "The render engine service is not installed on the system or cannot be found.");
                    return false;

                case ServiceStatus.Running:
                case ServiceStatus.Paused:
                    _service.Stop();
                    break;
            }

            ConfigureRenderEngine();

            // The settings file is rewritten while the service is stopped, before Start is called.
            _configuration.SaveConfiguration(RenderEngineConfiguration.DefaultPathService);

            _service.Start();

            // Logged only after Start has waited for the service to reach Running.
            _logger.Info("Render engine service is running.");

            return true;
        }

        public bool StopRenderEngine()
        {
            switch (_service.Status)
            {
                case ServiceStatus.NotInstalled:
                    _logger.Error("The render engine service is not installed on the system or cannot be found.");
                    return false;

                // A stopped service is left alone and still counts as success.
                case ServiceStatus.Running:
                case ServiceStatus.Paused:
                    _service.Stop();
                    break;
            }

            return true;
        }

        /// <summary>
        /// Every value is read fresh on each start, so changes to the application configuration
        /// take effect at the next StartRenderEngine.
        /// </summary>
        private void ConfigureRenderEngine()
        {
            _configuration.DatabaseHost = _sympholightConfiguration.DatabaseAddress;
            _configuration.DatabasePort = _sympholightConfiguration.DatabasePort;
            _configuration.DatabaseSslSupport = _sympholightConfiguration.DatabaseUseSsl;
            _configuration.DatabasePassword = _sympholightConfiguration.GetDatabasePassword();
        }

        #region IDisposable Support

        /// <summary>
        /// Disposes the owned service only once, guarded by disposedValue. There is no finalizer,
        /// so disposing is always true when this runs.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _service.Dispose();
                }

                disposedValue = true;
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
