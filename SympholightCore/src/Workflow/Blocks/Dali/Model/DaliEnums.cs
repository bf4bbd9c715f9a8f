/*
 * DALI enums for address type, fade rate and fade time codes, light sensor units, observer targets
 * and target value control. Byte-backed enums keep each value in one byte, and Description
 * attributes hold display text that can be read through reflection.
 */
using System.ComponentModel;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    /// <summary>
    /// No member is 0, so a default-initialized value matches none of the three.
    /// </summary>
    public enum DaliBallastAddressType : byte
    {
        [Description("Single")]
        Single = 0x01,
        [Description("Group")]
        Group = 0x02,
        [Description("Broadcast")]
        Broadcast = 0x03,
    }

    /// <summary>
    /// Codes 1 to 15 map to falling rates, each step dividing the rate by about √2: 358/253 ≈ 1.41
    /// and 253/179 ≈ 1.41.
    /// </summary>
    public enum DaliFadeRate : byte
    {
        [Description("358 steps/s")]
        FadeRate358 = 0x01,
        [Description("253 steps/s")]
        FadeRate253 = 0x02,
        [Description("179 steps/s")]
        FadeRate179 = 0x03,
        [Description("126 steps/s")]
        FadeRate126 = 0x04,
        [Description("89 steps/s")]
        FadeRate89 = 0x05,
        [Description("63 steps/s")]
        FadeRate63 = 0x06,
        [Description("45 steps/s")]
        FadeRate45 = 0x07,
        [Description("32 steps/s")]
        FadeRate32 = 0x08,
        [Description("22 steps/s")]
        FadeRate22 = 0x09,
        [Description("16 steps/s")]
        FadeRate16 = 0x0A,
        [Description("11 steps/s")]
        FadeRate11 = 0x0B,
        [Description("8 steps/s")]
        FadeRate8 = 0x0C,
        [Description("6 steps/s")]
        FadeRate6 = 0x0D,
        [Description("4 steps/s")]
        FadeRate4 = 0x0E,
        [Description("2.8 steps/s")]
        FadeRate2P8 = 0x0F
    }

    /// <summary>
    /// From code 1 onward each step multiplies the time by about √2: 0.7 × 1.41 ≈ 1 s and 1.4 ×
    /// 1.41 ≈ 2 s.
    /// </summary>
    public enum DaliFadeTime : byte
    {
        [Description("0 s")]
        FadeTime0 = 0x00,
        [Description("0.7 s")]
        FadeTime0P7 = 0x01,
        [Description("1 s")]
        FadeTime1 = 0x02,
        [Description("1.4 s")]
        FadeTime1P4 = 0x03,
        [Description("2 s")]
        FadeTime2 = 0x04,
        [Description("2.8 s")]
        FadeTime2P8 = 0x05,
        [Description("4 s")]
        FadeTime4 = 0x06,
        [Description("5.7 s")]
        FadeTime5P7 = 0x07,
        [Description("8 s")]
        FadeTime8 = 0x08,
        [Description("11.3 s")]
        FadeTime11P3 = 0x09,
        [Description("16 s")]
        FadeTime16 = 0x0A,
        [Description("22.6 s")]
        FadeTime22P6 = 0x0B,
        [Description("32 s")]
        FadeTime32 = 0x0C,
        [Description("45.3 s")]
        FadeTime45P3 = 0x0D,
        [Description("64 s")]
        FadeTime64 = 0x0E,
        [Description("90 s")]
        FadeTime90P5 = 0x0F
    }

    public enum DaliLightSensorValueType
    {
        /// <summary>
        /// Only Percent is set explicitly; Absolute and Lux follow as 1 and 2.
        /// </summary>
        Percent = 0x00,
        Absolute,
        Lux,
    }

    public enum DaliObserverBlockTarget
    {
        [Description("All DALI Devices")]
        AllDaliDevices = 0,
        [Description("DALI Device")]
        DaliDevice = 1,
        [Description("DALI Group")]
        DaliGroup = 2
    }

    /// <summary>
    /// Byte-backed, with Direct as 0 and therefore the default.
    /// </summary>
    public enum DaliTargetValueControlMode : byte
    {
        [Description("Direct")]
        Direct = 0,
        [Description("Ramp by Gradient")]
        RampByGradient = 1
    }
}
