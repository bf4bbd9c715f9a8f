using SympholightCore.TiUsb.Interop;
using System;
using log4net;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Device communication handler.
    /// </summary>
    public class TiUsbComInterface : CTorverexTiUsbComImplClass, IDisposable
    {
        /// <summary>
        /// Storing the log per instance.
        /// </summary>
        private readonly log4net.ILog _ilog = LogManager.GetLogger("Com", "TIUSB");

        /// <summary>
        /// Storing the warning log per instance.
        /// </summary>
        private readonly log4net.ILog _warningLog = LogManager.GetLogger("Status", "TIUSB");

        /// <summary>
        /// Storing the globalwatcher per instance.
        /// </summary>
        private readonly ProgrammerProcessWatcher _processWatcher;

        /// <summary>
        /// Store whether we are running in local mode or in enterprise mode.
        /// </summary>
        private readonly bool _bLocal;

        /// <summary>
        /// Store whether the programmer process is running.
        /// </summary>
        private bool _bProcessRunning;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="localmode">True, if running in local mode, false otherwise.</param>
        internal TiUsbComInterface(bool localmode) : base()
        {
            _bLocal = localmode;
            _processWatcher = new ProgrammerProcessWatcher(localmode);
            // The watcher event drives IsProgrammerRunning, so blocking follows process detection.
            _processWatcher.NotificationProgrammerDetected += ProcessOnNotificationProgrammerDetected;
        }

        #region IDisposable Members

        /// <summary>
        /// Store whether we are already disposed of.
        /// </summary>
        private bool _bDisposed = false;

        /// <summary>
        /// Public dispose call.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Base class dispose implementation.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls dispose the watcher only once; the finalizer path skips the watcher.
            if (!this._bDisposed)
            {
                if (disposing)
                {
                    _processWatcher.Dispose();
                }
                _bDisposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Expose the status.
        /// </summary>
        public bool IsProgrammerRunning
        {
            get { return _bProcessRunning; }
            set
            {
                // Logging only happens on a real change of state, and only in local mode.
                if (_bProcessRunning == value)
                    return;

                _bProcessRunning = value;
                if (_bLocal)
                {
                    if (_bProcessRunning == true)
                    {
                        _warningLog.Warn("Blocking communication with devices. Process running.");
                    }
                    else
                    {
                        _ilog.Info("Unblocking communication with devices.");
                    }
                }
            }
        }

        /// <summary>
        /// React to the process watcher notification.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="processDetectedArgs"></param>
        private void ProcessOnNotificationProgrammerDetected(object sender, ProgrammerDetectedEventArgs processDetectedArgs)
        {
            IsProgrammerRunning = processDetectedArgs.Detected;
        }
    }
}
