/*
 * Holds at most one license shared by another device and reports it to the service as one
 * protection source. ShareLicense opens a share or refreshes its confirmation time. The service's
 * polling thread calls UpdateInformation every 10000 ms, and that call ends the share once four
 * hours have passed since it opened or one minute since its last confirmation. Without a share, or
 * after a release, the reported level is DemoLicense with no DMX credits.
 */
using System;
using Torverex.Base.Utils;
using log4net;

namespace Torverex.Base.Protection
{
    internal class SharedLicenseProtection : IProtectionImplementation, IDisposable
    {
        /// <summary>
        /// Both limits are compared against HighResolutionCounter.Microseconds, so they are in
        /// microseconds: 240*60*1000000 is four hours.
        /// </summary>
        private const long MaxShareTime = 240 * 60 * 1000000L; //4h
        private const long ShareGracePeriod = 60 * 1000000L; //1min

        /// <summary>
        /// Protects the source, level and credits during share and release changes; the timestamps
        /// are written outside it.
        /// </summary>
        private readonly object _changeLock = new object();
        private ISharedLicensingSource _currentSharingSource;
        private LicenseLevel _sharedLicenseLevel;
        private long _shareStartTime;
        private long _lastConfirmationTime;

        private bool _isDisposed;
        private ILog _notify;
        private int _dmxCredits;

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases resources, related to share license protection.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    ReleaseShareLicense(_currentSharingSource);
                }
                _isDisposed = true;
            }
        }

        /// <summary>
        /// The logger is created on first use and then cached.
        /// </summary>
        private ILog Notify => _notify ?? (_notify = LogManager.GetLogger("Notify", "License Sharing"));

        public bool UpdateInformation(out LicenseLevel currentLicenseLevel, out int dmxCredits)
        {
            dmxCredits = _dmxCredits;

            // The source is copied under the lock so the checks below work on one value even if a
            // share changes meanwhile.
            ISharedLicensingSource sharingSource;
            lock (_changeLock)
            {
                sharingSource = _currentSharingSource;
            }

            if (sharingSource == null)
            {
                currentLicenseLevel = _sharedLicenseLevel = LicenseLevel.DemoLicense;
                return true;
            }

            // Expiry counts from _shareStartTime, which refreshes do not move, so even a
            // constantly confirmed share ends four hours after it was opened.
            if (HighResolutionCounter.Microseconds > _shareStartTime + MaxShareTime)
            {
                Notify.Info($"The license share with {sharingSource.Name} has expired.");
                ReleaseShareLicense(_currentSharingSource);
            }

            // With polls every 10 s, a source that stops confirming loses the share between 60 and
            // about 70 s after its last confirmation.
            if (HighResolutionCounter.Microseconds > _lastConfirmationTime + ShareGracePeriod)
            {
                Notify.Warn($"The license share with {sharingSource.Name} has been terminated, since the device is no longer available.");
                ReleaseShareLicense(_currentSharingSource);
                currentLicenseLevel = _sharedLicenseLevel = LicenseLevel.DemoLicense;
                return true;
            }

            // While the share is still confirmed, the source is asked to refresh it and the stored
            // shared level is reported.
            sharingSource.RefreshSharedLicense();
            currentLicenseLevel = _sharedLicenseLevel;
            return true;
        }

        public bool UpdateInformation(out LicenseLevel currentLicenseLevel, out int automationCredits, out int dmxCredits, out ulong features)
        {
            // Shares carry no automation credits or features, so in the service's maximum they
            // never raise those values.
            automationCredits = 0;
            features = 0ul;
            return UpdateInformation(out currentLicenseLevel, out dmxCredits);
        }

        public bool ShouldCheckRegularly(out int suggestedInterval)
        {
            // Ten seconds, in the milliseconds the service passes to WaitOne.
            suggestedInterval = 10000;
            return true;
        }

        /// <summary>
        /// If possible, shares the given license with another device.
        /// </summary>
        /// <param name="licensingSource">The device, that is to share its license, or null to revoke a previously given share.</param>
        /// <param name="sharedLicenseLevel">The share's license level.</param>
        /// <param name="dmxCredits">The number of DMX credits in the shared license.</param>
        /// <param name="refreshOnly">If set, only the revocation time is updated, but no share is established.</param>
        /// <returns>True, if the license was/is shared.</returns>
        internal bool ShareLicense(ISharedLicensingSource licensingSource, LicenseLevel sharedLicenseLevel, int dmxCredits, bool refreshOnly)
        {
            lock (_changeLock)
            {
                // A refresh is accepted only from the current source; a new share is accepted only
                // when no other source holds one, and a repeated share from the same source
                // restarts its four-hour window.
                if (refreshOnly)
                {
                    if (licensingSource != _currentSharingSource)
                        return false;
                }
                else
                {
                    if (_currentSharingSource != null && licensingSource != _currentSharingSource)
                        return false;

                    _currentSharingSource = licensingSource;
                }
            }

            if (!refreshOnly)
            {
                _shareStartTime = HighResolutionCounter.Microseconds;
            }
            // Each successful call counts as a confirmation for the one-minute grace check.
            _lastConfirmationTime = HighResolutionCounter.Microseconds;
            _sharedLicenseLevel = sharedLicenseLevel;
            _dmxCredits = dmxCredits;

            return true;
        }

        /// <summary>
        /// Gets the device that currently shares its license.
        /// </summary>
        internal ISharedLicensingSource GetCurrentSharingSource()
        {
            return _currentSharingSource;
        }

        /// <summary>
        /// Releases the current share license
        /// </summary>
        internal void ReleaseShareLicense(ISharedLicensingSource licensingSource)
        {
            // A non-null source that no longer reports sharing is ignored; null clears the state
            // without notifying anyone.
            if (licensingSource != null && !licensingSource.IsCurrentlySharingLicense)
                return;

            lock (_changeLock)
            {
                _sharedLicenseLevel = LicenseLevel.DemoLicense;
                _currentSharingSource = null;
                _dmxCredits = 0;
            }

            if (licensingSource != null)
            {
                // The source is notified after the state has been reset, outside the lock.
                licensingSource.NotifyShareLicenseReleased();
            }
        }
    }
}
