/*
 * Builds the static catalogue of default colour data for the render engine: the channel types, a
 * per-channel colour definition table, the generic colour profiles, the 8-bit DMX channel mappings
 * and the tables that link mappings to fader function descriptors. Fields are initialized in the
 * order they are written, so each group only refers to fields declared above it, starting from
 * ProPhotoColorProfile's red, green and blue and the encoding taken from Channel8DmxDataRenderer.
 * GetColorDefinition is the one method; it turns a profile into an RgbXColorDefinition by looking
 * up each of the profile's channels in ColorChannelDictionary.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Rendering;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects;

namespace Torverex.OldRenderEngine.Rendering.Data
{
    /// <summary>
    /// Static readonly fields of a static class run their initializers in textual order on first
    /// use, so moving a declaration below a field that reads it would leave that reader seeing
    /// null. readonly fixes only the references: the dictionaries and arrays stay mutable, and a
    /// change made by any caller is seen by every other user of this class.
    /// </summary>
    public static class ColorDefaults
    {
        #region DMX mappings

        /// <summary>
        /// 8 bits per channel.
        /// </summary>
        public static readonly EncodingType DmxChannelEncoding = Channel8DmxDataRenderer.Instance.OutputEncoding;

        #region Channel types

        /// <summary>
        /// Red, green and blue are the same instances as ProPhotoColorProfile's channels, so
        /// GenericRgbProfile and the dictionary keys below match that profile's channels; the
        /// remaining seven channel types are created here with their own names.
        /// </summary>
        public static readonly ChannelType DefaultChannelsRed = ProPhotoColorProfile.ChannelRed;

        public static readonly ChannelType DefaultChannelsGreen = ProPhotoColorProfile.ChannelGreen;

        public static readonly ChannelType DefaultChannelsBlue = ProPhotoColorProfile.ChannelBlue;

        public static readonly ChannelType DefaultChannelsAmber = new ChannelType("Rendering.Default.Channels.Amber");

        public static readonly ChannelType DefaultChannelsWhite = new ChannelType("Rendering.Default.Channels.White");

        public static readonly ChannelType DefaultChannelsWarmWhite = new ChannelType("Rendering.Default.Channels.WarmWhite");

        public static readonly ChannelType DefaultChannelsColdWhite = new ChannelType("Rendering.Default.Channels.ColdWhite");

        public static readonly ChannelType DefaultChannelsCyan = new ChannelType("Rendering.Default.Channels.Cyan");

        public static readonly ChannelType DefaultChannelsMagenta = new ChannelType("Rendering.Default.Channels.Magenta");

        public static readonly ChannelType DefaultChannelsYellow = new ChannelType("Rendering.Default.Channels.Yellow");

        #endregion

        /// <summary>
        /// Gives one RgbXColorChannelDefinition for each of the ten channel types above; red, green
        /// and blue take the shared defaults, the others a definition built here from the channel
        /// and three float values, for example amber with 0.77, 0.41 and 0. GetColorDefinition only
        /// finds channels that have an entry here, so a new channel type needs a line in this table
        /// to appear in colour definitions.
        /// </summary>
        public static readonly Dictionary<ChannelType, RgbXColorChannelDefinition> ColorChannelDictionary = new Dictionary<ChannelType, RgbXColorChannelDefinition>()
        {
            { DefaultChannelsRed, RgbXColorChannelDefinitionDefaults.Red },
            { DefaultChannelsGreen, RgbXColorChannelDefinitionDefaults.Green },
            { DefaultChannelsBlue, RgbXColorChannelDefinitionDefaults.Blue },
            { DefaultChannelsAmber, new RgbXColorChannelDefinition(DefaultChannelsAmber, 0.77f, 0.41f, 0) },
            { DefaultChannelsWhite, new RgbXColorChannelDefinition(DefaultChannelsWhite, 1f, 1f, 1f) },
            { DefaultChannelsWarmWhite, new RgbXColorChannelDefinition(DefaultChannelsWarmWhite, 1f, 1f, 0.9f) },
            { DefaultChannelsColdWhite, new RgbXColorChannelDefinition(DefaultChannelsColdWhite, 0.95f, 0.95f, 1f) },
            { DefaultChannelsCyan, new RgbXColorChannelDefinition(DefaultChannelsCyan, 0.0f, 1.0f, 1.0f) },
            { DefaultChannelsMagenta, new RgbXColorChannelDefinition(DefaultChannelsMagenta, 1.0f, 0.0f, 1.0f) },
            { DefaultChannelsYellow, new RgbXColorChannelDefinition(DefaultChannelsYellow, 1.0f, 1.0f, 0.0f) }
        };

        /// <summary>
        /// Walks profile.OutputChannels in order and keeps the definition of each channel found in
        /// ColorChannelDictionary, silently skipping the rest, so the result can hold fewer entries
        /// than profile.NumChannels. For GenericRgbaProfile it gives four definitions in the order
        /// red, green, blue, amber; a profile whose channels are all unknown gives an empty array,
        /// and a null profile throws NullReferenceException at the property access.
        /// </summary>
        public static RgbXColorDefinition GetColorDefinition(ColorProfile profile)
        {
            List<RgbXColorChannelDefinition> definitions = new List<RgbXColorChannelDefinition>();
            foreach (var ch in profile.OutputChannels)
            {
                RgbXColorChannelDefinition def;
                if (ColorChannelDictionary.TryGetValue(ch, out def))
                    definitions.Add(def);
            }

            return new RgbXColorDefinition(definitions.ToArray());
        }

        #region GenericRgb

        /// <summary>
        /// The generic RGB profile is the ProPhoto profile instance itself, and its fader
        /// descriptor below wraps that same instance.
        /// </summary>
        public static readonly ColorProfile GenericRgbProfile = ProPhotoColorProfile.Profile;

        public static readonly ColorDeviceFunctionDescriptor GenericRgbFaderFunc = new ColorDeviceFunctionDescriptor(ProPhotoColorProfile.Profile);

        #endregion

        #region GenericRgba

        /// <summary>
        /// The generic profiles list their channels in the same order as the matching DMX mappings
        /// further down, though ColorProfile equality ignores order.
        /// </summary>
        public static readonly ColorProfile GenericRgbaProfile = new ColorProfile(
            "Rendering.Default.GenericRgba",
            new[]
            {
                DefaultChannelsRed,
                DefaultChannelsGreen,
                DefaultChannelsBlue,
                DefaultChannelsAmber,
            }
        );

        public static readonly ColorProfile GenericRgbwProfile = new ColorProfile(
            "Rendering.Default.GenericRgbw",
            new[]
            {
                DefaultChannelsRed,
                DefaultChannelsGreen,
                DefaultChannelsBlue,
                DefaultChannelsWhite,
            }
        );

        public static readonly ColorProfile GenericRgbawProfile = new ColorProfile(
            "Rendering.Default.GenericRgbaw",
            new[]
            {
                DefaultChannelsRed,
                DefaultChannelsGreen,
                DefaultChannelsBlue,
                DefaultChannelsAmber,
                DefaultChannelsWhite,
            }
        );

        public static readonly ColorProfile GenericCmyProfile = new ColorProfile(
            "Rendering.Default.GenericCmy",
            new[]
            {
                DefaultChannelsCyan,
                DefaultChannelsMagenta,
                DefaultChannelsYellow
            }
        );

        public static readonly ColorProfile GenericDwProfile = new ColorProfile(
            "Rendering.Default.GenericDw",
            new[]
            {
                DefaultChannelsWarmWhite,
                DefaultChannelsColdWhite,
            }
        );

        /// <summary>
        /// Holds the six generic profiles, with GenericRgbProfile, the ProPhoto instance, first.
        /// </summary>
        public static readonly ColorProfile[] GenericColorProfiles = new[]
        {
            GenericRgbProfile,
            GenericRgbaProfile,
            GenericRgbwProfile,
            GenericRgbawProfile,
            GenericCmyProfile,
            GenericDwProfile,
        };

        /// <summary>
        /// Each fader descriptor wraps one generic profile; RGBW alone gets an
        /// RgbwDeviceFunctionDescriptor instead of a ColorDeviceFunctionDescriptor.
        /// </summary>
        public static readonly ColorDeviceFunctionDescriptor GenericRgbaFaderFunc = new ColorDeviceFunctionDescriptor(GenericRgbaProfile);

        public static readonly RgbwDeviceFunctionDescriptor GenericRgbwFaderFunc = new RgbwDeviceFunctionDescriptor(GenericRgbwProfile);

        public static readonly ColorDeviceFunctionDescriptor GenericRgbawFaderFunc = new ColorDeviceFunctionDescriptor(GenericRgbawProfile);

        public static readonly ColorDeviceFunctionDescriptor GenericCmyFaderFunc = new ColorDeviceFunctionDescriptor(GenericCmyProfile);

        public static readonly ColorDeviceFunctionDescriptor GenericDwFaderFunc = new ColorDeviceFunctionDescriptor(GenericDwProfile);

        #endregion

        #region DMX RGB 24 bit

        /// <summary>
        /// In each mapping the first argument counts up from 0 in the order the channels are
        /// listed, and every channel uses the 8-bit DmxChannelEncoding, so the bit counts in the
        /// region names follow from channel count times 8: three channels give 24 bits, four give
        /// 32, five give 40 and two give 16.
        /// </summary>
        public static readonly DmxChannelMappingDescriptor DefaultDmxrgb24MappingChannelRed = new DmxChannelMappingDescriptor(0, 1, DmxChannelEncoding, DefaultChannelsRed);

        public static readonly DmxChannelMappingDescriptor DefaultDmxrgb24MappingChannelGreen = new DmxChannelMappingDescriptor(1, 1, DmxChannelEncoding, DefaultChannelsGreen);

        public static readonly DmxChannelMappingDescriptor DefaultDmxrgb24MappingChannelBlue = new DmxChannelMappingDescriptor(2, 1, DmxChannelEncoding, DefaultChannelsBlue);

        public static readonly DmxChannelMapping DefaultDmxrgb24ChannelMapping = new DmxChannelMapping(
            "Rendering.Default.Dmxrgb24",
            new[]
            {
                DefaultDmxrgb24MappingChannelRed,
                DefaultDmxrgb24MappingChannelGreen,
                DefaultDmxrgb24MappingChannelBlue
            });

        #endregion

        #region DMX RGBA 32 bit

        /// <summary>
        /// The RGBA, RGBW and RGBAW mappings take the RGB descriptor instances for red, green and
        /// blue rather than new ones, so all four mappings hold the same three descriptor objects.
        /// </summary>
        public static readonly DmxChannelMappingDescriptor DefaultDmxrgba32MappingChannelRed = DefaultDmxrgb24MappingChannelRed;

        public static readonly DmxChannelMappingDescriptor DefaultDmxrgba32MappingChannelGreen = DefaultDmxrgb24MappingChannelGreen;

        public static readonly DmxChannelMappingDescriptor DefaultDmxrgba32MappingChannelBlue = DefaultDmxrgb24MappingChannelBlue;

        /// <summary>
        /// Amber takes the value 3, right after blue; RGBAW reuses this descriptor and moves white
        /// to 4.
        /// </summary>
        public static readonly DmxChannelMappingDescriptor DefaultDmxrgba32MappingChannelAmber = new DmxChannelMappingDescriptor(3, 1, DmxChannelEncoding, DefaultChannelsAmber);

        public static readonly DmxChannelMapping DefaultDmxrgba32ChannelMapping = new DmxChannelMapping(
            "Rendering.Default.Dmxrgba32",
            new[]
            {
                DefaultDmxrgba32MappingChannelRed,
                DefaultDmxrgba32MappingChannelGreen,
                DefaultDmxrgba32MappingChannelBlue,
                DefaultDmxrgba32MappingChannelAmber,
            });

        #endregion

        #region DMX RGBW 32 bit

        public static readonly DmxChannelMappingDescriptor DefaultDmxrgbw32MappingChannelRed = DefaultDmxrgb24MappingChannelRed;

        public static readonly DmxChannelMappingDescriptor DefaultDmxrgbw32MappingChannelGreen = DefaultDmxrgb24MappingChannelGreen;

        public static readonly DmxChannelMappingDescriptor DefaultDmxrgbw32MappingChannelBlue = DefaultDmxrgb24MappingChannelBlue;

        /// <summary>
        /// White also takes 3 here, the place amber has in the RGBA mapping, so this descriptor
        /// cannot be shared with RGBAW, which defines its own white at 4.
        /// </summary>
        public static readonly DmxChannelMappingDescriptor DefaultDmxrgbw32MappingChannelWhite = new DmxChannelMappingDescriptor(3, 1, DmxChannelEncoding, DefaultChannelsWhite);

        public static readonly DmxChannelMapping DefaultDmxrgbw32ChannelMapping = new DmxChannelMapping(
            "Rendering.Default.Dmxrgbw32",
            new[]
            {
                DefaultDmxrgbw32MappingChannelRed,
                DefaultDmxrgbw32MappingChannelGreen,
                DefaultDmxrgbw32MappingChannelBlue,
                DefaultDmxrgbw32MappingChannelWhite
            });

        #endregion

        #region DMX RGBAW 40 bit

        public static readonly DmxChannelMappingDescriptor DefaultDmxrgbawMappingChannelRed = DefaultDmxrgb24MappingChannelRed;

        public static readonly DmxChannelMappingDescriptor DefaultDmxrgbawMappingChannelGreen = DefaultDmxrgb24MappingChannelGreen;

        public static readonly DmxChannelMappingDescriptor DefaultDmxrgbawMappingChannelBlue = DefaultDmxrgb24MappingChannelBlue;

        public static readonly DmxChannelMappingDescriptor DefaultDmxrgbawMappingChannelAmber = DefaultDmxrgba32MappingChannelAmber;

        public static readonly DmxChannelMappingDescriptor DefaultDmxrgbawMappingChannelWhite = new DmxChannelMappingDescriptor(4, 1, DmxChannelEncoding, DefaultChannelsWhite);

        public static readonly DmxChannelMapping DefaultDmxrgbawChannelMapping = new DmxChannelMapping(
            "Rendering.Default.Dmxrgbaw",
            new[]
            {
                DefaultDmxrgbawMappingChannelRed,
                DefaultDmxrgbawMappingChannelGreen,
                DefaultDmxrgbawMappingChannelBlue,
                DefaultDmxrgbawMappingChannelAmber,
                DefaultDmxrgbawMappingChannelWhite
            });

        #endregion

        #region DMX CMY 24 bit

        /// <summary>
        /// The CMY and DW mappings build their own descriptors and start counting from 0 again,
        /// since they share no channels with the RGB family.
        /// </summary>
        public static readonly DmxChannelMappingDescriptor DefaultDmxcmy24MappingChannelCyan = new DmxChannelMappingDescriptor(0, 1, DmxChannelEncoding, DefaultChannelsCyan);

        public static readonly DmxChannelMappingDescriptor DefaultDmxcmy24MappingChannelMagenta = new DmxChannelMappingDescriptor(1, 1, DmxChannelEncoding, DefaultChannelsMagenta);

        public static readonly DmxChannelMappingDescriptor DefaultDmxcmy24MappingChannelYellow = new DmxChannelMappingDescriptor(2, 1, DmxChannelEncoding, DefaultChannelsYellow);

        public static readonly DmxChannelMapping DefaultDmxcmy24ChannelMapping = new DmxChannelMapping(
            "Rendering.Default.Dmxcmy24",
            new[]
            {
                DefaultDmxcmy24MappingChannelCyan,
                DefaultDmxcmy24MappingChannelMagenta,
                DefaultDmxcmy24MappingChannelYellow
            });

        #endregion

        #region DMX DW 16 bit
        public static readonly DmxChannelMappingDescriptor DefaultDmxdw16MappingChannelWarmWhite = new DmxChannelMappingDescriptor(0, 1, DmxChannelEncoding, DefaultChannelsWarmWhite);

        public static readonly DmxChannelMappingDescriptor DefaultDmxdw16MappingChannelColdWhite = new DmxChannelMappingDescriptor(1, 1, DmxChannelEncoding, DefaultChannelsColdWhite);

        public static readonly DmxChannelMapping DefaultDmxdw16ChannelMapping = new DmxChannelMapping(
            "Rendering.Default.Dmxdw16",
            new[]
            {
                DefaultDmxdw16MappingChannelWarmWhite,
                DefaultDmxdw16MappingChannelColdWhite
            });

        #endregion

        /// <summary>
        /// Lists all six mappings in the same order as GenericColorProfiles, so index i of one
        /// matches index i of the other.
        /// </summary>
        public static readonly DmxChannelMapping[] DefaultChannelMappings = new[]
        {
            DefaultDmxrgb24ChannelMapping,
            DefaultDmxrgba32ChannelMapping,
            DefaultDmxrgbw32ChannelMapping,
            DefaultDmxrgbawChannelMapping,
            DefaultDmxcmy24ChannelMapping,
            DefaultDmxdw16ChannelMapping,
        };

        /// <summary>
        /// Maps five of the six default mappings to the fader descriptor with the matching profile;
        /// the RGBW mapping has no key here, so reading it with the indexer throws
        /// KeyNotFoundException while TryGetValue returns false.
        /// </summary>
        public static readonly Dictionary<DmxChannelMapping, ColorDeviceFunctionDescriptor> DefaultFaderFuncPerMapping = new Dictionary<DmxChannelMapping, ColorDeviceFunctionDescriptor>()
        {
            { DefaultDmxrgb24ChannelMapping, GenericRgbFaderFunc },
            { DefaultDmxrgba32ChannelMapping, GenericRgbaFaderFunc },
            { DefaultDmxrgbawChannelMapping, GenericRgbawFaderFunc },
            { DefaultDmxcmy24ChannelMapping, GenericCmyFaderFunc },
            { DefaultDmxdw16ChannelMapping, GenericDwFaderFunc },
        };

        #endregion
    }
}
