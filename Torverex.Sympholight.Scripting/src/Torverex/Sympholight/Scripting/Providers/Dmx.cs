/*
 * Exposes DMX output to scripts on top of the universe merger from ScriptServiceLocator. The
 * constructor takes a snapshot of the merger's universes and subscribes to two of its events. The
 * merge event is relayed as DmxOutputMerged, and the universe-changed event replaces the snapshot,
 * which is guarded by a lock. Start and stop requests for a universe are forwarded to the merger
 * after a license check. Dispose removes both subscriptions, so an instance keeps receiving merger
 * events until it is disposed. The nested job class lets a script attach delegates to the
 * lifecycle hooks of a DMX output scheduler job.
 */
using Torverex.Contracts.Dmx;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Internal;
using Torverex.Sympholight.Scripting.Api;
using Torverex.Sympholight.Scripting.Management;
using System;
using License;
using License.Attributes;
using Torverex.License.Contracts.Internal;
using System.Reflection;

namespace Torverex.Sympholight.Scripting.Providers
{
    [ScriptLicense(LicenseOptions.Lighting)]
    sealed internal class Dmx : IDmx, IDisposable
    {
        /// <summary>
        /// Each hook holds at most one delegate: setting it again replaces the earlier one, and
        /// setting null means nothing is invoked.
        /// </summary>
        internal sealed class DmxOutActionSchedulerJob : DmxOutSchedulerJob, IDmxOutActionSchedulerJob
        {
            private Action<IDmxOutActionSchedulerJob> _onStartingAction;
            private Action<IDmxOutActionSchedulerJob> _onStoppingAction;
            private Action<IDmxOutActionSchedulerJob, long> _onSchedulingDmxAction;

            internal DmxOutActionSchedulerJob(string identifier) : base(identifier) { }

            public void OnSchedulingDmx(Action<IDmxOutActionSchedulerJob, long> onSchedulingDmxAction)
            {
                _onSchedulingDmxAction = onSchedulingDmxAction;
            }

            public void OnStarting(Action<IDmxOutActionSchedulerJob> onStartingAction)
            {
                _onStartingAction = onStartingAction;
            }

            public void OnStopping(Action<IDmxOutActionSchedulerJob> onStoppingAction)
            {
                _onStoppingAction = onStoppingAction;
            }

            /// <summary>
            /// Passes the last output time, in microseconds, on to the script's delegate; the base
            /// implementation is not called here.
            /// </summary>
            protected override void OnSchedulingDmx(long lastOutputTimeInMicroseconds)
            {
                InvokeOnSchedulingDmxAction(lastOutputTimeInMicroseconds);
            }

            protected override void OnStarting()
            {
                // The script's start action runs after base.OnStarting, and its stop action runs
                // before base.OnStopping. The script callbacks are therefore bracketed by the base
                // class's own start and stop handling.
                base.OnStarting();
                InvokeOnStartingAction();
            }

            protected override void OnStopping()
            {
                InvokeOnStoppingAction();
                base.OnStopping();
            }

            private void InvokeOnSchedulingDmxAction(long lastOutputTimeInMicroseconds)
            {
                _onSchedulingDmxAction?.Invoke(this, lastOutputTimeInMicroseconds);
            }

            private void InvokeOnStartingAction()
            {
                _onStartingAction?.Invoke(this);
            }

            private void InvokeOnStoppingAction()
            {
                _onStoppingAction?.Invoke(this);
            }
        }

        /// <summary>
        /// Serialises the reads and replacements of _universes between the Universes getter and
        /// HandleDmxUniverseChanged.
        /// </summary>
        private readonly object _lockUniverses = new object();
        private IDmxUniverse[] _universes;

        internal Dmx()
        {
            var dmxMerger = ScriptServiceLocator.DmxUniverseMerger;
            if (dmxMerger != null)
            {
                // Array.CopyTo copies the elements into a new array, so later in-place edits to
                // the merger's array do not show up in this first snapshot.
                var universes = new IDmxUniverse[dmxMerger.Universes.Length];
                dmxMerger.Universes.CopyTo(universes, 0);

                lock (_lockUniverses)
                    _universes = universes;

                // Removing a handler that is not attached is a no-op, so each remove-then-add pair
                // leaves exactly one subscription for this instance.
                dmxMerger.DmxUniverseChanged -= HandleDmxUniverseChanged;
                dmxMerger.DmxUniverseChanged += HandleDmxUniverseChanged;
                dmxMerger.DmxOutputMerged -= HandleDmxOutputMerged;
                dmxMerger.DmxOutputMerged += HandleDmxOutputMerged;
            }
            else
                _universes = new IDmxUniverse[0];
        }

        /// <summary>
        /// Calling Dispose again is harmless, because removing an absent handler does nothing. The
        /// universe snapshot is left as it was.
        /// </summary>
        public void Dispose()
        {
            var dmxMerger = ScriptServiceLocator.DmxUniverseMerger;
            if (dmxMerger != null)
            {
                dmxMerger.DmxOutputMerged -= HandleDmxOutputMerged;
                dmxMerger.DmxUniverseChanged -= HandleDmxUniverseChanged;
            }
        }

        /// <summary>
        /// Returns the held array reference itself, not a copy; the lock only makes the reference
        /// read consistent, and writes to the array's elements change what this instance holds.
        /// </summary>
        public IDmxUniverse[] Universes
        {
            get
            {
                lock (_lockUniverses)
                    return _universes;
            }
        }

        /// <summary>
        /// Raised from HandleDmxOutputMerged with this instance as the sender and the merger's
        /// output time as the argument.
        /// </summary>
        public event EventHandler<long> DmxOutputMerged;

        public IDmxOutActionSchedulerJob CreateDmxOutJob(string name)
        {
            // Creates a fresh job with no callbacks; nothing here registers or starts it.
            return new DmxOutActionSchedulerJob(name);
        }

        public void StartDmxOutAtUniverse(Guid universeId, byte[] dmxChannels, byte startByte)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            // The null-conditional call means that, after the license check, the request silently
            // does nothing when no merger exists. GetUniverseIdByUniverseName throws in that
            // situation instead.
            ScriptServiceLocator.DmxUniverseMerger?.StartMergeUniverse(universeId, dmxChannels, startByte);
        }

        public void StartDmxOutAtUniverse(string universeName, byte[] dmxChannels, byte startByte)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            ScriptServiceLocator.DmxUniverseMerger?.StartMergeUniverse(universeName, dmxChannels, startByte);
        }

        /// <summary>
        /// The four start overloads differ only in how the universe is addressed (id or name) and
        /// in the channel element type; all of them pass startByte through unchanged.
        /// </summary>
        public void StartDmxOutAtUniverse(Guid universeId, DmxMergeableChannel[] dmxChannels, byte startByte)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            ScriptServiceLocator.DmxUniverseMerger?.StartMergeUniverse(universeId, dmxChannels, startByte);
        }

        public void StartDmxOutAtUniverse(string universeName, DmxMergeableChannel[] dmxChannels, byte startByte)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            ScriptServiceLocator.DmxUniverseMerger?.StartMergeUniverse(universeName, dmxChannels, startByte);
        }

        public void StopDmxOutAtUniverse(Guid universeId)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            // Like the start calls, stopping is a no-op when no merger is registered.
            ScriptServiceLocator.DmxUniverseMerger?.StopMergeUniverse(universeId);
        }

        public void StopDmxOutAtUniverse(string universeName)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            ScriptServiceLocator.DmxUniverseMerger?.StopMergeUniverse(universeName);
        }

        public Guid GetUniverseIdByUniverseName(string universeName)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            var dmxMerger = ScriptServiceLocator.DmxUniverseMerger;
            if (dmxMerger != null)
                return dmxMerger.GetUniverseIdByUniverseName(universeName);

            // Thrown only when no merger exists. When a merger is present, an unknown name is
            // handled by its GetUniverseIdByUniverseName.
            throw new UniverseNotFoundException("The DMX OUT universe \"" + universeName + "\" was not found!");
        }

        private void HandleDmxOutputMerged(object sender, long outputTime)
        {
            DmxOutputMerged?.Invoke(this, outputTime);
        }

        private void HandleDmxUniverseChanged(object sender, EventArgs e)
        {
            // Reads the merger from the locator again instead of using sender, and stores the
            // merger's current array directly rather than a copy.
            var dmxMerger = ScriptServiceLocator.DmxUniverseMerger;
            lock (_lockUniverses)
                _universes = dmxMerger.Universes;
        }
    }
}
