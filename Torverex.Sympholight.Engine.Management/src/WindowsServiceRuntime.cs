namespace Torverex.Sympholight.Engine.Management {
    using System;
    using System.Linq;
    using System.ServiceProcess;

    internal sealed class WindowsServiceRuntime : System.IDisposable
    {
        /// <summary>
        /// Upper bound for each WaitForStatus call. Stopping a paused service can wait twice, up to
        /// two minutes in total.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(1);

        private readonly ServiceController _controller;

        private bool _isDisposed;

        /// <summary>
        /// Looks the service up by name once. If it is absent, the controller stays null for the
        /// object's lifetime, and later installs are not seen.
        /// </summary>
        public WindowsServiceRuntime()
        {
            if (ServiceController.GetServices().Any(x => x.ServiceName == EmbeddedStrings.Get(1666)))
            {
                _controller = new ServiceController(EmbeddedStrings.Get(1666));
            }
        }

        public global::Torverex.Contracts.Internal.ServiceStatus ServiceStatus => GetDatabaseStatus();

        public void Start()
        {
            EnsureWindowsServiceIsInstalled();

            // Start is skipped when the service is already running. The wait still runs, so the
            // method returns only in the Running state.
            if (_controller.Status != ServiceControllerStatus.Running)
            {
                _controller.Start();
            }

            _controller.WaitForStatus(ServiceControllerStatus.Running, Timeout);
        }

        public void Stop()
        {
            EnsureWindowsServiceIsInstalled();

            // Fails early instead of letting ServiceController.Stop throw for a service that
            // refuses stop requests.
            if (_controller.Status == ServiceControllerStatus.Running && !_controller.CanStop)
            {
                throw new InvalidOperationException(Resources.InvalidOperationExceptionUnableToStopRedis);
            }

            // A paused service is resumed to Running before stopping, so that the Stop request is
            // issued from a settled state.
            if (_controller.Status == ServiceControllerStatus.Paused)
            {
                _controller.Continue();
                _controller.WaitForStatus(ServiceControllerStatus.Running, Timeout);
                _controller.Stop();
            }
            else
            {
                _controller.Stop();
            }

            _controller.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
        }

        private void EnsureWindowsServiceIsInstalled()
        {
            if (_controller == null)
            {
                throw new InvalidOperationException(Resources.InvalidOperationExceptionRedisNotfound);
            }

            // Refresh is needed because ServiceController caches Status. Without it, the checks
            // that follow would use stale state.
            _controller.Refresh();
        }

        /// <summary>
        /// Collapses pending states into their stable neighbours. For example, StopPending still
        /// counts as Running and StartPending as Stopped, so callers treat in-flight transitions by
        /// the state they are leaving.
        /// </summary>
        private global::Torverex.Contracts.Internal.ServiceStatus GetDatabaseStatus()
        {
            if (_controller == null)
            {
                return global::Torverex.Contracts.Internal.ServiceStatus.Error;
            }

            _controller.Refresh();
            switch (_controller.Status)
            {
                case ServiceControllerStatus.Paused:
                case ServiceControllerStatus.ContinuePending:
                    return global::Torverex.Contracts.Internal.ServiceStatus.Paused;
                case ServiceControllerStatus.Running:
                case ServiceControllerStatus.StopPending:
                case ServiceControllerStatus.PausePending:
                    return global::Torverex.Contracts.Internal.ServiceStatus.Running;
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.Stopped:
                    return global::Torverex.Contracts.Internal.ServiceStatus.Stopped;
                // Any unmapped controller state throws instead of guessing a status.
                default:
                    throw new InvalidOperationException(string.Format(Resources.InvalidOperationExceptionInvalidServerControllerState, _controller.Status));
            }
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing && _controller != null)
                {
                    _controller.Dispose();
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
