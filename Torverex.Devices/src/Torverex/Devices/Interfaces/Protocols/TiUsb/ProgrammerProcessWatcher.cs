using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb
{
    /// <summary>
    /// Event data raised when the watcher sees the programmer state change; Detected carries the
    /// new state, so it is also raised with false when the programmer exits.
    /// </summary>
    public class ProgrammerDetectedEventArgs : EventArgs
    {
        private bool programmerDetected;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgrammerDetectedEventArgs"/> class.
        /// </summary>
        public ProgrammerDetectedEventArgs()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the programmer software
        /// has been detected.
        /// </summary>
        /// <value>
        /// <c>true</c> if the programmer software has been detected; otherwise, <c>false</c>.
        /// </value>
        public bool Detected
        {
            get
            {
                return programmerDetected;
            }

            set
            {
                programmerDetected = value;
            }
        }
    }

    /// <summary>
    /// Monitors all running processes until a programmer software
    /// is detected.
    /// </summary>
    public class ProgrammerProcessWatcher : IDisposable
    {
        /// <summary>
        /// <see cref="Thread"/> performing the monitoring operation in the background.
        /// </summary>
        private Thread processWatcherThread;

        /// <summary>
        /// Indicates whether the watcher should be stopped
        /// in the next iteration.
        /// </summary>
        private volatile bool stopped;

        /// <summary>
        /// Indicates whether the object has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Indicates whether a programmer software
        /// has been detected.
        /// </summary>
        private bool programmerRunning;

        /// <summary>
        /// When start is false the watcher stays idle until Start is called; no thread is created
        /// before that.
        /// </summary>
        public ProgrammerProcessWatcher(bool start)
        {
            stopped = false;
            IsProgrammerRunning = false;
            // Start the watcher, if demanded
            if (start)
            {
                Start();
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="ProgrammerProcessWatcher"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposing blocks until the watcher thread has left its loop, which can take up to one
        /// 500 ms sleep step or one process scan.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // A watcher that was never started has no thread, so there is nothing to
                    // signal or join.
                    if (processWatcherThread != null)
                    {
                        // Signal to stop
                        stopped = true;

                        // Wait until the programmer watcher thread exits
                        processWatcherThread.Join();
                    }

                    // Reset the stopped flag
                    stopped = false;

                    processWatcherThread = null;
                }

                disposed = true;
            }
        }

        public bool IsProgrammerRunning
        {
            get
            {
                return programmerRunning;
            }

            private set
            {
                programmerRunning = value;
            }
        }

        /// <summary>
        /// Event to signal a programmer software has been detected.
        /// </summary>
        public event EventHandler<ProgrammerDetectedEventArgs> NotificationProgrammerDetected;

        /// <summary>
        /// The thread object is created once and reused; a second Start on the same started thread
        /// throws from Thread.Start.
        /// </summary>
        public void Start()
        {
            if (processWatcherThread == null)
            {
                // Start the watcher thread
                processWatcherThread = new Thread(ProcessWatcher);
            }

            processWatcherThread.Start();
        }

        /// <summary>
        /// Watches all running programs until a programmer software
        /// has been detected or this watcher has been stopped.
        /// </summary>
        private void ProcessWatcher()
        {
            // Polls roughly every 10 s; the wait is split into 500 ms steps so a stop request is
            // noticed within half a second.
            while (!stopped)
            {
                // Wait for 10 s and check whether the current thread
                // has been stopped.
                for (int i = 0; i < 20 && !stopped; i++)
                {
                    Thread.Sleep(500);
                }

                if (stopped)
                {
                    // This watcher will be stopped...
                    break;
                }

                // Check whether any processes have been started which starts
                // the execution of the programmer software.
                bool isListedAsRunning = Process.GetProcesses().Any(p => p.ProcessName.StartsWith("programmer", true, CultureInfo.InvariantCulture));
                // Only a change of state raises the event, so subscribers see one notification per
                // start or exit of the programmer rather than one every 10 s.
                if (isListedAsRunning != this.IsProgrammerRunning)
                {
                    // Cache the current programmer state
                    IsProgrammerRunning = isListedAsRunning;

                    // Notify the event subscribers about the changed programmer state.
                    NotificationProgrammerDetected?.Invoke(this, new ProgrammerDetectedEventArgs() { Detected = isListedAsRunning });
                }
            }
        }
    }
}
