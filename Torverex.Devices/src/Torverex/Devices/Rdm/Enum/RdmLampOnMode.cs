using System.ComponentModel;

namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-26: LAMP_ON_MODE values
    /// </summary>
    public enum RdmLampOnMode : byte
    {
        /// <summary>
        /// Gaps are not allowed: the wire bytes 0x00 to 0x03 map directly onto these members.
        /// </summary>
        Off = 0x00,
        Dmx = 0x01,
        On = 0x02,

        /// <summary>
        /// Requires product specific calibration procedure
        /// </summary>
        [Description("After Calibration")]
        AfterCalibration = 0x03
    }
}
