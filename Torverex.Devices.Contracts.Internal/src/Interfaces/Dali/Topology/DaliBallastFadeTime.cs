/*
 * Fade time codes 0x00 to 0x0F as a byte, the type that ILiveDaliBallast's fade-time setter and
 * command take. 0x00 is 0 s, meaning no fade. From 0x01 each code multiplies the time by about √2:
 * 0.7, 1, 1.4, 2, 2.8, 4 and 5.7 s, and so on. The codes match Model.DaliBallastFadeTimeType, so
 * casting between the two enums through the byte keeps the code.
 */
namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology
{
    public enum DaliBallastFadeTime : byte
    {
        [System.ComponentModel.Description("0 s")]
        FadeTime0 = 0x00,

        [System.ComponentModel.Description("0.7 s")]
        FadeTime0P7 = 0x01,

        [System.ComponentModel.Description("1 s")]
        FadeTime1 = 0x02,

        [System.ComponentModel.Description("1.4 s")]
        FadeTime1P4 = 0x03,

        [System.ComponentModel.Description("2 s")]
        FadeTime2 = 0x04,

        [System.ComponentModel.Description("2.8 s")]
        FadeTime2P8 = 0x05,

        [System.ComponentModel.Description("4 s")]
        FadeTime4 = 0x06,

        [System.ComponentModel.Description("5.7 s")]
        FadeTime5P7 = 0x07,

        [System.ComponentModel.Description("8 s")]
        FadeTime8 = 0x08,

        [System.ComponentModel.Description("11.3 s")]
        FadeTime11P3 = 0x09,

        [System.ComponentModel.Description("16 s")]
        FadeTime16 = 0x0A,

        [System.ComponentModel.Description("22.6 s")]
        FadeTime22P6 = 0x0B,

        [System.ComponentModel.Description("32 s")]
        FadeTime32 = 0x0C,

        [System.ComponentModel.Description("45.3 s")]
        FadeTime45P3 = 0x0D,

        [System.ComponentModel.Description("64 s")]
        FadeTime64 = 0x0E,

        [System.ComponentModel.Description("90 s")]
        FadeTime90P5 = 0x0F,
    }
}
