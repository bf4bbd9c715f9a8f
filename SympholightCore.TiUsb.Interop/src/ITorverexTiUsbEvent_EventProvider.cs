/*
 * Connects .NET event subscriptions on ITorverexTiUsbEvent_Event to a COM connection point, so
 * that managed handlers get callbacks from the COM object passed to the constructor. Each add
 * method finds the connection point through the weakly held container the first time it is needed.
 * It then advises a new sink helper and stores the returned cookie with the handler. Each remove
 * method unadvises the first helper holding an equal delegate, and after the last helper is
 * removed it releases the connection point and clears state. Dispose and the finalizer both go
 * through UnadviseAll, and every change to the helper list or connection point happens under a
 * lock on this instance.
 */
#pragma warning disable 1591

namespace SympholightCore.TiUsb.Interop {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The explicit interface events at the end forward to the public add_ and remove_ methods, so
    /// subscriptions made through the interface use the same locking and COM logic.
    /// </summary>
    internal sealed class ITorverexTiUsbEvent_EventProvider : ITorverexTiUsbEvent_Event, System.IDisposable {

        /// <summary>
        /// Holds the container with a short weak reference (trackResurrection false), so this
        /// provider does not keep the COM source alive; Init reads Target, so the container must
        /// still be reachable when the first add runs.
        /// </summary>
        private System.WeakReference m_wkConnectionPointContainer;

        /// <summary>
        /// Holds one sink helper per successful add call, each with its own cookie. It is null
        /// before the first add and again after the last remove or UnadviseAll, and remove methods
        /// treat null as nothing to do.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Null until the first add, and reset to null whenever it is released, which is what makes
        /// the next add call Init again.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Called only under the lock and only while m_ConnectionPoint is null, so it never
        /// replaces a helper list whose sinks are still advised.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pCPOut = null;
            // The GUID is built from its 16 raw bytes and must name the source interface the COM
            // object exposes; if FindConnectionPoint throws, neither field is set and the add that
            // called Init fails.
            System.Guid g = new System.Guid(new byte[] { 76, 115, 11, 168, 245, 153, 28, 76, 151, 160, 93, 170, 137, 106, 24, 9});
            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(this.m_wkConnectionPointContainer.Target)).FindConnectionPoint(ref g, out pCPOut);
            this.m_ConnectionPoint = pCPOut;
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Every call advises a separate sink, so adding the same handler twice yields two cookies
        /// and two callbacks per event, and each remove undoes only one of them.
        /// </summary>
        public void add_OnUsbDeviceChange(ITorverexTiUsbEvent_OnUsbDeviceChangeEventHandler handler) {
            bool lockTaken = false;
            try {
                // Entering with ref lockTaken lets the finally block exit the monitor only when it
                // was actually acquired.
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper h = new SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper();
                int cookie = 0;
                // Advise runs before the helper is stored; if it throws, the list is unchanged and
                // finally still releases the lock.
                this.m_ConnectionPoint.Advise(h, out cookie);
                // This cookie is the only way Unadvise can later disconnect exactly this sink.
                h.m_dwCookie = cookie;
                h.m_OnUsbDeviceChangeDelegate = handler;
                this.m_aEventSinkHelpers.Add(h);
            }
            finally {
                if (lockTaken) System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removes at most one subscription, the first helper whose delegate for this event equals
        /// the handler; a handler that was never added, or a call before any add, leaves everything
        /// unchanged.
        /// </summary>
        public void remove_OnUsbDeviceChange(ITorverexTiUsbEvent_OnUsbDeviceChangeEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if ((this.m_aEventSinkHelpers != null)) {
                    // count is read before RemoveAt and keeps the old size: with a single helper,
                    // count is 1, the test 1 < count fails, and the connection point is released.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        do {
                            SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper h = ((SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // A helper carries the delegate of only the event it was added for, so
                            // the null check skips helpers from the other four add methods;
                            // delegate Equals compares target and method.
                            if (((null != h.m_OnUsbDeviceChangeDelegate) 
                                        && (true == h.m_OnUsbDeviceChangeDelegate.Equals(handler)))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(h.m_dwCookie);
                                // Helpers from any of the five events may remain, and the
                                // connection point must stay live for them.
                                if ((1 < count)) {
                                    break;
                                }
                                // The last helper is gone: the connection point's runtime callable
                                // wrapper is released and both fields are cleared so the next add
                                // starts over through Init.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < count));
                    }
                }
            }
            finally {
                if (lockTaken) System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same flow as add_OnUsbDeviceChange; the helper receives only the shutdown delegate, so
        /// the remove methods of the other events ignore it.
        /// </summary>
        public void add_OnServiceShutdown(ITorverexTiUsbEvent_OnServiceShutdownEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper h = new SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper();
                int cookie = 0;
                this.m_ConnectionPoint.Advise(h, out cookie);
                h.m_dwCookie = cookie;
                h.m_OnServiceShutdownDelegate = handler;
                this.m_aEventSinkHelpers.Add(h);
            }
            finally {
                if (lockTaken) System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same matching and release rules as remove_OnUsbDeviceChange, applied to the shutdown
        /// delegate field.
        /// </summary>
        public void remove_OnServiceShutdown(ITorverexTiUsbEvent_OnServiceShutdownEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if ((this.m_aEventSinkHelpers != null)) {
                    // Read before removal, as in the other remove methods, so 1 < count means
                    // another helper is still advised.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        do {
                            SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper h = ((SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            if (((null != h.m_OnServiceShutdownDelegate) 
                                        && (true == h.m_OnServiceShutdownDelegate.Equals(handler)))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(h.m_dwCookie);
                                if ((1 < count)) {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < count));
                    }
                }
            }
            finally {
                if (lockTaken) System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same flow as the other add methods; only the display-key delegate is set on the new
        /// helper.
        /// </summary>
        public void add_OnPressDisplayKeyOk(ITorverexTiUsbEvent_OnPressDisplayKeyOkEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper h = new SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper();
                int cookie = 0;
                this.m_ConnectionPoint.Advise(h, out cookie);
                h.m_dwCookie = cookie;
                h.m_OnPressDisplayKeyOkDelegate = handler;
                this.m_aEventSinkHelpers.Add(h);
            }
            finally {
                if (lockTaken) System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Matches on the display-key delegate only; the last removal releases the shared
        /// connection point used by all five events.
        /// </summary>
        public void remove_OnPressDisplayKeyOk(ITorverexTiUsbEvent_OnPressDisplayKeyOkEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if ((this.m_aEventSinkHelpers != null)) {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        do {
                            SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper h = ((SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            if (((null != h.m_OnPressDisplayKeyOkDelegate) 
                                        && (true == h.m_OnPressDisplayKeyOkDelegate.Equals(handler)))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(h.m_dwCookie);
                                if ((1 < count)) {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < count));
                    }
                }
            }
            finally {
                if (lockTaken) System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same flow as the other add methods; only the file-upload delegate is set on the new
        /// helper.
        /// </summary>
        public void add_OnUsbDeviceFileUpload(ITorverexTiUsbEvent_OnUsbDeviceFileUploadEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper h = new SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper();
                int cookie = 0;
                this.m_ConnectionPoint.Advise(h, out cookie);
                h.m_dwCookie = cookie;
                h.m_OnUsbDeviceFileUploadDelegate = handler;
                this.m_aEventSinkHelpers.Add(h);
            }
            finally {
                if (lockTaken) System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Matches on the file-upload delegate only; other events' helpers are skipped because that
        /// field is null in them.
        /// </summary>
        public void remove_OnUsbDeviceFileUpload(ITorverexTiUsbEvent_OnUsbDeviceFileUploadEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if ((this.m_aEventSinkHelpers != null)) {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        do {
                            SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper h = ((SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            if (((null != h.m_OnUsbDeviceFileUploadDelegate) 
                                        && (true == h.m_OnUsbDeviceFileUploadDelegate.Equals(handler)))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(h.m_dwCookie);
                                if ((1 < count)) {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < count));
                    }
                }
            }
            finally {
                if (lockTaken) System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same flow as the other add methods; only the page-change delegate is set on the new
        /// helper.
        /// </summary>
        public void add_OnBeforeChangeCurrentPage(ITorverexTiUsbEvent_OnBeforeChangeCurrentPageEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper h = new SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper();
                int cookie = 0;
                this.m_ConnectionPoint.Advise(h, out cookie);
                h.m_dwCookie = cookie;
                h.m_OnBeforeChangeCurrentPageDelegate = handler;
                this.m_aEventSinkHelpers.Add(h);
            }
            finally {
                if (lockTaken) System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Matches on the page-change delegate only; with other helpers left, the break keeps the
        /// connection point advised.
        /// </summary>
        public void remove_OnBeforeChangeCurrentPage(ITorverexTiUsbEvent_OnBeforeChangeCurrentPageEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if ((this.m_aEventSinkHelpers != null)) {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        do {
                            SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper h = ((SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            if (((null != h.m_OnBeforeChangeCurrentPageDelegate) 
                                        && (true == h.m_OnBeforeChangeCurrentPageDelegate.Equals(handler)))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(h.m_dwCookie);
                                if ((1 < count)) {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < count));
                    }
                }
            }
            finally {
                if (lockTaken) System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The argument must implement IConnectionPointContainer or the cast throws; the connection
        /// point itself is not looked up until the first add.
        /// </summary>
        public ITorverexTiUsbEvent_EventProvider(object container) {
            this.m_wkConnectionPointContainer = new System.WeakReference(((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container)), false);
        }

        /// <summary>
        /// Suppressing finalization after UnadviseAll keeps the finalizer from running it a second
        /// time.
        /// </summary>
        public void Dispose() {
            this.UnadviseAll();
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was never called, and takes the same lock as the add and remove
        /// methods.
        /// </summary>
        ~ITorverexTiUsbEvent_EventProvider() {
            this.UnadviseAll();
        }

        /// <summary>
        /// Unadvises every sink helper still held and releases the connection point; errors from a
        /// service that is already gone are ignored.
        /// </summary>
        private void UnadviseAll() {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                // A null connection point means nothing was ever advised or the last helper was
                // already removed, so only the fields are reset.
                if ((this.m_ConnectionPoint != null)) {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < count); index = (index + 1)) {
                        SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper h = ((SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent_SinkHelper)(this.m_aEventSinkHelpers[index]));
                        // If an Unadvise throws, the rest of the loop and the release are skipped
                        // and the catch absorbs the exception; the finally still clears both
                        // fields.
                        this.m_ConnectionPoint.Unadvise(h.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                }
            }
            catch (System.Exception) {
            }
            finally {
                // Clearing in finally leaves the provider in the uninitialised state whatever the
                // COM calls did, so a later add would call Init again.
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
                if (lockTaken) System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Explicit implementation: a handler added through the interface reaches
        /// add_OnUsbDeviceChange, which does the locking and advising.
        /// </summary>
        event ITorverexTiUsbEvent_OnUsbDeviceChangeEventHandler ITorverexTiUsbEvent_Event.OnUsbDeviceChange {
            add { this.add_OnUsbDeviceChange(value); }
            remove { this.remove_OnUsbDeviceChange(value); }
        }

        /// <summary>
        /// Forwards to the public shutdown accessors, which share the connection point and helper
        /// list with the other events.
        /// </summary>
        event ITorverexTiUsbEvent_OnServiceShutdownEventHandler ITorverexTiUsbEvent_Event.OnServiceShutdown {
            add { this.add_OnServiceShutdown(value); }
            remove { this.remove_OnServiceShutdown(value); }
        }

        /// <summary>
        /// Forwards to the public display-key accessors, which follow the same advise and unadvise
        /// rules.
        /// </summary>
        event ITorverexTiUsbEvent_OnPressDisplayKeyOkEventHandler ITorverexTiUsbEvent_Event.OnPressDisplayKeyOk {
            add { this.add_OnPressDisplayKeyOk(value); }
            remove { this.remove_OnPressDisplayKeyOk(value); }
        }

        /// <summary>
        /// Forwards to the public file-upload accessors, which follow the same advise and unadvise
        /// rules.
        /// </summary>
        event ITorverexTiUsbEvent_OnUsbDeviceFileUploadEventHandler ITorverexTiUsbEvent_Event.OnUsbDeviceFileUpload {
            add { this.add_OnUsbDeviceFileUpload(value); }
            remove { this.remove_OnUsbDeviceFileUpload(value); }
        }

        /// <summary>
        /// Forwards to the public page-change accessors, which follow the same advise and unadvise
        /// rules.
        /// </summary>
        event ITorverexTiUsbEvent_OnBeforeChangeCurrentPageEventHandler ITorverexTiUsbEvent_Event.OnBeforeChangeCurrentPage {
            add { this.add_OnBeforeChangeCurrentPage(value); }
            remove { this.remove_OnBeforeChangeCurrentPage(value); }
        }
    }
}

#pragma warning restore 1591
