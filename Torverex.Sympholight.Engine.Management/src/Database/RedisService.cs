/*
 * Wraps the database service behind one Start, Stop and Status surface with two backends. On
 * Windows it uses a ServiceController for the installed service named TorverexRedisDatabase.
 * Elsewhere it delegates to a RedisServerProcess, found through the machine-wide Redis
 * configuration path. When neither backend exists, Status reports NotInstalled and Start or Stop
 * throw. Every blocking wait is capped at one minute.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using Torverex.Contracts.Internal;
using Torverex.Sympholight.Engine.Management.Properties;

namespace Torverex.Sympholight.Engine.Management.Database
{
    internal class RedisService : IDisposable
    {
        private const string ServiceName = @"TorverexRedisDatabase";

        /// <summary>
        /// Upper bound for every WaitForStatus call and for each server-process start or stop.
        /// ServiceController.WaitForStatus throws System.ServiceProcess.TimeoutException when this
        /// bound is exceeded.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Null off Windows, and also when no service with ServiceName is registered.
        /// </summary>
        private readonly ServiceController? _serviceController;

        // Stands in for the service where there is no service control manager (Linux).
        private readonly RedisServerProcess? _serverProcess;

        private bool _disposedValue;

        /// <summary>
        /// Recomputed on each read, so two reads in a row can disagree.
        /// </summary>
        public ServiceStatus Status => GetStatus();

        public RedisService()
        {
            // Only one backend is ever created. Off Windows the process backend is always chosen
            // and the service registry is never queried.
            if (!OperatingSystem.IsWindows())
            {
                _serverProcess = RedisServerProcess.Find(System.IO.Path.Combine(RedisConfiguration.DefaultPathService, RedisConfiguration.DefaultConfigFilename));
            }
            else if (ServiceController.GetServices().Any(service => service.ServiceName == ServiceName))
            {
                _serviceController = new ServiceController(name: ServiceName);
            }
        }

        public void Start()
        {
            // The process backend handles the whole request, so the service-controller checks
            // below never run for it.
            if (_serverProcess is not null)
            {
                _serverProcess.Start(Timeout);
                return;
            }

            CheckServiceControllerState();

            // Start is issued only when the service is not already running. The wait that follows
            // still confirms it reached Running.
            if (_serviceController!.Status is not ServiceControllerStatus.Running)
            {
                _serviceController.Start();
            }

            _serviceController.WaitForStatus(desiredStatus: ServiceControllerStatus.Running, timeout: Timeout);
        }

        public void Stop()
        {
            if (_serverProcess is not null)
            {
                _serverProcess.Stop(Timeout);
                return;
            }

            CheckServiceControllerState();

            // A running service that refuses stop requests throws here, before any state change is
            // attempted.
            if (_serviceController!.Status is ServiceControllerStatus.Running && !_serviceController.CanStop)
            {
                throw new InvalidOperationException(Resources.InvalidOperationExceptionUnableToStopRedis);
            }

            // A paused service is resumed and allowed to reach Running before Stop is sent.
            if (_serviceController.Status is ServiceControllerStatus.Paused)
            {
                _serviceController.Continue();

                _serviceController.WaitForStatus(desiredStatus: ServiceControllerStatus.Running, timeout: Timeout);

                _serviceController.Stop();
            }
            else
            {
                _serviceController.Stop();
            }

            // Blocks until the service reports Stopped or the one-minute timeout expires.
            _serviceController!.WaitForStatus(desiredStatus: ServiceControllerStatus.Stopped, timeout: Timeout);
        }

        private void CheckServiceControllerState()
        {
            if (_serviceController is null)
            {
                throw new InvalidOperationException(message: Resources.InvalidOperationExceptionRedisNotfound);
            }

            // ServiceController caches Status, so Refresh is needed for the checks that follow to
            // see the current state.
            _serviceController.Refresh();
        }

        private ServiceStatus GetStatus()
        {
            if (_serverProcess is not null)
            {
                return _serverProcess.IsRunning ? ServiceStatus.Running : ServiceStatus.Stopped;
            }

            if (_serviceController is null)
            {
                return ServiceStatus.NotInstalled;
            }
            else
            {
                _serviceController.Refresh();

                // Transitional states are folded into the state being left. ContinuePending counts
                // as Paused, PausePending and StopPending count as Running, and StartPending
                // counts as Stopped. For example, a service still shutting down reports Running.
                return _serviceController.Status switch {
                    ServiceControllerStatus.Paused or ServiceControllerStatus.ContinuePending => ServiceStatus.Paused,
                    ServiceControllerStatus.Running or ServiceControllerStatus.PausePending or ServiceControllerStatus.StopPending => ServiceStatus.Running,
                    ServiceControllerStatus.Stopped or ServiceControllerStatus.StartPending => ServiceStatus.Stopped,
                    _ => throw new InvalidOperationException(message: string.Format(Resources.InvalidOperationExceptionInvalidServerControllerState, _serviceController.Status))
                };
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Releases whichever backend was created. _disposedValue makes this run only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing && _serviceController is not null)
                {
                    _serviceController.Dispose();
                }

                if (disposing)
                {
                    _serverProcess?.Dispose();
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
