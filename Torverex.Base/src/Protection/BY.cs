using Torverex.Contracts.Internal.EventArgs;

namespace Torverex.Base.Protection
{
    /// <summary>
    /// Source of the licence level and credits; each call returns false when nothing could be read.
    /// </summary>
    internal interface ILicenseSource
    {
        bool GetLicense(out Torverex.Base.Protection.LicenseLevel licenseLevel, out int dmxCredits);
        /// <summary>
        /// Same as above, but with more and newer features
        /// </summary>
        bool GetLicense(out Torverex.Base.Protection.LicenseLevel licenseLevel, out int dmxCredits, out int automationCredits, out ulong features);
        bool GetCredits(out int credits);
    }

    /// <summary>
    /// Hands out a licence to other instances and takes it back again.
    /// </summary>
    internal interface ISharedLicenseManager
    {
        /// <summary>
        /// The force flag is passed on to the implementation, which decides how it is used.
        /// </summary>
        bool ShareLicense(ISharedLicenseAccess sharedLicense, Torverex.Base.Protection.LicenseLevel licenseLevel, int credits, bool force);
        ISharedLicenseAccess GetSharedLicense();
        void ReleaseSharedLicense(ISharedLicenseAccess sharedLicense);
        Torverex.Base.Protection.LicenseLevel GetSharedLicenseLevel(out int credits);
    }

    /// <summary>
    /// Holds the two credit counts together, automation and DMX.
    /// </summary>
    internal struct Credits
    {
        public int AutomationCredits;

        public int DmxCredits;
    }

    /// <summary>
    /// Current licence state, with events that fire on each change.
    /// </summary>
    internal interface ILicenseState
    {
        Torverex.Base.Protection.LicenseLevel LicenseLevel { get; }

        int DmxCredits { get; }

        event System.EventHandler<Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<Torverex.Base.Protection.LicenseLevel>> LicenseLevelChanged;

        event System.EventHandler<Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<int>> DmxCreditsChanged;

        event System.EventHandler<Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<Torverex.Base.Protection.SympholightDongleFeatures>> FeaturesChanged;
    }

    /// <summary>
    /// All thinkable types of Licenses available for SMC SH
    /// </summary>
    internal enum LicenseLevel
    {
        NotLicensed = 0x00,
        // Remote control names an instance without a licence a free instance.
        Free = NotLicensed,
        DemoLicense = 0x10,
        // The shared-licence device reports this level while nothing is shared, where the readable
        // stack reports DemoLicense; both must leave the consolidated level unraised.
        StandardLicense = DemoLicense,
        FullLicense = 0x11,
        FullLicenseContentManagementSystem = 0x12,
        // The two stacks name the content management level differently.
        ContentManagementLicense = FullLicenseContentManagementSystem,
        ProfessionalLicense = FullLicenseContentManagementSystem,
        DeveloperLicense = 0x14,
        // The levels the ENet functional interfaces (DALI and analog I/O; DMX input, EBus events,
        // serial, interface activity) require, by the names they use.
        Standard_L25 = FullLicense,
        LightLevel4 = FullLicense,
        SymplConsole4 = FullLicense,
        License8 = FullLicense,
        LicenseDemo = DemoLicense,
        LicenseALP50 = FullLicense,
        // Level at which licence servers on the network are listed; no licence source here
        // reports it.
        Dms = 0x15,
        // OEM level, which the device type registration asks for before it offers OEM-only
        // controller types; no licence source here reports it.
        OEM = 0x16
    }

    /// <summary>
    /// Kinds of message exchanged while sharing a licence, stored as one byte.
    /// </summary>
    internal enum LicenseMessageType : byte
    {
        None = 0,
        Query = 1,
        Share = 2,
        Release = 3,
        Refresh = 4,
        Update = 5,
        Acknowledge = 6,
        Error = 7,
    }

    /// <summary>
    /// Access method to distributed data store of the software protections
    /// </summary>
    internal interface ISharedLicenseAccess
    {
        /// <summary>
        /// Used for debugging on which software instance a license is being used
        /// </summary>
        string Name { get; }

        /// <summary>
        /// True while this instance has a licence shared out.
        /// </summary>
        bool IsCurrentlySharingLicense { get; }

        void RefreshSharedLicense();
        void NotifyShareLicenseReleased();
    }

    /// <summary>
    /// Extends the IHaspAccess interface by types necessary to get features and credits
    /// </summary>
    public interface IHaspExtendedAccess
    {
        /// <summary>
        /// Get the unique ID of a dongle 
        /// </summary>
        /// <returns>Id or null if dongle was not found or protected</returns>
        System.Nullable<uint> GetDongleId();

        /// <summary>
        /// Returns all infos about a dongle that can be fetched readonly. Early HASP4 based dongle will return all false and 0
        /// </summary>
        /// <returns>True if infos were retrieved succesfully, false if an error occurred</returns>
        bool GetCurrentInformation(out bool isProgrammerEnterpriseDongle, out bool isDeveloperDongle,
            out int lasAutomationCredits, out int lasDmxCredits, out int sympholightAutomationCredits,
            out int sympholightDmxCredits, out ulong sympholightFeatures);

        /// <summary>
        /// Generates a dongle order string for requesting an update from resellers.
        /// </summary>
        /// <param name="currentAutomationCredits">Dongle's current automation credits limit</param>
        /// <param name="currentDmxCredits">Dongle's current lighting credits limit</param>
        /// <param name="currentFeatures">Dongle's current features</param>
        /// <param name="orderedAutomationCredits">New numbers for automation credits</param>
        /// <param name="orderedDmxCredits">New numbers for lighting credits</param>
        /// <param name="orderedFeatures">New sympholight features</param>
        /// <returns>A string that can be copied to the notepad/word or sent by mail</returns>
        string GenerateCreditsFeaturesOrderString(uint haspId, ushort currentAutomationCredits, ushort currentDmxCredits,
            ulong currentFeatures, ushort orderedAutomationCredits, ushort orderedDmxCredits, ulong orderedFeatures);

        /// <summary>
        /// Support function for above, keeps the features unchanged
        /// </summary>
        string GenerateCreditsOrderString(uint haspId, ushort currentAutomationCredits, ushort currentDmxCredits,
            ushort orderedAutomationCredits, ushort orderedDmxCredits);

        /// <summary>
        /// Set credits via file.
        /// </summary>
        /// <param name="fileStream">The upgrade file stream</param>
        /// <param name="errorMessage">Set error message to a reason for failure (not directly in native language, but always in English!)</param>
        /// <returns>True if file could be read and data is in a valid format</returns>
        bool SetCreditsFromUpgradeFile(System.IO.Stream fileStream, out string errorMessage);

        /// <summary>
        /// Tries to update credits in the dongle. Please check the result, as not every update may be possible
        /// </summary>
        /// <param name="lasAutomationCredits">Null if lights are not part of the current license (e.g. AV Server)</param>
        /// <param name="lasDmxCredits">Null if automation lights are not part of the current license (e.g. Vision Server)</param>
        /// <returns>True if credits were set in the dongle. False if some parameters were out of range or dongle was no found (or unprotected/no write access)</returns>
        bool SetCredits(System.Nullable<int> lasAutomationCredits, System.Nullable<int> lasDmxCredits,
            System.Nullable<int> sympholightAutomationCredits, System.Nullable<int> sympholightDmxCredits,
            System.Nullable<ulong> sympholightFeatures);
    }
}
