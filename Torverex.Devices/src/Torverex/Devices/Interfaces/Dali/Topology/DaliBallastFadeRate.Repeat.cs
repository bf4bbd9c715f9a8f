/*
 * Lists DALI fade rates as byte codes, each with a readable step rate.
 */
using System.ComponentModel;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;

namespace Torverex.Devices.Interfaces.Dali.Topology
{
    /// <summary>
    /// Codes start at 0x01 and each following member adds one, so FadeRate253 is 2 and FadeRate2P8
    /// is 15. The value 0, which is the default, has no name, and higher codes describe slower
    /// rates.
    /// </summary>
    public enum DaliBallastFadeRate : byte
    {
        [Description("358 steps/s")]
        FadeRate358 = 0x01,

        [Description("253 steps/s")]
        FadeRate253,

        [Description("179 steps/s")]
        FadeRate179,

        [Description("126 steps/s")]
        FadeRate126,

        [Description("89 steps/s")]
        FadeRate89,

        [Description("63 steps/s")]
        FadeRate63,

        [Description("45 steps/s")]
        FadeRate45,

        [Description("32 steps/s")]
        FadeRate32,

        [Description("22 steps/s")]
        FadeRate22,

        [Description("16 steps/s")]
        FadeRate16,

        [Description("11 steps/s")]
        FadeRate11,

        [Description("8 steps/s")]
        FadeRate8,

        [Description("6 steps/s")]
        FadeRate6,

        [Description("4 steps/s")]
        FadeRate4,

        [Description("2.8 steps/s")]
        FadeRate2P8
    }
}
