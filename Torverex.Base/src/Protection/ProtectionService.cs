/*
 * Merges the license state reported by several protection implementations into one license level,
 * DMX credit count, automation credit count and feature set, and raises change events when these
 * change. Start queries each implementation once and starts a polling thread for each
 * implementation that asks for regular checks with a positive interval. Each thread refreshes its
 * own slot in the parallel per-implementation arrays and then re-runs the consolidation. Values
 * from SharedLicenseProtection are merged by maximum rather than by sum. Start must run before
 * consolidation or the sharing queries, since they read the arrays it allocates, and Dispose stops
 * the threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Autofac;
using Torverex.Base.Properties;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.DistributedData;

namespace Torverex.Base.Protection
{
    /// <summary>
    ///     Protection service singleton
    /// </summary>
    internal sealed class ProtectionService : IProtectionService, ISharedLicensingService, IStartable, IDisposable
    {
        /// <summary>
        /// Guards the consolidation steps and GetNonSharedLicenseLevel; change events are raised
        /// while it is held, so handlers run inside the lock.
        /// </summary>
        private readonly object _accessLock = new object();
        /// <summary>
        /// Copied once in the constructor; index i addresses the same implementation in every
        /// per-implementation array below.
        /// </summary>
        private readonly IProtectionImplementation[] _protectionImplementations;
        /// <summary>
        /// Resolved lazily from IoC on the first status publish and then reused.
        /// </summary>
        private InstanceRepositoryPool _instanceRepositoryPool;
        /// <summary>
        /// Per-implementation arrays, all allocated in Start with the implementation count as
        /// length; slot i is written by the polling thread of implementation i.
        /// </summary>
        private int[] _checkIntervals;
        private LicenseLevel[] _currentLicenseLevels;
        private int[] _dmxCredits;
        private int[] _automationCredits;
        private SympholightDongleFeatures[] _features;
        private bool _isDisposed;
        private bool _isEnabled = true;
        private bool[] _shouldCheckRegularly;
        /// <summary>
        /// Set by Dispose to wake the polling threads so they exit instead of waiting out their
        /// interval.
        /// </summary>
        private ManualResetEvent[] _timeoutEvents;
        private Thread[] _updateThreads;
        private SympholightDongleFeatures _dongleFeatures;

        #region Construction

        /// <summary>
        ///     Initializes a new instance of the ProtectionService class.
        /// </summary>
        /// <param name="protectionImplementations">Protection implementations</param>
        public ProtectionService(IEnumerable<IProtectionImplementation> protectionImplementations)
        {
            // The sequence is materialized into an array so its order and length stay fixed for
            // the indexed arrays created in Start.
            _protectionImplementations = new List<IProtectionImplementation>(protectionImplementations).ToArray();
        }

        #endregion

        #region Public Events

        /// <summary>
        ///     Raised when the current license level changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<LicenseLevel>> CurrentLicenseLevelChanged;

        /// <summary>
        ///     Raised when the number of DMX credits changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<int>> DmxCreditsChanged;

        /// <summary>
        ///     Raised when the features changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<SympholightDongleFeatures>> FeaturesChanged;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets whether this service should return the real license or demo mode.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Re-consolidating at once means disabling drops LicenseLevel to NotLicensed and
                // DmxCredits to 0 and raises the matching events without waiting for the next
                // poll.
                _isEnabled = value;
                ConsolidateLicense();
            }
        }

        /// <summary>
        ///     Gets the current license level.
        /// </summary>
        public LicenseLevel LicenseLevel { get; private set; }

        /// <summary>
        ///     Gets the number of DMX credits.
        /// </summary>
        public int DmxCredits { get; private set; }
        
        /// <summary>
        /// Consolidated like DmxCredits, but no event is raised when it changes.
        /// </summary>
        public int AutomationCredits { get; private set; }

        /// <summary>
        ///     Gets the dongle features.
        /// </summary>
        public SympholightDongleFeatures Features
        {
            get => _dongleFeatures;
            private set
            {
                // Only a real change raises FeaturesChanged, so repeated consolidation with equal
                // flags stays silent.
                if (_dongleFeatures == value) return;
                var oldFeatures = _dongleFeatures;
                _dongleFeatures = value;
                FeaturesChanged?.Invoke(this, new ValueChangedEventArgs<SympholightDongleFeatures>(oldFeatures, _dongleFeatures));
            }
        }

        #endregion

        #region Service Management

        /// <summary>
        /// Explicit implementation that stops the polling threads through Dispose(true).
        /// </summary>
        void IDisposable.Dispose() => Dispose(true);

        #endregion

        #region Sharing

        public ISharedLicensingSource GetCurrentSharingSource()
        {
            // Only the first SharedLicenseProtection in the list is consulted; null is returned
            // when none is registered.
            foreach (var implementation in _protectionImplementations)
            {
                if (implementation is SharedLicenseProtection sharingImplementation)
                {
                    return sharingImplementation.GetCurrentSharingSource();
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the current non-shared license level to prevent conflicting shared licenses.
        /// </summary>
        /// <param name="dmxCredits">The number of DMX credits of the own license</param>
        public LicenseLevel GetNonSharedLicenseLevel(out int dmxCredits)
        {
            lock (_accessLock)
            {
                // The level is the highest over non-shared implementations only, while dmxCredits
                // is the maximum over all of them, shared included; both stay at NotLicensed and 0
                // while the service is disabled.
                LicenseLevel level = LicenseLevel.NotLicensed;
                dmxCredits = 0;
                if (_isEnabled)
                {
                    for (int i = 0; i < _protectionImplementations.Length; i++)
                    {
                        if (level < _currentLicenseLevels[i] && !(_protectionImplementations[i] is SharedLicenseProtection))
                            level = _currentLicenseLevels[i];
                        if (dmxCredits < _dmxCredits[i])
                            dmxCredits = _dmxCredits[i];
                    }
                }
                return level;
            }
        }

        public void ReleaseShareLicense(ISharedLicensingSource licensingSource)
        {
            // Every SharedLicenseProtection receives the release, not just the first; the
            // null-conditional length makes the loop run zero times if the array is null.
            for (int i = 0; (i < _protectionImplementations?.Length); i++)
            {
                (_protectionImplementations[i] as SharedLicenseProtection)?.ReleaseShareLicense(licensingSource);
            }
        }

        #endregion

        #region IStartable Implementation

        void IStartable.Start()
        {
            // All arrays take the implementation count as length, so slot i in each of them refers
            // to implementation i.
            _timeoutEvents = new ManualResetEvent[_protectionImplementations.Length];
            _shouldCheckRegularly = new bool[_protectionImplementations.Length];
            _checkIntervals = new int[_protectionImplementations.Length];
            _updateThreads = new Thread[_protectionImplementations.Length];
            _currentLicenseLevels = new LicenseLevel[_protectionImplementations.Length];
            _dmxCredits = new int[_protectionImplementations.Length];
            _automationCredits = new int[_protectionImplementations.Length];
            _features = new SympholightDongleFeatures[_protectionImplementations.Length];

            for (int i = 0; i < _protectionImplementations.Length; i++)
            {
                _timeoutEvents[i] = new ManualResetEvent(false);
                // The interval is written straight into its array slot through the out parameter.
                _shouldCheckRegularly[i] = _protectionImplementations[i].ShouldCheckRegularly(out _checkIntervals[i]);
                // Uses the two-value overload, so only the level and DMX credits are set here;
                // automation credits and features keep their zero defaults.
                if (_protectionImplementations[i].UpdateInformation(out var licenseLevel, out var dmxCredits))
                {
                    _currentLicenseLevels[i] = licenseLevel;
                    _dmxCredits[i] = dmxCredits;
                }
                else
                {
                    // A failed query counts as DemoLicense with no credits rather than as
                    // NotLicensed.
                    _currentLicenseLevels[i] = LicenseLevel.DemoLicense;
                    _dmxCredits[i] = 0;
                }

                // An implementation with a non-positive interval gets no thread and keeps its
                // initial values.
                if (_shouldCheckRegularly[i] && _checkIntervals[i] > 0)
                {
                    _updateThreads[i] = new Thread(RunRegularProtectionCheck);
                    _timeoutEvents[i].Reset();
                    // The index is passed as the thread parameter so RunRegularProtectionCheck
                    // knows which slot it owns.
                    _updateThreads[i].Start(i);
                }
            }

            // One consolidation runs after all initial values are in, raising the change events
            // once for the starting state.
            ConsolidateLicense();
        }

        #endregion

        #region Private Methods

        public bool TryShareLicense(ISharedLicensingSource licensingSource, LicenseLevel licenseLevel, int dmxCredits, bool refreshOnly)
        {
            // Sources whose runtime type IoC does not recognise are rejected with an
            // ArgumentException before any implementation is asked.
            if (!IoC.IsTorverexType(licensingSource?.GetType()))
            {
                throw new ArgumentException(Resources.ExceptionTypeIsNotTorverex, nameof(licensingSource));
            }

            for (int i = 0; i < _protectionImplementations.Length; i++)
            {
                if (_protectionImplementations[i] is SharedLicenseProtection sharingImplementation)
                {
                    // The first SharedLicenseProtection decides and its result is returned
                    // directly; false means none is registered or it refused the share.
                    return sharingImplementation.ShareLicense(licensingSource, licenseLevel, dmxCredits, refreshOnly);
                }
            }
            return false;
        }

        /// <summary>
        ///     Calculates the true license from the individual protection implementations.
        /// </summary>
        private void ConsolidateLicense()
        {
            // Each step takes the lock on its own and raises its own event only when its value
            // changes.
            ConsolidateLicenseLevels();
            ConsolidateDmxCredits();
            ConsolidateAutomationCredits();
            ConsolidateFeatures();
        }

        /// <summary>
        /// Calculates the highest system license level from the individual protection implementations.
        /// </summary>
        private void ConsolidateLicenseLevels()
        {
            lock (_accessLock)
            {
                // The highest level wins according to the enum order; if the service is disabled
                // or there are no implementations, the result is NotLicensed.
                LicenseLevel oldLicenseLevel = LicenseLevel;
                LicenseLevel licenseLevel = LicenseLevel.NotLicensed;

                if (_isEnabled)
                {
                    for (int i = 0; i < _protectionImplementations.Length; i++)
                    {
                        if (licenseLevel < _currentLicenseLevels[i])
                            licenseLevel = _currentLicenseLevels[i];
                    }
                }

                // The event fires only on a real change and carries both the old and the new
                // level.
                if (oldLicenseLevel != licenseLevel)
                {
                    this.LicenseLevel = licenseLevel;
                    OnCurrentLicenseLevelChanged(new ValueChangedEventArgs<LicenseLevel>(oldLicenseLevel, licenseLevel));
                }
            }
        }

        private void ConsolidateDmxCredits()
        {
            lock (_accessLock)
            {
                int oldDmxCredits = DmxCredits;
                int dmxCredits = 0;

                // Non-shared credits add up, and a shared value can only raise the total:
                // non-shared 100 and 50 with shared 120 give 150, and with shared 200 they give
                // 200.
                if (_isEnabled)
                {
                    // Sum up all non-shared DMX credits
                    for (int i = 0; i < _protectionImplementations.Length; i++)
                    {
                        if (!(_protectionImplementations[i] is SharedLicenseProtection))
                            dmxCredits += _dmxCredits[i];
                    }
                    // Take highest shared DMX credits
                    for (int i = 0; i < _protectionImplementations.Length; i++)
                    {
                        if (_protectionImplementations[i] is SharedLicenseProtection)
                            dmxCredits = Math.Max(_dmxCredits[i], dmxCredits);
                    }
                }

                if (oldDmxCredits != dmxCredits)
                {
                    this.DmxCredits = dmxCredits;
                    OnDmxCreditsChanged(new ValueChangedEventArgs<int>(oldDmxCredits, dmxCredits));
                }
            }
        }
        
        private void ConsolidateAutomationCredits()
        {
            lock (_accessLock)
            {
                var oldAutomationCredits = AutomationCredits;
                var automationCredits = 0;

                // Applies the same sum-then-maximum rule as the DMX credits, without raising an
                // event.
                if (_isEnabled)
                {
                    // Sum up all non-shared automation credits
                    for (int i = 0; i < _protectionImplementations.Length; i++)
                    {
                        if (!(_protectionImplementations[i] is SharedLicenseProtection))
                            automationCredits += _automationCredits[i];
                    }
                    // Take highest shared automation credits
                    for (int i = 0; i < _protectionImplementations.Length; i++)
                    {
                        if (_protectionImplementations[i] is SharedLicenseProtection)
                            automationCredits = Math.Max(_automationCredits[i], automationCredits);
                    }

                    if (oldAutomationCredits != automationCredits)
                    {
                        this.AutomationCredits = automationCredits;
                    }
                }
            }
        }

        private void ConsolidateFeatures()
        {
            lock (_accessLock)
            {
                // The flags of all implementations are OR-ed, so a feature enabled by any one of
                // them is enabled overall; while the service is disabled this step is skipped and
                // Features keeps its value.
                if (_isEnabled)
                {
                    var newFeatures = SympholightDongleFeatures.None;

                    for (var i = 0; i < _features.Length; i++)
                        newFeatures |= _features[i];

                    Features = newFeatures;
                }
            }
        }

        /// <summary>
        /// Builds license status tags from the consolidated properties and publishes them as the
        /// LicenseStatus entry of the instance repository pool; null is published when no tag
        /// applies.
        /// </summary>
        private void CollectAndSendAdditionalInformation()
        {
            lock (_accessLock)
            {
                HashSet<string> additionalInformation = new HashSet<string>();
                // Any level other than NotLicensed, DemoLicense included, counts as Basic; the
                // ContentManagement check below relies on the enum order.
                if (LicenseLevel != LicenseLevel.NotLicensed)
                {
                    additionalInformation.Add("Basic");
                }
                if (LicenseLevel >= LicenseLevel.ContentManagementLicense)
                {
                    additionalInformation.Add("ContentManagement");
                }
                if (LicenseLevel == LicenseLevel.DeveloperLicense)
                {
                    additionalInformation.Add("DeveloperMode");
                }
                // For example, 512 DMX credits add the tag DmxCredits=512, and zero credits add
                // nothing.
                if (DmxCredits > 0)
                {
                    additionalInformation.Add($"DmxCredits={DmxCredits}");
                }
                if (AutomationCredits > 0)
                {
                    additionalInformation.Add($"AutomationCredits={AutomationCredits}");
                }

                foreach (SympholightDongleFeatures feature in (SympholightDongleFeatures[])Enum.GetValues(typeof(SympholightDongleFeatures)))
                {
                    // Zero-valued members are skipped because masking with them can never match.
                    if ((ulong)feature == 0)
                        continue;

                    // A member is listed when any of its bits is set in Features.
                    if((Features & feature) != 0)
                        additionalInformation.Add(feature.ToString());
                }

                // Resolved lazily; the null-conditional call below skips publishing if resolution
                // yields null.
                if (_instanceRepositoryPool == null)
                {
                    _instanceRepositoryPool = IoC.Get<InstanceRepositoryPool>();
                }
                // Tags are joined with commas; the HashSet removes duplicates but does not fix
                // their order.
                _instanceRepositoryPool?.SetAdditionalInformation("LicenseStatus", additionalInformation.Count > 0 ? string.Join(",", additionalInformation) : null);
            }
        }

        private void Dispose(bool disposing)
        {
            // A second Dispose does nothing.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (_protectionImplementations != null)
                    {
                        for (int i = 0; i < _protectionImplementations.Length; i++)
                        {
                            // Clearing these and signalling each event makes every polling
                            // thread's WaitOne return true so its loop exits; without the signal,
                            // Join below could block for as long as the implementation keeps
                            // asking for checks.
                            _shouldCheckRegularly[i] = false;
                            _checkIntervals[i] = 0;
                            _timeoutEvents[i].Set();
                        }

                        for (int i = 0; i < _protectionImplementations.Length; i++)
                        {
                            // Threads are joined only after all events are set, so they wind down
                            // in parallel; slots without a thread are null and skipped.
                            _updateThreads[i]?.Join();
                        }
                    }
                    _timeoutEvents = null;
                    _shouldCheckRegularly = null;
                    _checkIntervals = null;
                    _updateThreads = null;
                    _currentLicenseLevels = null;
                    _dmxCredits = null;
                }
                _isDisposed = true;
            }
        }

        /// <summary>
        ///     Raises the <see cref="CurrentLicenseLevelChanged" /> event.
        /// </summary>
        /// <param name="licenseLevelChangedEventArgs">Event data</param>
        private void OnCurrentLicenseLevelChanged(ValueChangedEventArgs<LicenseLevel> licenseLevelChangedEventArgs)
        {
            CurrentLicenseLevelChanged?.Invoke(this, licenseLevelChangedEventArgs);
        }

        /// <summary>
        ///     Raises the <see cref="DmxCreditsChanged" /> event.
        /// </summary>
        /// <param name="dmxCreditsEventArgs">Event data</param>
        private void OnDmxCreditsChanged(ValueChangedEventArgs<int> dmxCreditsEventArgs)
        {
            DmxCreditsChanged?.Invoke(this, dmxCreditsEventArgs);
        }

        /// <summary>
        /// Body of the polling thread; the boxed index it receives names the slot of the
        /// per-implementation arrays that it owns.
        /// </summary>
        private void RunRegularProtectionCheck(object parameter)
        {
            int i = (int)parameter;
            var protectionImplementation = _protectionImplementations[i];
            var timeoutEvent = _timeoutEvents[i];

            // The interval is read again from the implementation rather than taken from the value
            // stored in Start, and it is re-read after each check, so it can change between
            // rounds.
            bool shouldCheck = protectionImplementation.ShouldCheckRegularly(out int checkInterval);
            while (shouldCheck)
            {
                // WaitOne returns false when the interval elapses, which triggers a check, and
                // true when Dispose sets the event, which ends the thread.
                bool timeout = timeoutEvent.WaitOne(checkInterval);
                if (!timeout)
                {
                    // The four-value overload also refreshes automation credits and features; the
                    // ulong flags are cast to the feature enum.
                    if (protectionImplementation.UpdateInformation(out var licenseLevel, out var automationCredits, out var dmxCredits, out var features))
                    {
                        _currentLicenseLevels[i] = licenseLevel;
                        _dmxCredits[i] = dmxCredits;
                        _automationCredits[i] = automationCredits;
                        _features[i] = (SympholightDongleFeatures)features;
                    }
                    else
                    {
                        // A failed query drops this slot to DemoLicense with no credits and no
                        // features.
                        _currentLicenseLevels[i] = LicenseLevel.DemoLicense;
                        _dmxCredits[i] = 0;
                        _automationCredits[i] = 0;
                        _features[i] = SympholightDongleFeatures.None;
                    }

                    // Consolidation runs before the status publish so the published tags reflect
                    // the values just read.
                    ConsolidateLicense();
                    CollectAndSendAdditionalInformation();
                    // The loop ends when the implementation stops asking for regular checks.
                    shouldCheck = protectionImplementation.ShouldCheckRegularly(out checkInterval);
                }
                else
                {
                    return;
                }
            }
        }

        #endregion
    }
}
