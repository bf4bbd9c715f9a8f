using System;
using Torverex.Contracts.Internal.EventArgs;

namespace Torverex.Base.Protection
{
    /// <summary>
    /// One licence device (a hardware dongle or the shared licence) polled by the
    /// <see cref="ProtectionDeviceManager"/>. Each check returns false when nothing could be read.
    /// </summary>
    internal interface BY
    {
        /// <summary>
        /// Connects to the device. Returns false when the device is not present; the delay (in
        /// milliseconds) tells how often the device wants to be polled, 0 for never.
        /// </summary>
        bool Connect(out int delay);

        bool CheckLicense(out LicenseLevel licenseLevel, out int dmxCredits);

        bool CheckLicense(out LicenseLevel licenseLevel, out int automationCredits, out int dmxCredits, out ulong sympholightDongleFeatures);
    }

    /// <summary>
    /// Consolidated licence state of all licence devices.
    /// </summary>
    internal interface EY
    {
        bool Enabled { get; set; }

        LicenseLevel LicenseLevel { get; }

        int DmxCredits { get; }

        int AutomationCredits { get; }

        SympholightDongleFeatures SympholightDongleFeatures { get; }

        event EventHandler<ValueChangedEventArgs<LicenseLevel>> LicenseLevelChanged;

        event EventHandler<ValueChangedEventArgs<int>> DmxCreditsChanged;

        event EventHandler<ValueChangedEventArgs<SympholightDongleFeatures>> DongleFeaturesChanged;

        /// <summary>
        /// Returns the level of the local devices (the shared licence left out) and their DMX credits.
        /// </summary>
        LicenseLevel CheckLicense(out int dmxCredits);
    }

    /// <summary>
    /// Lends the licence to another instance (one sharer at a time) and takes it back.
    /// </summary>
    internal interface CY
    {
        UY GetKeyStateSharer();

        bool SetKeyStateSharer(UY keyStateSharer, LicenseLevel licenseLevel, int dmxCredits, bool registerAlone);

        void ReleaseKeyStateSharer(UY keyStateSharer);
    }

    /// <summary>
    /// The instance a licence is shared with.
    /// </summary>
    internal interface UY
    {
        /// <summary>
        /// Used for logging which instance holds the licence.
        /// </summary>
        string Name { get; }

        bool IsCurrentlySharingLicense { get; }

        void RefreshSharedLicense();

        void NotifyShareLicenseReleased();
    }
}
