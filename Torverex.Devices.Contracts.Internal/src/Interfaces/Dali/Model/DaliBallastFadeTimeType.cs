/*
 * Fade time codes 0x00 to 0x0F, stored as a byte, where 0x00 means no fade. From 0x01 onward each
 * code multiplies the time by about √2: 0.7, 1, 1.4, 2, 2.8 and 4 s, up to 90.5 s at 0x0F.
 * Topology.DaliBallastFadeTime uses the same codes, so a cast between the two keeps the code.
 * ILiveDaliBallast takes the Topology enum.
 */
namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model
{
    public enum DaliBallastFadeTimeType : byte
    {
        [System.ComponentModel.Description("0 s (No Fade)")]
        Fade0 = 0x00,

        [System.ComponentModel.Description("0.7 s")]
        Fade0P7 = 0x01,

        [System.ComponentModel.Description("1 s")]
        Fade1 = 0x02,

        [System.ComponentModel.Description("1.4 s")]
        Fade1P4 = 0x03,

        [System.ComponentModel.Description("2 s")]
        Fade2 = 0x04,

        [System.ComponentModel.Description("2.8 s")]
        Fade2P8 = 0x05,

        [System.ComponentModel.Description("4 s")]
        Fade4 = 0x06,

        [System.ComponentModel.Description("5.7s")]
        Fade5P7 = 0x07,

        [System.ComponentModel.Description("8 s")]
        Fade8 = 0x08,

        [System.ComponentModel.Description("11.3 s")]
        Fade11P3 = 0x09,

        [System.ComponentModel.Description("16 s")]
        Fade16 = 0x0A,

        [System.ComponentModel.Description("22.6 s")]
        Fade22P6 = 0x0B,

        [System.ComponentModel.Description("32 s")]
        Fade32 = 0x0C,

        [System.ComponentModel.Description("45.3 s")]
        Fade45P3 = 0x0D,

        [System.ComponentModel.Description("64 s")]
        Fade64 = 0x0E,

        [System.ComponentModel.Description("90.5 s")]
        Fade90P5 = 0x0F,
    }
}
