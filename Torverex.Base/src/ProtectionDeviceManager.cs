/*
 * Combines license state from several protection devices into one license level, DMX credit total,
 * automation credit total and dongle feature set. Start sizes per-device arrays that share the
 * index of the devices array, connects each device, takes a first license reading and starts a
 * monitor thread for each device that connected with a positive delay. Each thread polls its
 * device, writes its own slot of those arrays, then calls OnChanged to recompute the totals under
 * syncRoot and raise change events, and publishes a text summary to the instance repository pool.
 * Dispose signals every thread to stop, joins them and drops the arrays. Start must run before
 * CheckLicense or Dispose, which read those arrays, and shared-license calls go to the first
 * SharedLicenseDevice found.
 */
using Torverex.Base.Protection;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.DistributedData;
using Autofac;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.Base
{
    sealed class ProtectionDeviceManager : EY, CY, IStartable, IDisposable
    {
        /// <summary>
        /// Serializes CheckLicense and the Update methods, so totals are computed and change events
        /// raised one recomputation at a time even when several monitor threads finish a poll
        /// together.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Fixed at construction; every per-device array below is indexed in the same order as this
        /// one.
        /// </summary>
        private readonly BY[] devices;
        private InstanceRepositoryPool instanceRepositoryPool;
        private bool disposed = false;
        /// <summary>
        /// Poll interval in milliseconds from each device's Connect; a device with zero or less
        /// gets no monitor thread, and OnExiting sets every entry to zero.
        /// </summary>
        private int[] deviceDelays;
        private LicenseLevel[] deviceLicenseLevels;
        private int[] deviceDmxCredits;
        private int[] deviceAutomationCredits;
        private SympholightDongleFeatures[] deviceFeatures;
        private bool[] deviceConnected;
        /// <summary>
        /// One wait handle per device; its monitor thread waits on it with the delay as timeout, so
        /// signalling it ends that thread's loop.
        /// </summary>
        private System.Threading.ManualResetEvent[] deviceEvents;
        private System.Threading.Thread[] deviceThreads;
        private SympholightDongleFeatures currentFeatures = SympholightDongleFeatures.None;
        private bool enabled = true;
        private EventHandler<ValueChangedEventArgs<LicenseLevel>> licenseLevelChanged;
        private EventHandler<ValueChangedEventArgs<int>> dmxCreditsChanged;
        private EventHandler<ValueChangedEventArgs<SympholightDongleFeatures>> dongleFeaturesChanged;
        private LicenseLevel currentLicenseLevel;
        private int totalDmxCredits;
        private int totalAutomationCredits;

        public ProtectionDeviceManager(IEnumerable<BY> protectionDevices)
        {
            // The injected sequence is enumerated once, so the device order cannot change after
            // the per-device arrays are sized in Start.
            this.devices = new List<BY>(protectionDevices).ToArray();
        }
        public event EventHandler<ValueChangedEventArgs<LicenseLevel>> LicenseLevelChanged
        {
            // Lock-free subscribe: reads the current delegate, combines it with the new handler
            // and retries until CompareExchange finds the field unchanged, so two threads
            // subscribing at once cannot lose a handler; the other accessors follow the same
            // pattern with removal or other fields.
            add { EventHandler<ValueChangedEventArgs<LicenseLevel>> OldHandler, NewHandler; do { OldHandler = this.licenseLevelChanged; NewHandler = (EventHandler<ValueChangedEventArgs<LicenseLevel>>)(OldHandler + value); } while (System.Threading.Interlocked.CompareExchange<EventHandler<ValueChangedEventArgs<LicenseLevel>>>(ref this.licenseLevelChanged, NewHandler, OldHandler) != OldHandler); }
            remove { EventHandler<ValueChangedEventArgs<LicenseLevel>> OldHandler, NewHandler; do { OldHandler = this.licenseLevelChanged; NewHandler = (EventHandler<ValueChangedEventArgs<LicenseLevel>>)(OldHandler - value); } while (System.Threading.Interlocked.CompareExchange<EventHandler<ValueChangedEventArgs<LicenseLevel>>>(ref this.licenseLevelChanged, NewHandler, OldHandler) != OldHandler); }
        }
        public event EventHandler<ValueChangedEventArgs<int>> DmxCreditsChanged
        {
            add { EventHandler<ValueChangedEventArgs<int>> OldHandler, NewHandler; do { OldHandler = this.dmxCreditsChanged; NewHandler = (EventHandler<ValueChangedEventArgs<int>>)(OldHandler + value); } while (System.Threading.Interlocked.CompareExchange<EventHandler<ValueChangedEventArgs<int>>>(ref this.dmxCreditsChanged, NewHandler, OldHandler) != OldHandler); }
            remove { EventHandler<ValueChangedEventArgs<int>> OldHandler, NewHandler; do { OldHandler = this.dmxCreditsChanged; NewHandler = (EventHandler<ValueChangedEventArgs<int>>)(OldHandler - value); } while (System.Threading.Interlocked.CompareExchange<EventHandler<ValueChangedEventArgs<int>>>(ref this.dmxCreditsChanged, NewHandler, OldHandler) != OldHandler); }
        }
        public event EventHandler<ValueChangedEventArgs<SympholightDongleFeatures>> DongleFeaturesChanged
        {
            add { EventHandler<ValueChangedEventArgs<SympholightDongleFeatures>> OldHandler, NewHandler; do { OldHandler = this.dongleFeaturesChanged; NewHandler = (EventHandler<ValueChangedEventArgs<SympholightDongleFeatures>>)(OldHandler + value); } while (System.Threading.Interlocked.CompareExchange<EventHandler<ValueChangedEventArgs<SympholightDongleFeatures>>>(ref this.dongleFeaturesChanged, NewHandler, OldHandler) != OldHandler); }
            remove { EventHandler<ValueChangedEventArgs<SympholightDongleFeatures>> OldHandler, NewHandler; do { OldHandler = this.dongleFeaturesChanged; NewHandler = (EventHandler<ValueChangedEventArgs<SympholightDongleFeatures>>)(OldHandler - value); } while (System.Threading.Interlocked.CompareExchange<EventHandler<ValueChangedEventArgs<SympholightDongleFeatures>>>(ref this.dongleFeaturesChanged, NewHandler, OldHandler) != OldHandler); }
        }
        /// <summary>
        /// Setting this recomputes every total at once; when disabled the level drops to
        /// NotLicensed and both credit totals to zero, while the feature set keeps its last value
        /// because UpdateSympholightDongleFeatures does nothing while disabled.
        /// </summary>
        public bool Enabled { get { return enabled; } set { enabled = value; OnChanged(); } }
        public LicenseLevel LicenseLevel { get { return currentLicenseLevel; } private set { currentLicenseLevel = value; } }
        public int DmxCredits { get { return totalDmxCredits; } private set { totalDmxCredits = value; } }
        public int AutomationCredits { get { return totalAutomationCredits; } private set { totalAutomationCredits = value; } }
        /// <summary>
        /// Raises DongleFeaturesChanged only when the value actually differs, passing the old and
        /// new flags.
        /// </summary>
        public SympholightDongleFeatures SympholightDongleFeatures { get { return currentFeatures; } private set { if (currentFeatures != value) { var OldSympholightFeatures = currentFeatures; currentFeatures = value; dongleFeaturesChanged?.Invoke(this, new ValueChangedEventArgs<SympholightDongleFeatures>(OldSympholightFeatures, currentFeatures)); } } }

        void IDisposable.Dispose()
        {
            OnExiting();
        }

        /// <summary>
        /// Returns the sharer held by the first SharedLicenseDevice in the list, or null when there
        /// is none.
        /// </summary>
        public UY GetKeyStateSharer()
        {
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] is SharedLicenseDevice)
                {
                    return (devices[i] as SharedLicenseDevice).GetKeyStateSharer();
                }
            }
            return null;
        }
        /// <summary>
        /// Checks for valid license.
        /// </summary>
        /// <param name="dmxCredits">The number of available monitored DMX channels.</param>
        /// <returns>The license level, or <see cref="LicenseLevel.NotLicensed"/> if the license is invalid.</returns>
        public LicenseLevel CheckLicense(out int dmxCredits)
        {
            // Unlike UpdateLicenseLevel, the level here ignores shared-license devices, and the
            // DMX credits are the largest single device value rather than a sum; with device
            // credits 64 and 128 this returns 128.
            lock (syncRoot)
            {
                LicenseLevel LicenseLevel = Protection.LicenseLevel.NotLicensed;
                dmxCredits = 0;
                if (Enabled)
                {
                    for (int i = 0; i < devices.Length; i++)
                    {
                        if (LicenseLevel < deviceLicenseLevels[i] && !(devices[i] is SharedLicenseDevice))
                        {
                            LicenseLevel = deviceLicenseLevels[i];
                        }
                        if (dmxCredits < deviceDmxCredits[i])
                        {
                            dmxCredits = deviceDmxCredits[i];
                        }
                    }
                }
                return LicenseLevel;
            }
        }
        public void ReleaseKeyStateSharer(UY keyStateSharer)
        {
            // Every SharedLicenseDevice is asked to release the sharer, not only the first.
            for (int i = 0; i < devices?.Length; i++)
            {
                (devices[i] as SharedLicenseDevice)?.ReleaseKeyStateSharer(keyStateSharer);
            }
        }

        void Autofac.IStartable.Start()
        {
            // The per-device arrays only exist from here on, so CheckLicense, the Update methods
            // and OnExiting depend on Start having run.
            deviceEvents = new System.Threading.ManualResetEvent[devices.Length];
            deviceConnected = new bool[devices.Length];
            deviceDelays = new int[devices.Length];
            deviceThreads = new System.Threading.Thread[devices.Length];
            deviceLicenseLevels = new LicenseLevel[devices.Length];
            deviceDmxCredits = new int[devices.Length];
            deviceAutomationCredits = new int[devices.Length];
            deviceFeatures = new SympholightDongleFeatures[devices.Length];
            for (int i = 0; i < devices.Length; i++)
            {
                this.deviceEvents[i] = new System.Threading.ManualResetEvent(false);
                // Connect reports whether the device is present and the poll interval for its
                // monitor thread.
                this.deviceConnected[i] = devices[i].Connect(out deviceDelays[i]);
                // The first reading uses the two-value overload, so automation credits and
                // features stay at their defaults until a monitor thread's first poll.
                if (devices[i].CheckLicense(out var LicenseLevel, out var DmxCredits))
                {
                    this.deviceLicenseLevels[i] = LicenseLevel;
                    this.deviceDmxCredits[i] = (i * 2) + DmxCredits;
                }
                else
                {
                    // A failed check counts as DemoLicense with no DMX credits, matching what
                    // MonitorDevice stores on failure.
                    this.deviceLicenseLevels[i] = Protection.LicenseLevel.DemoLicense;
                    this.deviceDmxCredits[i] = 0;
                }
                // Devices that failed to connect or returned no positive delay keep this first
                // reading for the lifetime of the manager.
                if (this.deviceConnected[i] && this.deviceDelays[i] > 0)
                {
                    deviceThreads[i] = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.MonitorDevice))
                    {
                    };
                    // Keeps the event unsignalled before the thread starts, so the thread's wait
                    // times out and polls instead of returning at once and exiting.
                    this.deviceEvents[i].Reset();
                    this.deviceThreads[i].Start(i);
                }
            }
            // One recomputation after all first readings, so subscribers see the combined state
            // rather than one change per device.
            OnChanged();
        }
        public bool SetKeyStateSharer(UY keyStateSharer, LicenseLevel licenseLevel, int dmxCredits, bool registerAlone)
        {
            // Rejects sharers whose runtime type IoC.IsTorverexType does not accept before any
            // device is touched.
            if (!IoC.IsTorverexType(keyStateSharer?.GetType()))
            {
                throw new ArgumentException(PY.ExceptionTypeIsNotTorverex, nameof(keyStateSharer));
            }
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] is SharedLicenseDevice)
                {
                    // Only the first shared device receives the sharer; the result is false when
                    // the list has none.
                    return (devices[i] as SharedLicenseDevice).SetKeyStateSharer(keyStateSharer, licenseLevel, dmxCredits, registerAlone);
                }
            }
            return false;
        }

        /// <summary>
        /// Each step takes syncRoot on its own, so the level, credits and features are recomputed
        /// in this fixed order but not as one atomic update.
        /// </summary>
        private void OnChanged()
        {
            UpdateLicenseLevel();
            UpdateDmxCredits();
            UpdateAutomationCredits();
            UpdateSympholightDongleFeatures();
        }
        private void UpdateLicenseLevel()
        {
            lock (syncRoot)
            {
                var OldLicenseLevel = this.LicenseLevel;
                var LicenseLevel = Protection.LicenseLevel.NotLicensed;
                if (Enabled)
                {
                    for (int i = 0; i < devices.Length; i++)
                    {
                        // Here shared-license devices do count toward the level, so the highest
                        // level across all devices wins.
                        if (LicenseLevel < deviceLicenseLevels[i])
                        {
                            LicenseLevel = deviceLicenseLevels[i];
                        }
                    }
                }
                if (OldLicenseLevel != LicenseLevel)
                {
                    this.LicenseLevel = LicenseLevel;
                    OnLicenseLevelChanged(new ValueChangedEventArgs<LicenseLevel>(OldLicenseLevel, LicenseLevel));
                }
            }
        }
        private void UpdateDmxCredits()
        {
            lock (syncRoot)
            {
                var OldCredits = this.DmxCredits;
                var Credits = 0;
                if (Enabled)
                {
                    // Non-shared devices add their credits together; shared devices then only
                    // raise the total to their own value. With dongles at 64 and 32 and a shared
                    // device at 128: 64 + 32 = 96, then Math.Max(128, 96) = 128.
                    for (int i = 0; i < devices.Length; i++)
                    {
                        if (!(devices[i] is SharedLicenseDevice))
                        {
                            Credits += deviceDmxCredits[i];
                        }
                    }
                    for (int i = 0; i < devices.Length; i++)
                    {
                        if (devices[i] is SharedLicenseDevice)
                        {
                            Credits = Math.Max(deviceDmxCredits[i], Credits);
                        }
                    }
                }
                if (OldCredits != Credits)
                {
                    this.DmxCredits = Credits;
                    OnDmxCreditsChanged(new ValueChangedEventArgs<int>(OldCredits, Credits));
                }
            }
        }
        private void UpdateAutomationCredits()
        {
            lock (syncRoot)
            {
                var OldCredits = this.AutomationCredits;
                var Credits = 0;
                if (Enabled)
                {
                    for (int i = 0; i < devices.Length; i++)
                    {
                        if (!(devices[i] is SharedLicenseDevice))
                        {
                            Credits += this.deviceAutomationCredits[i];
                        }
                    }
                    for (int i = 0; i < devices.Length; i++)
                    {
                        if (devices[i] is SharedLicenseDevice)
                        {
                            Credits = Math.Max(this.deviceAutomationCredits[i], Credits);
                        }
                    }
                    // Automation credits only update the property; no change event exists for
                    // them.
                    if (OldCredits != Credits)
                    {
                        this.AutomationCredits = Credits;
                    }
                }
            }
        }
        private void UpdateSympholightDongleFeatures()
        {
            lock (syncRoot)
            {
                if (Enabled)
                {
                    var SympholightDongleFeatures = Protection.SympholightDongleFeatures.None;
                    // Features from all devices are combined with bitwise OR, so one device with
                    // flag A and another with flag B yield A|B.
                    for (int i = 0; i < deviceFeatures.Length; i++)
                    {
                        SympholightDongleFeatures |= deviceFeatures[i];
                    }
                    this.SympholightDongleFeatures = SympholightDongleFeatures;
                }
            }
        }
        /// <summary>
        /// Builds a description of the current license for the instance repository pool; it runs
        /// only from monitor threads, after OnChanged has refreshed the totals.
        /// </summary>
        private void UpdateAdditionalInformation()
        {
            lock (syncRoot)
            {
                var AdditionalInformation = new HashSet<string>();
                // Any level other than the enum's zero value adds the first line.
                if (LicenseLevel != 0)
                {
                    AdditionalInformation.Add("Sympholight Software");
                }
                if (LicenseLevel >= LicenseLevel.ProfessionalLicense)
                {
                    AdditionalInformation.Add("Professional Systems");
                }
                if (LicenseLevel == LicenseLevel.DeveloperLicense)
                {
                    AdditionalInformation.Add("Development");
                }
                if (DmxCredits > 0)
                {
                    AdditionalInformation.Add($"{DmxCredits} additional DMX channels");
                }
                if (AutomationCredits > 0)
                {
                    AdditionalInformation.Add($"{AutomationCredits} additional automation parameters");
                }
                // Adds the name of each defined flag, other than None, that is set in the current
                // feature set.
                foreach (var SympholightDongleFeature in (SympholightDongleFeatures[])Enum.GetValues(typeof(SympholightDongleFeatures)))
                {
                    if (SympholightDongleFeature != SympholightDongleFeatures.None && (SympholightDongleFeatures & SympholightDongleFeature) != 0)
                    {
                        AdditionalInformation.Add(SympholightDongleFeature.ToString());
                    }
                }
                // The pool is resolved lazily and cached; if resolution yields null nothing is
                // published, and an empty set publishes null instead of an empty string.
                instanceRepositoryPool = instanceRepositoryPool ?? IoC.Get<InstanceRepositoryPool>();
                instanceRepositoryPool?.SetAdditionalInformation("HaspProtectionInfo", AdditionalInformation.Count > 0 ? string.Join("\n", AdditionalInformation) : null);
            }
        }
        private void OnExiting()
        {
            // Makes repeated disposal a no-op.
            if (!disposed)
            {
                if (devices != null)
                {
                    for (int i = 0; i < devices.Length; i++)
                    {
                        // All threads are signalled first and joined afterwards, so every thread
                        // leaves its wait in parallel instead of one per full delay.
                        deviceConnected[i] = false;
                        deviceDelays[i] = 0;
                        deviceEvents[i].Set();
                    }
                    for (int i = 0; i < devices.Length; i++)
                    {
                        if (deviceThreads[i] != null)
                        {
                            deviceThreads[i].Join();
                        }
                    }
                }
                // The arrays are dropped only after the joins, so no monitor thread is still
                // writing to them.
                deviceEvents = null;
                deviceConnected = null;
                deviceDelays = null;
                deviceThreads = null;
                deviceLicenseLevels = null;
                deviceDmxCredits = null;
                disposed = true;
            }
        }
        private void OnLicenseLevelChanged(ValueChangedEventArgs<LicenseLevel> e)
        {
            // Copying the field to a local before invoking avoids invoking a delegate that another
            // thread has just unsubscribed to null.
            var handler = licenseLevelChanged;
            handler?.Invoke(this, e);
        }
        private void OnDmxCreditsChanged(ValueChangedEventArgs<int> e)
        {
            var handler = dmxCreditsChanged;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Runs on a dedicated thread per device; the argument is the device's index into all the
        /// per-device arrays.
        /// </summary>
        private void MonitorDevice(object args)
        {
            var Index = (int)args;
            var Device = devices[Index];
            var Event = deviceEvents[Index];
            bool Connected;
            int Delay;
            // The thread connects again and uses this delay, not the one Start stored.
            Connected = Device.Connect(out Delay);
            while (Connected)
            {
                // WaitOne returns false on timeout, which triggers a poll, and true only once
                // OnExiting has signalled the event, which ends the loop.
                var Result = Event.WaitOne(Delay);
                if (!Result)
                {
                    if (Device.CheckLicense(out var LicenseLevel, out var AutomationCredits, out var DmxCredits, out var SympholightDongleFeatures))
                    {
                        deviceLicenseLevels[Index] = LicenseLevel;
                        deviceDmxCredits[Index] = DmxCredits;
                        deviceAutomationCredits[Index] = AutomationCredits;
                        // The device reports features as a UInt64, which is cast directly to the
                        // feature flags enum.
                        deviceFeatures[Index] = (Protection.SympholightDongleFeatures)SympholightDongleFeatures;
                    }
                    else
                    {
                        this.deviceLicenseLevels[Index] = Protection.LicenseLevel.DemoLicense;
                        this.deviceDmxCredits[Index] = 0;
                        deviceAutomationCredits[Index] = 0;
                        this.deviceFeatures[Index] = Protection.SympholightDongleFeatures.None;
                    }
                    OnChanged();
                    UpdateAdditionalInformation();
                    // Reconnecting each round lets the device change its interval; a false result
                    // ends the thread while keeping the last reading.
                    Connected = Device.Connect(out Delay);
                }
                else
                {
                    break;
                }
            }
        }
    }
}
