using System.ComponentModel;

namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-20: Default preset merge mode
    /// </summary>
    public enum RdmPresetMergeMode : byte
    {
        /// <summary>
        /// Other is 0xFF, so 0x04 to 0xFE are undefined here and cast to unnamed values.
        /// </summary>
        Default = 0x00,

        [Description("HTP")]
        Htp = 0x01,

        [Description("LTP")]
        Ltp = 0x02,

        [Description("DMX Only")]
        DmxOnly = 0x03,
        Other = 0xFF
    }
}
