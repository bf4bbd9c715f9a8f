using System;
using System.ComponentModel;

namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// Lists all supported hardware platforms.
    /// </summary>
    /// <remarks>
    /// For compatibility reasons, as SympholightHardwareBase is used in persistent data values deprecated platforms
    /// shall persist in the list.
    /// </remarks>
    [Flags]
    public enum SympholightHardwareBase : byte
    {
        /// <summary>
        /// Not determined or unsupported.
        /// </summary>
        Unknown = 0x00,

        /// <summary>
        /// Deprecated SH-4 based controllers; kept for persistent values. Its bit is set by none
        /// of the platforms below.
        /// </summary>
        [Description("SH-4 controller (deprecated)")]
        Sh4 = 0x10,

        /// <summary>
        /// Deprecated IP remote devices; kept for persistent values. Its bit is set by none of the
        /// platforms below.
        /// </summary>
        [Description("IP Remote (deprecated)")]
        IpRemote = 0x20,

        /// <summary>
        /// Flag of hardware that runs as a Lighting Control Engine; set by none of the platforms
        /// below.
        /// </summary>
        [Description("Lighting Control Engine (flag)")]
        LightingControlEngine = 0x04,

        /// <summary>
        /// Flag of hardware that never hands a second launch to the running instance; set by none
        /// of the platforms below.
        /// </summary>
        [Description("Single instance (flag)")]
        SingleInstance = 0x08,

        /// <summary>
        /// Deprecated controller X10301; kept for persistent values.
        /// </summary>
        [Description("X10301 (deprecated)")]
        X10301 = 0x01,

        /// <summary>
        /// Deprecated controller X10302; kept for persistent values.
        /// </summary>
        [Description("X10302 (deprecated)")]
        X10302 = 0x02,

        /// <summary>
        /// Desktop PC
        /// </summary>
        [Description("Desktop PC")]
        Desktop = 0x40,

        /// <summary>
        /// LCE2 production controllers and service tablet.
        /// </summary>
        [Description("e:cue LCE")]
        Lce2 = 0x41,

        /// <summary>
        /// LCE2 test adapter UI.
        /// </summary>
        [Description("Test Adapter UI")]
        TestAdapterUi = 0x42,

        /// <summary>
        /// Fathom UI gateway (v1 UI)
        /// </summary>
        [Description("Fathom v1 UI / Gateway")]
        FathomUi = 0x43,

        /// <summary>
        /// Used for all sorts of server platforms.
        /// </summary>
        /// <remarks>
        /// SYMPL controllers (and future SYMPL fixtures) are generic servers.
        /// </remarks>
        [Description("Generic Server")]
        Server = 0x80,

        /// <summary>
        /// SYMPL Core S controller.
        /// </summary>
        [Description("e:cue SYMPL Core S")]
        SymplCoreS = 0x81,

        /// <summary>
        /// SYMPL Core M controller.
        /// </summary>
        [Description("e:cue SYMPL Core M")]
        SymplCoreM = 0x82,

        /// <summary>
        /// Fathom Luminaire (v1)
        /// </summary>
        [Description("Fathom v1 Luminaire")]
        FathomLuminaire = 0x83,

        // The members below are named by callers only (037 BackupManager, SympholightInstancesModule,
        // CoreLifetimeManager); their values are not known from the code. They are chosen to collide
        // with no other member and to set neither the LightingControlEngine nor the SingleInstance bit.

        /// <summary>
        /// Core 2 controller (value not known from the code).
        /// </summary>
        [Description("Core 2")]
        Core2 = 0xC1,

        /// <summary>
        /// Core 3 controller (value not known from the code).
        /// </summary>
        [Description("Core 3")]
        Core3 = 0xC2,

        /// <summary>
        /// Minipad controller (value not known from the code).
        /// </summary>
        [Description("Minipad")]
        Minipad = 0xC3,

        /// <summary>
        /// Scorpion controller (value not known from the code).
        /// </summary>
        [Description("Scorpion")]
        Scorpion = 0xC0,

        /// <summary>
        /// Default of a hardware base a remote instance did not report (value not known from the code).
        /// </summary>
        Undefined = 0x03,

        /// <summary>
        /// Mask of the hardware bases that report temperatures (value not known from the code).
        /// </summary>
        UglyIsForTemperature = 0x30,

        // X35 and X36 are named by 025 LiveENet2InterfaceSympholight only (the hardware bases that get a
        // remote control client); their values are not known from the code. They collide with no other
        // member; every value without the LightingControlEngine, SingleInstance, Sh4 and IpRemote bits
        // is taken, so they carry the LightingControlEngine bit.

        /// <summary>
        /// X35 controller (value not known from the code).
        /// </summary>
        [Description("X35")]
        X35 = 0xC4,

        /// <summary>
        /// X36 controller (value not known from the code).
        /// </summary>
        [Description("X36")]
        X36 = 0xC5
    }
}
