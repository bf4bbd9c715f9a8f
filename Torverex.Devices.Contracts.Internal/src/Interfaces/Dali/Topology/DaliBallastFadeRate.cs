/*
 * Fade rate codes 0x01 to 0x0F as a byte, the type that ILiveDaliBallast's fade-rate setter and
 * command take. There is no 0x00 member. Each code lowers the rate by about a factor of √2, from
 * 358 steps/s at 0x01 to 2.8 steps/s at 0x0F. The codes and labels match
 * Model.DaliBallastFadeRateType, so a value can be cast between the two enums through its byte
 * without changing the rate.
 */
namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology
{
    public enum DaliBallastFadeRate : byte
    {
        [System.ComponentModel.Description("358 steps/s")]
        FadeRate358 = 0x01,

        [System.ComponentModel.Description("253 steps/s")]
        FadeRate253 = 0x02,

        [System.ComponentModel.Description("179 steps/s")]
        FadeRate179 = 0x03,

        [System.ComponentModel.Description("126 steps/s")]
        FadeRate126 = 0x04,

        [System.ComponentModel.Description("89 steps/s")]
        FadeRate89 = 0x05,

        [System.ComponentModel.Description("63 steps/s")]
        FadeRate63 = 0x06,

        [System.ComponentModel.Description("45 steps/s")]
        FadeRate45 = 0x07,

        [System.ComponentModel.Description("32 steps/s")]
        FadeRate32 = 0x08,

        [System.ComponentModel.Description("22 steps/s")]
        FadeRate22 = 0x09,

        [System.ComponentModel.Description("16 steps/s")]
        FadeRate16 = 0x0A,

        [System.ComponentModel.Description("11 steps/s")]
        FadeRate11 = 0x0B,

        [System.ComponentModel.Description("8 steps/s")]
        FadeRate8 = 0x0C,

        [System.ComponentModel.Description("6 steps/s")]
        FadeRate6 = 0x0D,

        [System.ComponentModel.Description("4 steps/s")]
        FadeRate4 = 0x0E,

        [System.ComponentModel.Description("2.8 steps/s")]
        FadeRate2P8 = 0x0F,
    }
}
