using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// A connection manager that queues display page updates for a TiUsb device.
    /// </summary>
    internal sealed class TiUsbInterfaceConnectionManager : ITiUsbInterfaceConnectionManager, IDisposable
    {
        /// <summary>
        /// Raised when a page update fails.
        /// </summary>
        public event EventHandler<Exception> PageUpdateEvent;

        /// <summary>
        /// The thread that processes the queued page updates.
        /// </summary>
        private Thread _tiUsbManagerPageMonitorThread;

        /// <summary>
        /// Holds the queue of page updates.
        /// </summary>
        private readonly BlockingCollection<QueuedPageUpdate> _pageUpdateQueue = new BlockingCollection<QueuedPageUpdate>();

        /// <summary>
        /// Indicates whether the page update queue is running.
        /// </summary>
        private bool _pageUpdateQueueRunningChecker;

        /// <summary>
        /// Holds the global com interface.
        /// </summary>
        private TiUsbComInterface _tiUsbComInterface;

        /// <summary>
        /// Indicates if this has been disposed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Constructs a new <see cref="TiUsbInterfaceConnectionManager"/>.
        /// </summary>
        public TiUsbInterfaceConnectionManager()
        {
        }

        /// <summary>
        /// Dispose of this connection.
        /// </summary>
        public void Dispose()
        {
            // Guarded so repeated Dispose calls do not dispose the queue twice.
            if (!_isDisposed)
            {
                StopPageUpdateQueue();
                _isDisposed = true;
                // The queue is disposed only after the worker thread has been joined, so the
                // thread no longer uses it.
                _pageUpdateQueue.Dispose();
            }
        }

        /// <summary>
        /// Starts the queued page updates.
        /// </summary>
        /// <param name="comInterface">The com interface the page updates are sent to.</param>
        public void StartPageUpdateQueue(TiUsbComInterface comInterface)
        {
            if (comInterface == null)
            {
                throw new ArgumentNullException(nameof(comInterface));
            }

            // Calling start again while already running does nothing and keeps the first COM
            // interface.
            if (_pageUpdateQueueRunningChecker)
                return;
            _tiUsbComInterface = comInterface;
            _pageUpdateQueueRunningChecker = true;
            _tiUsbManagerPageMonitorThread = new Thread(RunPageUpdateQueue)
            {
                Name = "TiUsbInterfaceConnectionPageMonitor"
            };
            _tiUsbManagerPageMonitorThread.Start();
        }

        /// <summary>
        /// Stops the page updater.
        /// </summary>
        /// <param name="join">Indicates if the update thread should be joined.</param>
        public void StopPageUpdateQueue(bool join = true)
        {
            if (_pageUpdateQueueRunningChecker)
            {
                _pageUpdateQueueRunningChecker = false;
                // The null entry wakes the worker blocked in Take, so it can see the stopped flag
                // and leave its loop.
                _pageUpdateQueue.Add(null);
                if (join)
                    _tiUsbManagerPageMonitorThread.Join();
                _tiUsbManagerPageMonitorThread = null;
                _tiUsbComInterface = null;
                // Entries left in the queue are dropped, so updates queued before the stop are
                // never sent.
                while (_pageUpdateQueue.Count > 0)
                {
                    _pageUpdateQueue.Take();
                }
            }
        }

        /// <summary>
        /// Queues a page update for the hardware to produce.
        /// </summary>
        /// <param name="page">The pages to build.</param>
        public void QueuePageUpdate(DisplayStreamingPage page)
        {
            // Updates queued while stopped are silently dropped.
            if (_pageUpdateQueueRunningChecker)
            {
                _pageUpdateQueue.Add(new QueuedPageUpdate(QueuedPageUpdate.RequestedAction.Add, page));
            }
        }

        /// <summary>
        /// Queues a delete page update.
        /// </summary>
        /// <param name="id">The page to delete.</param>
        public void QueueDeletePageUpdate(DisplayStreamingPage id)
        {
            if (_pageUpdateQueueRunningChecker)
            {
                _pageUpdateQueue.Add(new QueuedPageUpdate(QueuedPageUpdate.RequestedAction.Deleting, id));
            }
        }

        /// <summary>
        /// Queues a modified page update.
        /// </summary>
        /// <param name="page">The page to modify.</param>
        public void QueueModifyPageUpdate(DisplayStreamingPage page)
        {
            if (_pageUpdateQueueRunningChecker)
            {
                _pageUpdateQueue.Add(new QueuedPageUpdate(QueuedPageUpdate.RequestedAction.Changing, page));
            }
        }

        /// <summary>
        /// Raises <see cref="PageUpdateEvent"/> asynchronously for each subscriber.
        /// </summary>
        /// <param name="exception">The exception that stopped the page updates.</param>
        protected void OnPageUpdateError(Exception exception)
        {
            if (PageUpdateEvent != null)
            {
                foreach (EventHandler<Exception> handler in PageUpdateEvent.GetInvocationList().Cast<EventHandler<Exception>>())
                {
                    // Handlers run on thread-pool threads, so a slow or failing handler does not
                    // block the update thread. Each handler is passed as the async state so
                    // EndPageUpdateEvent can complete its own call.
                    handler.BeginInvoke(this, exception, EndPageUpdateEvent, handler);
                }
            }
        }

        /// <summary>
        /// Completes an asynchronous invocation of a <see cref="PageUpdateEvent"/> handler.
        /// </summary>
        /// <param name="result">The result of the asynchronous invocation.</param>
        private static void EndPageUpdateEvent(IAsyncResult result)
        {
            try
            {
                ((EventHandler<Exception>)result.AsyncState).EndInvoke(result);
            }
            catch (Exception)
            {
                // Exceptions thrown by a handler are not propagated from the thread-pool callback.
            }
        }

        /// <summary>
        /// Sends all of the queued pages to the api
        /// </summary>
        private void RunPageUpdateQueue()
        {
            // The loop also continues after a stop while entries remain in the queue.
            while (_pageUpdateQueueRunningChecker || (!_pageUpdateQueueRunningChecker && _pageUpdateQueue.Count > 0))
            {
                QueuedPageUpdate queuedPageUpdate = _pageUpdateQueue.Take();
                if (queuedPageUpdate != null)
                {
                    try
                    {
                        UpdatePages(queuedPageUpdate);
                    }
                    catch (Exception e)
                    {
                        // The first failure stops the queue and reports the error; if the queue is
                        // already stopped, the error is ignored.
                        if (_pageUpdateQueueRunningChecker)
                        {
                            StopPageUpdateQueue(join: false);
                            OnPageUpdateError(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates a page.
        /// </summary>
        /// <param name="page">The page to update.</param>
        private void UpdatePages(QueuedPageUpdate page)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            // Updates are skipped without error when no COM interface is set or the programmer is
            // running.
            if (_tiUsbComInterface != null)
            {
                if (!_tiUsbComInterface.IsProgrammerRunning)
                {
                    string pageId = page.Page.PageId;
                    string text = page.Page.Text;
                    // Top-level pages have no parent, so they are attached to the root page id.
                    string parentId = page.Page.Parent != null
                        ? page.Page.Parent.PageId
                        : DisplayStreamingPage.ROOT_PAGE_ID;
                    string afterId = string.Empty;
                    switch (page.Type)
                    {
                        case QueuedPageUpdate.RequestedAction.Add:
                            // The device call takes its string arguments by ref, so they are held
                            // in locals first.
                            _tiUsbComInterface.DspAddNewPage
                            (
                                ref pageId,
                                ref parentId,
                                ref text,
                                5000u,
                                1u,
                                0u,
                                ref afterId
                            );

                            break;
                        case QueuedPageUpdate.RequestedAction.Deleting:
                            _tiUsbComInterface?.DspDeletePage(ref pageId);
                            break;
                        case QueuedPageUpdate.RequestedAction.Changing:
                            _tiUsbComInterface.DspSetPageText(ref pageId, ref text);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        /// <summary>
        /// A class to represent a queued page.
        /// </summary>
        private sealed class QueuedPageUpdate
        {
            /// <summary>
            /// An enum of all of the possible states for the queued page.
            /// </summary>
            public enum RequestedAction
            {
                /// <summary>
                /// Indicates that the page is being added.
                /// </summary>
                Add,

                /// <summary>
                /// Indicates that the page is being deleted.
                /// </summary>
                Deleting,

                /// <summary>
                /// Indicates that the page is going to have its text changed.
                /// </summary>
                Changing
            }

            /// <summary>
            /// Indicates the type of action
            /// </summary>
            private readonly RequestedAction _requestedActionType;

            /// <summary>
            /// Holds the page to update.
            /// </summary>
            private readonly DisplayStreamingPage _page;

            /// <summary>
            /// Queues a page update
            /// </summary>
            /// <param name="type">The requested action.</param>
            /// <param name="page">The page to update.</param>
            public QueuedPageUpdate(RequestedAction type, DisplayStreamingPage page)
            {
                _requestedActionType = type;
                _page = page;
            }

            /// <summary>
            /// Gets the type.
            /// </summary>
            public RequestedAction Type => _requestedActionType;

            /// <summary>
            /// Gets the page.
            /// </summary>
            public DisplayStreamingPage Page => _page;
        }
    }
}
