using System.ComponentModel;

namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-25: LAMP_STATE values
    /// </summary>
    public enum RdmLampState : byte
    {
        /// <summary>
        /// Error sits at 0x7f, apart from the contiguous 0x00 to 0x04 states, so range checks must
        /// not assume contiguity.
        /// </summary>
        Off = 0x00,
        On = 0x01,
        Strike = 0x02,
        Standby = 0x03,

        /// <summary>
        /// Signifies a fixture with no lamp emitter
        /// </summary>
        [Description("Not Present")]
        NotPresent = 0x04,
        Error = 0x7f
    }
}
