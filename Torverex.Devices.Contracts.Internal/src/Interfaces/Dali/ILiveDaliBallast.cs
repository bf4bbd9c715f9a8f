/*
 * Describes the live view of a DALI ballast. Two parallel method families take the same kinds of
 * values: the Set... methods and the SendDali...Command methods. Levels are passed as doubles,
 * which the send methods' parameter names give in percent. Colour temperatures are in Kelvin. The
 * fade settings use the Topology enums, and group membership is a 16-bit flag set.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;
using System;


namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali
{
    /// <summary>
    /// Each DALI group is one bit, with group n at bit n, so 16 groups fill the low 16 bits of the
    /// uint. For example, Group0 | Group3 is 0b1001, which is 9. None (0) means the ballast is in
    /// no group.
    /// </summary>
    [Flags]
    public enum DaliBallastMemberOfGroups : uint
    {
        [System.ComponentModel.Description("None")]
        None = 0,

        [System.ComponentModel.Description("Group 0")]
        Group0 = 0b_1,

        [System.ComponentModel.Description("Group 1")]
        Group1 = 0b_1 << 1,

        [System.ComponentModel.Description("Group 2")]
        Group2 = 0b_1 << 2,

        [System.ComponentModel.Description("Group 3")]
        Group3 = 0b_1 << 3,

        [System.ComponentModel.Description("Group 4")]
        Group4 = 0b_1 << 4,

        [System.ComponentModel.Description("Group 5")]
        Group5 = 0b_1 << 5,

        [System.ComponentModel.Description("Group 6")]
        Group6 = 0b_1 << 6,

        [System.ComponentModel.Description("Group 7")]
        Group7 = 0b_1 << 7,

        [System.ComponentModel.Description("Group 8")]
        Group8 = 0b_1 << 8,

        [System.ComponentModel.Description("Group 9")]
        Group9 = 0b_1 << 9,

        [System.ComponentModel.Description("Group 10")]
        Group10 = 0b_1 << 10,

        [System.ComponentModel.Description("Group 11")]
        Group11 = 0b_1 << 11,

        [System.ComponentModel.Description("Group 12")]
        Group12 = 0b_1 << 12,

        [System.ComponentModel.Description("Group 13")]
        Group13 = 0b_1 << 13,

        [System.ComponentModel.Description("Group 14")]
        Group14 = 0b_1 << 14,

        [System.ComponentModel.Description("Group 15")]
        Group15 = 0b_1 << 15,
    }

    /// <summary>
    /// The DT6 and DT8 capability flags each come as a settable bool property and also as a
    /// separate Set method taking the same value.
    /// </summary>
    public interface ILiveDaliBallast : ILiveDaliDevice
    {
        // NOT SERIALIZED
        DaliBallastDimmingCurveType DimmingCurve { get; set; }

        // NOT SERIALIZED
        bool IsDt6DimmingCurveSupport { get; set; }

        // NOT SERIALIZED
        bool IsDt8ColorTemperatureSupport { get; set; }

        // NOT SERIALIZED
        bool IsDt8ColorRgbSupport { get; set; }


        // NOT SERIALIZED
        void SetDt6DimmingCurveSupport(bool value);
        // NOT SERIALIZED
        void SetDt8ColorTemperatureSupport(bool value);
        // NOT SERIALIZED
        void SetDt8ColorRgbSupport(bool value);



        /// <summary>
        /// Takes the whole set of group bits in one value rather than one group at a time.
        /// </summary>
        void SetIsMemberOfGroups(DaliBallastMemberOfGroups value);

        /// <summary>
        /// Fade time and fade rate take the Topology enums here, not the Model ...Type enums, even
        /// though both use the same 4-bit codes.
        /// </summary>
        void SetBallastFadeTime(DaliBallastFadeTime value);
        void SetBallastFadeRate(DaliBallastFadeRate value);
        /// <summary>
        /// Levels are doubles, and the send counterparts name them in percent.
        /// </summary>
        void SetBallastTargetLevel(double value);
        void SetBallastMinLevel(double value);
        void SetBallastMaxLevel(double value);
        void SetBallastPowerOnLevel(double value);
        void SetBallastSystemFailureLevel(double value);
        void SetBallastDimmingCurve(DaliBallastDimmingCurveType value);
        /// <summary>
        /// The colour temperature setters take int Kelvin, while the matching send methods below
        /// take double Kelvin.
        /// </summary>
        void SetBallastTargetColorTemperatureKelvin(int value);
        void SetBallastMinColorTemperatureKelvin(int value);
        void SetBallastMaxColorTemperatureKelvin(int value);



        /// <summary>
        /// Sends the full membership set in one call, with the same flag encoding as
        /// SetIsMemberOfGroups.
        /// </summary>
        void SendDaliSetBallastIsMemberOfGroupCommand(DaliBallastMemberOfGroups memberOfGroups);

        void SendDaliSetBallastFadeTimeCommand(DaliBallastFadeTime fadeTime);
        void SendDaliSetBallastFadeRateCommand(DaliBallastFadeRate fadeRate);
        void SendDaliSetBallastTargetLevelCommand(double levelInPercent);
        void SendDaliSetBallastMinLevelCommand(double levelInPercent);
        void SendDaliSetBallastMaxLevelCommand(double levelInPercent);
        void SendDaliSetBallastPowerOnLevelCommand(double levelInPercent);
        void SendDaliSetBallastSystemFailureLevelCommand(double levelInPercent);
        void SendDaliSetBallastDimmingCurveCommand(DaliBallastDimmingCurveType dimmingCurveType);
        // NOT SERIALIZED
        void SendDaliSetBallastTargetColorTemperature(double valueInKelvin);
        // NOT SERIALIZED
        void SendDaliSetBallastMinColorTemperature(double valueInKelvin);
        // NOT SERIALIZED
        void SendDaliSetBallastMaxColorTemperature(double valueInKelvin);


        // NOT SERIALIZED
        void SetLevel(byte level);
        // NOT SERIALIZED
        void ToggleBallastOnOff();

    }
}
