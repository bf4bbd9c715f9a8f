using System.Threading;

namespace Torverex.Base.Threading
{
    /// <summary>
    /// One process of a Kahn process network: a dedicated thread running <see cref="Process"/>,
    /// which reads its input channels with <see cref="Receive{T}"/> until it is terminated.
    /// </summary>
    public abstract class KpnProcess
    {
        #region Fields

        private readonly object _syncRoot = new object();
        private readonly string _name;
        private readonly ThreadPriority _priority;
        private CancellationTokenSource _termination = new CancellationTokenSource();
        private Thread _thread;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new process.
        /// </summary>
        /// <param name="name">The name of the process thread.</param>
        /// <param name="priority">The priority of the process thread.</param>
        protected KpnProcess(string name, ThreadPriority priority)
        {
            _name = name;
            _priority = priority;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the process.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets whether the process has been asked to terminate.
        /// </summary>
        public bool IsTerminated
        {
            get { return _termination.IsCancellationRequested; }
        }

        /// <summary>
        /// Gets whether the process thread is running.
        /// </summary>
        public bool IsRunning
        {
            get { return _thread != null && _thread.IsAlive; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the process thread; a running process is left as it is.
        /// </summary>
        public void Start()
        {
            lock (_syncRoot)
            {
                if (IsRunning)
                {
                    return;
                }

                if (_termination.IsCancellationRequested)
                {
                    _termination = new CancellationTokenSource();
                }

                _thread = new Thread(Process)
                {
                    Name = _name,
                    Priority = _priority,
                    IsBackground = true
                };
                _thread.Start();
            }
        }

        /// <summary>
        /// Asks the process to terminate; a pending <see cref="Receive{T}"/> returns the default value.
        /// </summary>
        /// <param name="wait">True to wait until the process thread has ended.</param>
        public void Terminate(bool wait)
        {
            Thread thread;
            lock (_syncRoot)
            {
                _termination.Cancel();
                thread = _thread;
            }

            if (wait && thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Creates a channel for this process to receive from.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <returns>The new channel.</returns>
        protected KpnChannel<T> CreateChannel<T>()
        {
            return new KpnChannel<T>();
        }

        /// <summary>
        /// Takes the next item from a channel, waiting until one arrives.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="channel">The channel to read.</param>
        /// <returns>The item, or the default value when the process was terminated or the channel closed.</returns>
        protected T Receive<T>(KpnChannel<T> channel)
        {
            return channel.Receive(_termination.Token);
        }

        /// <summary>
        /// The work of the process, run on the process thread.
        /// </summary>
        protected abstract void Process();

        #endregion
    }
}
