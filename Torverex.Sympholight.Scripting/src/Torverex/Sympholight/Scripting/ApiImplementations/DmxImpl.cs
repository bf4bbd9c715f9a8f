/*
 * Gives scripts access to DMX universes and merged DMX output through the active license
 * validator, which also acts as the universe merger. The constructor takes a snapshot of the
 * validator's universes and subscribes to its universe-changed and output-merged events. The
 * change handler swaps the snapshot under universesLocker, and the merged handler re-raises the
 * event with this instance as sender. Each start, stop and name lookup call runs the license check
 * and then forwards to the validator; Dispose detaches both handlers. The nested job class lets
 * scripts attach callbacks to a scheduler job's start, stop and scheduling hooks.
 */
namespace Torverex.Sympholight.Scripting.ApiImplementations
{
    using System;
    using System.Reflection;

    using Api;
    using Contracts.Dmx;
    using Contracts.Exceptions;
    using Contracts.Internal;
    using Licensing;
    using License.Contracts.Internal;

    /// <summary>
    /// Implementation of the IDmx interface for Sympholight scripting.
    /// </summary>
    [License(LicenseOptions.RequireValidLicense)]
    internal sealed class DmxImpl : IDmx, IDisposable
    {
        /// <summary>
        /// Guards swaps of the universes reference between the Universes getter and the
        /// universe-changed handler.
        /// </summary>
        private readonly object universesLocker;
        /// <summary>
        /// Replaced as a whole on each change, never modified in place.
        /// </summary>
        private IDmxUniverse[] universes;
        /// <summary>
        /// Backing delegate for the custom DmxOutputMerged accessors; it is raised only from the
        /// output-merged handler.
        /// </summary>
        private EventHandler<long> dmxOutMerged;

        internal DmxImpl()
        {
            this.universesLocker = new object();

            // Starting with an empty array means that, with no validator, Universes still returns
            // an empty array rather than null.
            this.universes = new IDmxUniverse[0];

            var dmxUniverseMerger = LicenseImplementationManager.ActiveLicenseValidator;
            if (dmxUniverseMerger != null)
            {
                // Copying into a new array keeps this first snapshot from sharing the validator's
                // array instance.
                var universesConfigs = new IDmxUniverse[dmxUniverseMerger.Universes.Length];
                dmxUniverseMerger.Universes.CopyTo(universesConfigs, 0);
                lock (this.universesLocker)
                {
                    this.universes = universesConfigs;
                }

                // Removing before adding keeps each handler attached once even if it was already
                // subscribed; removing a handler that was never attached does nothing.
                dmxUniverseMerger.DmxUniverseChanged -= this.DmxUniverseMergerOnDmxUniverseChanged;
                dmxUniverseMerger.DmxUniverseChanged += this.DmxUniverseMergerOnDmxUniverseChanged;
                dmxUniverseMerger.DmxOutputMerged -= this.DmxUniverseMergerOnDmxOutputMerged;
                dmxUniverseMerger.DmxOutputMerged += this.DmxUniverseMergerOnDmxOutputMerged;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            var dmxUniverseMerger = LicenseImplementationManager.ActiveLicenseValidator;
            if (dmxUniverseMerger != null)
            {
                // After this, Universes keeps its last snapshot and this instance no longer raises
                // DmxOutputMerged.
                dmxUniverseMerger.DmxOutputMerged -= this.DmxUniverseMergerOnDmxOutputMerged;
                dmxUniverseMerger.DmxUniverseChanged -= this.DmxUniverseMergerOnDmxUniverseChanged;
            }
        }

        /// <inheritdoc />
        public IDmxUniverse[] Universes
        {
            get
            {
                lock (this.universesLocker)
                {
                    // The lock makes the reader see the latest swapped reference; callers get the
                    // stored array itself, not a copy.
                    return this.universes;
                }
            }
        }

        /// <inheritdoc />
        public event EventHandler<long> DmxOutputMerged
        {
            add => this.dmxOutMerged += value;
            remove => this.dmxOutMerged -= value;
        }

        /// <inheritdoc />
        public IDmxOutActionSchedulerJob CreateDmxOutJob(string name)
        {
            // Unlike the other members, creating a job runs no license check; the job only stores
            // the name and any callbacks set later.
            return new DmxOutSchedulerJobImpl(name);
        }

        /// <inheritdoc />
        public void StartDmxOutAtUniverse(Guid universeId, byte[]? dmxChannels, byte startByte)
        {
            // All four StartDmxOutAtUniverse overloads differ only in universe key (Guid or name)
            // and channel element type, and each passes the possibly null channel array and
            // startByte on unchanged.
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            LicenseImplementationManager.ActiveLicenseValidator?.StartMergeUniverse(universeId, dmxChannels, startByte);
        }

        /// <inheritdoc />
        public void StartDmxOutAtUniverse(string universeName, byte[]? dmxChannels, byte startByte)
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            LicenseImplementationManager.ActiveLicenseValidator?.StartMergeUniverse(universeName, dmxChannels, startByte);
        }

        /// <inheritdoc />
        public void StartDmxOutAtUniverse(Guid universeId, DmxMergeableChannel[]? dmxChannels, byte startByte)
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            LicenseImplementationManager.ActiveLicenseValidator?.StartMergeUniverse(universeId, dmxChannels, startByte);
        }

        /// <inheritdoc />
        public void StartDmxOutAtUniverse(string universeName, DmxMergeableChannel[]? dmxChannels, byte startByte)
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            LicenseImplementationManager.ActiveLicenseValidator?.StartMergeUniverse(universeName, dmxChannels, startByte);
        }

        /// <inheritdoc />
        public void StopDmxOutAtUniverse(Guid universeId)
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            LicenseImplementationManager.ActiveLicenseValidator?.StopMergeUniverse(universeId);
        }

        /// <inheritdoc />
        public void StopDmxOutAtUniverse(string universeName)
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            LicenseImplementationManager.ActiveLicenseValidator?.StopMergeUniverse(universeName);
        }

        /// <inheritdoc />
        public Guid GetUniverseIdByUniverseName(string universeName)
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            var dmxUniverseMerger = LicenseImplementationManager.ActiveLicenseValidator;
            if (dmxUniverseMerger != null)
            {
                // The validator's result is returned as is; the exception below is raised only
                // when no validator exists.
                return dmxUniverseMerger.GetUniverseIdByUniverseName(universeName);
            }

            throw new UniverseNotFoundException($"Universe with name {universeName} not found.");
        }

        private void DmxUniverseMergerOnDmxOutputMerged(object sender, long microseconds)
        {
            // The sender is replaced with this instance, while the microseconds value passes
            // through unchanged; with no subscribers nothing is invoked.
            this.dmxOutMerged?.Invoke(this, microseconds);
        }

        private void DmxUniverseMergerOnDmxUniverseChanged(object sender, EventArgs e)
        {
            var dmxUniverseMerger = LicenseImplementationManager.ActiveLicenseValidator;
            lock (this.universesLocker)
            {
                // Here the validator's array is stored directly, whereas the constructor stores a
                // copy.
                this.universes = dmxUniverseMerger.Universes;
            }
        }

        /// <summary>
        /// Each On* setter keeps a single callback and replaces any earlier one, and a hook with no
        /// callback set does nothing.
        /// </summary>
        internal sealed class DmxOutSchedulerJobImpl : DmxOutSchedulerJob, IDmxOutActionSchedulerJob
        {
            private Action<IDmxOutActionSchedulerJob>? startingAction;
            private Action<IDmxOutActionSchedulerJob>? stoppingAction;
            private Action<IDmxOutActionSchedulerJob, long>? onSchedulingDmxAction;

            internal DmxOutSchedulerJobImpl(string name)
                : base(name)
            {
            }

            public void OnSchedulingDmx(Action<IDmxOutActionSchedulerJob, long> onSchedulingDmxAction)
            {
                this.onSchedulingDmxAction = onSchedulingDmxAction;
            }

            public void OnStarting(Action<IDmxOutActionSchedulerJob> onStartingAction)
            {
                this.startingAction = onStartingAction;
            }

            public void OnStopping(Action<IDmxOutActionSchedulerJob> onStoppingAction)
            {
                this.stoppingAction = onStoppingAction;
            }

            protected override void OnSchedulingDmx(long lastOutputTimeInMicroseconds)
            {
                // The base scheduling hook is not called; only the script callback receives the
                // last output time.
                this.InvokeSchedulingDmxAction(lastOutputTimeInMicroseconds);
            }

            protected override void OnStarting()
            {
                // On start, the base logic runs before the script callback.
                base.OnStarting();
                this.InvokeStartingAction();
            }

            protected override void OnStopping()
            {
                // On stop, the script callback runs before the base stopping logic.
                this.InvokeStoppingAction();
                base.OnStopping();
            }

            private void InvokeSchedulingDmxAction(long lastOutputTimeInMicroseconds)
            {
                this.onSchedulingDmxAction?.Invoke(this, lastOutputTimeInMicroseconds);
            }

            private void InvokeStartingAction()
            {
                this.startingAction?.Invoke(this);
            }

            private void InvokeStoppingAction()
            {
                this.stoppingAction?.Invoke(this);
            }
        }
    }
}
