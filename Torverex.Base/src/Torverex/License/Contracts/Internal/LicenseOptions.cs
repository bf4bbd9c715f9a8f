namespace Torverex.License.Contracts.Internal
{
    /// <summary>
    /// A feature that a licensed API needs. The licence manager grants features per licence tier:
    /// the base features (<see cref="None"/>, <see cref="Device"/>, <see cref="Alarm"/>,
    /// <see cref="History"/>, <see cref="Recording"/>, <see cref="Enduro"/>) with the lowest tier,
    /// <see cref="Alarmhandling"/> with the middle tier and <see cref="ManagementApi"/> with the
    /// highest.
    /// </summary>
    /// <remarks>
    /// The features are single bits, so a combined requirement (<c>Trial | Full</c>) is none of
    /// the granted features and is never granted. The other names that the web and script APIs
    /// mark their classes with join the feature of the tier they call for: a name that asks for a
    /// valid, full, professional or content licence joins the middle tier (the content management
    /// licence level), the others the base features.
    /// </remarks>
    public enum LicenseOptions
    {
        /// <summary>
        /// No feature beyond the interface itself.
        /// </summary>
        None = 0,
        Device = 0x01,
        Alarm = 0x02,
        History = 0x04,
        Recording = 0x08,
        Enduro = 0x10,
        Alarmhandling = 0x20,
        ManagementApi = 0x40,

        #region No feature beyond the interface

        NoLicense = None,
        Free = None,
        Minimal = None,
        Basic = None,
        Base = None,
        BuildIn = None,
        Included = None,
        Disabled = None,

        #endregion

        #region Base features

        Api = Device,
        RestApi = Device,
        Standard = Device,
        Client = Device,
        Application = Device,
        Runtime = Device,
        Controller = Device,
        Dmx = Device,
        DmxOut = Device,
        Lighting = Device,
        Rdm = Device,
        RdmApi = Device,
        NetFramework = Device,
        SingleInstance = Device,
        Disposable = Device,
        CheckMembers = Device,
        RequireIsDesignTime = Device,
        RequireIsScripting = Device,
        ScriptingStarter = Device,
        ScriptExtension = Device,
        ScriptReadValues = Device,
        ScriptWriteValues = Device,
        ValueBlockApi = Device,
        DaliModifyScriptNoException = Device,
        Trial = Device,
        WRM_015 = Device,
        LogEntry = History,
        LoggingLogAcquisition_LogAuthentication = History,
        Sequencing = Recording,
        ScreenReplicationApi = Recording,
        SourceGroup = Recording,
        MutexGroup = Recording,
        MutexGroups = Recording,
        UseMutexGroups = Recording,

        #endregion

        #region Middle tier

        Advanced = Alarmhandling,
        Professional = Alarmhandling,
        ScriptingProfessional = Alarmhandling,
        ScriptingProOnly = Alarmhandling,
        Full = Alarmhandling,
        FullFeatured = Alarmhandling,
        Required = Alarmhandling,
        RequireValidLicense = Alarmhandling,
        LicensedRuntime = Alarmhandling,
        LicensedRdm = Alarmhandling,
        LicensedContent = Alarmhandling,
        Content = Alarmhandling,
        ContentManagement = Alarmhandling,
        HasContent = Alarmhandling,
        UseMediaLibrary = Alarmhandling,
        ScriptingRelease = Alarmhandling,

        #endregion
    }
}
