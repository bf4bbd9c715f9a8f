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
        FathomLuminaire = 0x83
    }
}
