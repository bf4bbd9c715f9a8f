/*
 * E1.20 product detail values, which refine a product category with what a device is built from or
 * how it works. As in RdmProductCategory they are in natural byte order and grouped by high byte,
 * by the names of their members: 0x00 light sources, 0x01 beam accessories, 0x02 projection media,
 * 0x03 atmospheric effects, 0x04 dimming and switching methods, 0x05 scenic motion, 0x06 to 0x08
 * data and signal handling, 0x09 changeover and test, 0x0A power protection and supply. Unlike the
 * categories, no group has its own 0xFF Other entry.
 */
using System.ComponentModel;

namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-8: Product Detail Parameter Values
    /// </summary>
    public enum RdmProductCategoryDetail : ushort
    {
        /// <summary>
        /// Zero, so an unset field reads as NotDeclared; it shares high byte 0x00 with the light
        /// sources that follow.
        /// </summary>
        [Description("Not Declared")]
        NotDeclared = 0x0000,

        /// <summary>
        /// Light sources start at 0x0001 since 0x0000 is already NotDeclared.
        /// </summary>
        [Description("Arc")]
        Arc = 0x0001,

        [Description("Metal Halide")]
        MetalHalide = 0x0002,

        [Description("Incandescent")]
        Incandescent = 0x0003,

        [Description("LED")]
        Led = 0x0004,

        [Description("Fluorescent")]
        Fluorescent = 0x0005,

        [Description("Cold Cathode")]
        ColdCathode = 0x0006,

        [Description("Electroluminescent")]
        Electroluminescent = 0x0007,

        [Description("Laser")]
        Laser = 0x0008,

        [Description("Flashtube")]
        FlashTube = 0x0009,

        /// <summary>
        /// Unlike the light sources, this group gives low byte 0x00 to a real entry: ColorScroller
        /// is 0x0100.
        /// </summary>
        [Description("Color Scroller")]
        ColorScroller = 0x0100,

        [Description("Color Wheel")]
        ColorWheel = 0x0101,

        [Description("Colorchange")]
        ColorChange = 0x0102,

        [Description("Iris Douser")]
        IrisDouser = 0x0103,

        [Description("Dimming Shutter")]
        DimmingShutter = 0x0104,

        [Description("Profile Shutter")]
        ProfileShutter = 0x0105,

        [Description("Barndoor Shutter")]
        BarndoorShutter = 0x0106,

        [Description("Effects Disc")]
        EffectsDisc = 0x0107,

        [Description("Gobo Rotator")]
        GoboRotator = 0x0108,

        /// <summary>
        /// Projection media run 0x0200 to 0x0204.
        /// </summary>
        [Description("Video")]
        Video = 0x0200,

        [Description("Slide")]
        Slide = 0x0201,

        [Description("Film")]
        Film = 0x0202,

        [Description("Oil Wheel")]
        OilWheel = 0x0203,

        [Description("LCD Gate")]
        LcdGate = 0x0204,

        /// <summary>
        /// Atmospheric entries run without gaps from 0x0300 to 0x030D.
        /// </summary>
        [Description("Fogger Glycol")]
        FoggerGlycol = 0x0300,

        [Description("Fogger Mineral Oil")]
        FoggerMineralOil = 0x0301,

        [Description("Fogger Water")]
        FoggerWater = 0x0302,

        [Description("CO2")]
        Co2 = 0x0303,

        [Description("LN2")]
        Ln2 = 0x0304,

        [Description("Bubble")]
        Bubble = 0x0305,

        [Description("Flame Propane")]
        FlamePropane = 0x0306,

        [Description("Flame Other")]
        FlameOther = 0x0307,

        [Description("Olefactory Stimulator")]
        OlefactoryStimulator = 0x0308,

        /// <summary>
        /// Written as 0x309, which is the same value as 0x0309; leading zeros do not change a hex
        /// literal.
        /// </summary>
        [Description("Snow")]
        Snow = 0x309,

        /// <summary>
        /// 0x0030a equals 0x030A and continues the atmospheric run after Snow.
        /// </summary>
        [Description("Water Jet")]
        WaterJet = 0x0030a,

        [Description("Wind")]
        Wind = 0x030b,

        [Description("Confetti")]
        Confetti = 0x030c,

        [Description("Hazard")]
        Hazard = 0x030d,

        /// <summary>
        /// Dimming and switching methods fill 0x0400 to 0x040F, sixteen entries, the longest run
        /// here.
        /// </summary>
        [Description("Phase Control")]
        PhaseControl = 0x0400,

        [Description("Reverse Phase Control")]
        ReversePhaseControl = 0x0401,

        [Description("Sine")]
        Sine = 0x0402,

        [Description("PWM")]
        Pwm = 0x0403,

        [Description("DC")]
        Dc = 0x0404,

        [Description("HF Ballast")]
        HfBallast = 0x0405,

        [Description("HFHV Neon Ballast")]
        HfHvNeonBallast = 0x0406,

        [Description("HFHV EL")]
        HfHvEl = 0x0407,

        [Description("MHR Ballast")]
        MhrBallast = 0x0408,

        [Description("Bitangle Modulation")]
        BitangleModulation = 0x0409,

        [Description("Frequency Modulation")]
        FrequencyModulation = 0x040a,

        [Description("High Frequency 12V")]
        HighFrequency12V = 0x040b,

        [Description("Relay Mechanical")]
        RelayMechanical = 0x040c,

        [Description("Relay Electronic")]
        RelayElectronic = 0x040d,

        [Description("Switch Electronic")]
        SwitchElectronic = 0x040e,

        [Description("Contactor")]
        Contactor = 0x040f,

        /// <summary>
        /// Scenic motion entries run 0x0500 to 0x0506.
        /// </summary>
        [Description("Mirror Ball Rotator")]
        MirrorBallRotator = 0x0500,

        [Description("Other Rotator")]
        OtherRotator = 0x0501,

        [Description("Kabuki Drop")]
        KabukiDrop = 0x0502,

        [Description("Curtain")]
        Curtain = 0x0503,

        [Description("Lineset")]
        Lineset = 0x0504,

        [Description("Motor Control")]
        MotorControl = 0x0505,

        [Description("Damper Control")]
        DamperControl = 0x0506,

        [Description("Splitter")]
        Splitter = 0x0600,

        [Description("Ethernet Node")]
        EthernetNode = 0x0601,

        [Description("Merge")]
        Merge = 0x0602,

        [Description("Data Patch")]
        DataPatch = 0x0603,

        [Description("Wireless Link")]
        WirelessLink = 0x0604,

        /// <summary>
        /// This run starts at 0x0701; no member uses 0x0700.
        /// </summary>
        [Description("Protocol Convertor")]
        ProtocolConvertor = 0x0701,

        [Description("Analog Demultiplex")]
        AnalogDemultiplex = 0x0702,

        [Description("Analog Multiplex")]
        AnalogMultiplex = 0x0703,

        [Description("Switch Panel")]
        SwitchPanel = 0x0704,

        [Description("Router")]
        Router = 0x0800,

        [Description("Fader")]
        Fader = 0x0801,

        [Description("Mixer")]
        Mixer = 0x0802,

        [Description("Changeover Manual")]
        ChangeoverManual = 0x0900,

        [Description("Changeover Auto")]
        ChangeoverAuto = 0x0901,

        /// <summary>
        /// Test shares high byte 0x09 with the changeover entries, as 0x0902.
        /// </summary>
        [Description("Test")]
        Test = 0x0902,

        /// <summary>
        /// Power protection and supply entries run 0x0A00 to 0x0A02.
        /// </summary>
        [Description("GFI/RCD")]
        GfiRcd = 0x0A00,

        [Description("Battery")]
        Battery = 0x0A01,

        [Description("Controllable Breaker")]
        ControllableBreaker = 0x0A02,

        /// <summary>
        /// The only member whose high byte lies outside 0x00 to 0x0A.
        /// </summary>
        [Description("Other")]
        Other = 0x7fff
    }
}
