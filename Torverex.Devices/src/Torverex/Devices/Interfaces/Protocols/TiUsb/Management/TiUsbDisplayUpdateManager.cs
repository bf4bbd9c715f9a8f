/*
 * Applies display page operations (add, delete, set text) to a TiUsbComInterface on a dedicated
 * worker thread, fed through a blocking queue. Enable stores the interface and starts the worker,
 * and the three public page methods enqueue tasks only while active. Disable clears the active
 * flag, adds a null sentinel so a blocked Take wakes, optionally joins the worker, and then drains
 * the queue. A failing task disables the manager and raises ExceptionOccured on the thread pool.
 * Dispose disables the manager before disposing the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class TiUsbDisplayUpdateManager : ITiUsbDisplayUpdateManager, IDisposable
    {
        /// <summary>
        /// Pairs an operation with the page it applies to; the page's text and ids are read only
        /// when the task executes.
        /// </summary>
        private sealed class TiUsbDisplayUpdateTask
        {
            public TiUsbDisplayUpdateTask(TaskType type, DisplayPage page)
            {
                Type = type;
                Page = page;
            }

            public enum TaskType
            {
                AddPage = 0,
                DeletePage = 1,
                UpdateText = 2
            }

            public TaskType Type { get; }
            public DisplayPage Page { get; }
        }

        public event EventHandler<Exception> ExceptionOccured;

        /// <summary>
        /// Null while disabled; ExecuteTask drops tasks when it is null.
        /// </summary>
        private TiUsbComInterface _comInterface;
        private Thread _workerThread;
        /// <summary>
        /// Set by Enable and Disable; read by the worker loop and by each enqueue method.
        /// </summary>
        private bool _isActive;
        private bool _isDisposed;
        /// <summary>
        /// Unbounded queue in which null entries are only wake-up sentinels for the worker.
        /// </summary>
        private readonly BlockingCollection<TiUsbDisplayUpdateTask> _taskQueue = new BlockingCollection<TiUsbDisplayUpdateTask>();

        public void Dispose()
        {
            // Repeated Dispose calls do nothing after the first.
            if (!_isDisposed)
            {
                Disable();
                _isDisposed = true;
                _taskQueue.Dispose();
            }
        }

        public void Enable(TiUsbComInterface comInterface)
        {
            if (comInterface == null) throw new ArgumentNullException(nameof(comInterface));
            // A second Enable while active is ignored and keeps the interface already stored.
            if (_isActive) return;

            _comInterface = comInterface;

            _isActive = true;
            _workerThread = new Thread(DisplayUpdaterThread)
            {
                Name = "TiUSB Display updater thread"
            };

            _workerThread.Start();
        }

        public void Disable(bool wait = true)
        {
            if (!_isActive) return;
            _isActive = false;

            // The sentinel unblocks a worker waiting in Take on an otherwise empty queue.
            _taskQueue.Add(null);

            if (wait)
            {
                // When Disable runs on the worker itself after a task failure, wait is false,
                // because a thread joining itself would block forever.
                _workerThread.Join();
            }

            _workerThread = null;
            _comInterface = null;

            // Clear queue
            while (_taskQueue.Count > 0)
            {
                // Removes any tasks still left so that a later Enable starts from an empty queue.
                _taskQueue.Take();
            }
        }

        public void UpdateDisplayText(DisplayPage page)
        {
            // Requests made while disabled are discarded, not deferred.
            if (!_isActive)
                return;

            _taskQueue.Add(new TiUsbDisplayUpdateTask(TiUsbDisplayUpdateTask.TaskType.UpdateText, page));
        }

        public void RemovePage(DisplayPage page)
        {
            if (!_isActive)
                return;

            _taskQueue.Add(new TiUsbDisplayUpdateTask(TiUsbDisplayUpdateTask.TaskType.DeletePage, page));
        }

        public void AddPage(DisplayPage page)
        {
            if (!_isActive)
                return;

            _taskQueue.Add(new TiUsbDisplayUpdateTask(TiUsbDisplayUpdateTask.TaskType.AddPage, page));
        }

        /// <summary>
        /// Each handler runs asynchronously as its own thread-pool work item, so the worker never
        /// waits for it.
        /// </summary>
        protected virtual void OnExceptionOccurred(Exception e)
        {
            if (ExceptionOccured != null)
            {
                // Handlers receive this manager as sender and may run after Disable has returned,
                // in no fixed order.
                foreach (var d in ExceptionOccured.GetInvocationList().Cast<EventHandler<Exception>>())
                {
                    ThreadPool.QueueUserWorkItem(_ => d(this, e));
                }
            }
        }

        private void DisplayUpdaterThread()
        {
            // The loop keeps running after _isActive goes false until the queue is empty, so tasks
            // queued before Disable's sentinel are still sent before Join returns. For example,
            // with two pending UpdateText tasks and then the sentinel, both tasks execute, the
            // sentinel is skipped, the count reaches zero and the loop ends.
            while (_isActive || (!_isActive && _taskQueue.Count > 0))
            {
                var task = _taskQueue.Take();
                // Null sentinels are skipped.
                if (task != null)
                {
                    try
                    {
                        ExecuteTask(task);
                    }
                    catch (Exception e)
                    {
                        // Only the first failure while active disables the manager and is
                        // reported. Exceptions after deactivation, such as from tasks being
                        // flushed, are swallowed.
                        if (_isActive)
                        {
                            Disable(false);
                            OnExceptionOccurred(e);
                        }
                    }
                }
            }
        }

        private void ExecuteTask(TiUsbDisplayUpdateTask updateTask)
        {
            if (updateTask == null) throw new ArgumentNullException(nameof(updateTask));
            // Tasks arriving while the programmer is running are dropped, not retried.
            if (_comInterface == null || _comInterface.IsProgrammerRunning) return;

            var page = updateTask.Page;
            var pageId = page.PageId;
            // Text is rendered for every task type at execution time on the worker, so UpdateText
            // sends the content as it is when dequeued, not when queued.
            var text = page.Text;
            // Uses the same "Root" parent id as DisplayPage's constructor.
            var parentPageId = page.Parent != null ? page.Parent.PageId : "Root";
            var gotoKeyOkPageId = string.Empty;

            switch (updateTask.Type)
            {
                case TiUsbDisplayUpdateTask.TaskType.AddPage:
                    // Uses the same cycle time, child ring and OK-key constants as DisplayPage's
                    // constructor.
                    _comInterface.DspAddNewPage(ref pageId, ref parentPageId, ref text, 5000, 1, 0, ref gotoKeyOkPageId);
                    break;
                case TiUsbDisplayUpdateTask.TaskType.DeletePage:
                    _comInterface?.DspDeletePage(ref pageId);
                    break;
                case TiUsbDisplayUpdateTask.TaskType.UpdateText:
                    _comInterface.DspSetPageText(ref pageId, ref text);
                    break;
                default:
                    // Reached only for values outside the three defined task types.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
