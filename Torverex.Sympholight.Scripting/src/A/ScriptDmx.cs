/*
 * Gives scripts DMX output through the universe merger registered in ScriptServiceLocator. The
 * constructor snapshots the merger's universes and subscribes to its universe-changed and
 * output-merged events, and Dispose unsubscribes. Universes is refreshed when the merger reports a
 * change, and output-merged notifications are re-raised with this instance as sender. Start and
 * stop calls forward to the merger and do nothing when none is registered.
 * GetUniverseIdByUniverseName throws when no merger is registered. ScriptDmxOutJob lets scripts
 * attach callbacks to a DMX output scheduler job.
 */
namespace A {
    using Autofac;
    using License.Attributes;
    using License.Contracts;
    using Torverex.Contracts;
    using Torverex.Contracts.Content;
    using Torverex.Contracts.Content.Effects;
    using Torverex.Contracts.Devices;
    using Torverex.Contracts.Dmx;
    using Torverex.Contracts.Exceptions;
    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Internal.Content;
    using Torverex.Contracts.Internal.UserAccess;
    using Torverex.Contracts.Providers;
    using Torverex.Contracts.Rdm;
    using Torverex.Contracts.Scheduler;
    using Torverex.Contracts.UserAccess;
    using Torverex.Sympholight.Scripting.Api;
    using System;
    using System.Collections.Generic;
    
    [ScriptLicense(License.LicenseOptions.Dmx)]
    internal sealed class ScriptDmx : IDmx, IDisposable {
        
        /// <summary>
        /// Guards every read and replacement of universes.
        /// </summary>
        private readonly object syncRoot;
        
        /// <summary>
        /// Starts as an empty array, so Universes returns an empty list rather than null when no
        /// merger is registered.
        /// </summary>
        private IDmxUniverse[] universes;
        
        internal ScriptDmx() {
            this.syncRoot = new object();
            this.universes = new IDmxUniverse[0];
            IDmxUniverseMerger dmxUniverseMerger = ScriptServiceLocator.DmxUniverseMerger;
            if (!object.ReferenceEquals(dmxUniverseMerger, null)) {
                // The constructor copies the merger's array into one this instance owns.
                // OnDmxUniverseChanged instead stores the array the merger returns.
                IDmxUniverse[] tempUniverses = new IDmxUniverse[dmxUniverseMerger.Universes.Length];
                dmxUniverseMerger.Universes.CopyTo(tempUniverses, 0);
                lock (this.syncRoot) {
                    this.universes = tempUniverses;
                }
                // Removing before adding leaves at most one subscription of each handler on the
                // merger.
                dmxUniverseMerger.DmxUniverseChanged -= new EventHandler(this.OnDmxUniverseChanged);
                dmxUniverseMerger.DmxUniverseChanged += new EventHandler(this.OnDmxUniverseChanged);
                dmxUniverseMerger.DmxOutputMerged -= new EventHandler<long>(this.OnDmxOutputMerged);
                dmxUniverseMerger.DmxOutputMerged += new EventHandler<long>(this.OnDmxOutputMerged);
            }
        }
        
        /// <summary>
        /// The merger is fetched again from the locator. Its setter never replaces a set value, so
        /// this is the same merger the constructor subscribed to.
        /// </summary>
        public void Dispose() {
            IDmxUniverseMerger dmxUniverseMerger = ScriptServiceLocator.DmxUniverseMerger;
            if (!object.ReferenceEquals(dmxUniverseMerger, null)) {
                dmxUniverseMerger.DmxOutputMerged -= new EventHandler<long>(this.OnDmxOutputMerged);
                dmxUniverseMerger.DmxUniverseChanged -= new EventHandler(this.OnDmxUniverseChanged);
            }
        }
        
        public IDmxUniverse[] Universes {
            get {
                // Returns the stored array reference itself, taken under the lock.
                lock (this.syncRoot) {
                    return this.universes;
                }
            }
        }
        
        /// <summary>
        /// Raised by OnDmxOutputMerged with this instance as sender and the merger's last output
        /// time.
        /// </summary>
        public event EventHandler<long> DmxOutputMerged;
        
        public IDmxOutActionSchedulerJob CreateDmxOutJob(string name) {
            // No license check is made here. The job is only created with its name.
            return new ScriptDmxOutJob(name);
        }
        
        public void StartDmxOutAtUniverse(Guid universeId, byte[] dmxChannels, byte startByte) {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            // The null-conditional call makes this a no-op when no merger is registered, the same
            // as the explicit checks in the other overloads.
            ScriptServiceLocator.DmxUniverseMerger?.StartMergeUniverse(universeId, dmxChannels, startByte);
        }
        
        public void StartDmxOutAtUniverse(string universeName, byte[] dmxChannels, byte startByte) {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IDmxUniverseMerger dmxUniverseMerger = ScriptServiceLocator.DmxUniverseMerger;
            if (object.ReferenceEquals(dmxUniverseMerger, null)) {
                return;
            }
            dmxUniverseMerger.StartMergeUniverse(universeName, dmxChannels, startByte);
        }
        
        /// <summary>
        /// Overload taking DmxMergeableChannel values instead of raw bytes. It is forwarded by id
        /// in the same way.
        /// </summary>
        public void StartDmxOutAtUniverse(Guid universeId, DmxMergeableChannel[] dmxChannels, byte startByte) {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IDmxUniverseMerger dmxUniverseMerger = ScriptServiceLocator.DmxUniverseMerger;
            if (object.ReferenceEquals(dmxUniverseMerger, null)) {
                return;
            }
            dmxUniverseMerger.StartMergeUniverse(universeId, dmxChannels, startByte);
        }
        
        public void StartDmxOutAtUniverse(string universeName, DmxMergeableChannel[] dmxChannels, byte startByte) {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IDmxUniverseMerger dmxUniverseMerger = ScriptServiceLocator.DmxUniverseMerger;
            if (object.ReferenceEquals(dmxUniverseMerger, null)) {
                return;
            }
            dmxUniverseMerger.StartMergeUniverse(universeName, dmxChannels, startByte);
        }
        
        /// <summary>
        /// Stops the merge started for this universe id. A missing merger again means nothing
        /// happens.
        /// </summary>
        public void StopDmxOutAtUniverse(Guid universeId) {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            ScriptServiceLocator.DmxUniverseMerger?.StopMergeUniverse(universeId);
        }
        
        public void StopDmxOutAtUniverse(string universeName) {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IDmxUniverseMerger dmxUniverseMerger = ScriptServiceLocator.DmxUniverseMerger;
            if (object.ReferenceEquals(dmxUniverseMerger, null)) {
                return;
            }
            dmxUniverseMerger.StopMergeUniverse(universeName);
        }
        
        public Guid GetUniverseIdByUniverseName(string universeName) {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IDmxUniverseMerger dmxUniverseMerger = ScriptServiceLocator.DmxUniverseMerger;
            if (object.ReferenceEquals(dmxUniverseMerger, null) == false) {
                // How an unknown name is handled is up to the merger. This method only throws when
                // no merger exists at all.
                return dmxUniverseMerger.GetUniverseIdByUniverseName(universeName);
            }
            // The message is built from two fixed parts around the universe name.
            throw new UniverseNotFoundException((((EME.H(427) + universeName) + EME.H(472))));
        }
        
        private void OnDmxOutputMerged(object sender, long lastOutputTime) {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler<long> dmxOutputMerged = this.DmxOutputMerged;
            if (object.ReferenceEquals(dmxOutputMerged, null)) {
                return;
            }
            dmxOutputMerged(this, lastOutputTime);
        }
        
        private void OnDmxUniverseChanged(object sender, EventArgs e) {
            // The merger can't be null here. This handler is subscribed only when a merger
            // existed, and the locator never clears it.
            IDmxUniverseMerger dmxUniverseMerger = ScriptServiceLocator.DmxUniverseMerger;
            lock (this.syncRoot) {
                this.universes = dmxUniverseMerger.Universes;
            }
        }
        
        /// <summary>
        /// Stores one callback each for starting, stopping and scheduling DMX, and the base class
        /// hooks call them. Registering a callback again replaces the earlier one, and passing null
        /// clears it.
        /// </summary>
        internal sealed class ScriptDmxOutJob : DmxOutSchedulerJob, IDmxOutActionSchedulerJob, ISchedulerJob, IDisposable {
            
            private Action<IDmxOutActionSchedulerJob> onStartingAction;
            
            private Action<IDmxOutActionSchedulerJob> onStoppingAction;

            private Action<IDmxOutActionSchedulerJob, long> onSchedulingDmxAction;

            internal ScriptDmxOutJob(string name)
                : base(name) {
            }
            
            public void OnSchedulingDmx(Action<IDmxOutActionSchedulerJob, long> onSchedulingDmxAction) {
                this.onSchedulingDmxAction = onSchedulingDmxAction;
            }
            
            public void OnStarting(Action<IDmxOutActionSchedulerJob> onStartingAction) {
                this.onStartingAction = onStartingAction;
            }
            
            public void OnStopping(Action<IDmxOutActionSchedulerJob> onStoppingAction) {
                this.onStoppingAction = onStoppingAction;
            }
            
            /// <summary>
            /// The base implementation is not called, so scheduling behaviour comes only from the
            /// script callback.
            /// </summary>
            protected override void OnSchedulingDmx(long lastOutputTimeInMicroseconds) {
                this.RaiseSchedulingDmx(lastOutputTimeInMicroseconds);
            }
            
            protected override void OnStarting() {
                // On start, the base runs before the script callback. On stop the order is
                // reversed, so the script callback runs before the base stopping logic.
                base.OnStarting();
                this.RaiseStarting();
            }
            
            protected override void OnStopping() {
                this.RaiseStopping();
                base.OnStopping();
            }
            
            private void RaiseSchedulingDmx(long lastOutputTimeInMicroseconds) {
                this.onSchedulingDmxAction?.Invoke(this, lastOutputTimeInMicroseconds);
            }
            
            private void RaiseStarting() {
                // Copied to a local so a concurrent OnStarting call that clears the field can't
                // turn the check and the call into a null invocation.
                Action<IDmxOutActionSchedulerJob> onStartingAction = this.onStartingAction;
                if (object.ReferenceEquals(onStartingAction, null)) {
                    return;
                }
                onStartingAction(this);
            }
            
            private void RaiseStopping() {
                this.onStoppingAction?.Invoke(this);
            }
        }
    }
}
