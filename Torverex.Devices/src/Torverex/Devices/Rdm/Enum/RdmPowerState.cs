using System.ComponentModel;

namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-18: Device Power Off Mode Levels
    /// </summary>
    public enum RdmPowerState : byte
    {
        /// <summary>
        /// Normal is 0xFF, not the next value after Standby, so values cannot be treated as a
        /// contiguous range.
        /// </summary>
        [Description("Full Off")]
        FullOff = 0x00,

        [Description("Shutdown")]
        ShutDown = 0x01,
        Standby = 0x02,
        Normal = 0xFF
    }
}
