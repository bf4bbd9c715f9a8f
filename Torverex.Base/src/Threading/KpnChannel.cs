using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Torverex.Base.Threading
{
    /// <summary>
    /// Unbounded FIFO channel between the processes of a Kahn process network. Senders never block;
    /// a receiving <see cref="KpnProcess"/> waits until an item arrives, the process is terminated
    /// or the channel is disposed.
    /// </summary>
    /// <typeparam name="T">The type of the items passed through the channel.</typeparam>
    public sealed class KpnChannel<T> : IDisposable
    {
        #region Fields

        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
        private readonly SemaphoreSlim _available = new SemaphoreSlim(0);
        private readonly CancellationTokenSource _closed = new CancellationTokenSource();
        private volatile bool _disposed;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new channel; processes create their channels with <see cref="KpnProcess.CreateChannel{T}"/>.
        /// </summary>
        internal KpnChannel()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the number of items waiting in the channel.
        /// </summary>
        public int Count
        {
            get { return _queue.Count; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Puts an item into the channel.
        /// </summary>
        /// <param name="item">The item to send.</param>
        public void Send(T item)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(KpnChannel<T>));
            }

            _queue.Enqueue(item);
            _available.Release();
        }

        /// <summary>
        /// Takes the next item, waiting until one arrives.
        /// </summary>
        /// <param name="cancellationToken">Ends the wait when the receiving process is terminated.</param>
        /// <returns>The item, or the default value when the wait ended without an item.</returns>
        internal T Receive(CancellationToken cancellationToken)
        {
            if (_disposed)
            {
                return default(T);
            }

            try
            {
                using (CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _closed.Token))
                {
                    _available.Wait(linked.Token);
                }
            }
            catch (OperationCanceledException)
            {
                return default(T);
            }
            catch (ObjectDisposedException)
            {
                return default(T);
            }

            T item;
            return _queue.TryDequeue(out item) ? item : default(T);
        }

        /// <summary>
        /// Closes the channel: waiting receivers return, and the items still waiting are disposed
        /// when they are disposable.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _closed.Cancel();

            T item;
            while (_queue.TryDequeue(out item))
            {
                (item as IDisposable)?.Dispose();
            }
        }

        #endregion
    }
}
