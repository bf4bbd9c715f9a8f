/*
 * E1.20 product categories as 16-bit values in natural byte order, unlike the byte-swapped
 * RdmParameterId: the high byte names the group and the low byte the subtype, with 0x00 for the
 * plain group and 0xFF for each group's Other entry. The group of any member is value & 0xFF00;
 * for example MonitorEnvironmental 0x0A03 & 0xFF00 gives 0x0A00, Monitor. Each member carries a
 * Description attribute with display text. A ushort read from a device that matches no member can
 * still be cast to this enum, but it then has no member name or Description.
 */
using System.ComponentModel;

namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-7: Product Category Values
    /// </summary>
    public enum RdmProductCategory : ushort
    {
        /// <summary>
        /// Zero, so an unset RdmProductCategory field reads as NotDeclared.
        /// </summary>
        [Description("Not Declared")]
        NotDeclared = 0x0000,

        /// <summary>
        /// Group head with low byte 0x00; the members up to FixtureOther share high byte 0x01.
        /// </summary>
        [Description("Fixture")]
        Fixture = 0x0100,

        [Description("Fixture Fixed")]
        FixtureFixed = 0x0101,

        [Description("Fixture Moving Yoke")]
        FixtureMovingYoke = 0x0102,

        [Description("Fixture Moving Mirror")]
        FixtureMovingMirror = 0x0103,

        /// <summary>
        /// Closes the fixture group at low byte 0xFF instead of continuing the subtype count.
        /// </summary>
        [Description("Fixture Other")]
        FixtureOther = 0x01FF,

        /// <summary>
        /// Accessories form their own group 0x02 even where names echo fixtures, as with
        /// FixtureAccessoryYoke 0x0202 against FixtureMovingYoke 0x0102.
        /// </summary>
        [Description("Fixture Accessory")]
        FixtureAccessory = 0x0200,

        [Description("Fixture Accessory Color")]
        FixtureAccessoryColor = 0x0201,

        [Description("Fixture Accessory Yoke")]
        FixtureAccessoryYoke = 0x0202,

        [Description("Fixture Accessory Mirror")]
        FixtureAccessoryMirror = 0x0203,

        [Description("Fixture Accessory Effect")]
        FixtureAccessoryEffect = 0x0204,

        [Description("Fixture Accessory Beam")]
        FixtureAccessoryBeam = 0x0205,

        [Description("Fixture Accessory Other")]
        FixtureAccessoryOther = 0x02FF,

        [Description("Projector")]
        Projector = 0x0300,

        [Description("Projector Fixed")]
        ProjectorFixed = 0x0301,

        [Description("Projector Moving Yoke")]
        ProjectorMovingYoke = 0x0302,

        [Description("Projector Moving Mirror")]
        ProjectorMovingMirror = 0x0303,

        [Description("Projector Other")]
        ProjectorOther = 0x03FF,

        [Description("Atmospheric")]
        Atmospheric = 0x0400,

        [Description("Atmospheric Effect")]
        AtmosphericEffect = 0x0401,

        [Description("Atmospheric Pyro")]
        AtmosphericPyro = 0x0402,

        [Description("Atmospheric Other")]
        AtmosphericOther = 0x04FF,

        /// <summary>
        /// The dimmer group has the most subtypes here, 0x0501 through 0x0509 plus DimmerOther.
        /// </summary>
        [Description("Dimmer")]
        Dimmer = 0x0500,

        [Description("Dimmer AC Incandescent")]
        DimmerAcIncandescent = 0x0501,

        [Description("Dimmer AC Fluorescent")]
        DimmerAcFluorescent = 0x0502,

        [Description("Dimmer AC Cold Cathode")]
        DimmerAcColdCathode = 0x0503,

        [Description("Dimmer AC Non-Dim")]
        DimmerAcNonDim = 0x0504,

        [Description("Dimmer AC ELV")]
        DimmerAcElv = 0x0505,

        /// <summary>
        /// An AC catch-all that sits inside the dimmer group as the ordinary subtype 0x06;
        /// DimmerOther at 0x05FF covers the whole group.
        /// </summary>
        [Description("Dimmer AC Other")]
        DimmerAcOther = 0x0506,

        [Description("Dimmer DC Level")]
        DimmerDcLevel = 0x0507,

        [Description("Dimmer DC PWM")]
        DimmerDcPwm = 0x0508,

        [Description("Dimmer CS LED")]
        DimmerCsLed = 0x0509,

        [Description("Dimmer Other")]
        DimmerOther = 0x05ff,

        [Description("Power")]
        Power = 0x0600,

        [Description("Power Control")]
        PowerControl = 0x0601,

        [Description("Power Source")]
        PowerSource = 0x0602,

        [Description("Power Other")]
        PowerOther = 0x06ff,

        [Description("Scenic")]
        Scenic = 0x0700,

        [Description("Scenic Drive")]
        ScenicDrive = 0x0701,

        [Description("Scenic Other")]
        ScenicOther = 0x07ff,

        [Description("Data")]
        Data = 0x0800,

        [Description("Data Distribution")]
        DataDistribution = 0x0801,

        [Description("Data Conversion")]
        DataConversion = 0x0802,

        [Description("Data Other")]
        DataOther = 0x08ff,

        [Description("AV")]
        Av = 0x0900,

        [Description("AV Audio")]
        AvAudio = 0x0901,

        [Description("AV Video")]
        AvVideo = 0x0902,

        [Description("AV Other")]
        AvOther = 0x09ff,

        [Description("Monitor")]
        Monitor = 0x0a00,

        [Description("Monitor AC Line Power")]
        MonitorAcLinePower = 0x0a01,

        [Description("Monitor DC Power")]
        MonitorDcPower = 0x0a02,

        [Description("Monitor Environmental")]
        MonitorEnvironmental = 0x0a03,

        [Description("Monitor Other")]
        MonitorOther = 0x0aff,

        /// <summary>
        /// Groups jump from Monitor 0x0A to Control 0x70; no member uses the high bytes in between.
        /// </summary>
        [Description("Control")]
        Control = 0x7000,

        [Description("Control Controller")]
        ControlController = 0x7001,

        [Description("Control Backup Device")]
        ControlBackupDevice = 0x7002,

        [Description("Control Other")]
        ControlOther = 0x70ff,

        /// <summary>
        /// Test group 0x71; TestEquipmentOther closes it at 0x71FF.
        /// </summary>
        [Description("Test")]
        Test = 0x7100,

        [Description("Test Equipment")]
        TestEquipment = 0x7101,

        [Description("Test Equipment Other")]
        TestEquipmentOther = 0x71ff,

        /// <summary>
        /// Overall catch-all 0x7FFF; masking it with 0xFF00 gives 0x7F00, which is no member, so it
        /// has no group head.
        /// </summary>
        [Description("Other")]
        Other = 0x7fff
    }
}
