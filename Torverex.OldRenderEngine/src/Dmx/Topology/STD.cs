/*
 * Builds the array of DMX device types the renderer offers: two built-in generic fixtures plus
 * whatever an XML topology descriptor defines. GetDeviceTypes picks the descriptor file and walks
 * the elements after DeviceModels. It sends each entry under DeviceTypeGroups to ParseDeviceTypeV2
 * and each entry under DeviceConfigurationGroups to ParseDeviceConfigurationV2. The two parsers
 * share the static _staticDescs dictionary, keyed by sub-type name. Type parsing stores the
 * channel mapping, fader function, function type and channel count there, and configuration
 * parsing only looks them up. A configuration therefore yields a device only when its type entry
 * appears earlier in document order. The result is sorted by manufacturer, then display name.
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
using Torverex.OldRenderEngine.Rendering.Data;
using log4net;
using IPathHelper = Torverex.Base.Utils.IPathHelper;

namespace Torverex.OldRenderEngine.Dmx.Topology
{
	/// <summary>
	/// System Topology Descriptor
	/// </summary>
	internal static class STD
	{
		/// <summary>
		/// Get all device types from the system topology descriptor
		/// </summary>
		/// <param name="ph"></param>
		/// <param name="backup"></param>
		/// <returns></returns>
		public static ISystemDeviceType[] GetDeviceTypes(IPathHelper ph, bool backup = false)
		{
			//Add basic DMX Fixtures
			var devTypes = new List<ISystemDeviceType>(GetBasicDeviceTypes());
			// Reset on every call, including the backup retry, so entries from a failed first
			// attempt never leak into the second.
			_staticDescs = new Dictionary<string, GroupingStoredData>();

			//Default to the system descriptor
			bool useChannelHandling = true;

			// useChannelHandling stays true only while the user's V2 file is the chosen source;
			// the catch below retries with backup set only in that case, and the retry clears the
			// flag once it reaches the fallback branch.
			try
			{
				string path = ph.GetPath(RootPathKind.User, VersionedPath.CurrentDevice, "SystemDescriptor.V2.xml");

				// A missing user file, or an explicit backup request, switches to the
				// application-data TopologyDescriptor.xml.
				if (!File.Exists(path) || backup)
				{
					useChannelHandling = false;
					path = ph.GetPath(RootPathKind.ApplicationData, VersionedPath.CurrentDevice, "TopologyDescriptor.xml");
				}

				// Last resort is a TopologyDescriptor.xml beside the executing assembly; when the
				// assembly location has no directory, the current directory is used instead.
				if (!File.Exists(path))
				{
					useChannelHandling = false;
					path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? Environment.CurrentDirectory, "TopologyDescriptor.xml");
				}

				XmlReader reader = XmlReader.Create(path);

				// Only a SystemDevices element whose Version attribute is exactly 2 is parsed; any
				// other version leaves just the two built-in types. A non-integer Version throws
				// and lands in the catch below.
				if (reader.ReadToFollowing("SystemDevices") && reader.MoveToAttribute("Version") && reader.ReadContentAsInt() == 2)
				{
					// Returns from the Version attribute to the element so ReadToDescendant
					// searches its children rather than failing on an attribute node.
					reader.MoveToElement();

					if (reader.ReadToDescendant("DeviceModels"))
					{
						// This loop keeps reading until the end of the document, not just the
						// DeviceModels subtree, so a matching group element anywhere later is also
						// handled.
						while (reader.Read())
						{
							if (reader.NodeType == XmlNodeType.Element)
							{
								switch (reader.Name)
								{
									case "DeviceConfigurationGroups":
										// The first group is found as a descendant of the list and the
										// rest as its siblings; empty groups have nothing to read.
										if (reader.ReadToDescendant("DeviceConfigurationGroup")) do
										{
											if (!reader.IsEmptyElement)
											{
												// Groups without a Name attribute are skipped
												// entirely, since the name becomes the category of
												// every device inside.
												if (reader.MoveToAttribute(Xml_Name))
												{
													string groupName = reader.Value;

													reader.MoveToElement();
													// Each DeviceConfiguration child is parsed with the
													// group name as category; null results (unknown
													// sub-type, overflow, parse errors) are dropped.
													if (reader.ReadToDescendant("DeviceConfiguration")) do
													{
														var sys = ParseDeviceConfigurationV2(reader, groupName);
														if (sys != null) devTypes.Add(sys);
													} while (reader.ReadToNextSibling("DeviceConfiguration"));
												}
											}
										} while (reader.ReadToNextSibling("DeviceConfigurationGroup"));
										break;
									// Type groups reuse the DeviceConfigurationGroup element name
									// for the group, but their children are DeviceConfig elements
									// handled by ParseDeviceTypeV2.
									case "DeviceTypeGroups":
										if (reader.ReadToDescendant("DeviceConfigurationGroup")) do
										{
											if (!reader.IsEmptyElement)
											{
												if (reader.MoveToAttribute(Xml_Name))
												{
													string groupName = reader.Value;

													reader.MoveToElement();
													if (reader.ReadToDescendant(Xml_DeviceConfig)) do
													{
														// The parser consumes the element through
														// ReadSubtree, which leaves this reader at the
														// element's end, so ReadToNextSibling moves on to
														// the next DeviceConfig.
														var sys = ParseDeviceTypeV2(reader, groupName);
														if (sys != null) devTypes.Add(sys);
													} while (reader.ReadToNextSibling(Xml_DeviceConfig));
												}
											}
										} while (reader.ReadToNextSibling("DeviceConfigurationGroup"));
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
				// Any exception aborts the whole walk, and the type list built so far is kept.
				// From the user V2 file it instead restarts from scratch on the fallback files and
				// returns that result.
				Logger.Error($"Exception parsing Topology Descriptor: {e.Message}", e);
				if (useChannelHandling)
					return GetDeviceTypes(ph, true);
			}

			//Clear static fields
			_staticDescs.Clear();

			//Sort device types by ManufacturerDisplayName -> DisplayName
			devTypes.Sort((a, b) =>
			{
				// Null manufacturers are treated as the default content string, so they sort
				// together with entries that carry it.
				string manA = a.ManufacturerDisplayName, manB = b.ManufacturerDisplayName;

				if (manA == null) manA = Content_DefaultString;
				if (manB == null) manB = Content_DefaultString;

				// Entries with no real manufacturer sort before all named ones; named
				// manufacturers compare with StringLogicalComparer.
				bool emptyA = manA == Content_DefaultString, emptyB = manB == Content_DefaultString;
				int result;
				if (emptyA && emptyB)
					result = 0;
				else if (emptyA)
					result = -1;
				else if (emptyB)
					result = 1;
				else
					result = StringLogicalComparer.Compare(manA, manB);
				// Ties on manufacturer, including two unnamed ones, fall back to comparing display
				// names.
				return result == 0 ? StringLogicalComparer.Compare(a.DisplayName, b.DisplayName) : result;
			});

			return devTypes.ToArray();
		}

		/// <summary>
		/// Platform DeviceTypes Descriptions
		/// </summary>
		/// <returns></returns>
		private static IEnumerable<ISystemDeviceType> GetBasicDeviceTypes()
		{
			// Both built-ins share an 80 by 80 by 5 size, a single 1 by 1 cell, start address 0,
			// and no light states, clip, readout or overrides; they differ only in function type,
			// channel count, mapping and fader.
			var retList = new List<ISystemDeviceType>();

			// Positional factory arguments follow the same order the parsers use: category,
			// manufacturer, name, content tag, sub-type id, hide flag.
			var devTypeRGB = Factory.Create(
				Content_DefaultString,
				null,
				Torverex_DeviceTypeSubName_Generic,
				null,
				Torverex.OldRenderEngine.Killustrator.Topology.DeviceTypeIds.KDeviceType_Devices_DMX_Rgb_Basic3Channel_Generic1Dev,
				false,
				null,
				null
			);

			// Three channels from start address 0 give the end address 3 passed below.
			DmxSystemDeviceTypeConfigurator.Configure(
				devTypeRGB,
				DmxRgbFaderFunctionDescriptor.Type, // Function Type
				1, // Rows
				1, // Columns
				80, // X Size
				80,  // Y Size
				5d,  // Z Size
				false, // No light states
				false, // No Clip
				false, // No ReadOut
				false, // No single byte mapping
				3,  // Num Channels
				ColorDefaults.DefaultDmxrgb24ChannelMapping, // Mapping
				ColorDefaults.GenericRgbFaderFunc, // Fader Function
				0, // Start Address
				3,  // End Address
				null, // No fader channel overrides
				false
			);

			retList.Add(devTypeRGB);

			// Same layout as the RGB fixture, but with four channels, so the end address is 4.
			var devTypeRGBW = Factory.Create(
				Content_DefaultString,
				null,
				Torverex_DeviceTypeSubName_Generic,
				null,
				Torverex.OldRenderEngine.Killustrator.Topology.DeviceTypeIds.KDeviceType_Devices_DMX_Rgbw_Basic4Channel_Generic1Dev,
				false,
				null,
				null
			);

			DmxSystemDeviceTypeConfigurator.Configure(
				devTypeRGBW,
				DmxRgbwFaderFunctionDescriptor.Type, // Function Type
				1, // Rows
				1, // Columns
				80, // X Size
				80,  // Y Size
				5d,  // Z Size
				false, // No light states
				false, // No Clip
				false, // No ReadOut
				false, // No single byte mapping
				4,  // Num Channels
				ColorDefaults.DefaultDmxrgbw32ChannelMapping, // Mapping
				ColorDefaults.GenericRgbwFaderFunc, // Fader Function
				0, // Start Address
				4,  // End Address
				null, // No fader channel overrides
				false
			);

			retList.Add(devTypeRGBW);

			return retList;
		}

		//Xml Element Parameter Helper functions
		private static double GetDoubleAttribute(this XmlReader reader, String attrName)
		{
			// Every attribute helper follows the same pattern. It moves to the attribute, parses
			// it with the invariant culture, and always moves back to the element in finally.
			// Later lookups, ReadSubtree and ReadToDescendant all expect the reader on the
			// element.
			if (reader.MoveToAttribute(attrName))
			{
				try
				{
					return Double.Parse(reader.Value, CultureInfo.InvariantCulture);
				}
				catch (Exception e)
				{
					// Parse failures become XmlException so the parsers' XmlException handlers
					// catch them, with the original error kept as inner exception.
					throw new XmlException($"XML Attribute '{attrName}' is not an Double!", e);
				}
				finally
				{
					reader.MoveToElement();
				}
			}
			// A missing required attribute is also an XmlException, so one absent attribute
			// rejects the whole entry.
			throw new XmlException($"XML Attribute '{attrName}' not found!");
		}

		private static Int32 GetIntAttribute(this XmlReader reader, String attrName)
		{
			if (reader.MoveToAttribute(attrName))
			{
				try
				{
					return Int32.Parse(reader.Value, CultureInfo.InvariantCulture);
				}
				catch (Exception e)
				{
					throw new XmlException($"XML Attribute '{attrName}' is not an Integer!", e);
				}
				finally
				{
					reader.MoveToElement();
				}
			}
			throw new XmlException($"XML Attribute '{attrName}' not found!");
		}

		private static Int32? GetIntAttribute(this XmlReader reader, String attrName, Boolean optional)
		{
			if (reader.MoveToAttribute(attrName))
			{
				try
				{
					return Int32.Parse(reader.Value, CultureInfo.InvariantCulture);
				}
				catch (Exception e)
				{
					throw new XmlException($"XML Attribute '{attrName}' is not an Integer!", e);
				}
				finally
				{
					reader.MoveToElement();
				}
			}

			// With optional set, an absent attribute yields null, but a present, malformed value
			// still throws.
			return optional ? (Int32?)null : throw new XmlException($"XML Attribute '{attrName}' not found!");
		}

		private static UInt32 GetUIntAttribute(this XmlReader reader, String attrName)
		{
			if (reader.MoveToAttribute(attrName))
			{
				try
				{
					// A negative value such as "-1" fails UInt32 parsing and is reported as not an
					// integer.
					return UInt32.Parse(reader.Value, CultureInfo.InvariantCulture);
				}
				catch (Exception e)
				{
					throw new XmlException($"XML Attribute '{attrName}' is not an Integer!", e);
				}
				finally
				{
					reader.MoveToElement();
				}
			}
			throw new XmlException($"XML Attribute '{attrName}' not found!");
		}

		private static String GetStringAttribute(this XmlReader reader, String attrName)
		{
			if (reader.MoveToAttribute(attrName))
			{
				try
				{
					// The value is captured before finally moves the reader back, so the element
					// move does not change what is returned.
					return reader.Value;
				}
				finally
				{
					reader.MoveToElement();
				}
			}
			throw new XmlException($"XML Attribute '{attrName}' not found!");
		}

		private static String? GetStringAttribute(this XmlReader reader, String attrName, Boolean optional)
		{
			if (reader.MoveToAttribute(attrName))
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
			// Optional strings return null when absent; a present but empty attribute returns the
			// empty string.
			return optional ? (String)null : throw new XmlException($"XML Attribute '{attrName}' not found!");
		}

		/// <summary>
		/// Parses one DeviceConfig entry of a type group into a device type and records its mapping
		/// data in _staticDescs. Width, Height, Depth, Name, TypeSubName and InsertChannelsAfter
		/// are required; a missing one rejects the entry.
		/// </summary>
		private static ISystemDeviceType? ParseDeviceTypeV2(XmlReader reader, string category)
		{
			try
			{
				//First, get all the attributes
				var attrWidth = reader.GetDoubleAttribute(Xml_Size_Horizontal);
				var attrHeight = reader.GetDoubleAttribute(Xml_Size_Vertical);
				var attrDepth = reader.GetDoubleAttribute(Xml_Size_Depth);

				var name = reader.GetStringAttribute(Xml_Name);
				var attrFuncSubName = reader.GetStringAttribute(Xml_Device_FunctionSubName_Attr);
				// FunctionType is not a function name here; further down it is parsed as a
				// timestamp used to resolve duplicate sub-type names.
				var attrFuncType = reader.GetStringAttribute(Xml_Device_FunctionType_Attr, true);

				var attrModel = reader.GetIntAttribute(Xml_Modelconfigure_Attr, true);
				var attrHide = reader.GetIntAttribute(Xml_Hide_Attr, true);

				bool hide = attrHide.HasValue && attrHide.Value != 0;
				bool modelsubconfig = attrModel.HasValue && attrModel.Value != 0;

				var manifacturer = reader.GetStringAttribute(Xml_Displayname, true);
				var contentTag = reader.GetStringAttribute(Xml_ContentTag_Attr, true);

				DeviceFunctionType funcType = null;

				// InsertChannelsAfter is later reused as the per-cell channel count (funcTypeRead)
				// and also fills the end-address slot of Configure.
				var attrPadAfter = reader.GetUIntAttribute(Xml_Channel_PadAfter_Attr);

				// Starts at the maximum and is lowered to the smallest zero-based channel offset
				// seen. For example, indices "3", "4" and "5" give offsets 2, 3 and 4, so the
				// start address is 2.
				var attrStartAddress = UInt32.MaxValue;
				var attrChangeStates = false;
				var attrClip = false;
				var attrReadout = false;
				DmxChannelMapping chanMapping = null;
				DeviceFunctionChannelDescriptor faderFunc = null;

				// A non-positive depth is replaced by 1.
				if (attrDepth <= 0d)
					attrDepth = 1;

				var mappingDescriptors = new List<DmxChannelMappingDescriptor>();

				//Read device function specifics

				var devTypeXmlReader = reader.ReadSubtree();

				// The element's subtree is loaded into a document so its function children can be
				// iterated without moving the main reader around.
				var xmlDoc = new XmlDocument();
				xmlDoc.Load(devTypeXmlReader);

				XmlElement xmlRootNode = xmlDoc.DocumentElement;
				if (xmlRootNode == null)
					return null;

				foreach (XmlElement funcNode in xmlRootNode.ChildNodes.OfType<XmlElement>())
				{
					// Unknown child elements are ignored. A device mixing RgbFaderFunction and
					// DimmerFunction children is rejected with null.
					switch (funcNode.Name)
					{
						default:
							continue;
						case "RgbFaderFunction":
							if (funcType != null && funcType != DmxRgbFaderFunctionDescriptor.Type)
								return null;

							funcType = DmxRgbFaderFunctionDescriptor.Type;
							var chanType = funcNode.GetAttribute(Xml_Name);
							var mappingchanIndexStr = funcNode.GetAttribute(Xml_ChannelIndex_Attr);
							var channelType = funcNode.GetAttribute(Xml_ChannelType_Attr);
							// These two lookups have no effect; their results are not kept.
							funcNode.GetAttribute(Xml_Channel_Clip_Attr);
							funcNode.GetAttribute(Xml_Channel_Readout_Attr);

							// Only "data" channels produce mappings, but the function type has
							// already been set by this point even when the channel is skipped.
							if(channelType != Xml_ChannelTypeValue_Data) continue;

							var cType = ParseCType(chanType);
							int mappingchanIndex;

							// XML indices are one-based. Zero, negative, non-numeric indices and
							// color names not in the color dictionary are ignored. Index "1"
							// becomes offset 0.
							if (cType != null && Int32.TryParse(mappingchanIndexStr, out mappingchanIndex) && mappingchanIndex > 0)
							{
								mappingchanIndex--;

								mappingDescriptors.Add(new DmxChannelMappingDescriptor(
									mappingchanIndex,
									1,
									ColorDefaults.DmxChannelEncoding,
									cType
								));

								attrStartAddress = Math.Min((UInt32)mappingchanIndex, attrStartAddress);
							}
							break;
						case "DimmerFunction":
							if (funcType != null && funcType != DmxIntensityFaderFunctionDescriptor.Type)
								return null;

							funcType = DmxIntensityFaderFunctionDescriptor.Type;
							chanType = funcNode.GetAttribute(Xml_Name);
							mappingchanIndexStr = funcNode.GetAttribute(Xml_ChannelIndex_Attr);
							channelType = funcNode.GetAttribute(Xml_ChannelType_Attr);
							funcNode.GetAttribute(Xml_Channel_Clip_Attr);
							funcNode.GetAttribute(Xml_Channel_Readout_Attr);

							if(channelType != Xml_ChannelTypeValue_Data) continue;

							// "Dimming" is accepted as a synonym for "Intensity". Unlike colors,
							// unknown dimmer channel names fall back to the generic intensity
							// channel instead of being dropped.
							if (chanType == IntensityChannel_Compat)
								chanType = IntensityChannel_Std;

							cType = ParseCType(chanType) ?? IntensityDefaults.IntensityChannel;

							if (Int32.TryParse(mappingchanIndexStr, out mappingchanIndex) && mappingchanIndex > 0)
							{
								mappingchanIndex--;

								mappingDescriptors.Add(new DmxChannelMappingDescriptor(
									mappingchanIndex,
									1,
									IntensityDefaults.DmxChannelEncoding,
									cType
								));

								attrStartAddress = Math.Min((UInt32)mappingchanIndex, attrStartAddress);
							}
							break;
					}
				}


				// Without any usable channel the entry yields nothing; the debug message is
				// written only for entries that are not hidden.
				if (mappingDescriptors.Count == 0)
				{
					if (hide) return null;

					Logger.Debug("Device Type '" + name + "' (" + category + ") in descriptor does no specify any functions!");
					return null;
				}

				//Represent special cases in channel mapping and fader function
				if (funcType == DmxIntensityFaderFunctionDescriptor.Type)
				{
					//Test for fake RGBW
					if (mappingDescriptors.Any(a => a.ChannelType == ColorDefaults.DefaultChannelsColdWhite) &&
					    mappingDescriptors.Any(a => a.ChannelType == ColorDefaults.DefaultChannelsWarmWhite))
					{
						// Dimmer channels that include both cold white and warm white are
						// reinterpreted as a color fader with color encoding. Otherwise every
						// dimmer channel is rewritten as the generic intensity channel, whatever
						// name it had.
						funcType = DmxRgbFaderFunctionDescriptor.Type;
						mappingDescriptors = new List<DmxChannelMappingDescriptor>(
							mappingDescriptors.Select(a => new DmxChannelMappingDescriptor(a.Offset, a.Length, ColorDefaults.DmxChannelEncoding, a.ChannelType)));
					}
					else //Revert to Intensity
					{
						mappingDescriptors = new List<DmxChannelMappingDescriptor>(
							mappingDescriptors.Select(a => new DmxChannelMappingDescriptor(a.Offset, a.Length, IntensityDefaults.DmxChannelEncoding, IntensityDefaults.IntensityChannel)));
					}
				}

				//Validate channel mapping
				if (funcType == DmxRgbFaderFunctionDescriptor.Type)
				{
					//4 Channel, RGBW when enough channels of specific types
					if (ValidateRgbwMapping(mappingDescriptors))
					{
						// An exact four-channel red, green, blue and white set becomes an RGBW
						// fader. Its name joins the first letter of each channel type in declared
						// order, so Red, Green, Blue, White gives "RGBW" and the mapping "32-Bit
						// (RGBW)".
						funcType = DmxRgbwFaderFunctionDescriptor.Type;
						var faderName = mappingDescriptors.Select(a => a.ChannelType).Aggregate("", (s, type) => s + type.Name.Substring(0, 1));

						chanMapping = new DmxChannelMapping($"{mappingDescriptors.Count * 8}-Bit ({faderName})", mappingDescriptors);

						faderFunc = new RgbwDeviceFunctionDescriptor(
							new ColorProfile("Colormixing: " + faderName,
								mappingDescriptors.Select(a => a.ChannelType)
							)
						);
					}
					else
					{
						// A mapping matching a predefined color mapping reuses that mapping's
						// predefined fader function. Any other channel set gets a custom mapping
						// and a color profile named from channel initials, 8 bits per channel.
						chanMapping = GetDefaultChannelMapping(mappingDescriptors);

						//Test if channel mapping is known
						if (chanMapping != null)
							faderFunc = ColorDefaults.DefaultFaderFuncPerMapping[chanMapping];
						else
						{
							var faderName = mappingDescriptors.Select(a => a.ChannelType).Aggregate("", (s, type) => s +  type.Name.Substring(0, 1));

							chanMapping = new DmxChannelMapping($"{mappingDescriptors.Count * 8}-Bit ({faderName})", mappingDescriptors);

							faderFunc = new ColorDeviceFunctionDescriptor(
								new ColorProfile("Colormixing: " + faderName,
									mappingDescriptors.Select(a => a.ChannelType)
								)
							);
						}
					}
				}
				else if(funcType == DmxIntensityFaderFunctionDescriptor.Type)
				{
					// Intensity accepts a predefined mapping, or a single channel as an 8-bit
					// identity mapping; two or more channels matching no predefined mapping reject
					// the entry.
					chanMapping = GetDefaultIntensityChannelMapping(mappingDescriptors);

					//Test if channel mapping is known
					if (chanMapping != null)
						faderFunc = IntensityDefaults.DefaultFaderFuncPerMapping[chanMapping];

					//Identity mapping
					else if (mappingDescriptors.Count == 1)
					{
						chanMapping = new DmxChannelMapping($"{mappingDescriptors.Count * 8}-Bit Intensity Mapping", mappingDescriptors);

						faderFunc = IntensityDefaults.GenericIntensityFaderFunc;
					}
					else return null;
				}

				// The per-cell channel count is the InsertChannelsAfter value read above.
				var funcTypeRead = attrPadAfter;
				DateTime dtd;
				// The FunctionType text is read as a yyyyMMddHHmmss stamp. A missing or malformed
				// value becomes DateTime.MinValue, which marks the entry as having no stamp.
				if (!DateTime.TryParseExact(attrFuncType, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtd))
				{
					dtd = DateTime.MinValue;
				}

				var g = new GroupingStoredData()
				{
					useMapping = chanMapping,
					fader = faderFunc,
					functionType = funcType,
					attributes = funcTypeRead,
					timestamp = dtd,
				};

				GroupingStoredData gsd;
				// For a repeated sub-type name, a missing stamp on either side rejects the new
				// entry and keeps the stored one. Otherwise the newer stamp replaces the stored
				// data, yet the new device type is still returned. Stored 20200101000000 against
				// new 20190101000000 keeps the stored data but still creates the device.
				if (_staticDescs.TryGetValue(attrFuncSubName, out gsd))
				{
					if (g.timestamp == DateTime.MinValue || gsd.timestamp == DateTime.MinValue)
					{
						Logger.WarnFormat("Device Type {0} ({1}) already exists, but STD version is not in registry format, ignoring...", attrFuncSubName, name);
						return null;
					}

					if (g.timestamp > gsd.timestamp)
					{
						_staticDescs[attrFuncSubName] = g;
					}
				}
				else
				{
					_staticDescs.Add(attrFuncSubName, g);
				}

				if (funcType != null)
				{
					var retDevType = Factory.Create(
						category,
						manifacturer,
						name,
						contentTag,
						attrFuncSubName,
						hide, null, null);

					// Type entries are configured as a single 1 by 1 cell without light states,
					// clip or readout. The smallest offset fills the start slot, and the
					// InsertChannelsAfter value fills the end slot.
					DmxSystemDeviceTypeConfigurator.Configure(
						retDevType,
						funcType,
						1,
						1,
						attrHeight,
						attrWidth,
						attrDepth,
						attrChangeStates,
						attrClip,
						attrReadout,
						false,
						funcTypeRead,
						chanMapping,
						faderFunc,
						attrStartAddress,
						attrPadAfter,
						null,
						modelsubconfig);

					return retDevType;
				}
			}
			catch (XmlException e)
			{
				// Only XmlException is handled here; any other exception propagates to
				// GetDeviceTypes and aborts the whole descriptor.
				Logger.Error($"Exception parsing Topology Descriptor: {e.Message}", e);
			}
			return null;
		}

		/// <summary>
		/// True only for exactly four channels covering red, green, blue and white. A set such as
		/// red, green, blue, red fails because white is never seen.
		/// </summary>
		private static bool ValidateRgbwMapping(List<DmxChannelMappingDescriptor> mapping)
		{
			if (mapping.Count == 4)
			{
				bool red = false, blue = false, green = false, white = false;

				foreach (var channel in mapping)
				{
					if (channel.ChannelType == ColorDefaults.DefaultChannelsRed)
						red = true;
					else if (channel.ChannelType == ColorDefaults.DefaultChannelsGreen)
						green = true;
					else if (channel.ChannelType == ColorDefaults.DefaultChannelsBlue)
						blue = true;
					else if (channel.ChannelType == ColorDefaults.DefaultChannelsWhite)
						white = true;
				}

				return red && blue && green && white;
			}
			return false;
		}

		/// <summary>
		/// Parses one device configuration entry into a device type using data that
		/// ParseDeviceTypeV2 stored under the same sub-type name. An unknown name silently yields
		/// null. The DeviceConfig attribute carries an embedded XML document with escaped quotes.
		/// </summary>
		private static ISystemDeviceType? ParseDeviceConfigurationV2(XmlReader reader, string category)
		{
			try
			{
				//First, get all the attributes
				var attrWidth = reader.GetDoubleAttribute(Xml_Size_Horizontal);
				var attrHeight = reader.GetDoubleAttribute(Xml_Size_Vertical);
				var attrDepth = reader.GetDoubleAttribute(Xml_Size_Depth);

				var devTypeSubName = reader.GetStringAttribute(Xml_DeviceTypeSubName);
				var manifacturer = reader.GetStringAttribute(Xml_Displayname, true);
				var name = reader.GetStringAttribute(Xml_Name);
				var contentTag = reader.GetStringAttribute(Xml_ContentTag_Attr, true);
				var attrHide = reader.GetIntAttribute(Xml_Hide_Attr, true);
				bool hide = attrHide.HasValue && attrHide.Value != 0;
				var modeSub = reader.GetIntAttribute(Xml_Modelconfigure_Attr, true);
				var modeSubconfig = modeSub.GetValueOrDefault() != 0;

				if (attrDepth <= 0d)
					attrDepth = 1;

				// Backslash-escaped quotes are turned back into plain quotes before the embedded
				// XML is parsed.
				var docReader = XmlReader.Create(new StringReader(reader.GetStringAttribute(Xml_DeviceConfig).Replace("\\\"", "\"")));
				int numRows = 1, numCols = 1;

				// Without a DisplayConfig element the entry yields null; all grid and channel
				// attributes are read from that element.
				if (docReader.ReadToFollowing(Xml_DeviceConfig_DisplayConfig))
				{
					numCols = docReader.GetIntAttribute(Xml_DeviceConfig_Columns);
					numRows = docReader.GetIntAttribute(Xml_DeviceConfig_Rows);

					DeviceFunctionType functionType = null;

					UInt32 functionTypeRead = 0;

					DmxChannelMapping chanMapping = null;
					DeviceFunctionChannelDescriptor faderFunc = null;

					GroupingStoredData g;
					// The stored mapping, fader, function type and per-cell channel count from the
					// type entry drive this configuration; without them functionType stays null
					// and nothing is created.
					if (_staticDescs.TryGetValue(devTypeSubName, out g))
					{
						chanMapping = g.useMapping;
						functionType = g.functionType;
						faderFunc = g.fader;
						functionTypeRead = g.attributes;
					}

					if (functionType != null)
					{
						var attrChangeStates = docReader.GetIntAttribute(Xml_Device_State_Attr) != 0;
						var attrClip = docReader.GetStringAttribute(Xml_Channel_Clip_Attr) == Xml_Channel_Mode_Min;

						var attrReadout = docReader.GetIntAttribute(Xml_Device_Readout_Attr) != 0;
						var attrSingleByte = docReader.GetIntAttribute(Xml_Device_SingleByteMapping_Attr) != 0;
						var attrPadBefore = docReader.GetUIntAttribute(Xml_Channel_PadBefore_Attr);
						var attrPadAfter = docReader.GetUIntAttribute(Xml_Channel_PadAfter_Attr);

						// End address = channels before + cells × channels per cell + channels
						// after. For example, 1 before, a 2 by 3 grid, 4 channels per cell and 2
						// after give 1 + 24 + 2 = 27.
						var attrStartAddress = attrPadBefore + (UInt32) (numCols*numRows)*functionTypeRead + attrPadAfter;

						// Called after all DisplayConfig attributes are read, because parsing the
						// overrides moves docReader down into child elements.
						var faderChannelOverrides = ParseFaderChannelOverrides(docReader);

						// Anything ending past 512 channels, the size of one DMX universe, is
						// dropped; the debug message appears only for entries that are not hidden.
						if (attrStartAddress > 512)
						{
							if(!hide) Logger.DebugFormat("Device Type '{0}' (ESID '{1}') will cause overlap in patch bay -> ignoring...", name, category);
							return null;
						}

						var retDevType = Factory.Create(
							category,
							manifacturer,
							name,
							contentTag,
							devTypeSubName,
							hide, null, null);

						// Sizes are divided by the grid so they describe one cell. The
						// channels-before count becomes the start address and the computed sum the
						// end address.
						DmxSystemDeviceTypeConfigurator.Configure(
							retDevType,
							functionType,
							numRows,
							numCols,
							attrHeight/numRows,
							attrWidth/numCols,
							attrDepth,
							attrChangeStates,
							attrClip,
							attrReadout,
							attrSingleByte,
							functionTypeRead,
							chanMapping,
							faderFunc,
							attrPadBefore,
							attrStartAddress,
							faderChannelOverrides,
							modeSubconfig
						);

						return retDevType;
					}
				}
			}
			catch (XmlException e)
			{
				// Parse problems in one configuration are logged as a warning and reject only that
				// entry.
				Logger.Warn($"Parsing error in Topology Descriptor File: {e.Message}", e);
			}
			return null;
		}

		/// <summary>
		/// A HardwareChannels value of 0 means no overrides (null). A missing attribute throws.
		/// Otherwise each HardwareChannel child adds type → (index → value).
		/// </summary>
		private static Dictionary<int, Dictionary<int,int>>? ParseFaderChannelOverrides(XmlReader reader)
		{
			if (reader.GetIntAttribute(Xml_Device_FaderOverrides_Attr) == 0)
				return null;

			var ret = new Dictionary<int, Dictionary<int, int>>();

			if (reader.ReadToDescendant(Xml_Channel_Override))
			{
				do
				{
					var type = reader.GetIntAttribute(Xml_Channel_OverrideType_Attr);
					var index = reader.GetIntAttribute(Xml_ChannelIndex_Attr);
					var value = reader.GetIntAttribute(Xml_Channel_OverrideValue_Attr);

					if (!ret.ContainsKey(type))
						ret.Add(type, new Dictionary<int, int>());

					// A repeated type and index pair keeps the last value; a flagged entry without
					// children yields an empty dictionary.
					ret[type][index] = value;
				}
				while (reader.ReadToNextSibling(Xml_Channel_Override));
			}
			return ret;
		}

		private static ChannelType? ParseCType(string type)
		{
			// Matches the exact channel-type name against the color dictionary keys; no match
			// gives null.
			return ColorDefaults.ColorChannelDictionary.Keys.FirstOrDefault(a => a.Name == type);
		}

		private static DmxChannelMapping? GetDefaultChannelMapping(ICollection<DmxChannelMappingDescriptor> descriptor)
		{
			// Returns the first predefined color mapping whose channels and the descriptors
			// contain each other. Since this is a containment check both ways, a list with a
			// repeated descriptor can match a mapping listing it once.
			return
				ColorDefaults.DefaultChannelMappings.Where(a =>
				{
					bool contains = true;
					foreach (var dcm in descriptor)
					{
						if (!a.Channels.Contains(dcm))
						{
							contains = false;
							break;
						}
					}
					return contains;
				}).FirstOrDefault(a => a.Channels.All(descriptor.Contains));
		}

		private static DmxChannelMapping? GetDefaultIntensityChannelMapping(List<DmxChannelMappingDescriptor> descriptor)
		{
			return
				IntensityDefaults.DefaultChannelMappings.Where(a => descriptor.All(d => a.Channels.Contains(d))).FirstOrDefault(a => a.Channels.All(descriptor.Contains));
		}

		/// <summary>
		/// Mapping Toolbox Content String
		/// </summary>
		private const String Content_DefaultString = "1a665a19-a16b-409b-97ec-0e1efc8777c4";

		/// <summary>
		/// Sub type of Device Types that are generic (used as display name)
		/// </summary>
		private const String Torverex_DeviceTypeSubName_Generic = "Generic";

		#region XML Format Strings
		private const string Xml_Size_Horizontal = "Width";
		private const string Xml_Size_Vertical = "Height";
		private const string Xml_Size_Depth = "Depth";
		
		private const string Xml_ChannelIndex_Attr = "Index";
		private const string Xml_ContentTag_Attr = "ContentTag";
		private const string Xml_Hide_Attr = "HideToolbox";
		private const string Xml_Modelconfigure_Attr = "ModelSubConfigure";
		private const string Xml_Device_FunctionType_Attr = "FunctionType";
		private const string Xml_Device_FunctionSubName_Attr = "TypeSubName";
		private const string Xml_Device_State_Attr = "LightState";
		private const string Xml_Device_SingleByteMapping_Attr = "SingleByteEvaluation";
		private const string Xml_Device_Readout_Attr = "HardwareReadout";
		private const string Xml_Device_FaderOverrides_Attr = "HardwareChannels";
		private const string Xml_Channel_PadBefore_Attr = "InsertChannelsBefore";
		private const string Xml_Channel_PadAfter_Attr = "InsertChannelsAfter";
		private const string Xml_Channel_Clip_Attr = "ClipRGB";
		/// <summary>
		/// Uses the same attribute name as Xml_Device_Readout_Attr; this one is read on function
		/// nodes, the other on DisplayConfig.
		/// </summary>
		private const string Xml_Channel_Readout_Attr = "HardwareReadout";
		private const string Xml_Channel_Override = "HardwareChannel";
		private const string Xml_Channel_OverrideType_Attr = "ControlledType";
		private const string Xml_Channel_OverrideValue_Attr = "Value";

		private const string Xml_ChannelTypeValue_Data = "data";
		
		private const string Xml_Channel_Mode_Min = "min";

		private const string Xml_ChannelType_Attr = "ChannelType";
		private const string Xml_Name = "Name";

		/// <summary>
		/// Alias accepted on dimmer channels and rewritten to IntensityChannel_Std before lookup.
		/// </summary>
		private const string IntensityChannel_Compat = "Dimming";
		private const string IntensityChannel_Std = "Intensity";

		private const string Xml_Displayname = "DisplayName";

		private const string Xml_DeviceTypeSubName = "SubTypeName";

		private const string Xml_DeviceConfig = "DeviceConfig";
		private const string Xml_DeviceConfig_DisplayConfig = "DisplayConfig";
		private const string Xml_DeviceConfig_Rows = "Rows";
		private const string Xml_DeviceConfig_Columns = "Columns";

#endregion

		/// <summary>
		/// Holds what a type entry contributes to configurations sharing its sub-type name.
		/// attributes is the per-cell channel count, and a timestamp of DateTime.MinValue means the
		/// entry had no valid stamp.
		/// </summary>
		struct GroupingStoredData
		{
			public DmxChannelMapping? useMapping;
			public DeviceFunctionChannelDescriptor fader;
			public DeviceFunctionType functionType;
			public UInt32 attributes;
			public DateTime timestamp;
		}

		/// <summary>
		/// Filled only while GetDeviceTypes runs and cleared after a completed pass; configuration
		/// parsing depends on it holding the type entries read earlier.
		/// </summary>
		private static Dictionary<string, STD.GroupingStoredData> _staticDescs;
		/// <summary>
		/// Logger and factory are created on first use and then reused by every call.
		/// </summary>
		private static ILog Logger => _logger ?? (_logger = LogManager.GetLogger(CallerModule, COMPNAME)); private static ILog? _logger;
		private static ISystemDeviceTypeFactory Factory => _factory ?? (_factory = new SystemDeviceTypeFactory()); private static ISystemDeviceTypeFactory? _factory;

		private const string CallerModule = "OldRenderer.Dmx.Topology";
		private const string COMPNAME = "OldRenderer.Dmx.Topology.STD";
	}
}
