using System.ComponentModel;

namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-14: Device Status Reporting Message Levels
    /// </summary>
    public enum RdmStatusMessageType : byte
    {
        /// <summary>
        /// None is 0x00 and is distinct from GetLastMessage at 0x01.
        /// </summary>
        None = 0x00,

        [Description("Get Last Message")]
        GetLastMessage = 0x01,
        Advisory = 0x02,
        Warning = 0x03,
        Error = 0x04,

        /// <summary>
        /// The Cleared values are the base level plus 0x10, e.g. Warning 0x03 becomes
        /// WarningCleared 0x13.
        /// </summary>
        [Description("Advisory Cleared")]
        AdvisoryCleared = 0x12,

        [Description("Warning Cleared")]
        WarningCleared = 0x13,

        [Description("Error Cleared")]
        ErrorCleared = 0x14
    }
}
