/*
 * Runs display page add, delete and update requests on one worker thread that calls the COM
 * interface directly. Start records the interface and launches the thread. The Enqueue methods
 * ignore requests while the queue is not running. Stop clears the running flag and posts a null
 * request to wake the blocked Take. It then optionally joins the worker and drains any leftovers.
 * A failure while processing stops the queue without waiting and raises CommunicationFailure on
 * the thread pool.
 */
using A;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class DisplayPageQueue : GDA, IDisposable
    {
        /// <summary>
        /// Unbounded blocking collection. A null entry serves only as the wake-up signal posted by
        /// Stop.
        /// </summary>
        private readonly BlockingCollection<PageRequest> queue = new BlockingCollection<PageRequest>();
        private TiUsbComInterface comInterface;
        private Thread workerThread;
        /// <summary>
        /// Set by Start and cleared by Stop. It gates both the Enqueue methods and the worker loop.
        /// </summary>
        private bool isRunning;
        private bool isDisposed;
        private EventHandler<Exception> communicationFailure;

        public DisplayPageQueue()
        {
        }

        public void Dispose()
        {
            // Repeated calls are ignored.
            if (this.isDisposed)
            {
                return;
            }
            // Waiting for the worker before disposing the collection keeps the worker from calling
            // Take on a disposed collection.
            this.Stop(true);
            this.isDisposed = true;
            this.queue.Dispose();
        }

        public event EventHandler<Exception> CommunicationFailure
        {
            // Lock-free add: retries Delegate.Combine until CompareExchange finds the field
            // unchanged since it was read.
            add
            {
                EventHandler<Exception> handler = this.communicationFailure;
                EventHandler<Exception> comparand;
                do
                {
                    comparand = handler;
                    EventHandler<Exception> value2 = (EventHandler<Exception>)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange<EventHandler<Exception>>(ref this.communicationFailure, value2, comparand);
                }
                while (handler != comparand);
            }
            // Same retry loop as add, using Delegate.Remove.
            remove
            {
                EventHandler<Exception> handler = this.communicationFailure;
                EventHandler<Exception> comparand;
                do
                {
                    comparand = handler;
                    EventHandler<Exception> value2 = (EventHandler<Exception>)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange<EventHandler<Exception>>(ref this.communicationFailure, value2, comparand);
                }
                while (handler != comparand);
            }
        }

        public void Start(TiUsbComInterface comInterface)
        {
            // The null check runs before the running check, so a null argument throws even when
            // the queue is already started.
            if (comInterface == null)
            {
                throw new ArgumentNullException(KAE.H(50998));
            }
            // A second Start while running is ignored and keeps the first interface and thread.
            if (this.isRunning)
            {
                return;
            }
            this.comInterface = comInterface;
            this.isRunning = true;
            this.workerThread = new Thread(new ThreadStart(this.ProcessQueue))
            {
                Name = KAE.H(52085)
            };
            this.workerThread.Start();
        }

        public void Stop(bool wait = true)
        {
            if (!this.isRunning)
            {
                return;
            }
            this.isRunning = false;
            // The null entry unblocks a worker waiting in Take. The worker loop skips nulls, so
            // Process never receives it.
            this.queue.Add((PageRequest)null);
            if (wait)
            {
                // Join blocks until the worker loop exits. The worker itself always calls Stop
                // with wait false, because a thread joining itself would never return.
                this.workerThread.Join();
            }
            this.workerThread = null;
            this.comInterface = null;
            // Drains leftover requests, including the null entry if the worker did not take it, so
            // a later Start begins with an empty queue.
            while (this.queue.Count > 0)
            {
                this.queue.Take();
            }
        }

        /// <summary>
        /// Requests made before Start or after Stop are dropped without error.
        /// </summary>
        public void EnqueueUpdatePage(DisplayPage page)
        {
            if (!this.isRunning)
            {
                return;
            }
            this.queue.Add(new PageRequest(PageRequest.RequestType.Update, page));
        }

        public void EnqueueDeletePage(DisplayPage page)
        {
            if (!this.isRunning)
            {
                return;
            }
            this.queue.Add(new PageRequest(PageRequest.RequestType.Delete, page));
        }

        public void EnqueueAddPage(DisplayPage page)
        {
            if (!this.isRunning)
            {
                return;
            }
            this.queue.Add(new PageRequest(PageRequest.RequestType.Add, page));
        }

        protected void OnCommunicationFailure(Exception exception)
        {
            // The handlers run asynchronously on the thread pool, so the worker thread is not
            // blocked by subscribers; each handler is queued as its own work item.
            EventHandler<Exception> handlers = this.communicationFailure;
            if (handlers == null)
            {
                return;
            }
            foreach (EventHandler<Exception> handler in handlers.GetInvocationList())
            {
                ThreadPool.QueueUserWorkItem(_ => handler(this, exception));
            }
        }

        private void ProcessQueue()
        {
            // Equivalent to "running or queue not empty": after Stop clears the flag, the loop
            // keeps taking until the queue is empty.
            while (this.isRunning || !this.isRunning && this.queue.Count > 0)
            {
                PageRequest request = this.queue.Take();
                if (request != null)
                    try
                    {
                        this.Process(request);
                    }
                    catch (Exception ex)
                    {
                        // Only a failure while running stops the queue and raises the event.
                        // Exceptions after a stop are swallowed.
                        if (this.isRunning)
                        {
                            this.Stop(false);
                            this.OnCommunicationFailure(ex);
                        }
                    }
            }
        }

        private void Process(PageRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(KAE.H(52142));
            }
            // While the programmer is running, or when no interface is set, requests are dropped
            // rather than retried.
            if (this.comInterface == null || this.comInterface.IsProgrammerRunning)
            {
                return;
            }
            var page = request.Page;
            var pageId = page.PageId;
            var text = page.Text;
            // Top-level pages use the same fixed root id as the DisplayPage constructor.
            var parentId = page.Parent != null ? page.Parent.PageId : KAE.H(52163);
            var relativeImage = string.Empty;
            switch (request.Type)
            {
                case PageRequest.RequestType.Add:
                    // Uses the same timeout, mode, flags and empty image as DisplayPage's
                    // AddPageCommand.
                    this.comInterface.DspAddNewPage(ref pageId, ref parentId, ref text, 5000U, 1U, 0U, ref relativeImage);
                    break;
                case PageRequest.RequestType.Delete:
                    this.comInterface?.DspDeletePage(ref pageId);
                    break;
                case PageRequest.RequestType.Update:
                    this.comInterface.DspSetPageText(ref pageId, ref text);
                    break;
                default:
                    // An unknown request type throws here, and ProcessQueue then treats it as a
                    // communication failure.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Immutable pairing of a request type and the page it acts on.
        /// </summary>
        private sealed class PageRequest
        {
            private readonly RequestType type;
            private readonly DisplayPage page;

            public PageRequest(RequestType type, DisplayPage page)
            {
                this.type = type;
                this.page = page;
            }

            public RequestType Type => this.type;

            public DisplayPage Page => this.page;

            public enum RequestType
            {
                Add,
                Delete,
                Update,
            }
        }
    }
}
