/*
 * Builds the list of system device types from a versioned XML configuration file, using the path
 * helper's module-data file first and falling back to the application file and then to a file
 * beside the executing assembly. Two built-in generic RGB and RGBW fader types always head the
 * list, and the file adds device and module definitions from two sections, walked in document
 * order. Each device definition stores its computed channel mapping and fader function in the
 * static computedFunctions dictionary under its key, and a module definition only yields a type
 * when a device with the same key was read earlier in the file. The dictionary is rebuilt at the
 * start of each read and cleared before it returns. The finished list is sorted with the generic
 * manufacturer first, then by manufacturer and display name.
 */
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Rendering.Data;
using log4net;
using Torverex.Devices.Contracts.Internal.Rendering;
using IPathHelper = Torverex.Base.Utils.IPathHelper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace A
{
    internal static class ConfigurationXmlReader
    {
        /// <summary>
        /// Single factory shared by every read; all device types, generic or parsed, are created
        /// through it.
        /// </summary>
        private static ISystemDeviceTypeFactory deviceTypeFactory = new SystemDeviceTypeFactory();
        /// <summary>
        /// Maps a device key to the mapping, function, function type, channel count and date
        /// computed for it. ReadDeviceDefinition fills it, ReadModuleDefinition reads it, and
        /// ReadSystemDeviceTypes creates it anew at the start of each call and empties it at the
        /// end.
        /// </summary>
        private static Dictionary<string, ComputedFunction> computedFunctions;
        
        private static ILog log;
        /// <summary>
        /// The logger is created on first use and reused afterwards.
        /// </summary>
        private static ILog Log => log ?? (log = LogManager.GetLogger(DWX.E(113), DWX.E(177)));

        /// <summary>
        /// With useDefault true the module-data file is skipped and the application file is used
        /// directly. A failure while reading the module-data file triggers exactly one recursive
        /// retry with useDefault set.
        /// </summary>
        public static ISystemDeviceType[] ReadSystemDeviceTypes(IPathHelper pathHelper, bool useDefault = false)
        {
            // The generic types are added before any file access, so they are returned even when
            // every read fails.
            var deviceList = new List<ISystemDeviceType>(CreateGenericDeviceTypes());

            // A retry runs this assignment again, discarding entries left by the failed attempt.
            computedFunctions = new Dictionary<string, ComputedFunction>();
            // Stays true only while the module-data file is the one being read. The retry call
            // sets it to false at once, because it passes useDefault, so the recursion stops after
            // one retry.
            bool canRetry = true;
            try
            {
                string configPath =
                    pathHelper.GetPath(RootPathKind.ModuleData, VersionedPath.MajorMinor, DWX.E(208));

                // Both operands of the non-short-circuit | are evaluated. Either a missing
                // module-data file or useDefault switches to the application file.
                if (!File.Exists(configPath) | useDefault)
                {
                    canRetry = false;
                    configPath =
                        pathHelper.GetPath(RootPathKind.Application, VersionedPath.MajorMinor, DWX.E(261));
                }

                // The last candidate is the same file name in the directory of the executing
                // assembly, or in the current directory when that directory is null.
                if (!File.Exists(configPath))
                {
                    canRetry = false;
                    configPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? Environment.CurrentDirectory, DWX.E(261));
                }

                // Creating the reader throws if the chosen file does not exist, and the catch
                // below handles that like any other failure.
                var configReader =
                    XmlReader.Create(configPath);

                // Only a root whose version attribute reads as the integer 2 is parsed. A missing
                // root, a missing attribute or another number leaves just the generic types, with
                // nothing logged. A non-integer value throws and is logged.
                if (configReader.ReadToFollowing(DWX.E(298)) &&
                    configReader.MoveToAttribute(DWX.E(315)) &&
                    configReader.ReadContentAsInt() == 2)
                {
                    // ReadToDescendant must start from the element, so the reader is moved back
                    // off the attribute node.
                    configReader.MoveToElement();

                    if (configReader.ReadToDescendant(DWX.E(338)))
                    {
                        // Read visits every following node in document order, so the two sections
                        // are recognised by element name wherever they appear. A module section
                        // only finds computed data for devices whose section came earlier.
                        while (configReader.Read())
                        {
                            if (configReader.NodeType == XmlNodeType.Element)
                            {
                                string elementName = configReader.Name;
                                if (elementName == DWX.E(353))
                                {
                                    if (configReader.ReadToDescendant(DWX.E(399))) do
                                    {
                                        // An empty group element has no children to read.
                                        if (configReader.IsEmptyElement)
                                        {
                                            // Inside a do-while, continue jumps to the loop
                                            // condition, so ReadToNextSibling still moves on to
                                            // the next group.
                                            continue;
                                        }

                                        // A group without this attribute is skipped together with
                                        // its children. The attribute value becomes the
                                        // manufacturer passed to every definition inside the
                                        // group.
                                        if (configReader.MoveToAttribute(DWX.E(381)))
                                        {
                                            string space = configReader.Value;
                                            configReader.MoveToElement();

                                            if (configReader.ReadToDescendant(DWX.E(390))) do
                                            {
                                                // ReadModuleDefinition reads attributes and an
                                                // embedded string only, and leaves this reader on
                                                // the definition element, so the sibling search
                                                // continues from there.
                                                var systemDeviceType = ReadModuleDefinition(configReader, space);
                                                if (systemDeviceType != null)
                                                {
                                                    deviceList.Add(systemDeviceType);
                                                }
                                            } while (configReader.ReadToNextSibling(DWX.E(390)));
                                        }
                                        // The next sibling search starts from the group, or from
                                        // its end tag, so a group that follows without whitespace
                                        // is still found.
                                    } while (configReader.ReadToNextSibling(DWX.E(399)));
                                }
                                else if (elementName == DWX.E(364))
                                {
                                    // Same group walk as the module section, but the definition
                                    // elements have a different name and are parsed as devices.
                                    if (configReader.ReadToDescendant(DWX.E(399))) do
                                    {
                                        if (configReader.IsEmptyElement)
                                        {
                                            continue;
                                        }

                                        if (configReader.MoveToAttribute(DWX.E(381)))
                                        {
                                            string space = configReader.Value;
                                            configReader.MoveToElement();

                                            if (configReader.ReadToDescendant(DWX.E(424))) do
                                            {
                                                // ReadDeviceDefinition loads the element through
                                                // ReadSubtree, which advances this reader through
                                                // the element's content before the next sibling
                                                // search.
                                                var systemDeviceType = ReadDeviceDefinition(configReader, space);
                                                if (systemDeviceType != null)
                                                {
                                                    deviceList.Add(systemDeviceType);
                                                }
                                            } while (configReader.ReadToNextSibling(DWX.E(424)));
                                        }
                                    } while (configReader.ReadToNextSibling(DWX.E(399)));
                                }
                            }

                        }
                    }
                }
                // Closing happens only when parsing completes. When an exception is thrown the
                // reader is left for the runtime.
                configReader.Close();
            }
            catch (Exception ex)
            {
                // Any exception lands here, including a missing file, malformed XML and a failure
                // escaping from a definition reader.
                Log.Error(DWX.E(439) + ex.Message, ex);
                if (canRetry)
                {
                    // The retry's result replaces everything gathered in this call. Without a
                    // retry, execution falls through and returns the types read before the
                    // failure, sorted, along with the generic ones.
                    return ReadSystemDeviceTypes(pathHelper, true);
                }
            }
            // The computed data is only needed while modules are being matched during this call.
            computedFunctions.Clear();
            // Orders the generic manufacturer first, other manufacturers by StringLogicalComparer,
            // and ties by display name. For example, two generic types compare by DisplayName
            // only.
            deviceList.Sort((b, g) =>
            {
                string text = b.ManufacturerDisplayName;
                string text2 = g.ManufacturerDisplayName;

                // This manufacturer name is treated as an alias of the generic manufacturer used
                // in CreateGenericDeviceTypes, so both sort into the leading group.
                if (text == DWX.E(16823))
                {
                    text = DWX.E(512);
                }

                if (text2 == DWX.E(16823))
                {
                    text2 = DWX.E(512);
                }

                int result;
                bool firstIsGeneric = text == DWX.E(512);
                bool secondIsGeneric = text2 == DWX.E(512);

                if (firstIsGeneric && secondIsGeneric)
                {
                    // Both generic: the manufacturer gives no order, so the DisplayName comparison
                    // below decides.
                    result = 0;
                }
                else if (firstIsGeneric)
                {
                    result = -1;
                }
                else if (secondIsGeneric)
                {
                    result = 1;
                }
                else
                {
                    result = StringLogicalComparer.Compare(text, text2);
                }

                // Equal manufacturers, or two generic ones, fall back to comparing display names.
                if (result == 0)
                {
                    return StringLogicalComparer.Compare(b.DisplayName, g.DisplayName);
                }

                return result;
            });

            return deviceList.ToArray();
        }

        /// <summary>
        /// Creates the two built-in types under the generic manufacturer. Each is a single 80 by 80
        /// by 5 cell whose channels start at zero: the RGB type has three 8-bit channels with the
        /// default 24-bit mapping, and the RGBW type has four with the default 32-bit mapping.
        /// </summary>
        private static IEnumerable<ISystemDeviceType> CreateGenericDeviceTypes()
        {
            var deviceList = new List<ISystemDeviceType>();
            var deviceType = deviceTypeFactory.Create(DWX.E(512), null, DWX.E(551), null, DWX.E(586), false, null, null);
            DmxSystemDeviceTypeConfigurator.Configure(deviceType, DmxRgbFaderFunctionDescriptor.Type, 1, 1, 80.0, 80.0, 5.0, false, false, false, false, 3u, ColorDefaults.DefaultDmxrgb24ChannelMapping, ColorDefaults.GenericRgbFaderFunc, 0u, 3u, null, false);
            deviceList.Add(deviceType);

            var deviceType2 = deviceTypeFactory.Create(DWX.E(512), null, DWX.E(609), null, DWX.E(634), false, null, null);
            DmxSystemDeviceTypeConfigurator.Configure(deviceType2, DmxRgbwFaderFunctionDescriptor.Type, 1, 1, 80.0, 80.0, 5.0, false, false, false, false, 4u, ColorDefaults.DefaultDmxrgbw32ChannelMapping, ColorDefaults.GenericRgbwFaderFunc, 0u, 4u, null, false);
            deviceList.Add(deviceType2);

            return deviceList;
        }

        /// <summary>
        /// Parses with the invariant culture, so "1.5" reads the same on every machine. A missing
        /// attribute or an unparsable value becomes an XmlException naming the attribute. The
        /// finally block returns the reader to the element even when throwing, so the next
        /// attribute lookup or descendant search starts from the right place.
        /// </summary>
        private static double GetDoubleAttribute(this XmlReader reader, string text)
        {
            if (reader.MoveToAttribute(text))
            {
                try
                {
                    return double.Parse(reader.Value, CultureInfo.InvariantCulture);
                }
                catch (Exception inner)
                {
                    throw new XmlException(DWX.E(659) + text + DWX.E(680), inner);
                }
                finally
                {
                    reader.MoveToElement();
                }
            }
            throw new XmlException(DWX.E(659) + text + DWX.E(745));
        }
        /// <summary>
        /// Integer variant. An overflowing value such as one above int.MaxValue is wrapped in the
        /// same parse-failure XmlException.
        /// </summary>
        private static int GetIntAttribute(this XmlReader reader, string text)
        {
            if (reader.MoveToAttribute(text))
            {
                try
                {
                    return int.Parse(reader.Value, CultureInfo.InvariantCulture);
                }
                catch (Exception inner)
                {
                    throw new XmlException(DWX.E(659) + text + DWX.E(766), inner);
                }
                finally
                {
                    reader.MoveToElement();
                }
            }
            throw new XmlException(DWX.E(659) + text + DWX.E(745));
        }
        /// <summary>
        /// Returns null for a missing attribute when default_value is true, and throws when it is
        /// false. A present but unparsable value throws in both cases.
        /// </summary>
        private static int? GetOptionalIntAttribute(this XmlReader reader, string text, bool default_value)
        {
            if (reader.MoveToAttribute(text))
            {
                try
                {
                    return int.Parse(reader.Value, CultureInfo.InvariantCulture);
                }
                catch (Exception inner)
                {
                    throw new XmlException(DWX.E(659) + text + DWX.E(766), inner);
                }
                finally
                {
                    reader.MoveToElement();
                }
            }
            if (default_value)
            {
                return null;
            }
            throw new XmlException(DWX.E(659) + text + DWX.E(745));
        }
        /// <summary>
        /// Unsigned variant. A negative value such as "-1" fails to parse and is reported as an
        /// XmlException.
        /// </summary>
        private static uint GetUIntAttribute(this XmlReader reader, string text)
        {
            if (reader.MoveToAttribute(text))
            {
                try
                {
                    return uint.Parse(reader.Value, CultureInfo.InvariantCulture);
                }
                catch (Exception inner)
                {
                    throw new XmlException(DWX.E(659) + text + DWX.E(766), inner);
                }
                finally
                {
                    reader.MoveToElement();
                }
            }
            throw new XmlException(DWX.E(659) + text + DWX.E(745));
        }
        /// <summary>
        /// Throws when the attribute is missing. A present empty value is returned as it is.
        /// </summary>
        private static string GetStringAttribute(this XmlReader reader, string name)
        {
            string value;
            if (reader.MoveToAttribute(name))
            {
                try
                {
                    value = reader.Value;
                }
                finally
                {
                    reader.MoveToElement();
                }
            }
            else
            {
                throw new XmlException(DWX.E(659) + name + DWX.E(745));
            }

            return value;
        }
        /// <summary>
        /// Returns null instead of throwing when the attribute is missing and default_value is
        /// true.
        /// </summary>
        private static string GetOptionalStringAttribute(this XmlReader reader, string name, bool default_value)
        {
            string value;
            if (reader.MoveToAttribute(name))
            {
                try
                {
                    value = reader.Value;
                }
                finally
                {
                    reader.MoveToElement();
                }
            }
            else
            {
                if (default_value)
                {
                    return null;
                }
                throw new XmlException(DWX.E(659) + name + DWX.E(745));
            }

            return value;
        }

        /// <summary>
        /// Reads one device element into a DMX device type. It collects one-based channel numbers
        /// from two kinds of child element, turns them into zero-based descriptors, picks a fader
        /// function type and mapping, and records the result in computedFunctions for later
        /// modules. An XmlException is logged and gives null. Other exceptions escape to
        /// ReadSystemDeviceTypes and end the whole read.
        /// </summary>
        private static ISystemDeviceType ReadDeviceDefinition(XmlReader reader, string manufacturer)
        {
            try
            {
                double height = GetDoubleAttribute(reader, DWX.E(825));
                double width = GetDoubleAttribute(reader, DWX.E(842));
                double depth = GetDoubleAttribute(reader, DWX.E(861));
                string deviceName = GetStringAttribute(reader, DWX.E(381));
                string key = GetStringAttribute(reader, DWX.E(878));
                string dateText = GetOptionalStringAttribute(reader, DWX.E(897), true);
                int? showValue = GetOptionalIntAttribute(reader, DWX.E(924), true);
                // show_module is true only when the attribute is present and nonzero.
                // hidden_module treats a missing attribute as zero.
                bool show_module = showValue.HasValue && showValue.Value != 0;
                int? hiddenValue = GetOptionalIntAttribute(reader, DWX.E(937), true);
                bool hidden_module = hiddenValue.GetValueOrDefault() != 0;
                string manufacturerDisplayName = GetOptionalStringAttribute(reader, DWX.E(954), true);
                string displayName = GetOptionalStringAttribute(reader, DWX.E(991), true);
                Torverex.Devices.Configuration.Types.DeviceFunctionType functionType = null;
                // Required. It becomes both the per-cell channel count stored for modules and this
                // device's total channel count.
                uint channelCount = GetUIntAttribute(reader, DWX.E(1018));
                // Starts at uint.MaxValue so that the first Math.Min replaces it. When no channel
                // is collected the method returns before this value is used.
                uint firstChannel = uint.MaxValue;
                uint lastChannel = 0u;
                DmxChannelMapping mapping = null;
                DeviceFunctionChannelDescriptor function = null;
                // A depth of zero or less, such as 0, is replaced by 1.0.
                if (depth <= 0.0)
                {
                    depth = 1.0;
                }

                var list = new List<DmxChannelMappingDescriptor>();
                // The subtree is loaded into an XmlDocument so that the child elements can be
                // enumerated with attribute access by name.
                XmlReader xmlReader = reader.ReadSubtree();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(xmlReader);
                XmlElement documentElement = xmlDocument.DocumentElement;
                if (documentElement != null)
                {
                    foreach (XmlElement xmlNode in documentElement.ChildNodes.OfType<XmlElement>())
                    {
                        string name = xmlNode.Name;
                        // The inverted test sends the color-channel element name to the code after
                        // this block. The intensity element is handled inside it, and any other
                        // name reaches the continue below and is ignored.
                        if (!(name == DWX.E(1057)))
                        {
                            if (name == DWX.E(1082))
                            {
                                // A device mixing intensity and color elements is rejected as a
                                // whole, with nothing logged.
                                if (functionType != null && functionType != DmxIntensityFaderFunctionDescriptor.Type)
                                {
                                    return null;
                                }

                                // The function type is fixed before the kind check, so even a
                                // skipped element rules out later elements of the other kind.
                                functionType = DmxIntensityFaderFunctionDescriptor.Type;
                                string intensityName = xmlNode.GetAttribute(DWX.E(381));
                                string intensityNumberText = xmlNode.GetAttribute(DWX.E(1115));
                                string intensityKind = xmlNode.GetAttribute(DWX.E(1132));
                                // These two attributes are read and their values discarded.
                                xmlNode.GetAttribute(DWX.E(1149));
                                xmlNode.GetAttribute(DWX.E(1168));
                                // Only elements whose kind attribute equals this value add a
                                // channel; any other kind is skipped.
                                if (DWX.E(1187) != intensityKind)
                                {
                                    continue;
                                }

                                if (intensityName == DWX.E(1190))
                                {
                                    intensityName = DWX.E(1211);
                                }

                                // Unknown intensity names fall back to the default intensity
                                // channel type. Color names found here keep their color type,
                                // which the cold and warm white check below relies on.
                                ChannelType intensityChannelType = FindColorChannel(intensityName) ?? IntensityDefaults.IntensityChannel;
                                // Channel numbers in the file are one-based, so "5" becomes offset
                                // 4. Non-numeric, zero or negative numbers are ignored.
                                if (int.TryParse(intensityNumberText, out int intensityNumber) && intensityNumber > 0)
                                {
                                    intensityNumber--;
                                    list.Add(new DmxChannelMappingDescriptor(intensityNumber, 1, IntensityDefaults.DmxChannelEncoding, intensityChannelType));
                                    firstChannel = Math.Min((uint)intensityNumber, firstChannel);
                                    lastChannel = Math.Max((uint)intensityNumber, lastChannel);
                                }
                            }
                            continue;
                        }
                        if (functionType != null && functionType != DmxRgbFaderFunctionDescriptor.Type)
                        {
                            return null;
                        }

                        functionType = DmxRgbFaderFunctionDescriptor.Type;
                        string colorName = xmlNode.GetAttribute(DWX.E(381));
                        string colorNumberText = xmlNode.GetAttribute(DWX.E(1115));
                        string colorKind = xmlNode.GetAttribute(DWX.E(1132));
                        xmlNode.GetAttribute(DWX.E(1149));
                        xmlNode.GetAttribute(DWX.E(1168));
                        if (DWX.E(1187) != colorKind)
                        {
                            continue;
                        }

                        // Unlike intensity channels, a color element whose name matches no known
                        // color channel adds nothing.
                        ChannelType colorChannelType = FindColorChannel(colorName);
                        if (colorChannelType != null && int.TryParse(colorNumberText, out int colorNumber) && colorNumber > 0)
                        {
                            colorNumber--;
                            list.Add(new DmxChannelMappingDescriptor(colorNumber, 1, ColorDefaults.DmxChannelEncoding, colorChannelType));
                            firstChannel = Math.Min((uint)colorNumber, firstChannel);
                            lastChannel = Math.Max((uint)colorNumber, lastChannel);
                        }
                    }

                    // No usable channel means no device type. The debug message is suppressed for
                    // hidden devices.
                    if (list.Count == 0)
                    {
                        if (!hidden_module)
                        {
                            Log.Debug(DWX.E(1232) + deviceName + DWX.E(1269) + manufacturer + DWX.E(1286));
                        }
                        return null;
                    }

                    if (functionType == DmxIntensityFaderFunctionDescriptor.Type)
                    {
                        // An intensity device that has both a cold white and a warm white channel
                        // is treated as a color fader. Its descriptors are rebuilt with the color
                        // encoding while keeping their channel types.
                        if (list.Any(descriptor => descriptor.ChannelType == ColorDefaults.DefaultChannelsColdWhite) &&
                            list.Any(descriptor => descriptor.ChannelType == ColorDefaults.DefaultChannelsWarmWhite))
                        {
                            functionType = DmxRgbFaderFunctionDescriptor.Type;
                            list = new List<DmxChannelMappingDescriptor>(list.Select(descriptor => new DmxChannelMappingDescriptor(descriptor.Offset, descriptor.Length, ColorDefaults.DmxChannelEncoding, descriptor.ChannelType)));
                        }
                        else
                        {
                            // Otherwise every descriptor becomes the generic intensity channel
                            // with the intensity encoding, so matching below depends only on
                            // offsets and lengths.
                            list = new List<DmxChannelMappingDescriptor>(list.Select(descriptor => new DmxChannelMappingDescriptor(descriptor.Offset, descriptor.Length, IntensityDefaults.DmxChannelEncoding, IntensityDefaults.IntensityChannel)));
                        }
                    }
                    if (functionType == DmxRgbFaderFunctionDescriptor.Type)
                    {
                        // For an RGBW set, a custom mapping is built. Its format receives the bit
                        // count, for example 4 × 8 = 32, and a string made of the first letter of
                        // each channel type's Name in list order.
                        if (IsRgbwMapping(list))
                        {
                            functionType = DmxRgbwFaderFunctionDescriptor.Type;
                            string text = list.Select((DmxChannelMappingDescriptor descriptor) => descriptor.ChannelType).Aggregate("", (string initials, ChannelType channel) => initials + channel.Name.Substring(0, 1));
                            mapping = new DmxChannelMapping(string.Format(DWX.E(1387), list.Count * 8, text), list);
                            function = new RgbwDeviceFunctionDescriptor(new ColorProfile(DWX.E(1450) + text, from descriptor in list
                                                                                                          select descriptor.ChannelType));
                        }
                        else
                        {
                            // A set that equals one of the predefined color mappings reuses that
                            // mapping's default fader function.
                            mapping = FindColorMapping(list);
                            if (mapping != null)
                            {
                                function = ColorDefaults.DefaultFaderFuncPerMapping[mapping];
                            }
                            else
                            {
                                // Any other color set gets a custom mapping and profile named the
                                // same way as the RGBW case, for example 2 × 8 = 16 bits for two
                                // channels.
                                string text2 = list.Select((DmxChannelMappingDescriptor descriptor) => descriptor.ChannelType).Aggregate("", (string initials, ChannelType channel) => initials + channel.Name.Substring(0, 1));
                                mapping = new DmxChannelMapping(string.Format(DWX.E(1387), list.Count * 8, text2), list);
                                function = new ColorDeviceFunctionDescriptor(new ColorProfile(DWX.E(1450) + text2, from descriptor in list
                                                                                                                   select descriptor.ChannelType));
                            }
                        }
                    }
                    else if (functionType == DmxIntensityFaderFunctionDescriptor.Type)
                    {
                        // A predefined intensity mapping is reused when the descriptor set matches
                        // it exactly.
                        mapping = FindIntensityMapping(list);
                        if (mapping != null)
                        {
                            function = IntensityDefaults.DefaultFaderFuncPerMapping[mapping];
                        }
                        else
                        {
                            // A non-matching intensity device with more than one channel is
                            // rejected without a log entry. A single channel gets a custom 8-bit
                            // mapping and the generic intensity function.
                            if (list.Count != 1)
                            {
                                return null;
                            }

                            mapping = new DmxChannelMapping(string.Format(DWX.E(1467), list.Count * 8), list);
                            function = IntensityDefaults.GenericIntensityFaderFunc;
                        }
                    }
                    uint crDim = channelCount;
                    // A date that is missing or does not match the exact format becomes
                    // DateTime.MinValue, which the duplicate check treats as having no date.
                    if (!DateTime.TryParseExact(dateText, DWX.E(1542), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime computedDate))
                    {
                        computedDate = DateTime.MinValue;
                    }

                    ComputedFunction value = default(ComputedFunction);
                    value.Mapping = mapping;
                    value.Function = function;
                    value.FunctionType = functionType;
                    value.Dimmer = crDim;
                    value.ComputedDate = computedDate;
                    ComputedFunction current = value;
                    // The first definition for a key is stored as it is. For a later one with the
                    // same key, a missing date on either side logs a warning and rejects the
                    // newcomer. Otherwise the newer date replaces the stored entry, and the older
                    // one keeps it, but a type is created in both cases.
                    if (!computedFunctions.TryGetValue(key, out ComputedFunction existing))
                    {
                        computedFunctions.Add(key, current);
                    }
                    else
                    {
                        if (current.ComputedDate == DateTime.MinValue || existing.ComputedDate == DateTime.MinValue)
                        {
                            Log.WarnFormat(DWX.E(1581), key, deviceName);
                            return null;
                        }

                        if (current.ComputedDate > existing.ComputedDate)
                        {
                            computedFunctions[key] = current;
                        }
                    }

                    if (functionType != null)
                    {
                        var systemDeviceType = deviceTypeFactory.Create(manufacturer, manufacturerDisplayName, deviceName, displayName, key, hidden_module, null, null);
                        // The lowest zero-based channel found is passed as the start channel, with
                        // channelCount as both the per-cell and the total channel count.
                        DmxSystemDeviceTypeConfigurator.Configure(systemDeviceType, functionType, 1, 1, width, height, depth, false, false, false, false, crDim, mapping, function, firstChannel, channelCount, null, show_module);
                        return systemDeviceType;
                    }
                }
                // Reached when the subtree has no document element.
                return null;
            }
            catch (XmlException ex)
            {
                Log.Error(DWX.E(439) + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// True only for exactly four descriptors that include red, green, blue and white. For
        /// example R, G, B, W gives true, while R, G, B, B leaves white unset and gives false. Any
        /// other channel type, such as cold white, sets no flag.
        /// </summary>
        private static bool IsRgbwMapping(List<DmxChannelMappingDescriptor> b)
        {
            if (b.Count == 4)
            {
                bool hasRed = false;
                bool hasBlue = false;
                bool hasGreen = false;
                bool hasWhite = false;
                foreach (DmxChannelMappingDescriptor item in b)
                {
                    if (item.ChannelType == ColorDefaults.DefaultChannelsRed)
                    {
                        hasRed = true;
                    }
                    else if (item.ChannelType == ColorDefaults.DefaultChannelsGreen)
                    {
                        hasGreen = true;
                    }
                    else if (item.ChannelType == ColorDefaults.DefaultChannelsBlue)
                    {
                        hasBlue = true;
                    }
                    else if (item.ChannelType == ColorDefaults.DefaultChannelsWhite)
                    {
                        hasWhite = true;
                    }
                }

                return hasRed && hasBlue && hasGreen && hasWhite;
            }
            return false;
        }

        /// <summary>
        /// Reads one module element, whose parameter c is the group's manufacturer, into a
        /// grid-shaped device type. The grid, feature flags and channel counts come from XML
        /// embedded in an attribute string, and the channel mapping and function come from the
        /// device definition read earlier under the same key. Without such a device the method
        /// returns null silently.
        /// </summary>
        private static ISystemDeviceType ReadModuleDefinition(XmlReader reader, string c)
        {
            try
            {
                double height = GetDoubleAttribute(reader, DWX.E(825));
                double width = GetDoubleAttribute(reader, DWX.E(842));
                double depth = GetDoubleAttribute(reader, DWX.E(861));
                // The key comes from a different attribute than in device definitions, but its
                // value must equal a device key to find computed data.
                string key = GetStringAttribute(reader, DWX.E(1953));
                string moduleName = GetStringAttribute(reader, DWX.E(381));
                int? showValue = GetOptionalIntAttribute(reader, DWX.E(924), true);
                bool show_module = showValue.HasValue && showValue.Value != 0;
                int? hiddenValue = GetOptionalIntAttribute(reader, DWX.E(937), true);
                bool hidden_module = hiddenValue.GetValueOrDefault() != 0;
                string manufacturerDisplayName = GetOptionalStringAttribute(reader, DWX.E(954), true);
                string displayName = GetOptionalStringAttribute(reader, DWX.E(1976), true);
                if (depth <= 0.0)
                {
                    depth = 1.0;
                }
                // The text replacement is applied to the attribute text before it is parsed as a
                // separate XML document.
                XmlReader moduleReader = XmlReader.Create(new StringReader(GetStringAttribute(reader, DWX.E(424)).Replace(DWX.E(1997), DWX.E(2000))));

                // If the embedded document lacks this element, nothing is created.
                if (moduleReader.ReadToFollowing(DWX.E(2005)))
                {
                    int rows = GetIntAttribute(moduleReader, DWX.E(2030));
                    int columns = GetIntAttribute(moduleReader, DWX.E(2041));
                    Torverex.Devices.Configuration.Types.DeviceFunctionType functionType = null;
                    uint channelsPerCell = 0u;
                    DmxChannelMapping mapping = null;
                    DeviceFunctionChannelDescriptor function = null;
                    if (computedFunctions.TryGetValue(key, out ComputedFunction value))
                    {
                        mapping = value.Mapping;
                        functionType = value.FunctionType;
                        function = value.Function;
                        // Dimmer holds the matched device's total channel count, and here it
                        // serves as the channel count of each grid cell.
                        channelsPerCell = value.Dimmer;
                    }

                    if (functionType != null)
                    {
                        // All of these attributes are required. A missing one throws an
                        // XmlException, which the catch below turns into a warning and null.
                        bool flash = GetIntAttribute(moduleReader, DWX.E(2054)) != 0;
                        bool wire_flash = GetStringAttribute(moduleReader, DWX.E(2065)) == DWX.E(2088);
                        bool strobe = GetIntAttribute(moduleReader, DWX.E(2109)) != 0;
                        bool dim = GetIntAttribute(moduleReader, DWX.E(2124)) != 0;
                        uint timings = GetUIntAttribute(moduleReader, DWX.E(2139));
                        uint crDim = GetUIntAttribute(moduleReader, DWX.E(2164));
                        // Example: timings 2, a 4 × 3 grid of 12 cells with 3 channels each, and
                        // crDim 1 give 2 + 36 + 1 = 39 channels.
                        uint totalChannels = timings + (uint)(columns * rows) * channelsPerCell + crDim;
                        // The scene mapping is read before the budget check, so it is parsed even
                        // for a module that is then rejected.
                        Dictionary<int, Dictionary<int, int>> scene_mapping = ReadSceneMapping(moduleReader);
                        // Modules needing more than 512 channels, for example 2 + 170 × 3 + 1 =
                        // 513, are rejected, with a debug message unless hidden.
                        if (totalChannels > 512u)
                        {
                            if (!hidden_module)
                            {
                                Log.DebugFormat(DWX.E(2189), moduleName, c);
                            }
                            return null;
                        }
                        var systemDeviceType = deviceTypeFactory.Create(c, manufacturerDisplayName, moduleName, displayName, key, hidden_module, null, null);
                        // Module width and height are split evenly over the cells, for example
                        // width 100 over 4 columns gives cells 25 wide. Timings is passed as the
                        // start channel.
                        DmxSystemDeviceTypeConfigurator.Configure(systemDeviceType, functionType, columns, rows, width / (double)columns, height / (double)rows, depth, flash, wire_flash, strobe, dim, channelsPerCell, mapping, function, timings, totalChannels, scene_mapping, show_module);
                        return systemDeviceType;
                    }
                }
            }
            catch (XmlException ex)
            {
                // Only XmlException is caught here and logged as a warning. Other exceptions
                // escape to the top-level read.
                Log.Warn(DWX.E(2335) + ex.Message, ex);
            }
            return null;
        }

        /// <summary>
        /// Returns null when the required flag attribute is zero. Otherwise child entries are
        /// grouped by their first attribute into dictionaries of the second attribute to the third.
        /// For example, entries (1,2,5) and (1,3,7) give {1: {2: 5, 3: 7}}. With no child entries
        /// the result is an empty dictionary rather than null.
        /// </summary>
        private static Dictionary<int, Dictionary<int, int>> ReadSceneMapping(XmlReader reader)
        {
            if (GetIntAttribute(reader, DWX.E(2426)) == 0)
            {
                return null;
            }
            var dictionary = new Dictionary<int, Dictionary<int, int>>();
            if (reader.ReadToDescendant(DWX.E(2451)))
            {
                do
                {
                    int item = GetIntAttribute(reader, DWX.E(2464));
                    int subItem = GetIntAttribute(reader, DWX.E(2467));
                    int value = GetIntAttribute(reader, DWX.E(2470));
                    if (!dictionary.ContainsKey(item))
                    {
                        dictionary.Add(item, new Dictionary<int, int>());
                    }

                    // A repeated pair of first and second values keeps the value of the last
                    // entry.
                    dictionary[item][subItem] = value;
                }
                while (reader.ReadToNextSibling(DWX.E(2451)));
            }
            return dictionary;
        }

        /// <summary>
        /// Case-sensitive match on the channel type's Name, returning the first matching key or
        /// null when none match.
        /// </summary>
        private static ChannelType FindColorChannel(string channelName)
        {
            return ColorDefaults.ColorChannelDictionary.Keys.FirstOrDefault((ChannelType channel) => channel.Name == channelName);
        }

        /// <summary>
        /// Picks the first predefined color mapping whose channels contain every searched
        /// descriptor and whose every channel is among the searched descriptors. Counts are not
        /// compared, so a repeated descriptor can still match. Null means there is no match.
        /// </summary>
        private static DmxChannelMapping FindColorMapping(ICollection<DmxChannelMappingDescriptor> searched_channels)
        {
            return (from mapping in ColorDefaults.DefaultChannelMappings
                    where (from descriptor in searched_channels
                           select mapping.Channels.Contains(descriptor)).All((bool value) => value)
                    where mapping.Channels.All(searched_channels.Contains)
                    select mapping).FirstOrDefault();
        }

        /// <summary>
        /// Same two-way containment test as FindColorMapping, applied to the predefined intensity
        /// mappings.
        /// </summary>
        private static DmxChannelMapping FindIntensityMapping(List<DmxChannelMappingDescriptor> searched_channels)
        {
            return (from mapping in IntensityDefaults.DefaultChannelMappings
                    where searched_channels.All((DmxChannelMappingDescriptor descriptor) => mapping.Channels.Contains(descriptor))
                    where mapping.Channels.All(searched_channels.Contains)
                    select mapping).FirstOrDefault();
        }

        /// <summary>
        /// Per-key result of a device definition, consumed by modules with the same key. A
        /// ComputedDate of DateTime.MinValue marks a device that had no usable date.
        /// </summary>
        private struct ComputedFunction
        {
            public DmxChannelMapping Mapping;
            public DeviceFunctionChannelDescriptor Function;
            public Torverex.Devices.Configuration.Types.DeviceFunctionType FunctionType;
            public uint Dimmer;
            public DateTime ComputedDate;
        }
    }
}
