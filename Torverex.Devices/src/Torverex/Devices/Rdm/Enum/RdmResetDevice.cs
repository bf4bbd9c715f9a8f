using System.ComponentModel;

namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-24: Reset Device Command Values
    /// </summary>
    public enum RdmResetDevice : byte
    {
        /// <summary>
        /// Only 0x01 and 0xFF are defined; any other byte has no name.
        /// </summary>
        [Description("Warm Reset")]
        WarmReset = 0x01,

        [Description("Cold Reset")]
        ColdReset = 0xFF
    }
}
