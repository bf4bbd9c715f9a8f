/*
 * E1.20 slot label ids stored with their two bytes swapped, like RdmParameterId: the low byte here
 * is the wire's high byte and names the kind of slot, and the high byte is the index within that
 * kind. For example E1.20's tilt id 0x0102 appears as Tilt 0x0201, kind 0x01 shared with Pan,
 * index 0x02. By member names the low bytes group intensity 0x00, movement 0x01, color 0x02, gobo
 * and effect wheels 0x03, beam 0x04 and fixture control 0x05.
 */
using System.ComponentModel;

namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-17: Slot Type n Values
    /// </summary>
    public enum RdmSlotLabelId : ushort
    {
        [Description("Intensity")]
        Intensity = 0x0100,

        [Description("")]
        IntensityMaster = 0x0200,

        /// <summary>
        /// Pan and Tilt carry no Description attribute, unlike most members.
        /// </summary>
        Pan = 0x0101,

        Tilt = 0x0201,

        [Description("Color Wheel")]
        ColorWheel = 0x0102,

        [Description("Subtractive Color Mixer - Cyan/Blue")]
        ColorSubCyan = 0x0202,

        [Description("Subtractive Color Mixer - Yellow/Amber")]
        ColorSubYellow = 0x0302,

        [Description("Subtractive Color Mixer - Magenta")]
        ColorSubMagenta = 0x0402,

        [Description("Additive Color Mixer - Red")]
        ColorAddRed = 0x0502,

        [Description("Additive Color Mixer - Green")]
        ColorAddGreen = 0x0602,

        [Description("Additive Color Mixer - Blue")]
        ColorAddBlue = 0x0702,

        [Description("Color Temperature Correction")]
        ColorCorrection = 0x0802,

        [Description("Color Scroll")]
        ColorScroll = 0x0902,

        /// <summary>
        /// Index 0x10 follows ColorScroll's 0x09; no color member uses indexes 0x0A to 0x0F.
        /// </summary>
        [Description("Color Semaphore")]
        ColorSemaphore = 0x1002,

        [Description("Static gobo wheel")]
        StaticGoboWheel = 0x0103,

        [Description("Rotating gobo wheel")]
        RotoGoboWheel = 0x0203,

        [Description("Prism wheel")]
        PrismWheel = 0x0303,

        [Description("Effects wheel")]
        EffectsWheel = 0x0403,

        [Description("Beam size iris")]
        BeamSizeIris = 0x0104,

        [Description("Edge/Lens focus")]
        Edge = 0x0204,

        [Description("Frost/Diffusion")]
        Frost = 0x0304,

        [Description("Strobe/Shutter")]
        Strobe = 0x0404,

        [Description("Zoom lens")]
        Zoom = 0x0504,

        [Description("Framing shutter")]
        FramingShutter = 0x0604,

        [Description("Framing shutter rotation")]
        ShutterRotate = 0x0704,

        [Description("Douser")]
        Douser = 0x0804,

        [Description("Barn Door")]
        BarnDoor = 0x0904,

        [Description("Lamp control functions")]
        LampControl = 0x0105,

        [Description("Fixture control channel")]
        FixtureControl = 0x0205,

        [Description("Fixture Speed")]
        FixtureSpeed = 0x0305,

        [Description("Macro")]
        Macro = 0x0405,

        /// <summary>
        /// 0xFFFF reads the same in either byte order, so the swap does not affect this marker.
        /// </summary>
        Undefined = 0xFFFF
    }
}
