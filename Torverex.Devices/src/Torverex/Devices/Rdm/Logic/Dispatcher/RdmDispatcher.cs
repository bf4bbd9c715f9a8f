/*
 * Runs registered dispatcher tasks over and over on background threads. One producer thread walks
 * the registered task list and pushes each task into a bounded blocking queue, and a fixed set of
 * worker threads take tasks from that queue and call Process on them. Start creates the queue, the
 * cancellation source and all threads. Stop cancels, completes the queue and joins every thread.
 * Dispose calls Stop, then releases what is left. When the list has been walked to its end, the
 * producer resets it and waits 50 ms before the next pass.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Torverex.Devices.Rdm.Logic.Dispatcher
{
    internal sealed class RdmDispatcher : IDisposable
    {
        private readonly Thread[] _workerThreads;
        /// <summary>
        /// Shared between RegisterTask/UnregisterTask callers and the producer thread, which walks
        /// it with MoveNext, Current and Reset.
        /// </summary>
        private readonly RdmDispatcherTaskList _registeredTasks = new RdmDispatcherTaskList(256);

        private CancellationTokenSource _cancellationTokenSource;
        private BlockingCollection<IRdmDispatcherTask> _dispatcherQueue;
        private bool _isActive;
        private bool _isDisposed;
        private Thread _producerThread;

        public RdmDispatcher(int maxParallelTasks)
        {
            // Zero or negative values still give one worker, so a maxParallelTasks of 0 yields a
            // single-element array.
            this._workerThreads = new Thread[Math.Max(1, maxParallelTasks)];
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                // Stop must run before _isDisposed is set, because Stop returns at once on a
                // disposed instance.
                Stop();
                _isDisposed = true;
                _cancellationTokenSource?.Dispose();
                _registeredTasks.Clear();
                _dispatcherQueue?.Dispose();
            }
        }

        public void Start()
        {
            if (_isActive || _isDisposed)
            {
                return;
            }

            _isActive = true;
            // Capacity equals the worker count, so with 4 workers the producer's Add blocks once 4
            // tasks are queued and none have been taken.
            _dispatcherQueue = new BlockingCollection<IRdmDispatcherTask>(_workerThreads.Length);
            _cancellationTokenSource = new CancellationTokenSource();

            _producerThread = new Thread(ProducerThreadProc)
                { Name = "RDM Dispatcher Producer", Priority = ThreadPriority.BelowNormal };
            _producerThread.Start();

            for (var i = 0; i < _workerThreads.Length; i++)
            {
                _workerThreads[i] = new Thread(ConsumerThreadProc)
                    { Name = $"RDM Worker {(i + 1)}", Priority = ThreadPriority.BelowNormal };
                _workerThreads[i].Start();
            }
        }

        public void Stop()
        {
            if (!_isActive || _isDisposed)
            {
                return;
            }

            _isActive = false;
            // Cancelling first wakes the threads blocked in Take, Add or the delay with an
            // OperationCanceledException, so their loops can re-check the flags and end.
            _cancellationTokenSource.Cancel();

            try
            {
                _dispatcherQueue.CompleteAdding();
                _producerThread.Join();
            }
            catch (Exception)
            {
            }

            foreach (var thread in _workerThreads)
            {
                try
                {
                    thread.Join();
                }
                catch (Exception)
                {
                }
            }

            // The queue is dropped after every thread has joined; a later Start builds a new one.
            _dispatcherQueue.Dispose();
            _dispatcherQueue = null;
        }

        public void RegisterTask(params IRdmDispatcherTask[] tasks)
        {
            if (_isDisposed)
            {
                return;
            }

            // Tasks can be registered before or after Start; the producer picks them up on its
            // next pass.
            this._registeredTasks.AddRange(tasks);
        }

        public void UnregisterTask(params IRdmDispatcherTask[] tasks)
        {
            if (_isDisposed)
            {
                return;
            }

            this._registeredTasks.RemoveRange(tasks);
        }

        private void ConsumerThreadProc()
        {
            // Every exception, including cancellation and failures inside Process, is swallowed so
            // one failing task does not end the worker; the loop ends only through the flag or the
            // token.
            while (_isActive && !_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    var task = _dispatcherQueue.Take(_cancellationTokenSource.Token);
                    task.Process(_cancellationTokenSource.Token);
                }
                catch (Exception)
                {
                }
            }
        }

        private void ProducerThreadProc()
        {
            while (_isActive && !_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    // Each registered task is re-queued on every pass, so it keeps being processed
                    // for as long as it stays registered.
                    if (this._registeredTasks.MoveNext())
                    {
                        var task = this._registeredTasks.Current;
                        _dispatcherQueue.Add(task, _cancellationTokenSource.Token);
                    }
                    else
                    {
                        this._registeredTasks.Reset();
                        // Both the delay and the wait take the token, so Stop cuts the 50 ms pause
                        // short.
                        Task.Delay(50, _cancellationTokenSource.Token).Wait(_cancellationTokenSource.Token);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
