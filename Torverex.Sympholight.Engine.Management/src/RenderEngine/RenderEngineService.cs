/*
 * Controls the Windows service named TorverexRenderEngineService through a ServiceController. It
 * reports the service's state as a ServiceStatus and offers start, stop, pause and continue. The
 * controller exists only on Windows when that service is registered. Otherwise Status reports
 * NotInstalled and every control method throws. Start and Stop block for up to one minute waiting
 * for the target state, while Pause and Continue return as soon as the request is sent.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using Torverex.Contracts.Internal;
using Torverex.Sympholight.Engine.Management.Properties;

namespace Torverex.Sympholight.Engine.Management.RenderEngine
{
    internal class RenderEngineService : IDisposable
    {
        private const string ServiceName = "TorverexRenderEngineService";

        /// <summary>
        /// Upper bound for each WaitForStatus call. ServiceController.WaitForStatus throws
        /// System.ServiceProcess.TimeoutException when it is exceeded.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Null when the service was not found at construction. A service installed later is not
        /// picked up by this instance.
        /// </summary>
        private readonly ServiceController _serviceController;

        private bool _disposedValue;

        /// <summary>
        /// Recomputed on each read from a refreshed controller.
        /// </summary>
        public ServiceStatus Status => GetStatus();

        public RenderEngineService()
        {
            // Off Windows there is no service control manager and the render-engine host is not installed.
            if (OperatingSystem.IsWindows() && ServiceController.GetServices().Any(service => service.ServiceName == ServiceName))
            {
                _serviceController = new ServiceController(ServiceName);
            }
        }

        public void Start()
        {
            CheckServiceControllerState();

            // Start is issued only when the service is not already running. The wait still
            // confirms it reached Running.
            if (_serviceController.Status is not ServiceControllerStatus.Running)
            {
                _serviceController.Start();
            }

            _serviceController.WaitForStatus(ServiceControllerStatus.Running, Timeout);
        }

        public void Stop()
        {
            CheckServiceControllerState();

            // A running service that refuses stop requests throws before any command is sent.
            if (_serviceController.Status is ServiceControllerStatus.Running && !_serviceController.CanStop)
            {
                throw new InvalidOperationException("Unable to stop Render Engine service. ServiceController.CanStop = false");
            }

            // A paused service is resumed and allowed to reach Running before Stop is sent.
            if (_serviceController.Status is ServiceControllerStatus.Paused)
            {
                _serviceController.Continue();

                _serviceController.WaitForStatus(ServiceControllerStatus.Running, Timeout);

                _serviceController.Stop();
            }
            else
            {
                _serviceController.Stop();
            }

            // Blocks until the service reports Stopped or one minute passes.
            _serviceController.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
        }

        /// <summary>
        /// Returns without waiting, so Status can still read Running while the service is in
        /// PausePending.
        /// </summary>
        public void Pause()
        {
            CheckServiceControllerState();

            // Services that do not accept pause and continue throw here instead of failing inside
            // the controller.
            if (!_serviceController.CanPauseAndContinue)
            {
                throw new InvalidOperationException(Resources.InvalidOperationExceptionUnableToPauseRenderEngine);
            }

            _serviceController.Pause();
        }

        /// <summary>
        /// Returns without waiting, so Status reads Paused while the service is in ContinuePending.
        /// </summary>
        public void Continue()
        {
            CheckServiceControllerState();

            if (!_serviceController.CanPauseAndContinue)
            {
                throw new InvalidOperationException(Resources.InvalidOperationExceptionUnableToContinueRenderEngine);
            }

            _serviceController.Continue();
        }

        private void CheckServiceControllerState()
        {
            if (_serviceController is null)
            {
                throw new InvalidOperationException(Resources.InvalidOperationExceptionRenderEngineNotFound);
            }

            // ServiceController caches Status, so Refresh is needed for the checks that follow to
            // see the current state.
            _serviceController.Refresh();
        }

        private ServiceStatus GetStatus()
        {
            if (_serviceController is null)
            {
                return ServiceStatus.NotInstalled;
            }
            else
            {
                _serviceController.Refresh();

                // Transitional states are folded into the state being left. ContinuePending maps
                // to Paused, PausePending and StopPending map to Running, and StartPending maps to
                // Stopped. For example, a service still starting reports Stopped.
                return _serviceController.Status switch {
                    ServiceControllerStatus.Paused or ServiceControllerStatus.ContinuePending => ServiceStatus.Paused,
                    ServiceControllerStatus.Running or ServiceControllerStatus.PausePending or ServiceControllerStatus.StopPending => ServiceStatus.Running,
                    ServiceControllerStatus.Stopped or ServiceControllerStatus.StartPending => ServiceStatus.Stopped,
                    _ => throw new InvalidOperationException(string.Format(
                        Resources.InvalidOperationExceptionInvalidServerControllerState,
                        _serviceController.Status))
                };
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Releases the controller, if one was created, and runs only once because of
        /// _disposedValue.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing && _serviceController is not null)
                {
                    _serviceController.Dispose();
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
