/*
 * Acts as a protection device whose license comes from a UY key state sharer rather than hardware.
 * SetKeyStateSharer stores the sharer, the lent level and DMX credits and timestamps the
 * registration and last refresh, and the manager's monitor thread calls CheckLicense about every
 * 10 seconds since Connect always returns that delay. With no sharer the device reports
 * StandardLicense; a sharer is dropped after 4 hours of sharing (14,400,000,000 µs) or 60 seconds
 * without a refresh. Releasing resets the state to DemoLicense with no credits and notifies the
 * sharer.
 */
using Torverex.Base.Protection;
using Torverex.Base.Utils;
using System;

namespace Torverex.Base
{
    class SharedLicenseDevice : BY, IDisposable
    {
        private readonly object syncRoot = new object();

        private static long staticCounterA;
        private static long staticCounterB;
        private UY currentKeyStateSharer;
        private LicenseLevel sharedLicenseLevel;
        private long sharingStartTime;
        private long lastRefreshTime;
        private bool disposed = false;
        private log4net.ILog log;
        private int sharedDmxCredits;

        public SharedLicenseDevice()
        {
        }

        public void Dispose()
        {
            this.OnExiting();
        }

        /// <summary>
        /// The logger is created on first use and cached in the field.
        /// </summary>
        private log4net.ILog Log { get { return this.log ?? (this.log = log4net.LogManager.GetLogger(Core_Objects.RologID_1(), Core_Objects.ShareLicense_1())); } }

        private void OnExiting()
        {
            if (!this.disposed)
            {
                // Releases whichever sharer is current when disposal first runs; later calls
                // change nothing.
                this.ReleaseKeyStateSharer(this.currentKeyStateSharer);
                this.disposed = true;
            }
        }
        public bool CheckLicense(out LicenseLevel licenseLevel, out int dmxCredits)
        {
            // Credits are read before the lock, while the sharer reference is taken under it and
            // then used as a local copy.
            dmxCredits = sharedDmxCredits;
            UY keyStateSharer;
            lock (this.syncRoot)
            {
                keyStateSharer = this.currentKeyStateSharer;
            }
            if (keyStateSharer == null)
            {
                // With no sharer the device always reports StandardLicense and succeeds.
                licenseLevel = this.sharedLicenseLevel = LicenseLevel.StandardLicense;
                return true;
            }
            // After the 4-hour release the method still goes on with the local copy; if the
            // refresh check below passes, it calls RefreshSharedLicense and returns the
            // DemoLicense that release just set.
            if (HighResolutionCounter.Microseconds > this.sharingStartTime + 14400000000)
            {
                this.Log.Info(Core_Objects.SoftwareS_pIsT(keyStateSharer.Name));
                this.ReleaseKeyStateSharer(this.currentKeyStateSharer);
            }
            // More than 60 seconds since the last SetKeyStateSharer call releases the sharer and
            // reports StandardLicense.
            if (HighResolutionCounter.Microseconds > this.lastRefreshTime + 60000000)
            {
                this.Log.Warn(Core_Objects.SoftwareSNLo(keyStateSharer.Name));
                this.ReleaseKeyStateSharer(this.currentKeyStateSharer);
                licenseLevel = this.sharedLicenseLevel = LicenseLevel.StandardLicense;
                return true;
            }
            // A live sharer is asked to refresh on every poll, which is expected to call
            // SetKeyStateSharer again and move lastRefreshTime forward.
            keyStateSharer.RefreshSharedLicense();
            licenseLevel = sharedLicenseLevel;
            return true;
        }
        /// <summary>
        /// This device never grants automation credits or dongle features; both are always zero.
        /// </summary>
        public bool CheckLicense(out LicenseLevel licenseLevel, out int automationCredits, out int dmxCredits, out UInt64 sympholightDongleFeatures)
        {
            automationCredits = 0;
            sympholightDongleFeatures = 0;
            return this.CheckLicense(out licenseLevel, out dmxCredits);
        }
        public bool Connect(out int delay)
        {
            // Always reports connected with a 10-second delay, so the manager always starts a
            // monitor thread for this device.
            delay = 10000;
            return true;
        }
        /// <summary>
        /// With registerAlone the call only refreshes the sharer already registered, succeeding
        /// when it matches the current one; otherwise it registers the sharer when none is held or
        /// it is the same one, and refuses a different sharer while one is held.
        /// </summary>
        internal bool SetKeyStateSharer(UY keyStateSharer, LicenseLevel licenseLevel, int dmxCredits, bool registerAlone)
        {
            lock (this.syncRoot)
            {
                if (registerAlone)
                {
                    if (keyStateSharer != this.currentKeyStateSharer)
                    {
                        return false;
                    }
                }
                else if (this.currentKeyStateSharer != null && keyStateSharer != this.currentKeyStateSharer)
                {
                    return false;
                }
                else
                {
                    this.currentKeyStateSharer = keyStateSharer;
                }
            }
            // Only a registration without registerAlone restarts the 4-hour window, even for the
            // sharer already held.
            if (!registerAlone)
            {
                this.sharingStartTime = HighResolutionCounter.Microseconds;
            }
            this.lastRefreshTime = HighResolutionCounter.Microseconds;
            this.sharedLicenseLevel = licenseLevel;
            sharedDmxCredits = dmxCredits;
            return true;
        }
        internal UY GetKeyStateSharer()
        {
            return this.currentKeyStateSharer;
        }
        internal void ReleaseKeyStateSharer(UY keyStateSharer)
        {
            // A non-null sharer that reports it is not sharing leaves everything unchanged; a null
            // argument still resets the shared state.
            if (keyStateSharer != null && !keyStateSharer.IsCurrentlySharingLicense)
            {
                return;
            }
            lock (this.syncRoot)
            {
                this.sharedLicenseLevel = LicenseLevel.DemoLicense;
                this.currentKeyStateSharer = null;
                sharedDmxCredits = 0;
            }
            if (keyStateSharer != null)
            {
                // The sharer is told about the release only after the lock is left.
                keyStateSharer.NotifyShareLicenseReleased();
            }
        }
    }
}
