/*
 * Lets scripts drive DMX output through the shared bridge, used here as an IDmxUniverseMerger.
 * Scripts can start and stop merging channel data into a universe chosen by id or name, and can
 * resolve a universe id from its name. The constructor snapshots the bridge's universe array and
 * subscribes to its change and merge events. Universe changes replace the cached array under
 * syncRoot, and merge notifications are re-raised as DmxOutputMerged with the provider as sender;
 * Dispose removes both handlers. The nested DmxOutJob lets a script attach callbacks to a
 * scheduler job instead of subclassing it.
 */
using System;
using System.Reflection;
using Torverex.Contracts.Dmx;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Scheduler;
using Torverex.License.Contracts.Internal;
using Torverex.Sympholight.Scripting.Api;
using static Torverex.Sympholight.Scripting.Providers.ScriptingBridge;

namespace Torverex.Sympholight.Scripting.Providers
{
    [LicensedApi(LicenseOptions.NetFramework)]
    internal sealed class DmxProvider : IDmx, IDisposable
    {
        /// <summary>
        /// Guards the universes field, which the constructor and OnDmxUniverseChanged assign and
        /// the Universes getter reads.
        /// </summary>
        private readonly object syncRoot;

        internal DmxProvider()
        {
            syncRoot = new object();
            // Universes holds an empty array when no bridge is available at construction.
            universes = new IDmxUniverse[0];
            IDmxUniverseMerger bridge = Bridge;
            if (bridge != null)
            {
                // The bridge's current array is copied into a new one. OnDmxUniverseChanged, by
                // contrast, stores whatever array the bridge returns without copying.
                var newList = new IDmxUniverse[bridge.Universes.Length];
                bridge.Universes.CopyTo(newList, 0);
                lock (syncRoot)
                {
                    universes = newList;
                }

                // Removing each handler before adding it leaves this instance with exactly one
                // subscription per event, even if that handler were already attached once.
                bridge.DmxUniverseChanged -= OnDmxUniverseChanged;
                bridge.DmxUniverseChanged += OnDmxUniverseChanged;
                bridge.DmxOutputMerged -= OnDmxOutputMerged;
                bridge.DmxOutputMerged += OnDmxOutputMerged;
            }
        }

        public void Dispose()
        {
            IDmxUniverseMerger bridge = Bridge;
            if (bridge != null)
            {
                bridge.DmxOutputMerged -= OnDmxOutputMerged;
                bridge.DmxUniverseChanged -= OnDmxUniverseChanged;
            }
        }

        public IDmxUniverse[] Universes
        {
            get
            {
                // Returns the cached array itself, not a copy, so callers can change its elements.
                // The lock only ensures they read the most recently assigned array.
                lock (syncRoot)
                {
                    return universes;
                }
            }
        }

        private IDmxUniverse[] universes;

        /// <summary>
        /// Raised from OnDmxOutputMerged with the bridge's output time. It fires only while the
        /// constructor's subscription is in place, that is, until Dispose.
        /// </summary>
        public event EventHandler<long> DmxOutputMerged;

        public IDmxOutActionSchedulerJob CreateDmxOutJob(string name)
        {
            return new DmxOutJob(name);
        }

        public void StartDmxOutAtUniverse(
            System.Guid universeId,
            byte[] dmxChannels,
            byte startByte)
        {
            // Each start and stop overload checks the DevicesApi license first, then forwards its
            // arguments unchanged to the matching bridge overload.
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            Bridge?.StartMergeUniverse(
                universeId,
                dmxChannels,
                startByte);
        }

        public void StartDmxOutAtUniverse(
            string universeName,
            byte[] dmxChannels,
            byte startByte)
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            Bridge?.StartMergeUniverse(
                universeName,
                dmxChannels,
                startByte);
        }

        public void StartDmxOutAtUniverse(
            System.Guid universeId,
            DmxMergeableChannel[] dmxChannels,
            byte startByte)
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            Bridge?.StartMergeUniverse(
                universeId,
                dmxChannels,
                startByte);
        }

        public void StartDmxOutAtUniverse(
            string universeName,
            DmxMergeableChannel[] dmxChannels,
            byte startByte)
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            Bridge?.StartMergeUniverse(
                universeName,
                dmxChannels,
                startByte);
        }

        public void StopDmxOutAtUniverse(System.Guid universeId)
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            Bridge?.StopMergeUniverse(universeId);
        }

        public void StopDmxOutAtUniverse(string universeName)
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            Bridge?.StopMergeUniverse(universeName);
        }

        public System.Guid GetUniverseIdByUniverseName(string universeName)
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            // Bridge is read once into a local, so the null test and the call use the same
            // instance. With no bridge, the name is reported as not found.
            IDmxUniverseMerger bridge = Bridge;
            if (bridge != null)
            {
                return bridge.GetUniverseIdByUniverseName(universeName);
            }

            throw new UniverseNotFoundException(
                $"Universe with name {universeName} was not found.");
        }

        private void OnDmxOutputMerged(object sender, long outputTime)
        {
            // The null-conditional reads the event delegate once, so when no script handler is
            // attached the notification is simply dropped.
            DmxOutputMerged?.Invoke(this, outputTime);
        }

        private void OnDmxUniverseChanged(object sender, EventArgs args)
        {
            // The bridge is read before the lock, so only the assignment is held under it. The
            // cache then refers to the bridge's own array as reported at event time.
            IDmxUniverseMerger bridge = Bridge;
            lock (syncRoot)
            {
                universes = bridge.Universes;
            }
        }

        /// <summary>
        /// A scheduler job whose overridable steps call script-supplied delegates. Each setter
        /// replaces the previous delegate, and a step with no delegate set runs only its base
        /// behaviour.
        /// </summary>
        internal sealed class DmxOutJob : DmxOutSchedulerJob, IDmxOutActionSchedulerJob
        {
            internal DmxOutJob(string name) : base(name)
            {
            }

            public void OnSchedulingDmx(Action<IDmxOutActionSchedulerJob, long> onSchedulingDmxAction)
            {
                // Replaces any earlier callback; passing null turns scheduling notifications off.
                onSchedulingDmx = onSchedulingDmxAction;
            }

            public void OnStarting(Action<IDmxOutActionSchedulerJob> onStartingAction)
            {
                onStarting = onStartingAction;
            }

            public void OnStopping(Action<IDmxOutActionSchedulerJob> onStoppingAction)
            {
                onStopping = onStoppingAction;
            }

            protected override void OnSchedulingDmx(long lastOutputTimeInMicroseconds)
            {
                // Passes the last output time, in microseconds, straight to the script callback.
                RaiseSchedulingDmx(lastOutputTimeInMicroseconds);
            }

            protected override void OnStarting()
            {
                // Base start work runs before the script callback, and stopping reverses the order
                // (callback first, then base). The script therefore sees the job already started
                // and not yet stopped.
                base.OnStarting();
                RaiseStarting();
            }

            protected override void OnStopping()
            {
                RaiseStopping();
                base.OnStopping();
            }

            private void RaiseSchedulingDmx(long lastOutputTimeInMicroseconds)
            {
                onSchedulingDmx?.Invoke(this, lastOutputTimeInMicroseconds);
            }

            private void RaiseStarting()
            {
                onStarting?.Invoke(this);
            }

            private void RaiseStopping()
            {
                onStopping?.Invoke(this);
            }

            private Action<IDmxOutActionSchedulerJob> onStarting;
            private Action<IDmxOutActionSchedulerJob> onStopping;
            private Action<IDmxOutActionSchedulerJob, long> onSchedulingDmx;
        }
    }
}
