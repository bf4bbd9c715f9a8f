using System.ComponentModel;

namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-22: IDENTIFY_MODE values
    /// </summary>
    public enum RdmIdentifyMode : byte
    {
        /// <summary>
        /// The Description text is the display label; the enum name is not.
        /// </summary>
        [Description("Quiet Identify")]
        QuietIdentify = 0x00,

        [Description("Loud Identify")]
        LoudIdentify = 0xFF
    }
}
