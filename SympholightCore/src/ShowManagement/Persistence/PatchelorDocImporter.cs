/*
 * Reads a PatchelorDoc XML file, turns it into persistent system, layout and (optionally) wire
 * models, and passes them to the show file manager as a patch. Import picks out the "devices",
 * "Universes" and "Sections" children of the root. TranslateSections runs first and fills the
 * shared per-universe slave lists, the item-Id-to-GUID map, the wire links and the chain starts.
 * TranslateUniverses then records the universe sizes, and TranslateDevices attaches controllers to
 * the filled slave lists through CreateUniverse. Unknown fixture types pile up in an instance
 * field and are reported once the patch has been imported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Media;
using System.Xml;
using Torverex.Base.Data.Arrangement;
using Torverex.Contracts.Internal.ShowManagement;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Description;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.OldRenderEngine;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using log4net;
using log4net.Core;
using SympholightCore.ShowManagement.Persistence.LayoutModel;
using SympholightCore.ShowManagement.Persistence.SystemModel;
using SympholightCore.ShowManagement.Persistence.WireModel;

namespace SympholightCore.ShowManagement.Persistence
{
    public class PatchelorDocImporter : IPatchelorDocImporter
    {

        /// <summary>
        /// Detail messages go to this logger through the Log helper; the "Notify" logger below only
        /// gets the summary warnings about duplicate wire links and unknown fixtures.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger("Log", "Import");
        private readonly ILog _notify = LogManager.GetLogger("Notify", "Import");

        /// <summary>
        /// Keyed by manufacturer, with a set of fixture names as the value, so a manufacturer/name
        /// pair met many times is counted and logged once.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _unknownFixturesDictionary =
            new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Device type names whose port names put a space before the port number;
        /// GetBusInterfaceName matches device.Type against these strings exactly.
        /// </summary>
        private static HashSet<string> _symplTypesWithBlankInPortName =
            new HashSet<string>
            {
                "SYMPL dmx Node",
                "SYMPL e:pix Node",
                "SYMPL pixel Node",
                "Dot XLQ Pixel Distributor",
                "Allegro Dot Pxl Distributor",
                "Allegro Dot XS Pxl Distributor – SP",
                "Allegro Dot Pxl Distributor – MP",
                "Allegro Dot XS Pxl Distributor – MP",
                "SYMPL pro Node",
                "SYMPL pro Node e:pix",
                "SYMPL essential Node",
                "SYMPL essential2 Node",
                "SYMPL pure Node Sales Sample",
                "SYMPL pure Node",
                "SYMPL bridge Node",
                "SYMPL fd Node",
                "Pixel Distributor Pro 8",
            };

        /// <summary>
        /// Used to look up fixture types by manufacturer and name, and to read the current
        /// persistent system model version.
        /// </summary>
        private readonly ISystemModel _systemModel;
        /// <summary>
        /// Only read to get the current persistent layout model version during Import.
        /// </summary>
        private readonly Torverex.Devices.Arrangement.LayoutModel _layoutModel;
        private readonly IShowFileManager _showFileManager;
        /// <summary>
        /// Maps the PatchelorDoc "type" attribute of a controller to a device type; filled once in
        /// the constructor.
        /// </summary>
        private Dictionary<string, ISystemDeviceType> _deviceMapping;
        /// <summary>
        /// Per type string, a hardware id that TranslateDevices formats into the "Unique Hardware
        /// ID" of Sympl bus interfaces.
        /// </summary>
        private Dictionary<string, ushort> _symplHardwareTypeMapping;
        /// <summary>
        /// Device types for which CreateUniverse writes master port names with a space before the
        /// number.
        /// </summary>
        private readonly HashSet<ISystemDeviceType> _nonLegacyDevices = new HashSet<ISystemDeviceType>();
        /// <summary>
        /// Holds type names, not type objects, because it is checked against
        /// PersistentSystemModelDevice.Type, which is set from deviceType.Name.
        /// </summary>
        private readonly HashSet<string> _epixDevices = new HashSet<string>();
        /// <summary>
        /// Overrides the default "DMX" or "e:pix" master port base name for the listed type names.
        /// </summary>
        private readonly Dictionary<string, string> _devicesWithCustomPortNames = new Dictionary<string, string>();

        /// <summary>
        /// The mapping tables are built here, so every Import call on this instance reuses them.
        /// </summary>
        public PatchelorDocImporter(ISystemModel systemModel, Torverex.Devices.Arrangement.LayoutModel layoutModel, IShowFileManager showFileManager)
        {
            _systemModel = systemModel;
            _layoutModel = layoutModel;
            _showFileManager = showFileManager;
            CreateDeviceMapping();
        }

        /// <summary>
        /// Returns InvalidParameters only when the file is missing; a file that is not well-formed
        /// XML makes XmlDocument.Load throw instead of returning a result.
        /// </summary>
        public LoadShowResult Import(String path, Boolean importWires = false)
        {
            if (!File.Exists(path))
            {
                return LoadShowResult.InvalidParameters;
            }

            // universes maps universe id to channel count; devicesGuids maps PatchelorDoc item Id
            // to the new device GUID; pdocWires maps an item Id to the Id of the item that names
            // it in LinkedTo; pdocChains holds chain-start item Ids with their layout ID.
            var universes = new Dictionary<uint, uint>();
            var devicesGuids = new Dictionary<uint, Guid>();
            var pdocWires = new Dictionary<uint, uint>();
            var pdocChains = new List<KeyValuePair<uint, Guid>>();

            var systemModel = new PersistentSystemModel
            {
                Devices = new List<PersistentSystemModelDevice>(),
                BusConnections = new List<PersistentSystemModelBusConnection>()
            };

            var layoutModel = new PersistentLayoutModel
            {
                Layouts = new List<PersistentLayout>()
            };

            var wireModel = new PersistentWireModel
            {
                Chains = new List<PersistentChain>(),
                Wires = new List<PersistentWire>()
            };

            var xmlDoc = new XmlDocument();
            xmlDoc.Load(path);
            var root = xmlDoc.DocumentElement;
            XmlNode devicesRoot = null;
            XmlNode universesRoot = null;
            XmlNode sectionsRoot = null;

            // With a missing root or a different root name, all three section nodes stay null and
            // each Translate method returns at once, so an empty patch still goes to ImportPatch.
            if (root != null && root.Name == "PatchelorDoc")
            {
                // If a child name appears more than once, the later node replaces the earlier one.
                foreach (XmlNode node in root.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "devices":
                            devicesRoot = node;
                            break;

                        case "Universes":
                            universesRoot = node;
                            break;

                        case "Sections":
                            sectionsRoot = node;
                            break;
                    }
                }
            }

            // Universe number to the fixture DMX slave connections placed in it; TranslateSections
            // fills it and TranslateDevices takes entries out as controllers claim them.
            var slaveConnections = new Dictionary<uint, List<PersistentSystemModelBusRoleConnection>>();

            // The order is required: TranslateDevices can only attach controllers to universes
            // that TranslateSections has already filled with fixtures.
            TranslateSections(sectionsRoot, ref systemModel, ref layoutModel, ref slaveConnections, ref devicesGuids, ref pdocWires, ref pdocChains);
            TranslateUniverses(universesRoot, ref universes);
            TranslateDevices(devicesRoot, ref systemModel, ref universes, ref slaveConnections);

            // devicesGuids, pdocWires and pdocChains are filled anyway, but they are only turned
            // into wires and chains when importWires is set.
            if (importWires)
            {
                ConvertToWireModel(ref devicesGuids, ref pdocWires, ref wireModel, ref pdocChains);
            }

            // Get latest version
            var systemModelReader = new SystemModel.PersistentModelReader(_systemModel);
            // The new models are stamped with the versions the current readers report, so they are
            // read as current-format data; the wire model version is fixed at 2.
            systemModel.Version = systemModelReader.GetPersistentModelVersion();
            var layoutModelReader = new Arrangement.PersistentLayoutModelReader(_layoutModel, _systemModel);
            layoutModel.Version = layoutModelReader.GetPersistentModelVersion();
            wireModel.Version = 2;

            // Load show
            var showFile = new PersistentShowFile
            {
                Models = new List<PersistentModel>()
            };

            // The wire model is added only when wires were requested, so a show without wires
            // carries no empty wire model.
            showFile.Models.Add(systemModel);
            showFile.Models.Add(layoutModel);
            if (importWires)
            {
                showFile.Models.Add(wireModel);
            }

            // import show
            var result = _showFileManager.ImportPatch(showFile);
            // This runs after ImportPatch, so unknown fixtures never stop the import. For example,
            // one unknown name under one manufacturer and two under another give three log
            // warnings and one notification with count 3 and the plural "types".
            if (_unknownFixturesDictionary.Count > 0)
            {
                var count = 0;
                foreach (var pair in _unknownFixturesDictionary)
                {
                    var manufacturer = pair.Key;
                    foreach (var fixture in pair.Value)
                    {
                        Log(Level.Warn, $"Import of unknown fixture type '{manufacturer} - {fixture}' skipped.");
                        count++;
                    }
                }

                _notify.Warn(
                    $"{count} unknown or unsupported fixture type{(count > 1 ? "s" : "")} found during patch import. Please make sure that these fixture types are available in the fixture library. Additional informations are stored in the log.");
            }

            return result;
        }

        private void CreateDeviceMapping()
        {
            // Keys are compared case-sensitively with the default comparer, so a type attribute
            // spelled in other letter case is not found; both the spaced names and the dmx_ names
            // map to the same Butler types.
            _deviceMapping = new Dictionary<string, ISystemDeviceType>();

            // Butlers
            _deviceMapping["butler microserver"] = LegacyENetControllerTypes.ButlerClassic;
            _deviceMapping["butler xt"] = LegacyENetControllerTypes.ButlerXt;
            _deviceMapping["butler xt2"] = LegacyENetControllerTypes.ButlerXt2;
            _deviceMapping["butler s2"] = LegacyENetControllerTypes.ButlerS2;

            _deviceMapping["dmx_butler"] = LegacyENetControllerTypes.ButlerClassic;
            _deviceMapping["dmx_butler_xt"] = LegacyENetControllerTypes.ButlerXt;
            _deviceMapping["dmx_butler_xt2"] = LegacyENetControllerTypes.ButlerXt2;
            _deviceMapping["dmx_butler_s2"] = LegacyENetControllerTypes.ButlerS2;
            _deviceMapping["dmx_butler_pro"] = LegacyENetControllerTypes.ButlerPro;
            _deviceMapping["dmx_butler_pro_epix"] = LegacyENetControllerTypes.ButlerProepix;
            _deviceMapping["dmx_butler_lce"] = TiUsbInterfaceTypes.Lce2;

            // Sympl Nodes
            _deviceMapping["dmx_sympl_essential_node"] = SymplNodeTypes.SymplEssential;
            _deviceMapping["dmx_sympl_essential2_node"] = SymplNodeTypes.SymplEssential2;
            _deviceMapping["dmx_sympl_pure_node"] = SymplNodeTypes.SymplPure;
            _deviceMapping["dmx_sympl_fd_node"] = SymplNodeTypes.SymplFastDmx;
            _deviceMapping["dmx_sympl_dmx_node"] = SymplNodeTypes.SymplDmx;
            _deviceMapping["dmx_sympl_dmx_pro_node"] = SymplNodeTypes.SymplProDmx;
            _deviceMapping["dmx_sympl_epix_node"] = SymplNodeTypes.SymplEpix;
            _deviceMapping["dmx_sympl_epix_pro_node"] = SymplNodeTypes.SymplProEpix;

            // Only these Sympl node types count as non-legacy; in TranslateDevices this flag
            // selects the spaced master port naming.
            _nonLegacyDevices.Add(SymplNodeTypes.SymplEssential);
            _nonLegacyDevices.Add(SymplNodeTypes.SymplEssential2);
            _nonLegacyDevices.Add(SymplNodeTypes.SymplPure);
            _nonLegacyDevices.Add(SymplNodeTypes.SymplFastDmx);
            _nonLegacyDevices.Add(SymplNodeTypes.SymplDmx);
            _nonLegacyDevices.Add(SymplNodeTypes.SymplProDmx);
            _nonLegacyDevices.Add(SymplNodeTypes.SymplEpix);
            _nonLegacyDevices.Add(SymplNodeTypes.SymplProEpix);

            // These names make CreateUniverse treat every universe of such a device as e:pix and
            // add an "e:pix" bus interface on the device.
            _epixDevices.Add(LegacyENetControllerTypes.ButlerProepix.Name);
            _epixDevices.Add(SymplNodeTypes.SymplEpix.Name);
            _epixDevices.Add(SymplNodeTypes.SymplProEpix.Name);

            // Used as the master port base name in place of "DMX"/"e:pix", for example "Out 1" or
            // "DMX1" depending on the naming flag.
            _devicesWithCustomPortNames[SymplNodeTypes.SymplEssential2.Name] = "Out";
            _devicesWithCustomPortNames[SymplNodeTypes.SymplFastDmx.Name] = "Out";
            _devicesWithCustomPortNames[SymplNodeTypes.SymplPixel.Name] = "Out";
            _devicesWithCustomPortNames[LegacyENetControllerTypes.ButlerProepix.Name] = "DMX";

            // Each value is later written as four lowercase hex digits, for example 0x11B becomes
            // "011b"; both e:pix node keys share one value.
            _symplHardwareTypeMapping = new Dictionary<string, ushort>();
            _symplHardwareTypeMapping["dmx_sympl_essential_node"] = 0x213;
            _symplHardwareTypeMapping["dmx_sympl_essential2_node"] = 0x11B;
            _symplHardwareTypeMapping["dmx_sympl_pure_node"] = 0x001B;
            _symplHardwareTypeMapping["dmx_sympl_fd_node"] = 0x0813;
            _symplHardwareTypeMapping["dmx_sympl_dmx_node"] = 0x0001;
            _symplHardwareTypeMapping["dmx_sympl_dmx_pro_node"] = 0x0013;
            _symplHardwareTypeMapping["dmx_sympl_epix_node"] = 0x0101;
            _symplHardwareTypeMapping["dmx_sympl_epix_pro_node"] = 0x0101;
        }

        /// <summary>
        /// Walks each chain from its start item through pdocWires, adds one wire per hop, and gives
        /// all wires of a chain one new chain GUID. A start whose Id is not in devicesGuids, for
        /// example a duplicated Id, skips the whole chain. For items 1 (no link), 2 linked to 1 and
        /// 3 linked to 2, pdocWires is {1→2, 2→3} and the result is wires 1→2 and 2→3 in one chain.
        /// </summary>
        private void ConvertToWireModel(
            ref Dictionary<uint, Guid> devicesGuids,
            ref Dictionary<uint, uint> pdocWires,
            ref PersistentWireModel persistentWireModel,
            ref List<KeyValuePair<uint, Guid>> pdocChains)
        {
            foreach (var keyValuePair in pdocChains)
            {
                var chainID = Guid.NewGuid();
                var chainWasImported = false;
                var currentDeviceId = keyValuePair.Key;
                if (!devicesGuids.TryGetValue(currentDeviceId, out var currentGuid))
                {
                    Log(Level.Warn, "Couldn't find Guid for Chain Start. Chain will not be imported!");
                    continue;
                }

                var firstDeviceGuid = currentGuid;

                // uint.MaxValue acts as the "no further device" marker, the same value
                // TranslateItemData uses for a missing LinkedTo.
                while (currentDeviceId != uint.MaxValue)
                {
                    if (pdocWires.TryGetValue(currentDeviceId, out var target))
                    {
                        var targetGuid = Guid.Empty;
                        if (!devicesGuids.TryGetValue(target, out targetGuid))
                        {
                            // Wires already added for this chain are kept, and the chain is still
                            // recorded below if any were added.
                            Log(Level.Warn, "Couldn't find Guid for Device. Chain import will be canceled!");
                            currentDeviceId = uint.MaxValue;
                            break;
                        }

                        var currentWire = new PersistentWire
                        {
                            Chain = chainID,
                            ID = Guid.NewGuid(),
                            Source = currentGuid,
                            Target = targetGuid
                        };

                        persistentWireModel.Wires.Add(currentWire);
                        chainWasImported = true;
                        // continue in chain
                        currentDeviceId = target;
                        currentGuid = targetGuid;
                    }
                    else
                    {
                        // end of chain is reached
                        currentDeviceId = uint.MaxValue;
                        break;
                    }
                }

                // A start item with no successor yields no wires, so no chain is recorded for it.
                if (chainWasImported)
                {
                    // StartWire is set to the first device's GUID, not to a wire ID.
                    persistentWireModel.Chains.Add(new PersistentChain
                    {
                        ID = chainID,
                        Layout = keyValuePair.Value,
                        StartWire = firstDeviceGuid
                    });
                }
            }
        }

        /// <summary>
        /// Each element child becomes one layout through TranslateSection; the flag is shared
        /// across all sections, so the duplicate-wire warning appears at most once per Import call.
        /// </summary>
        private void TranslateSections(
            XmlNode root,
            ref PersistentSystemModel persistentSystemModel,
            ref PersistentLayoutModel persistentLayoutModel,
            ref Dictionary<uint, List<PersistentSystemModelBusRoleConnection>> slaveConnections,
            ref Dictionary<uint, Guid> devicesGuids,
            ref Dictionary<uint, uint> pdocWires,
            ref List<KeyValuePair<uint, Guid>> pdocChains)
        {
            var duplicateWiresShown = false;
            if (root == null)
            {
                return;
            }

            foreach (XmlNode childNode in root.ChildNodes)
            {
                if (!(childNode is XmlElement currentSection))
                {
                    Log(Level.Error, "XmlNode " + childNode.Name + " can't be parsed to XmlElement: " + childNode.Value);
                    continue;
                }

                TranslateSection(currentSection, ref persistentSystemModel, ref persistentLayoutModel, ref slaveConnections, ref devicesGuids, ref pdocWires, ref pdocChains, ref duplicateWiresShown);
            }
        }

        /// <summary>
        /// Builds one layout from a section, sending items and matrix elements to TranslateItem,
        /// bitmaps to TranslateBitmap and labels to TranslateLabel, and then adds wildcard groups
        /// for the function classes of the placed fixtures.
        /// </summary>
        [SuppressMessage("ReSharper", "LoopCanBeConvertedToQuery")]
        private void TranslateSection(
            XmlElement section,
            ref PersistentSystemModel persistentSystemModel,
            ref PersistentLayoutModel persistentLayoutModel,
            ref Dictionary<uint, List<PersistentSystemModelBusRoleConnection>> slaveConnections,
            ref Dictionary<uint, Guid> devicesGuids,
            ref Dictionary<uint, uint> pdocWires,
            ref List<KeyValuePair<uint, Guid>> pdocChains,
            ref bool duplicateWiresShown)
        {
            // If no Canvas element comes before Items, these stay 0 and the wildcard group frames
            // below have zero size at the origin.
            var canvasLeft = 0.0;
            var canvasTop = 0.0;
            var canvasRight = 0.0;
            var canvasBottom = 0.0;
            var canvasWidth = 0.0;
            var canvasHeight = 0.0;

            XmlElement contentNodes = null;

            // The scan stops at the first "Items" node, so a Canvas placed after Items is never
            // read.
            foreach (XmlNode node in section)
            {
                if (node.Name == "Items")
                {
                    contentNodes = (XmlElement)node;
                    break;
                }

                if (node.Name == "Canvas")
                {
                    TranslateCanvas((XmlElement)node, out canvasLeft, out canvasTop, out canvasRight, out canvasBottom, out canvasWidth, out canvasHeight);
                }
            }

            if (contentNodes == null)
            {
                return;
            }

            // Every imported layout is two-dimensional, shows the background, universe and
            // assembly layers, and locks none of them.
            var layout = new PersistentLayout
            {
                ID = Guid.NewGuid(),
                Items = new List<PersistentLayoutItem>(),
                Images = new List<PersistentImage>(),
                Labels = new List<PersistentLabel>(),
                Groups = new List<PersistentLayoutGroup>(),
                Dimensions = 2,
                Name = section.GetAttribute("Name"),
                IsVisible = LayoutRootLayers.Background | LayoutRootLayers.Universes | LayoutRootLayers.Assembly,
                IsLocked = LayoutRootLayers.None
            };

            // These parse with the current culture and fall back to 0 when the attribute is
            // missing or unreadable.
            double.TryParse(section.GetAttribute("GridX"), out var gridCellSizeX);
            double.TryParse(section.GetAttribute("GridY"), out var gridCellSizeY);
            layout.GridCellSizeX = gridCellSizeX;
            layout.GridCellSizeY = gridCellSizeY;

            var bgLocked = false;
            // One flag for the whole section; a missing or unreadable BGLocked leaves every bitmap
            // of the section unlocked.
            bool.TryParse(section.GetAttribute("BGLocked"), out bgLocked);

            // Collects the first connected function class of each fixture type placed in this
            // section, so each class yields at most one wildcard group.
            var deviceFunctionClasses = new HashSet<IDeviceFunctionClass>();

            foreach (XmlNode item in contentNodes)
            {
                switch (item.Name)
                {
                    // Only "MatrixElement" children are used, and from each only its first child
                    // is treated as an item; other child names are skipped.
                    case "Matrix":
                        foreach (XmlNode child in item.ChildNodes)
                        {
                            if (child.Name.Equals("MatrixElement"))
                            {
                                this.TranslateItem(
                                    child.FirstChild,
                                    ref persistentSystemModel,
                                    ref layout,
                                    ref slaveConnections,
                                    ref devicesGuids,
                                    ref pdocWires,
                                    ref pdocChains,
                                    ref deviceFunctionClasses,
                                    ref duplicateWiresShown);
                            }
                        }

                        break;

                    case "Item":
                        this.TranslateItem(
                            item,
                            ref persistentSystemModel,
                            ref layout,
                            ref slaveConnections,
                            ref devicesGuids,
                            ref pdocWires,
                            ref pdocChains,
                            ref deviceFunctionClasses,
                            ref duplicateWiresShown);
                        break;

                    case "Bitmap":
                        this.TranslateBitmap(
                            item,
                            bgLocked,
                            ref layout);
                        break;

                    case "Label":
                        TranslateLabel(
                            item,
                            ref layout);
                        break;
                }
            }

            // A section whose items were all unknown fixtures and which has no labels or images is
            // dropped with its groups.
            if (layout.Items.Count > 0 || layout.Labels.Count > 0 || layout.Images.Count > 0)
            {
                persistentLayoutModel.Layouts.Add(layout);

                foreach (var functionClass in deviceFunctionClasses)
                {
                    // The cast assumes the concrete DeviceFunctionClass type; classes other than
                    // RGB, RGBW and intensity get no group.
                    var deviceFunctionClass = (DeviceFunctionClass) functionClass;
                    var name = "";
                    if (deviceFunctionClass.Equals(RgbFaderFuncSpec.Class))
                    {
                        name = "All Color";
                    }
                    else if (deviceFunctionClass.Equals(RgbwFaderFuncSpec.Class))
                    {
                        name = LayoutManager.AllDmxColorXFixturesName;
                    }
                    else if (deviceFunctionClass.Equals(IntensityFaderFuncSpec.Class))
                    {
                        name = "All Intensity";
                    }
                    else
                    {
                        continue;
                    }

                    // The frame is centred on the canvas with Y negated, like item positions. With
                    // Left 0, Right 200, Top 0 and Bottom 100 this gives PosX 100, PosY -50, SizeX
                    // 200 and SizeY 100.
                    var wildcardGroup = new PersistentLayoutGroup
                    {
                        ID = Guid.NewGuid(),
                        IsLocked = false,
                        IsWildcardGroup = true,
                        IsVisible = true,
                        FunctionClass = deviceFunctionClass.Name,
                        Name = name,
                        EffectFramePosX = canvasLeft + (canvasRight - canvasLeft) / 2,
                        EffectFramePosY = canvasTop - (canvasBottom - canvasTop) / 2,
                        EffectFramePosZ = 0,
                        EffectFrameSizeX = Math.Abs(canvasRight - canvasLeft),
                        EffectFrameSizeY = Math.Abs(canvasBottom - canvasTop),
                        EffectFrameSizeZ = 0,
                        EffectFrameRotX = 0.0,
                        EffectFrameRotY = 0.0,
                        EffectFrameRotZ = 0.0
                    };
                    layout.Groups.Add(wildcardGroup);
                }
            }
        }

        /// <summary>
        /// Reads the canvas bounds with current-culture parsing; each missing or unreadable
        /// attribute gives 0, and a null node gives all zeros.
        /// </summary>
        private static void TranslateCanvas(
            XmlElement node,
            out double left,
            out double top,
            out double right,
            out double bottom,
            out double width,
            out double height)
        {
            if (node == null)
            {
                left = 0;
                top = 0;
                right = 0;
                bottom = 0;
                width = 0;
                height = 0;
                return;
            }

            double.TryParse(node.GetAttribute("Left"), out left);
            double.TryParse(node.GetAttribute("Top"), out top);
            double.TryParse(node.GetAttribute("Right"), out right);
            double.TryParse(node.GetAttribute("Bottom"), out bottom);
            double.TryParse(node.GetAttribute("Width"), out width);
            double.TryParse(node.GetAttribute("Height"), out height);
        }

        [SuppressMessage("ReSharper", "LoopCanBeConvertedToQuery")]
        private static void TranslateLabel(XmlNode node, ref PersistentLayout layout)
        {
            if (!(node is XmlElement currentLabel))
            {
                return;
            }

            var itemData = new PatchelorDocItemData
            {
                Width = 0,
                Height = 0
            };

            string content = null;
            string font = null;
            uint foregroundRGB = 0;
            double fontSize = 0;
            bool hasText = false;
            bool hasItemData = false;
            HorizontalAlignment horizontalTextAlign = HorizontalAlignment.Center;

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "ItemData":
                        // If several ItemData children exist, the last one wins.
                        TranslateItemData(child, out itemData);
                        hasItemData = true;
                        break;

                    case "Caption":
                        XmlElement caption = (XmlElement)child;
                        // Assumes the caption's last child is an element that holds the Color,
                        // Height (font size) and Face attributes.
                        XmlElement itemDataNode = (XmlElement)caption.LastChild;
                        // Color is a decimal integer read with the current culture; 0 is used when
                        // it cannot be parsed.
                        uint.TryParse(itemDataNode.GetAttribute("Color"), out foregroundRGB);
                        // Font size is parsed with the invariant culture, unlike Color, so "10.5"
                        // reads the same on every system.
                        double.TryParse(itemDataNode.GetAttribute("Height"), NumberStyles.Number, CultureInfo.InvariantCulture, out fontSize);
                        content = caption.InnerText;
                        font = itemDataNode.GetAttribute("Face");

                        // Any Align value other than near, far or center keeps the Center default.
                        switch (caption.GetAttribute("Align"))
                        {
                            case "near":
                                horizontalTextAlign = HorizontalAlignment.Left;
                                break;

                            case "far":
                                horizontalTextAlign = HorizontalAlignment.Right;
                                break;

                            case "center":
                                horizontalTextAlign = HorizontalAlignment.Center;
                                break;
                        }

                        hasText = true;
                        break;
                }
            }

            if (!hasItemData)
            {
                return;
            }

            if (!hasText)
            {
                return;
            }

            var newLabel = new PersistentLabel
            {
                PosX = itemData.PosX,
                PosY = -itemData.PosY,
                PosZ = 1,
                Pan = itemData.Rotation,
                Text = content,
                ForegroundColor = new ProPhotoColor(
                  (byte)(foregroundRGB & 0x000000ff),
                  (byte)((foregroundRGB & 0x0000ff00) >> 8),
                  (byte)((foregroundRGB & 0x00ff0000) >> 16)).ToHtmlString(),
                Font = font,
                FontSize = fontSize,
                HorizontalAlignment = horizontalTextAlign.ToString(),
                VerticalAlignment = VerticalAlignment.Center.ToString(),
                FontStretch = FontStretch.Normal.ToString(),
                FontWeight = FontWeight.Normal.ToString(),
                FontStyle = FontStyle.Normal.ToString(),
                BackgroundColor = new ProPhotoColor().ToHtmlString(),
                Preview = true,
                Locked = false
            };

            // The style strings just stored are converted back to WPF font types so the text can
            // be measured; if any conversion fails, the label is not added.
            if (TypeDescriptor.GetConverter(typeof(System.Windows.FontStyle)).ConvertFrom(newLabel.FontStyle) is System.Windows.FontStyle imageFontStyle &&
                TypeDescriptor.GetConverter(typeof(System.Windows.FontWeight)).ConvertFrom(newLabel.FontWeight) is System.Windows.FontWeight imageFontWeight &&
                TypeDescriptor.GetConverter(typeof(System.Windows.FontStretch)).ConvertFrom(newLabel.FontStretch) is System.Windows.FontStretch imageFontStretch)
            {
                var font2 = new Typeface(new FontFamily(newLabel.Font), imageFontStyle, imageFontWeight, imageFontStretch);
                // The size in points is scaled by 4/3 to WPF device-independent units (96 per inch
                // against 72 points), so 12 pt becomes 16; the two trailing spaces are counted by
                // WidthIncludingTrailingWhitespace and pad the box.
                var formatted = new FormattedText(
                    newLabel.Text + "  ",
                    CultureInfo.InvariantCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    font2,
                    newLabel.FontSize * 4 / 3,
                    Brushes.Black);

                newLabel.Width = formatted.WidthIncludingTrailingWhitespace;
                newLabel.Height = formatted.Height;
            }
            else
            {
                return;
            }

            layout.Labels.Add(newLabel);
        }

        /// <summary>
        /// Adds a background image when the Id parses, ItemData gives a positive width and height,
        /// and an OriginalFile child is present; the OriginalFile text is stored as image data
        /// without change.
        /// </summary>
        private void TranslateBitmap(XmlNode node, bool backgroundLocked, ref PersistentLayout layout)
        {
            if (!(node is XmlElement currentBitmap))
            {
                return;
            }

            if (!uint.TryParse(currentBitmap.GetAttribute("Id"), out var bitmapID))
            {
                Log(Level.Warn, string.Format("Can't parse Id \"{0}\". Bitmap will not be created.", currentBitmap.GetAttribute("Id")));
                return;
            }

            var itemData = new PatchelorDocItemData
            {
                Width = 0,
                Height = 0
            };

            string imageData = null;

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "ItemData":
                        TranslateItemData(child, out itemData);
                        break;

                    case "OriginalFile":
                        imageData = child.InnerText;
                        break;
                }
            }

            // Width and height are parsed without a sign, so a negative value has already become 0
            // and is rejected here as well.
            if (itemData.Width <= 0 || itemData.Height <= 0)
            {
                return;
            }

            if (imageData == null)
            {
                return;
            }

            var newImage = new PersistentImage
            {
                Id = Guid.NewGuid(),
                Name = string.Format("Bitmap #{0}", bitmapID),
                Height = itemData.Height,
                Width = itemData.Width,
                ImageData = imageData,
                PosX = itemData.PosX,
                PosY = -itemData.PosY,
                Locked = backgroundLocked,
                Preview = true
            };

            layout.Images.Add(newImage);
        }

        /// <summary>
        /// Turns one fixture item into a system device with a DMX slave interface, a layout item
        /// and a slave connection in its universe's list, and records its wire link or chain start.
        /// Lookup runs before Id parsing, so an unknown type is recorded even when its Id is
        /// invalid.
        /// </summary>
        private void TranslateItem(
            XmlNode node,
            ref PersistentSystemModel persistentSystemModel,
            ref PersistentLayout layout,
            ref Dictionary<uint, List<PersistentSystemModelBusRoleConnection>> slaveConnections,
            ref Dictionary<uint, Guid> devicesGuids,
            ref Dictionary<uint, uint> pdocWires,
            ref List<KeyValuePair<uint, Guid>> pdocChains,
            ref HashSet<IDeviceFunctionClass> deviceFunctionClasses,
            ref bool duplicateWiresShown)
        {
            if (!(node is XmlElement currentItem))
            {
                return;
            }

            var manufacturer = currentItem.GetAttribute("Manufacturer");
            var fixtureName = currentItem.GetAttribute("Name");
            var deviceType = _systemModel.FindFixtureDeviceType(manufacturer, fixtureName);

            // Types without any connected function class are treated like unknown types and
            // reported the same way.
            if (deviceType == null || deviceType.ConnectedFunctionClasses.Count < 1)
            {
                if (!_unknownFixturesDictionary.TryGetValue(manufacturer, out var fixtures))
                {
                    fixtures = new HashSet<string>();
                    _unknownFixturesDictionary[manufacturer] = fixtures;
                }

                fixtures.Add(fixtureName);
                return;
            }

            // Only the first connected function class is used, and it is recorded before the Id
            // check, so it counts even if the item is then skipped.
            deviceFunctionClasses.Add(deviceType.ConnectedFunctionClasses[0]);

            if (!uint.TryParse(currentItem.GetAttribute("Id"), out var item))
            {
                Log(Level.Warn, $"Can't parse Id \"{currentItem.GetAttribute("Id")}\". Item will not be created.");
                return;
            }

            // ItemData is expected as the item's first child; otherwise itemData keeps the values
            // of a new PatchelorDocItemData.
            TranslateItemData(node.FirstChild, out PatchelorDocItemData itemData);
            var newDevice = new PersistentSystemModelDevice
            {
                Type = deviceType.Name,
                Manufacturer = deviceType.Manufacturer,
                ID = Guid.NewGuid()
            };

            // The first item with a given Id is mapped; a second one removes the entry, so neither
            // gets wires or a chain start GUID.
            if (!devicesGuids.ContainsKey(item))
            {
                devicesGuids.Add(item, newDevice.ID);
            }
            else
            {
                // Devices with corrupt ids - NO WIRES
                devicesGuids.Remove(item);
            }

            // LinkedTo names the predecessor, so pdocWires maps predecessor to this item; if two
            // items name the same predecessor, only the first is kept.
            if (itemData.LinkedTo < uint.MaxValue)
            {
                if (pdocWires.ContainsKey(itemData.LinkedTo))
                {
                    if (!duplicateWiresShown)
                    {
                        duplicateWiresShown = true;
                        _notify.Warn(
                          "The imported patchelor document contains duplicate wire links. " +
                          "They have been ignored during import. Please verify the wire links of the imported patch. " +
                          "The universe and start address settings are unaffected.");
                    }
                }
                else
                {
                    pdocWires.Add(itemData.LinkedTo, item);
                }
            }
            else
            {
                // An item without LinkedTo starts a chain in this section's layout.
                pdocChains.Add(new KeyValuePair<uint, Guid>(item, layout.ID));
            }

            // Attributes
            newDevice.Attributes = new List<PersistentSystemModelAttribute>
            {
                new PersistentSystemModelAttribute
                {
                    Name = "ID",
                    Value = newDevice.ID.ToString()
                },
                new PersistentSystemModelAttribute
                {
                    Name = "Name",
                    Value = string.Format("{0} #{1}", deviceType.Name, itemData.ScreenID)
                }
            };

            // Bus Interfaces
            newDevice.BusInterfaces = new List<PersistentSystemModelBusInterface>();
            newDevice.BusInterfaces.Add(new PersistentSystemModelBusInterface
            {
                Name = DmxSlaveBusInterface.Type.Name,
                Attributes = new List<PersistentSystemModelAttribute>
                {
                    new PersistentSystemModelAttribute
                    {
                        Name = DmxSlaveBusInterface.AttributeStartAddress.Identifier,
                        Value = itemData.DmxAddress.ToString()
                    }
                }
            });

            // Layout Item
            var layoutItem = new PersistentLayoutItem
            {
                Device = newDevice.ID,
                Locked = false,
                Pan = itemData.Rotation,
                Tilt = 0,
                Roll = 0,
                PosX = itemData.PosX,
                PosY = -itemData.PosY,
                PosZ = 0,
                ScaleX = itemData.Width > 0 ? itemData.Width / 100 : 1,
                ScaleY = itemData.Height > 0 ? itemData.Height / 100 : 1,
                ScaleZ = 1
            };

            var dmxConnection = new PersistentSystemModelBusRoleConnection
            {
                Device = newDevice.ID,
                Port = DmxSlaveBusInterface.Type.Name
            };

            // Items whose UniverseId is missing or unreadable land under 0, which CreateUniverse
            // skips, so they get no universe.
            if (!slaveConnections.TryGetValue(itemData.UniverseId, out var slaveList))
            {
                slaveList = new List<PersistentSystemModelBusRoleConnection>();
                slaveConnections.Add(itemData.UniverseId, slaveList);
            }

            slaveList.Add(dmxConnection);

            persistentSystemModel.Devices.Add(newDevice);
            layout.Items.Add(layoutItem);
        }

        /// <summary>
        /// For example, 180 degrees gives π.
        /// </summary>
        private static double DegreeToRadiant(double degree) => degree * Math.PI / 180;

        /// <summary>
        /// Returns false only when the node is not an element; missing attributes leave numeric
        /// fields at 0, except LinkedTo.
        /// </summary>
        private static bool TranslateItemData(XmlNode node, out PatchelorDocItemData itemData)
        {
            itemData = new PatchelorDocItemData();

            if (!(node is XmlElement itemDataNode))
            {
                return false;
            }

            var posXStr = itemDataNode.GetAttribute("PosX");
            var posYStr = itemDataNode.GetAttribute("PosY");
            var rotationStr = itemDataNode.GetAttribute("Rotation");
            var universeIdStr = itemDataNode.GetAttribute("UniverseId");
            var dmxAddressStr = itemDataNode.GetAttribute("DmxAddress");
            var screenIdStr = itemDataNode.GetAttribute("ScreenID");
            var linkedDeviceId = itemDataNode.GetAttribute("LinkedTo");

            var widthStr = itemDataNode.GetAttribute("Width");
            var heightStr = itemDataNode.GetAttribute("Height");

            // Width and height allow no sign, so a negative value such as "-5" fails to parse
            // and becomes 0.
            double.TryParse(posXStr, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out itemData.PosX);
            double.TryParse(posYStr, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out itemData.PosY);
            double.TryParse(rotationStr, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out itemData.Rotation);
            double.TryParse(widthStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out itemData.Width);
            double.TryParse(heightStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out itemData.Height);
            // These integer fields use the current culture and become 0 when missing or
            // unreadable.
            uint.TryParse(universeIdStr, out itemData.UniverseId);
            uint.TryParse(dmxAddressStr, out itemData.DmxAddress);
            uint.TryParse(screenIdStr, out itemData.ScreenID);

            // A missing or unreadable LinkedTo becomes uint.MaxValue, meaning the item starts a
            // chain.
            if (!uint.TryParse(linkedDeviceId, out itemData.LinkedTo))
            {
                itemData.LinkedTo = uint.MaxValue;
            }

            // The rotation is negated to follow the flipped Y axis before conversion, so 90
            // degrees becomes -π/2.
            itemData.Rotation = DegreeToRadiant(-itemData.Rotation);

            return true;
        }

        /// <summary>
        /// Records each universe's channel count by id; entries whose id or size does not parse are
        /// logged and skipped.
        /// </summary>
        private void TranslateUniverses(
            XmlNode root,
            ref Dictionary<uint, uint> universeSize)
        {
            if (root == null)
            {
                return;
            }

            foreach (XmlNode childNode in root.ChildNodes)
            {
                if (!(childNode is XmlElement currentUniverse))
                {
                    Log(Level.Error, "XmlNode " + childNode.Name + " can't be parsed to XmlElement: " + childNode.Value);
                    continue;
                }

                var universeIdStr = currentUniverse.GetAttribute("id");
                var universeSizeStr = currentUniverse.GetAttribute("size");

                if (!uint.TryParse(universeIdStr, out var universeId))
                {
                    Log(Level.Error, "Couldn't parse universe id " + universeIdStr);
                    continue;
                }

                if (!uint.TryParse(universeSizeStr, out var theUniverseSize))
                {
                    Log(Level.Error, "Couldn't parse universe size " + universeSizeStr);
                    continue;
                }

                // Dictionary.Add throws ArgumentException if the same universe id appears twice.
                universeSize.Add(universeId, theUniverseSize);
            }
        }

        /// <summary>
        /// Each element with a known "type" becomes a controller with a Name attribute, an optional
        /// Ethernet or Sympl bus interface from its MAC address, and the master role on each
        /// universe its dmxmappings name. Universes with fixtures that no controller claims are
        /// created afterwards without a master.
        /// </summary>
        private void TranslateDevices(
            XmlNode root,
            ref PersistentSystemModel model,
            ref Dictionary<uint, uint> universeSize,
            ref Dictionary<uint, List<PersistentSystemModelBusRoleConnection>> slaveConnections)
        {
            if (root == null)
            {
                return;
            }

            foreach (XmlNode childNode in root.ChildNodes)
            {
                if (!(childNode is XmlElement currentDeivice))
                {
                    Log(Level.Error, "XmlNode " + childNode.Name + " can't be parsed to XmlElement: " + childNode.Value);
                    continue;
                }

                var newDevice = new PersistentSystemModelDevice();
                newDevice.Attributes = new List<PersistentSystemModelAttribute>();
                newDevice.BusInterfaces = new List<PersistentSystemModelBusInterface>();
                newDevice.ID = Guid.NewGuid();

                var deviceTypeStr = currentDeivice.GetAttribute("type");
                // An unknown type skips the element entirely, so its dmxmappings do not claim
                // universes.
                if (!_deviceMapping.TryGetValue(deviceTypeStr, out ISystemDeviceType deviceType))
                {
                    Log(Level.Error, "XmlElement " + childNode.Name + " has an invalid device type: " + deviceTypeStr);
                    continue;
                }

                bool isNonLegacyDevice = _nonLegacyDevices.Contains(deviceType);

                newDevice.Type = deviceType.Name;
                newDevice.Manufacturer = deviceType.Manufacturer;

                var deviceNameStr = currentDeivice.GetAttribute("name");
                newDevice.Attributes.Add(new PersistentSystemModelAttribute
                {
                    Name = "Name",
                    Value = deviceNameStr
                });

                // GetElementsByTagName searches all descendants; exactly one macaddress is used,
                // none gives no network interface, and more than one is logged and ignored.
                var macAddresses = currentDeivice.GetElementsByTagName("macaddress");
                if (macAddresses.Count == 1)
                {
                    var macAddress = (XmlElement)(macAddresses[0]);

                    try
                    {
                        var ethernetBusInterface = FindBusInterfaceDescriptor(deviceType, EthernetBusInterface.Type);

                        if (ethernetBusInterface != null)
                        {
                            // The text is upper-cased before PhysicalAddress.Parse; a
                            // FormatException from an unreadable address is caught below, and the
                            // device is still added without this interface.
                            var physicalAddress = PhysicalAddress.Parse(macAddress.GetAttribute("address").ToUpperInvariant());

                            var busInterface = new PersistentSystemModelBusInterface
                            {
                                Name = ethernetBusInterface.Name,
                                Attributes = new List<PersistentSystemModelAttribute>()
                            };
                            busInterface.Attributes.Add(new PersistentSystemModelAttribute
                            {
                                Name = "MAC",
                                Value = physicalAddress.ToString()
                            });
                            newDevice.BusInterfaces.Add(busInterface);
                        }
                        else
                        {
                            ethernetBusInterface = FindBusInterfaceDescriptor(deviceType, SymplBusInterface.Type);
                            if (ethernetBusInterface == null)
                            {
                                Log(Level.Error, "Couldn't find bus interface for device type " + deviceType.Name);
                                // This continue leaves the outer device loop, so a device type
                                // with neither an Ethernet nor a Sympl bus interface is not added
                                // to the model.
                                continue;
                            }
                            // Separators are removed and a hyphen is put after the fourth hex
                            // digit, so "aabbccddeeff" becomes "aabb-ccddeeff".
                            var macAddressString = macAddress.GetAttribute("address").ToLowerInvariant()
                                .Replace("-", "")
                                .Insert(4, "-");
                            // Types missing from the hardware table use "0000".
                            var symplHwId = "0000";
                            if (_symplHardwareTypeMapping.TryGetValue(deviceTypeStr, out var hwId))
                                symplHwId = hwId.ToString("x4");
                            var busInterface = new PersistentSystemModelBusInterface
                            {
                                Name = ethernetBusInterface.Name,
                                Attributes = new List<PersistentSystemModelAttribute>()
                            };
                            busInterface.Attributes.Add(new PersistentSystemModelAttribute
                            {
                                Name = "Unique Hardware ID",
                                Value = "00000000-0000-" + symplHwId + "-" + macAddressString + "0000"
                            });
                            newDevice.BusInterfaces.Add(busInterface);
                        }
                    }
                    catch (FormatException)
                    {
                        Log(Level.Error, "Invalid MAC address");
                    }
                }
                else if (macAddresses.Count > 1)
                {
                    Log(Level.Warn, "Ignored mac address of " + deviceNameStr + " because there were more than one.");
                }

                // look for connected universes
                var dmxMappings = currentDeivice.GetElementsByTagName("dmxmapping");
                // The port number in the file is zero-based; CreateUniverse adds 1 when it builds
                // port names.
                foreach (XmlNode childElement in dmxMappings)
                {
                    if (!(childElement is XmlElement currentDmxMapping))
                    {
                        Log(Level.Error, "XmlNode " + childElement.Name + " can't be parsed to XmlElement: " + childElement.Value);
                        continue;
                    }

                    var universeStr = currentDmxMapping.GetAttribute("universe");
                    if (!uint.TryParse(universeStr, out var universeNumber))
                    {
                        Log(Level.Error, "Couldn't parse universe number " + universeStr);
                        continue;
                    }

                    var portStr = currentDmxMapping.GetAttribute("port");
                    if (!uint.TryParse(portStr, out var portNo))
                    {
                        Log(Level.Error, "Couldn't parse port number " + portStr);
                        continue;
                    }

                    // Only universes that already hold fixtures are created; removing the entry
                    // means a later mapping of the same universe gets no master.
                    if (slaveConnections.TryGetValue(universeNumber, out var slaveList))
                    {
                        // The non-legacy flag selects the spaced master port naming, for example
                        // "DMX 1" instead of "DMX1".
                        CreateUniverse(model, universeSize, slaveList, universeNumber, portNo, newDevice, isNonLegacyDevice);
                        slaveConnections.Remove(universeNumber);
                    }
                }

                model.Devices.Add(newDevice);
            }

            // Universes left here get a bus whose Master role has no connections; port 0 and the
            // null device are not used for naming in that case.
            foreach (var pair in slaveConnections)
            {
                var universeNo = pair.Key;
                var slaveList = pair.Value;

                CreateUniverse(model, universeSize, slaveList, universeNo, 0, null, false);
            }
        }

        /// <summary>
        /// With base "e:pix" and port 0 this gives "e:pix 1" for the listed types and "e:pix1" for
        /// all others.
        /// </summary>
        private static string GetBusInterfaceName(PersistentSystemModelDevice device, string baseName, uint portNo)
        {
            if (_symplTypesWithBlankInPortName.Contains(device.Type))
            {
                return $"{baseName} {portNo + 1}";
            }

            return $"{baseName}{portNo + 1}";
        }

        /// <summary>
        /// Adds one DMX bus for a universe, with an optional master connection on the controller
        /// and the given list as slaves. Universe 0 is skipped, and universes without a size entry
        /// get 512 channels.
        /// </summary>
        private void CreateUniverse(
            PersistentSystemModel model,
            Dictionary<uint, uint> universeSize,
            List<PersistentSystemModelBusRoleConnection> slaveList,
            uint universeNumber,
            uint portNo,
            PersistentSystemModelDevice device,
            bool useNewPortNamingConvention)
        {
            if (universeNumber <= 0)
            {
                return;
            }

            if (!universeSize.TryGetValue(universeNumber, out var size))
            {
                size = 512;
            }

            bool isEpixDevice = device != null && _epixDevices.Contains(device.Type);
            // A universe counts as e:pix when it has more than 512 channels or its controller is
            // an e:pix type; for example size 1024 gives IsEpix "True" and the base port name
            // "e:pix".
            bool isEpixUniverse = size > 512 || (device != null && isEpixDevice);

            var masterPort = isEpixUniverse ? "e:pix" : "DMX";

            if (device != null &&
                _devicesWithCustomPortNames.TryGetValue(device.Type, out var customPortName))
            {
                masterPort = customPortName;
            }

            // Datentyp für Bus Interface auf Controller muss dmx bzw. epix sein
            if (device != null && isEpixDevice)
            {
                // bus interface also has to be defined on the device in the model.
                var busInterfaceName = GetBusInterfaceName(device, masterPort, portNo);
                var busInterface = new PersistentSystemModelBusInterface
                {
                    Name = busInterfaceName,
                    Attributes = new List<PersistentSystemModelAttribute>()
                };
                busInterface.Attributes.Add(new PersistentSystemModelAttribute
                {
                    Name = "e:pix",
                    Value = isEpixUniverse ? "Epix" : "Dmx"
                });

                // This device-side interface name comes from GetBusInterfaceName, while the master
                // connection port below uses the non-legacy flag, so the two rules are separate.
                device.BusInterfaces.Add(busInterface);
            }

            // Universe
            var dmxBusID = Guid.NewGuid();
            var dmxBus = new PersistentSystemModelBusConnection
            {
                Attributes = new List<PersistentSystemModelAttribute>(),
                BusRoles = new List<PersistentSystemModelBusRole>(),
                ID = dmxBusID
            };
            // For universe 3 with no size entry on a plain controller, this gives Name "U3",
            // Channels "512" and IsEpix "False".
            dmxBus.Attributes.Add(new PersistentSystemModelAttribute
            {
                Name = "Name",
                Value = $"U{universeNumber}"
            });
            dmxBus.Attributes.Add(new PersistentSystemModelAttribute
            {
                Name = "ID",
                Value = dmxBusID.ToString()
            });
            dmxBus.Attributes.Add(new PersistentSystemModelAttribute
            {
                Name = "Channels",
                Value = size.ToString()
            });
            dmxBus.Attributes.Add(new PersistentSystemModelAttribute
            {
                Name = "IsEpix",
                Value = isEpixUniverse.ToString()
            });
            dmxBus.Attributes.Add(new PersistentSystemModelAttribute
            {
                Name = "IsLocked",
                Value = "False"
            });
            dmxBus.Type = DmxBus.Type.Name;

            dmxBus.BusRoles.Add(new PersistentSystemModelBusRole
            {
                Name = "Master",
                Connections = device == null ? null : new List<PersistentSystemModelBusRoleConnection>
                {
                    new PersistentSystemModelBusRoleConnection
                    {
                        Device = device.ID,
                        // newer device types have a blank in the port name
                        Port = masterPort + (useNewPortNamingConvention ? $" {portNo + 1}" : $"{portNo + 1}")
                    }
                }
            });
            dmxBus.BusRoles.Add(new PersistentSystemModelBusRole
            {
                Name = "Slave",
                Connections = slaveList
            });

            model.BusConnections.Add(dmxBus);
        }

        /// <summary>
        /// Scans the device type's bus interfaces in order and returns the first whose Type equals
        /// the requested type, or null; each descriptor is cast to the concrete
        /// BusInterfaceDescriptor.
        /// </summary>
        private static BusInterfaceDescriptor FindBusInterfaceDescriptor(ISystemDeviceType deviceType,
          IBusInterfaceType type)
        {
            foreach (IBusInterfaceDescriptor descriptor in deviceType.BusInterfaces)
            {
                var busInterfaceDescriptor = (BusInterfaceDescriptor)descriptor;
                if (busInterfaceDescriptor.Type == type)
                {
                    return busInterfaceDescriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// Warn and Error go to the matching log level, and every other level is logged as Info.
        /// </summary>
        private void Log(Level level, string message)
        {
            if (level == Level.Warn)
            {
                _log.Warn(message);
            }
            else if (level == Level.Error)
            {
                _log.Error(message);
            }
            else
            {
                _log.Info(message);
            }
        }
    }
}
