/*
 * Fade rate codes 0x01 to 0x0F, stored as a byte and each labelled with its steps per second.
 * There is no member for 0x00. Each code lowers the rate by about a factor of √2: 358, 253, 179,
 * 126 and so on, down to 2.8 steps/s. Topology.DaliBallastFadeRate has the same codes and labels,
 * so casting through the byte keeps the rate. The Topology enum is the one ILiveDaliBallast takes.
 */
namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model
{
    public enum DaliBallastFadeRateType : byte
    {
        [System.ComponentModel.Description("358 Steps/s")]
        Steps358 = 0x01,

        [System.ComponentModel.Description("253 Steps/s")]
        Steps253 = 0x02,

        [System.ComponentModel.Description("179 Steps/s")]
        Steps179 = 0x03,

        [System.ComponentModel.Description("126 Steps/s")]
        Steps126 = 0x04,

        [System.ComponentModel.Description("89 Steps/s")]
        Steps89 = 0x05,

        [System.ComponentModel.Description("63 Steps/s")]
        Steps63 = 0x06,

        [System.ComponentModel.Description("45 Steps/s")]
        Steps45 = 0x07,

        [System.ComponentModel.Description("32 Steps/s")]
        Steps32 = 0x08,

        [System.ComponentModel.Description("22 Steps/s")]
        Steps22 = 0x09,

        [System.ComponentModel.Description("16 Steps/s")]
        Steps16 = 0x0A,

        [System.ComponentModel.Description("11 Steps/s")]
        Steps11 = 0x0B,

        [System.ComponentModel.Description("8 Steps/s")]
        Steps8 = 0x0C,

        [System.ComponentModel.Description("6 Steps/s")]
        Steps6 = 0x0D,

        [System.ComponentModel.Description("4 Steps/s")]
        Steps4 = 0x0E,

        [System.ComponentModel.Description("2.8 Steps/s")]
        Steps2P8 = 0x0F,
    }
}
