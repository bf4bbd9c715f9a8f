/*
 * Gives scripts the DMX universes held by IDmxUniverseMerger and forwards start, stop and lookup
 * requests to it after a license check. The proxy keeps a lock-guarded snapshot of the merger's
 * universe array and replaces it whenever the merger raises DmxUniverseChanged. It re-raises the
 * merger's DmxOutputMerged with itself as the sender. The constructor subscribes to both merger
 * events and Dispose unsubscribes. CreateDmxOutJob hands out scheduler jobs whose start, stop and
 * per-output hooks call delegates supplied by the script.
 */
using Torverex.Contracts.Dmx;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Scheduler;
using Torverex.License.Contracts.Internal;
using Torverex.Sympholight.Scripting.Api;
using System;
using System.Reflection;
namespace Torverex.AutofacLicenseProtectorProxy.Torverex.Contracts.Dmx
{
    /// <summary>
    /// SingleInstance and Disposable are set here, matching the IDisposable implementation that
    /// detaches the merger event handlers.
    /// </summary>
    [LicenseProxy(LicenseOptions.SingleInstance | LicenseOptions.Disposable)]
    internal sealed class DmxProxy : IDmx, IDisposable
    {
        /// <summary>
        /// Guards every read and write of the universes field, in the constructor, the property and
        /// the change handler.
        /// </summary>
        private readonly object syncRoot;
        /// <summary>
        /// Starts as an empty array, so Universes never returns null even when no merger is
        /// registered.
        /// </summary>
        private IDmxUniverse[] universes;
        internal DmxProxy() {
            this.syncRoot = new object();
            this.universes = new IDmxUniverse[0];
            // When no merger is registered, the snapshot stays empty and no events are wired, so
            // Universes and DmxOutputMerged stay inert.
            IDmxUniverseMerger dmxUniverseMerger = ServiceLocator<IDmxUniverseMerger>.Instance;
            if (dmxUniverseMerger != null)
            {
                // This is a shallow copy: a new array is created, but it holds the same universe
                // objects the merger exposes.
                IDmxUniverse[] array = new IDmxUniverse[dmxUniverseMerger.Universes.Length];
                dmxUniverseMerger.Universes.CopyTo(array, 0);
                object obj = this.syncRoot;
                lock (obj)
                {
                    this.universes = array;
                }
                // Each removal matches only this instance's handler, because delegate equality
                // includes the target object.
                dmxUniverseMerger.DmxUniverseChanged -= this.OnMergerDmxUniverseChanged;
                dmxUniverseMerger.DmxUniverseChanged += this.OnMergerDmxUniverseChanged;
                dmxUniverseMerger.DmxOutputMerged -= this.OnMergerDmxOutputMerged;
                dmxUniverseMerger.DmxOutputMerged += this.OnMergerDmxOutputMerged;
            }
        }
        public void Dispose()
        {
            // The merger is looked up again rather than stored, so Dispose detaches from whichever
            // merger is registered at that moment. A second Dispose is harmless, since removing an
            // absent handler does nothing.
            IDmxUniverseMerger dmxUniverseMerger = ServiceLocator<IDmxUniverseMerger>.Instance;
            if (dmxUniverseMerger != null)
            {
                dmxUniverseMerger.DmxOutputMerged -= this.OnMergerDmxOutputMerged;
                dmxUniverseMerger.DmxUniverseChanged -= this.OnMergerDmxUniverseChanged;
            }
        }
        /// <summary>
        /// The lock only makes the reference read consistent. Callers receive the stored array
        /// itself and share it with the proxy.
        /// </summary>
        public IDmxUniverse[] Universes {
            get {
                IDmxUniverse[] result;
                lock (this.syncRoot)
                {
                    result = this.universes;
                }
                return result;
            }
        }
        /// <summary>
        /// Raised from OnMergerDmxOutputMerged with this proxy as the sender and the merger's last
        /// output time in microseconds.
        /// </summary>
        public event EventHandler<long> DmxOutputMerged;
        /// <summary>
        /// Unlike the other members, this performs no license check. The job is only constructed
        /// here and is not registered with any scheduler.
        /// </summary>
        public IDmxOutActionSchedulerJob CreateDmxOutJob(string name)
        {
            return new DmxProxy.DmxOutActionJob(name);
        }
        public void StartDmxOutAtUniverse(Guid universeId, byte[] dmxChannels, byte startByte)
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            // The license check still runs first. The null-conditional call then makes the request
            // a silent no-op when no merger is registered.
            ServiceLocator<IDmxUniverseMerger>.Instance?.StartMergeUniverse(universeId, dmxChannels, startByte);
        }
        public void StartDmxOutAtUniverse(string universeName, byte[] dmxChannels, byte startByte)
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            ServiceLocator<IDmxUniverseMerger>.Instance?.StartMergeUniverse(universeName, dmxChannels, startByte);
        }
        /// <summary>
        /// These overloads take DmxMergeableChannel values instead of raw bytes and are otherwise
        /// forwarded the same way.
        /// </summary>
        public void StartDmxOutAtUniverse(Guid universeId, DmxMergeableChannel[] dmxChannels, byte startByte)
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            ServiceLocator<IDmxUniverseMerger>.Instance?.StartMergeUniverse(universeId, dmxChannels, startByte);
        }
        public void StartDmxOutAtUniverse(string universeName, DmxMergeableChannel[] dmxChannels, byte startByte)
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            ServiceLocator<IDmxUniverseMerger>.Instance?.StartMergeUniverse(universeName, dmxChannels, startByte);
        }
        public void StopDmxOutAtUniverse(Guid universeId)
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            ServiceLocator<IDmxUniverseMerger>.Instance?.StopMergeUniverse(universeId);
        }
        public void StopDmxOutAtUniverse(string universeName)
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            ServiceLocator<IDmxUniverseMerger>.Instance?.StopMergeUniverse(universeName);
        }
        public Guid GetUniverseIdByUniverseName(string universeName)
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            // The type pattern also fails for a null instance, so the exception below is thrown
            // only when no merger is registered. How unknown names are handled is left to the
            // merger itself.
            if(ServiceLocator<IDmxUniverseMerger>.Instance is IDmxUniverseMerger dmxUniverseMerger)
            {
                return dmxUniverseMerger.GetUniverseIdByUniverseName(universeName);
            }
            throw new UniverseNotFoundException("No universe with UniverseName '" + universeName + "' found.");
        }
        private void OnMergerDmxOutputMerged(object sender, long lastOutputTimeInMicroseconds)
        {
            // Copying the delegate into a local first means a handler removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler<long> eventHandler = this.DmxOutputMerged;
            if (eventHandler != null)
            {
                eventHandler(this, lastOutputTimeInMicroseconds);
            }
        }
        private void OnMergerDmxUniverseChanged(object sender, EventArgs e)
        {
            // The merger is re-resolved instead of using the sender. Its Universes array is
            // assigned directly, without the copy the constructor makes.
            IDmxUniverseMerger dmxUniverseMerger = ServiceLocator<IDmxUniverseMerger>.Instance;
            object obj = this.syncRoot;
            lock (obj)
            {
                this.universes = dmxUniverseMerger.Universes;
            }
        }
        /// <summary>
        /// Adapts the DmxOutSchedulerJob overrides to delegate callbacks. Each setter replaces the
        /// previous delegate, so only one callback is kept per hook, and passing null clears it.
        /// </summary>
        internal sealed class DmxOutActionJob : DmxOutSchedulerJob, IDmxOutActionSchedulerJob, ISchedulerJob, IDisposable
        {
            private Action<IDmxOutActionSchedulerJob> onStartingAction;
            private Action<IDmxOutActionSchedulerJob> onStoppingAction;
            private Action<IDmxOutActionSchedulerJob, long> onSchedulingDmxAction;
            internal DmxOutActionJob(string name) : base(name) {
                
            }
            public void OnSchedulingDmx(Action<IDmxOutActionSchedulerJob, long> onSchedulingDmxAction)
            {
                this.onSchedulingDmxAction = onSchedulingDmxAction;
            }
            public void OnStarting(Action<IDmxOutActionSchedulerJob> onStartingAction)
            {
                this.onStartingAction = onStartingAction;
            }
            public void OnStopping(Action<IDmxOutActionSchedulerJob> onStoppingAction)
            {
                this.onStoppingAction = onStoppingAction;
            }
            /// <summary>
            /// Runs on each scheduling pass of the base job and hands the last output time in
            /// microseconds to the script's delegate.
            /// </summary>
            protected override void OnSchedulingDmx(long lastOutputTimeInMicroseconds)
            {
                this.RaiseSchedulingDmx(lastOutputTimeInMicroseconds);
            }
            protected override void OnStarting()
            {
                // The base start runs before the script callback, and on stopping the callback
                // runs before the base stop. This nesting lets the script see the base job in its
                // started state in both callbacks.
                base.OnStarting();
                this.RaiseStarting();
            }
            protected override void OnStopping()
            {
                this.RaiseStopping();
                base.OnStopping();
            }
            private void RaiseSchedulingDmx(long lastOutputTimeInMicroseconds)
            {
                // The delegate is read into a local so that a concurrent call to OnSchedulingDmx
                // replacing it cannot null it between the check and the call.
                Action<IDmxOutActionSchedulerJob, long> action = this.onSchedulingDmxAction;
                if (action != null)
                {
                    action(this, lastOutputTimeInMicroseconds);
                }
            }
            private void RaiseStarting()
            {
                Action<IDmxOutActionSchedulerJob> action = this.onStartingAction;
                if (action != null)
                {
                    action(this);
                }
            }
            private void RaiseStopping()
            {
                Action<IDmxOutActionSchedulerJob> action = this.onStoppingAction;
                if (action != null)
                {
                    action(this);
                }
            }
        }
    }
}
