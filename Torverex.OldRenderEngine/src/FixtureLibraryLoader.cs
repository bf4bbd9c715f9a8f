/*
 * Builds the array of device types offered by the device management browser from a fixture library
 * XML file, with two built-in color types placed ahead of the parsed ones. LoadFixtureLibrary
 * picks the file and walks its Fixtures and Tiles sections with a forward-only XmlReader. It hands
 * each Fixture or Tile element to a parser that returns a configured type or null. Fixture parsing
 * records each fixture's mapping, function descriptor, device type and footprint under its short
 * name in a static dictionary, and tile parsing looks up its base fixture there, so a tile
 * resolves only against fixtures read before it. The dictionary is recreated at the start of each
 * load and cleared at its end, and the result is sorted before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Rendering;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Rendering.Data;
using log4net;
using ILog = log4net.ILog;
using IPathHelper = Torverex.Contracts.Internal.IPathHelper;

namespace Torverex.OldRenderEngine
{
    /// <summary>
    /// reads XLQ XML files and converts their contents to objects that are ready to be used by the device management browser.
    /// </summary>
    static class FixtureLibraryLoader
    {
        /// <summary>
        /// Result of parsing one fixture, stored under its short name so tiles naming it as their
        /// base fixture can reuse the same mapping, function descriptor, device type and footprint;
        /// ModificationDate decides which of two entries sharing a short name is kept.
        /// </summary>
        private struct FixtureInfo
        {
            public DmxChannelMapping AddressMapping;
            public DeviceFunctionChannelDescriptor DeviceChannels;
            public DeviceFunctionType DeviceType;
            public uint Footprint;
            public DateTime ModificationDate;
        }

        private static ILog _log;

        /// <summary>
        /// The logger is created on first use and cached in _log.
        /// </summary>
        private static ILog Log
        {
            get { return _log ?? (_log = LogManager.GetLogger("Log", "Fixture Library")); }
        }

        /// <summary>
        /// Returns the built-in types plus every type parsed from the chosen library file, sorted.
        /// Errors while opening or reading the file are logged, not thrown, and the types collected
        /// up to that point are still sorted and returned. The exception is when the imported
        /// library was in use: the call then retries with loadNotMerged set, so the other library
        /// is read instead and the partial list is dropped.
        /// </summary>
        public static ISystemDeviceType[] LoadFixtureLibrary(IPathHelper pathHelper, bool loadNotMerged = false)
        {
            List<ISystemDeviceType> types = new List<ISystemDeviceType>(CreateFakeDotXlqs());

            // Recreated for each load so short names from an earlier load cannot satisfy tile
            // lookups; the recursive retry also starts over with an empty one.
            _fixtureInfos = new Dictionary<string, FixtureInfo>();
            // Stays true only while the imported library is the chosen file; it decides whether a
            // failure leads to a retry.
            var loadMerged = true;
            try
            {
                string fullName = pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.Included, "ImportedFixtureLibrary.xml");
                // The imported library in local data is skipped when it is missing or when the
                // caller asks for the non-imported library. The retry sets loadNotMerged, so
                // loadMerged is false on that pass and a second failure cannot recurse again.
                if (!File.Exists(fullName) | loadNotMerged)
                {
                    loadMerged = false;
                    // fixture library does not exist in user directory, try custom directory
                    fullName = pathHelper.GetPath(RootPathKind.CommonData, VersionedPath.Included, "FixtureLibrary.xml");
                }
                // Fallback order is the local imported file, then the common data copy, then a
                // file beside the executing assembly, or in the current directory when the
                // assembly directory is null. The last path is not checked; a missing file makes
                // XmlReader.Create throw, which the catch below logs.
                if (!File.Exists(fullName))
                {
                    loadMerged = false;
                    // fixture library does not exist, yet. Try default location next to the assembly instead
                    fullName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? Environment.CurrentDirectory, "FixtureLibrary.xml");
                }

                XmlReader reader = XmlReader.Create(fullName);
                // Only a Document element whose TypeVersion attribute reads as the integer 2 is
                // parsed, and any other version leaves just the built-in types. A non-integer
                // TypeVersion throws from ReadContentAsInt and lands in the catch.
                if (reader.ReadToFollowing("Document") && reader.MoveToAttribute("TypeVersion") && (reader.ReadContentAsInt() == 2))
                {
                    // Return from the attribute to the element so ReadToDescendant searches its
                    // children.
                    reader.MoveToElement();
                    if (reader.ReadToDescendant("Library"))
                    {
                        // Every node after Library is visited in document order; only elements
                        // named Tiles or Fixtures start any work.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "Tiles":
                                        // Manufacturer elements are visited as siblings. For an
                                        // empty one, continue inside the do-while still evaluates
                                        // the ReadToNextSibling condition, so the loop moves on to
                                        // the next Manufacturer. A Manufacturer without a Name
                                        // attribute has its children ignored.
                                        if (reader.ReadToDescendant("Manufacturer")) do
                                        {
                                            if (reader.IsEmptyElement)
                                            {
                                                continue;
                                            }
                                            if (reader.MoveToAttribute("Name"))
                                            {
                                                string manufacturer = reader.Value;
                                                reader.MoveToElement();

                                                // Each Tile is parsed while the reader sits on it;
                                                // null results (unknown base fixture, too many
                                                // channels, bad attributes) are not added.
                                                if (reader.ReadToDescendant("Tile")) do
                                                {
                                                    ISystemDeviceType tileType = CreateTileFromXml(reader, manufacturer);
                                                    if (tileType != null)
                                                    {
                                                        types.Add(tileType);
                                                    }
                                                } while (reader.ReadToNextSibling("Tile"));
                                            }
                                        } while (reader.ReadToNextSibling("Manufacturer"));
                                        break;

                                    case "Fixtures":
                                        // Same walk as for tiles. A fixture is registered in
                                        // _fixtureInfos only when it is reached here, so a tile
                                        // whose BaseFixture appears later in the file finds
                                        // nothing.
                                        if (reader.ReadToDescendant("Manufacturer")) do
                                        {
                                            if (reader.IsEmptyElement)
                                            {
                                                continue;
                                            }
                                            if (reader.MoveToAttribute("Name"))
                                            {
                                                string manufacturer = reader.Value;
                                                reader.MoveToElement();

                                                if (reader.ReadToDescendant("Fixture")) do
                                                {
                                                    // Null comes back for fixtures with no usable
                                                    // channels, mixed channel kinds, unresolvable
                                                    // intensity layouts, undated duplicates or malformed
                                                    // attributes.
                                                    ISystemDeviceType fixtureType = CreateFixtureFromXml(reader, manufacturer);
                                                    if (fixtureType != null)
                                                    {
                                                        types.Add(fixtureType);
                                                    }
                                                } while (reader.ReadToNextSibling("Fixture"));
                                            }
                                        } while (reader.ReadToNextSibling("Manufacturer"));
                                        break;
                                }
                            }
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception e)
            {
                // The failure is logged either way; a retry happens only when the imported library
                // was the file that failed.
                Log.Error("Unable to load the fixture library: " + e.Message, e);
                if (loadMerged)
                {
                    return LoadFixtureLibrary(pathHelper, true);
                }
            }
            // The per-short-name data is needed only to resolve tiles during this load, so it is
            // emptied once parsing ends.
            _fixtureInfos.Clear();

            // Sort order puts every Selraren type first, then orders the remaining manufacturers
            // with a logical string comparison, then orders by display name inside a manufacturer.
            // A bare "Selraren" is treated as "Selraren Technologies" so both spellings group
            // together.
            types.Sort((t1, t2) =>
            {
                string manufacturerName1 = t1.ManufacturerDisplayName;
                string manufacturerName2 = t2.ManufacturerDisplayName;
                // Only an exact match of the short spelling is rewritten, and only for this
                // comparison; the display names on the types are not changed.
                if(manufacturerName1 == "Selraren") manufacturerName1 = "Selraren Technologies";
                if(manufacturerName2 == "Selraren") manufacturerName2 = "Selraren Technologies";

                    bool t1Selraren = manufacturerName1 == "Selraren Technologies";
                    bool t2Selraren = manufacturerName2 == "Selraren Technologies";
                    int mnResult;
                    // Two types in the preferred group compare equal here and go on to the display
                    // name comparison; one in the group sorts before one outside it.
                    if (t1Selraren && t2Selraren)
                        mnResult = 0;
                    else if (t1Selraren)
                        mnResult = -1;
                    else if (t2Selraren)
                        mnResult = 1;
                    else
                        mnResult = StringLogicalComparer.Compare(manufacturerName1, manufacturerName2);

                    // Example: two types from the same non-preferred manufacturer compare by
                    // display name, while types from different manufacturers never reach the name
                    // comparison.
                    return mnResult != 0 ? mnResult : StringLogicalComparer.Compare(t1.DisplayName, t2.DisplayName);
            });
            return types.ToArray();
        }

        /// <summary>
        /// Builds the two types that LoadFixtureLibrary puts at the start of its list before any
        /// file is read, through the same factory and configurator as parsed types.
        /// </summary>
        private static IEnumerable<ISystemDeviceType> CreateFakeDotXlqs()
        {
            var types = new List<ISystemDeviceType>();

            // Two built-in Selraren types with fixed 80x80x5 dimensions. They are always added
            // first and are never read from the library file.
            var dotXlqRgb = _factory.Create("Selraren Technologies", null, "Dot XLQ RGB/RGBaW", null, "Dot XLQ-RGB", false, null);
            // By the argument order of the tile call further down, the value before the mapping is
            // the footprint and the last numbers are the head offset 0 and the allocation size. So
            // this type takes 3 channels and the next one 4, each as a single 1x1 cell.
            DmxSystemDeviceTypeConfigurator.Configure(dotXlqRgb, DmxRgbFaderFunctionDescriptor.Type, 1, 1, 80, 80, 5, false, false, false, false, 3, ColorDefaults.DefaultDmxrgb24ChannelMapping,
                ColorDefaults.GenericRgbFaderFunc, 0, 3, null, false);
            types.Add(dotXlqRgb);

            var dotXlqRgbw = _factory.Create("Selraren Technologies", null, "Dot XLQ RGBW", null, "Dot XLQ-RGBW", false, null);
            DmxSystemDeviceTypeConfigurator.Configure(dotXlqRgbw, DmxRgbwFaderFunctionDescriptor.Type, 1, 1, 80, 80, 5, false, false, false, false, 4, ColorDefaults.DefaultDmxrgbw32ChannelMapping,
                ColorDefaults.GenericRgbwFaderFunc, 0, 4, null, false);
            types.Add(dotXlqRgbw);
            return types;
        }

        /// <summary>
        /// Parses with the invariant culture so the decimal separator is always a dot whatever the
        /// machine locale. Any parse failure is rewrapped as XmlException so callers need catch
        /// only that type. The finally moves the reader back to the element even when parsing
        /// throws, so later attribute reads and sibling navigation still start from the element.
        /// </summary>
        private static double ReadAttributeAsDouble(this XmlReader reader, string name)
        {
            if (reader.MoveToAttribute(name))
            {
                try
                {
                    return double.Parse(reader.Value, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    throw new XmlException("Attribute " + name + " does not contain a double value", e);
                }
                finally
                {
                    reader.MoveToElement();
                }
            }
            throw new XmlException("Attribute " + name + " not found");
        }

        /// <summary>
        /// Required integer attribute: a missing attribute or an unparseable value, including an
        /// empty string, throws XmlException. Values from the padded Fixture fragment in
        /// CreateTileFromXml carry a leading space, which int.Parse with default styles accepts.
        /// </summary>
        private static int ReadAttributeAsInt(this XmlReader reader, string name)
        {
            if (reader.MoveToAttribute(name))
            {
                try
                {
                    return int.Parse(reader.Value, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    throw new XmlException("Attribute " + name + " does not contain a int value", e);
                }
                finally
                {
                    reader.MoveToElement();
                }
            }
            throw new XmlException("Attribute " + name + " not found");
        }

        /// <summary>
        /// Null only when the attribute is absent; a present but unparseable value still throws.
        /// Callers turn the result into a flag with 'is int i &amp;&amp; i != 0', so absent and 0
        /// both mean false.
        /// </summary>
        private static int? ReadAttributeAsInt(this XmlReader reader, string name, bool optional)
        {
            if (reader.MoveToAttribute(name))
            {
                try
                {
                    return int.Parse(reader.Value, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    throw new XmlException("Attribute " + name + " does not contain a int value", e);
                }
                finally
                {
                    reader.MoveToElement();
                }
            }
            if (optional)
            {
                return null;
            }
            throw new XmlException("Attribute " + name + " not found");
        }

        /// <summary>
        /// Unsigned variant: a negative number fails to parse and becomes an XmlException.
        /// </summary>
        private static uint ReadAttributeAsUInt(this XmlReader reader, string name)
        {
            if (reader.MoveToAttribute(name))
            {
                try
                {
                    return uint.Parse(reader.Value, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    throw new XmlException("Attribute " + name + " does not contain a int value", e);
                }
                finally
                {
                    reader.MoveToElement();
                }
            }
            throw new XmlException("Attribute " + name + " not found");
        }

        /// <summary>
        /// Returns the raw value without trimming; the finally restores the element position after
        /// the value is read.
        /// </summary>
        private static string ReadAttribute(this XmlReader reader, string name)
        {
            if (reader.MoveToAttribute(name))
            {
                try
                {
                    return reader.Value;
                }
                finally
                {
                    reader.MoveToElement();
                }
            }
            throw new XmlException("Attribute " + name + " not found");
        }

        /// <summary>
        /// Null marks an absent optional attribute, while an attribute that is present but empty
        /// returns an empty string.
        /// </summary>
        private static string ReadAttribute(this XmlReader reader, string name, bool optional)
        {
            if (reader.MoveToAttribute(name))
            {
                try
                {
                    return reader.Value;
                }
                finally
                {
                    reader.MoveToElement();
                }
            }
            if (optional)
            {
                return null;
            }
            throw new XmlException("Attribute " + name + " not found");
        }

        /// <summary>
        /// Creates every type, built-in and parsed alike.
        /// </summary>
        private static readonly ISystemDeviceTypeFactory _factory = new SystemDeviceTypeFactory();
        /// <summary>
        /// Shared between fixture and tile parsing during one load and keyed by the fixture's
        /// NameShort, which is what a tile's BaseFixture attribute is looked up against.
        /// </summary>
        private static Dictionary<string, FixtureInfo> _fixtureInfos;

        /// <summary>
        /// Reads one Fixture element: dimensions, names and AllocateDmxChannels come from
        /// attributes, channel definitions from child elements. All channels must be of one kind,
        /// color or intensity. That kind selects a shared default mapping or builds a generic one,
        /// and the outcome is recorded in _fixtureInfos before the type is created. XmlException
        /// from missing or malformed attributes is logged and yields null; other exceptions reach
        /// LoadFixtureLibrary's handler and end the file read there.
        /// </summary>
        private static ISystemDeviceType CreateFixtureFromXml(XmlReader reader, string manufacturer)
        {
            try
            {
                double dimWidth = ReadAttributeAsDouble(reader, "DimWidth");
                double dimHeight = ReadAttributeAsDouble(reader, "DimHeight");
                double dimDepth = ReadAttributeAsDouble(reader, "DimDepth");

                string fixtureName = ReadAttribute(reader, "Name");
                string fixtureNameShort = ReadAttribute(reader, "NameShort");
                string modifiedDate = ReadAttribute(reader, "_ModifiedDate", true);
                bool isCustom = ReadAttributeAsInt(reader, "Custom", true) is int i && i != 0;

                bool isLegacy = ReadAttributeAsInt(reader, "SlLegacy", true) is int i2 && i2 != 0;
                string slManufacturerName = ReadAttribute(reader, "SlManufacturerName", true);
                string slFixtureName = ReadAttribute(reader, "SlFixtureName", true);

                DeviceFunctionType deviceType = null;

                uint allocateChannels = ReadAttributeAsUInt(reader, "AllocateDmxChannels");
                // Starts at the maximum so the first accepted offset always becomes the minimum;
                // with no accepted channel the fixture is dropped before this value is used.
                uint dmxChannelUsageStart = uint.MaxValue;
                uint dmxChannelUsageEnd = 0;
                DmxChannelMapping addressMapping = null;
                DeviceFunctionChannelDescriptor deviceChannels = null;

                // A zero or negative depth becomes 1, so a flat fixture still gets a positive
                // depth.
                if (dimDepth <= 0)
                {
                    dimDepth = 1;
                }

                List<DmxChannelMappingDescriptor> channels = new List<DmxChannelMappingDescriptor>();

                // The fixture's subtree is loaded into a DOM so its channel children can be
                // iterated without moving the outer reader by hand.
                XmlReader subReader = reader.ReadSubtree();
                XmlDocument doc = new XmlDocument();
                doc.Load(subReader);
                XmlElement root = doc.DocumentElement;
                if (root == null)
                {
                    return null;
                }
                // Child elements other than ChannelColor and ChannelIntensity are ignored.
                foreach (XmlElement channelElement in root.ChildNodes.OfType<XmlElement>())
                {
                    switch (channelElement.Name)
                    {
                        case "ChannelColor":
                        {
                            // A color channel after an intensity channel drops the whole fixture
                            // rather than mixing kinds; the intensity case below does the same in
                            // reverse.
                            if (deviceType != null && deviceType != DmxRgbFaderFunctionDescriptor.Type)
                            {
                                return null;
                            }
                            deviceType = DmxRgbFaderFunctionDescriptor.Type;

                            string typeName = channelElement.GetAttribute("Name");
                            string byte0 = channelElement.GetAttribute("DmxByte0");
                            string byte1 = channelElement.GetAttribute("DmxByte1");
                            string highlight = channelElement.GetAttribute("Highlight");
                            string crossfade = channelElement.GetAttribute("Crossfade");

                            // XLQ currently only supports 8 bit resolution
                            if ("0" != byte1)
                            {
                                // A missing DmxByte1 reads as an empty string, which also differs
                                // from "0", so such a channel is skipped too.
                                continue;
                            }

                            // A color channel whose name matches no known type is skipped, unlike
                            // intensity channels, which fall back to a generic type.
                            ChannelType channelType = ResolveChannelType(typeName);
                            int startChannel;
                            if (channelType == null || !int.TryParse(byte0, out startChannel) || startChannel <= 0)
                            {
                                // unsupported channel type or either invalid or higher resolution not yet supported
                                continue;
                            }
                            // internally the fixture library always starts channels at 1
                            startChannel--;
                            // The stored offset is DmxByte0 minus one: DmxByte0 "3" gives offset
                            // 2. Each channel occupies one slot with the color encoding.
                            channels.Add(new DmxChannelMappingDescriptor(startChannel, 1, ColorDefaults.DmxChannelEncoding, channelType));
                            // Tracks the lowest offset seen. For DmxByte0 values 1, 2 and 3 the
                            // start is 0, and that value is later passed to the configurator.
                            dmxChannelUsageStart = Math.Min((uint)startChannel, dmxChannelUsageStart);
                            dmxChannelUsageEnd = Math.Max((uint)startChannel, dmxChannelUsageEnd);
                            break;
                        }
                        case "ChannelIntensity":
                        {
                            if (deviceType != null && deviceType != DmxIntensityFaderFunctionDescriptor.Type)
                            {
                                return null;
                            }
                            deviceType = DmxIntensityFaderFunctionDescriptor.Type;

                            string typeName = channelElement.GetAttribute("Name");
                            string byte0 = channelElement.GetAttribute("DmxByte0");
                            string byte1 = channelElement.GetAttribute("DmxByte1");
                            string highlight = channelElement.GetAttribute("Highlight");
                            string crossfade = channelElement.GetAttribute("Crossfade");

                            // XLQ currently only supports 8 bit resolution
                            if ("0" != byte1)
                            {
                                continue;
                            }

                            // Only this exact spelling is renamed, so it resolves to the cold
                            // white type.
                            if ("Cool White" == typeName)
                            {
                                typeName = "Cold White";
                            }

                            // Unknown names still produce a channel, typed as the generic
                            // intensity channel.
                            ChannelType channelType = ResolveChannelType(typeName) ?? IntensityDefaults.IntensityChannel;

                            // An invalid or non-positive DmxByte0 skips only this channel; the
                            // break below still ends the case normally.
                            if (int.TryParse(byte0, out int startChannel) && startChannel > 0)
                            {
                                // internally the fixture library always starts channels at 1
                                startChannel--;
                                channels.Add(new DmxChannelMappingDescriptor(startChannel, 1, IntensityDefaults.DmxChannelEncoding, channelType));
                                dmxChannelUsageStart = Math.Min((uint)startChannel, dmxChannelUsageStart);
                                dmxChannelUsageEnd = Math.Max((uint)startChannel, dmxChannelUsageEnd);
                            }

                            break;
                        }
                    }
                }
                // No accepted channel means no type is created, and nothing is added to
                // _fixtureInfos.
                if (channels.Count == 0)
                {
                    // don't print an error message if the fixture is marked as legacy (the fixture will be ignored no matter what)
                    if (!isLegacy)
                    {
                        Log.Debug($"Ignoring Fixture '{fixtureName}' from '{manufacturer}' because it does not have any supported channels.");
                    }

                    // this isn't valid colors - do not include it
                    return null;
                }
                // Intensity fixtures are reshaped before a mapping is chosen, so the
                // default-mapping lookups compare against normalized descriptors.
                if (deviceType == DmxIntensityFaderFunctionDescriptor.Type)
                {
                    // dumb intensity device contains both intensity channels; detect it as a color device
                    if (channels.Any(mapping => mapping.ChannelType == ColorDefaults.DefaultChannelsColdWhite) &&
                        channels.Any(mapping => mapping.ChannelType == ColorDefaults.DefaultChannelsWarmWhite))
                    {
                        // A fixture with both cold and warm white intensity channels becomes a
                        // color device. Its channels keep their types but switch to the color
                        // encoding, and the next if then handles it like any color fixture.
                        deviceType = DmxRgbFaderFunctionDescriptor.Type;
                        channels = new List<DmxChannelMappingDescriptor>(channels.Select(mapping =>
                            new DmxChannelMappingDescriptor(mapping.Offset, mapping.Length, ColorDefaults.DmxChannelEncoding, mapping.ChannelType)));
                        // fall through
                    }
                    else
                    {
                        // Otherwise every channel is retyped as the generic intensity channel with
                        // the intensity encoding, so only the remaining descriptor fields can tell
                        // channels apart.
                        channels = new List<DmxChannelMappingDescriptor>(channels.Select(mapping =>
                            new DmxChannelMappingDescriptor(mapping.Offset, mapping.Length, IntensityDefaults.DmxChannelEncoding, IntensityDefaults.IntensityChannel)));
                    }
                }
                if (deviceType == DmxRgbFaderFunctionDescriptor.Type)
                {
                    // Exactly four channels covering red, green, blue and white select the RGBW
                    // function type, with a mapping built from the channels as given.
                    if (IsRgbwMapping(channels))
                    {
                        // W type device contains white channel
                        deviceType = DmxRgbwFaderFunctionDescriptor.Type;
                        // Builds a short tag from the first letter of each channel type's name, in
                        // channel order. Four channels give a mapping name starting "32 Bit",
                        // since each channel counts 8 bits.
                        string channelType = channels.Select(mapping => mapping.ChannelType).Aggregate(string.Empty,
                            (current, type) => current + type.Name.Substring(0, 1));
                        addressMapping = new DmxChannelMapping(string.Format("{0} Bit {1} DMX Channel Mapping", channels.Count * 8, channelType), channels);
                        deviceChannels = new RgbwDeviceFunctionDescriptor(new ColorProfile("Generic " + channelType, channels.Select(mapping => mapping.ChannelType)));

                    }
                    else
                    {
                        // Other color layouts first try a default mapping with exactly the same
                        // descriptors and reuse the function descriptor registered for it. Only
                        // when none matches are a generic mapping and color profile built.
                        addressMapping = FindSuitableColorMapping(channels);
                        if (addressMapping != null)
                        {
                            deviceChannels = ColorDefaults.DefaultFaderFuncPerMapping[addressMapping];
                        }
                        else
                        {
                            string channelType = channels.Select(mapping => mapping.ChannelType).Aggregate(string.Empty,
                                (current, type) => current + type.Name.Substring(0, 1));
                            addressMapping = new DmxChannelMapping(string.Format("{0} Bit {1} DMX Channel Mapping", channels.Count*8, channelType), channels);
                            deviceChannels = new ColorDeviceFunctionDescriptor(new ColorProfile("Generic " + channelType, channels.Select(mapping => mapping.ChannelType)));
                        }
                    }
                }
                else if(deviceType == DmxIntensityFaderFunctionDescriptor.Type)
                {
                    // A default intensity mapping is reused when it matches exactly. Otherwise a
                    // single-channel fixture gets the generic intensity setup, and any other
                    // layout drops the fixture.
                    addressMapping = FindSuitableIntensityMapping(channels);
                    if (addressMapping != null)
                    {
                        deviceChannels = IntensityDefaults.DefaultFaderFuncPerMapping[addressMapping];
                    }
                    else
                    {
                        if (channels.Count == 1)
                        {
                            addressMapping = new DmxChannelMapping(string.Format("{0} Bit Intensity DMX Channel Mapping", channels.Count * 8), channels);
                            deviceChannels = IntensityDefaults.GenericIntensityFaderFunc;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }

                // The footprint is AllocateDmxChannels as declared, not the number of channels
                // parsed.
                uint footprint = allocateChannels;

                DateTime modificationDate;
                // A missing or malformed _ModifiedDate (format yyyy-MM-dd#HH:mm:ss, with a literal
                // '#') becomes DateTime.MinValue, which marks the fixture as undated for the
                // duplicate check below.
                if (!DateTime.TryParseExact(modifiedDate, "yyyy-MM-dd#HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out modificationDate))
                {
                    modificationDate = DateTime.MinValue;
                }

                FixtureInfo newFixtureInfo = new FixtureInfo
                {
                    AddressMapping = addressMapping,
                    DeviceChannels = deviceChannels,
                    DeviceType = deviceType,
                    Footprint = footprint,
                    ModificationDate = modificationDate
                };
                // For a repeated short name: if either entry is undated, the new fixture is
                // dropped with a warning. If the new one is strictly newer, its info replaces the
                // stored one. Otherwise the stored info stays, but the new fixture's type is still
                // created below. Tiles read only the stored info.
                if (_fixtureInfos.TryGetValue(fixtureNameShort, out var existingFixtureInfo))
                {
                    // it is supported to overwrite fixtures using the same short name but different modification dates
                    // newer fixtures always have priority
                    if (newFixtureInfo.ModificationDate == DateTime.MinValue || existingFixtureInfo.ModificationDate == DateTime.MinValue)
                    {
                        // one fixture type does not have a modification date
                        Log.WarnFormat("Found two fixtures with the same short name {0} in the fixture library and cannot determine which one is newer. " +
                            "Ignoring fixture {1}. No tile type can be generated for this fixture type", fixtureNameShort, fixtureName);
                        return null;
                    }
                    if (newFixtureInfo.ModificationDate > existingFixtureInfo.ModificationDate)
                    {
                        _fixtureInfos[fixtureNameShort] = newFixtureInfo;
                    }
                }
                else
                {
                    // first fixture with this short name was found
                    _fixtureInfos.Add(fixtureNameShort, newFixtureInfo);
                }

                // ignore fixtures that are empty
                if (deviceType != null)
                {
                    // Single-cell type: a 1x1 grid using the fixture dimensions whole. The lowest
                    // channel offset goes where the tile call passes head channels, and
                    // AllocateDmxChannels is passed as both footprint and allocation size.
                    var newType = _factory.Create(manufacturer, slManufacturerName, fixtureName, slFixtureName, fixtureNameShort, isLegacy, null);
                    DmxSystemDeviceTypeConfigurator.Configure(newType, deviceType, 1, 1, dimHeight, dimWidth, dimDepth, false, false, false, false, footprint,
                        addressMapping, deviceChannels, dmxChannelUsageStart, allocateChannels, null, isCustom);
                    return newType;
                }
            }
            catch (XmlException e)
            {
                // Logs and falls through to the null return, so the caller skips just this fixture
                // and keeps reading.
                Log.Error("Unable to load the fixture library: " + e.Message, e);
            }
            return null;
        }

        /// <summary>
        /// True only for exactly four channels covering red, green, blue and white. A repeated type
        /// leaves one color unset, so red, green, blue, blue returns false.
        /// </summary>
        private static bool IsRgbwMapping(List<DmxChannelMappingDescriptor> mappingDesc)
        {
            if (mappingDesc.Count == 4)
            {
                // check that red, green, blue and white are present
                bool red = false, green = false, blue = false, white = false;
                foreach (var desc in mappingDesc)
                {
                    if (desc.ChannelType == ColorDefaults.DefaultChannelsRed)
                    {
                        red = true;
                    }
                    else if (desc.ChannelType == ColorDefaults.DefaultChannelsGreen)
                    {
                        green = true;
                    }
                    else if (desc.ChannelType == ColorDefaults.DefaultChannelsBlue)
                    {
                        blue = true;
                    }
                    else if (desc.ChannelType == ColorDefaults.DefaultChannelsWhite)
                    {
                        white = true;
                    }
                }
                return red && blue && green && white;
            }
            return false;
        }

        /// <summary>
        /// Reads one Tile element: a grid of copies of a base fixture, described by a FixturePatch
        /// fragment stored as text in the Fixture attribute. The base fixture's recorded info
        /// supplies device type, mapping, function descriptor and per-cell footprint. The tile is
        /// dropped when that fixture is unknown or has no type, or when the grid needs more than
        /// 512 channels. XmlException is logged as a warning and yields null.
        /// </summary>
        private static ISystemDeviceType CreateTileFromXml(XmlReader reader, string manufacturer)
        {
            try
            {
                double dimWidth = ReadAttributeAsDouble(reader, "DimWidth");
                double dimHeight = ReadAttributeAsDouble(reader, "DimHeight");
                double dimDepth = ReadAttributeAsDouble(reader, "DimDepth");
                string baseFixture = ReadAttribute(reader, "BaseFixture");
                string name = ReadAttribute(reader, "Name");
                bool isCustom = ReadAttributeAsInt(reader, "Custom", true) is int i && i != 0;

                bool isLegacy = ReadAttributeAsInt(reader, "SlLegacy", true) is int i2 && i2 != 0;
                string slManufacturerName = ReadAttribute(reader, "SlManufacturerName", true);
                string slTileName = ReadAttribute(reader, "SlTileName", true);

                if (dimDepth <= 0)
                {
                    dimDepth = 1;
                }

                // The Fixture attribute holds an XML fragment that is parsed with its own reader.
                // Each quote gets a trailing space so adjacent attributes stay separated. This
                // also puts a leading space into every attribute value, which is why Orientation
                // is trimmed and why the numeric parses must accept whitespace.
                var fixtureReader = XmlReader.Create(new StringReader(ReadAttribute(reader, "Fixture").Replace("\"", "\" ")));
                // Without a FixturePatch element the tile yields null.
                if (fixtureReader.ReadToFollowing("FixturePatch"))
                {
                    int width = ReadAttributeAsInt(fixtureReader, "Width");
                    int height = ReadAttributeAsInt(fixtureReader, "Height");

                    // BaseFixture must equal the NameShort of a fixture already parsed in this
                    // load.
                    if (_fixtureInfos.TryGetValue(baseFixture, out var fixtureInfo))
                    {
                        var mapping = fixtureInfo.AddressMapping;
                        var deviceType = fixtureInfo.DeviceType;
                        var deviceFunc = fixtureInfo.DeviceChannels;
                        var footprint = fixtureInfo.Footprint;

                        if (deviceType != null)
                        {
                            // Any non-zero value turns Snake, MirrorX or MirrorY on. Orientation
                            // counts as horizontal only when it equals "horizontal" after
                            // trimming.
                            bool snake = ReadAttributeAsInt(fixtureReader, "Snake") != 0;
                            bool horizontal = ReadAttribute(fixtureReader, "Orientation").Trim() == "horizontal";
                            bool mirrorX = ReadAttributeAsInt(fixtureReader, "MirrorX") != 0;
                            bool mirrorY = ReadAttributeAsInt(fixtureReader, "MirrorY") != 0;

                            uint headChannels = ReadAttributeAsUInt(fixtureReader, "HeadChannels");
                            uint tailChannels = ReadAttributeAsUInt(fixtureReader, "TailChannels");
                            // Total channels are head plus one footprint per cell plus tail.
                            // Example: 2 head channels, a 4 wide by 3 high grid, footprint 3 and 1
                            // tail channel give 2 + 12 * 3 + 1 = 39.
                            uint allocationSize = headChannels + (uint)(height * width) * footprint + tailChannels;
                            // Reads from the FixturePatch element, where the attribute reads above
                            // left the reader.
                            var customPatching = ReadCustomPatching(fixtureReader);

                            // 512 is the channel count of one DMX universe; larger tiles are
                            // dropped, without a log entry for legacy types.
                            if (allocationSize > 512)
                            {
                                if (!isLegacy)
                                {
                                    Log.DebugFormat("Ignoring Fixture '{0}' from '{1}' because it is currently not supported.",
                                        name, manufacturer);
                                }
                                return null;
                            }

                            // BaseFixture is passed where fixtures pass their own short name.
                            var newType = _factory.Create(manufacturer, slManufacturerName, name, slTileName, baseFixture, isLegacy, null);
                            // Per-cell size is the tile size divided by the cell count on that
                            // axis: DimWidth 400 across a width of 4 gives 100 per cell. Depth is
                            // not divided.
                            DmxSystemDeviceTypeConfigurator.Configure(newType, deviceType, height, width, dimHeight / height, dimWidth / width, dimDepth,
                                snake, horizontal, mirrorX, mirrorY, footprint, mapping, deviceFunc, headChannels,
                                allocationSize, customPatching, isCustom);
                            return newType;
                        }
                    }
                }
            }
            catch (XmlException err)
            {
                Log.Warn("error while loading merged library, message= " + err.Message, err);
            }
            return null;
        }

        /// <summary>
        /// Returns null when CustomOffset is 0. Otherwise it returns a map from X to a map from Y
        /// to DMX value, built from the Offset children of FixturePatch. A missing CustomOffset
        /// throws XmlException, and a repeated X and Y pair keeps the last DMX value.
        /// </summary>
        private static Dictionary<int, Dictionary<int, int>> ReadCustomPatching(XmlReader fixtureReader)
        {
            if (ReadAttributeAsInt(fixtureReader, "CustomOffset") == 0)
            {
                return null;
            }

            Dictionary<int, Dictionary<int, int>> customMappings = new Dictionary<int, Dictionary<int, int>>();

            // Moves into FixturePatch's children; the reader must still be on that element when
            // this is called.
            if (fixtureReader.ReadToDescendant("Offset"))
            {
                do
                {
                    int x = ReadAttributeAsInt(fixtureReader, "X");
                    int y = ReadAttributeAsInt(fixtureReader, "Y");
                    int dmx = ReadAttributeAsInt(fixtureReader, "DMX");
                    if (!customMappings.ContainsKey(x))
                    {
                        customMappings.Add(x, new Dictionary<int, int>());
                    }
                    customMappings[x][y] = dmx;
                }
                while (fixtureReader.ReadToNextSibling("Offset"));
            }
            return customMappings;
        }

       /// <summary>
       /// Searches only the keys of the color channel dictionary and returns the first whose name
       /// matches exactly, or null.
       /// </summary>
       private static ChannelType ResolveChannelType(string name)
        {
            return ColorDefaults.ColorChannelDictionary.Keys.FirstOrDefault(type => type.Name == name);
        }

        /// <summary>
        /// Returns the first default color mapping whose descriptors equal the given set in both
        /// directions, as judged by the descriptor type's equality. Example: red, green and blue at
        /// offsets 0 to 2 match only a default with exactly those three descriptors; a default that
        /// also has white passes the first filter but fails the second.
        /// </summary>
        private static DmxChannelMapping FindSuitableColorMapping(ICollection<DmxChannelMappingDescriptor> channels)
        {
            // look for a mapping where all the given channel types are present
            return ColorDefaults.DefaultChannelMappings.Where(mapping =>
            {
                bool superset = true;
                foreach (var channelDescriptor in channels)
                {
                    if (!mapping.Channels.Contains(channelDescriptor))
                    {
                        superset = false;
                        break;
                    }
                }
                return superset;

                // filter out mappings with additional channels types
            }).FirstOrDefault(mapping => mapping.Channels.All(channels.Contains));
        }

        /// <summary>
        /// Same two-way containment check against the default intensity mappings; the first mapping
        /// passing both directions wins, or null.
        /// </summary>
        private static DmxChannelMapping FindSuitableIntensityMapping(List<DmxChannelMappingDescriptor> channels)
        {
            // look for a mapping where all the given channel types are present
            return IntensityDefaults.DefaultChannelMappings.Where(mapping =>
                channels.All(channel => mapping.Channels.Contains(channel))

                // filter out mappings with additional channels types
            ).FirstOrDefault(mapping => mapping.Channels.All(channels.Contains));
        }
    }
}
