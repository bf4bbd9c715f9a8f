/*
 * Converts a layout between the live layout model and an XML exchange format (IeData), and
 * rebuilds layouts from such files. Export snapshots a Layout's groups, fixtures, background
 * images and labels, DMX universes and the controllers driving them into IeData, then serializes
 * it. Import reads the file twice, first to check the model version and then as full data, copies
 * its contents into a fresh IeData with IDs remapped through the shared SubstitutedIds map, and
 * then creates system devices, layout items, groups, buses and controllers from it. Every creation
 * step is recorded in the caller's UndoRedoItems. _tempUndoRedoItems is set only while that
 * rebuild runs, so the group-changed handler can record groups created along the way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Torverex.Base.Data.Arrangement;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using SympholightCore.Arrangement;
using SympholightCore.ShowManagement.Persistence.LayoutImExPort.UndoRedo;
using SympholightCore.ShowManagement.Persistence.LayoutModel;
using SympholightCore.ShowManagement.Persistence.SystemModel;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    /// <summary>
    /// The three collaborators passed to the constructor are used by every import and export call.
    /// They are stored as given and dereferenced without null checks.
    /// </summary>
    public class LayoutImExPorter : IDisposable
    {
        private readonly Dictionary<string, IBusType> _busTypes = new Dictionary<string, IBusType>();

        /// <summary>
        /// Factory for the layouts and groups created during import, through CreateLayout and
        /// CreateGroup.
        /// </summary>
        private readonly Torverex.Devices.Arrangement.LayoutModel _layoutModel;
        /// <summary>
        /// Target of all device, bus and controller creation, lookup and deletion. Batches of
        /// changes are wrapped in BeginUpdate/EndUpdate pairs.
        /// </summary>
        private readonly ISystemModel _systemModel;
        /// <summary>
        /// Scanned during export to find the show devices whose DMX master interfaces feed exported
        /// universes.
        /// </summary>
        private readonly IDevicesManager _devicesManager;

        /// <summary>
        /// Non-null only between the start and end of UpdateModelLayoutByData.
        /// HandleModelLayoutGroupsChanged ignores events while it is null.
        /// </summary>
        private UndoRedoItems _tempUndoRedoItems;

        /// <summary>
        /// Stores the references only; no model is read or changed until a public method is called.
        /// </summary>
        public LayoutImExPorter(Torverex.Devices.Arrangement.LayoutModel layoutModel, ISystemModel systemModel, IDevicesManager devicesManager)
        {
            _layoutModel = layoutModel;
            _systemModel = systemModel;
            _devicesManager = devicesManager;
        }

        /// <summary>
        /// Has an empty body, so calling it releases nothing and leaves the instance usable.
        /// </summary>
        public void Dispose()
        {
        }

        #region Methods

        /// <summary>
        /// Returns false for an empty file name, a null layout or a failed conversion. Otherwise it
        /// returns the result of writing the file. Exceptions from serialization or file access
        /// propagate to the caller.
        /// </summary>
        public bool ExportModelLayoutToFile(Layout modelLayout, string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || modelLayout == null)
                return false;

            // The conversion assigns a new IeData to its out parameter before it can return false,
            // so exportData is never null here.
            if (!ImportModelLayoutToData(modelLayout, out var exportData))
            {
                // Disposes the partially built snapshot on failure so nothing built for it is left
                // behind.
                exportData?.Dispose();
                return false;
            }
            return ExportDataToFile(exportData, fileName);
        }

        /// <summary>
        /// Creates a new layout from the file rather than merging into an existing one. Data that
        /// has been read is not written back unless the dimension check in the merge succeeds.
        /// </summary>
        public bool ImportFromFileToModelLayout(string fileName, UndoRedoItems undoRedoItems)
        {
            if (string.IsNullOrEmpty(fileName) || undoRedoItems == null)
                return false;

            // A missing file or malformed XML throws out of this call. Null is returned only when
            // the version check rejects the file.
            var importData = ImportLayoutToData(fileName);
            if (importData == null)
                return false;

            // Merge into clone of Import-Data
            var mergedData = new IeData();
            // Stands in as the empty target layout. Only its Dimensions are copied from the
            // import, so the dimension check in the merge always passes for this path.
            var currentData = new IeData();

            // Create a new layout to merge into
            currentData.Layout.Dimensions = importData.Layout.Dimensions;

            // The new layout's ID is remapped through SubstitutedIds like every other imported ID,
            // so reusing one UndoRedoItems for two imports of the same file maps the same file ID
            // to the same new ID.
            var modelLayout = _layoutModel.CreateLayout(GetSubstitutedId(importData.Layout.Id, undoRedoItems.SubstitutedIds),
                importData.Layout.Name, importData.Layout.Dimensions,
                importData.Layout.GridCellSizeX, importData.Layout.GridCellSizeY, true);
            // Nothing has been recorded for undo yet when creation fails, so returning here leaves
            // no trace.
            if (modelLayout == null) return false;

            // Recorded before the merge runs. A false return after this point leaves the new
            // layout in place together with its undo entry.
            undoRedoItems.Add(new UrAddLayoutItem(modelLayout.ID));

            // Fills mergedData with remapped copies of the import, checks the dimensions and makes
            // group names unique against the other two data sets.
            if (!MergeOnlyAdditionalNodeObjects(ref mergedData, ref currentData, ref importData, undoRedoItems))
                return false;

            // Passes false, so no cleanup step runs and the new layout only receives the merged
            // content.
            UpdateModelLayoutByData(modelLayout, mergedData, undoRedoItems, false);
            return true;
        }

        /// <summary>
        /// Adds the file's contents to an existing layout. Existing elements are kept, and imported
        /// groups whose names clash are renamed.
        /// </summary>
        public bool MergeImportToModelLayout(string fileName, Layout modelLayout, UndoRedoItems undoRedoItems)
        {
            if (string.IsNullOrEmpty(fileName) || modelLayout == null || undoRedoItems == null)
                return false;

            var importData = ImportLayoutToData(fileName);
            if (importData == null)
                return false;

            // Merge into clone of Import-Data
            var mergedData = new IeData();

            // Snapshots the existing layout. The merge uses this snapshot for the dimension check,
            // the layout name and ID, and the set of names a new group must avoid.
            if(!ImportModelLayoutToData(modelLayout, out var currentData))
                return false;

            // Fails with a logged notification when a 2D file meets a 3D layout or the reverse.
            // The layout is unchanged in that case.
            if (!MergeOnlyAdditionalNodeObjects(ref mergedData, ref currentData, ref importData, undoRedoItems))
                return false;

            // Passes false, so the layout's existing elements are kept and the imported ones are
            // added beside them.
            UpdateModelLayoutByData(modelLayout, mergedData, undoRedoItems, false);
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Removes every element of the layout and deletes the system devices behind its
        /// LayoutItems. Before deletion, the devices and the persistent form of each element are
        /// captured through the persistent writers.
        /// </summary>
        private void CleanupModelLayout(Layout modelLayout, UndoRedoItems undoRedoItems)
        {
            // Returns at once with no change when no undo collection is given.
            if (undoRedoItems == null) return;

            // Element IDs are collected up front so that the loop below works from a stable list,
            // not from the Elements collection that removal will change.
            var layoutElementIds = new List<Guid>();
            for (var index = 0; index < modelLayout.Elements.Count; index++)
            {
                var layoutElement = modelLayout.Elements[index];
                layoutElementIds.Add(layoutElement.Id);
            }

            var modelLayoutGroups = new Dictionary<Guid, int[]>();
            var persistentLayoutElements = new IPersistentLayoutElement[layoutElementIds.Count];
            var systemDevices = new List<ISystemDevice>();
            var busIds = new List<Guid?>();
            var itemsToRemove = new List<int>();

            // DeviceToIndex maps an element ID to its current index. IDs with no entry are
            // skipped, so those elements are neither collected nor removed.
            for (var index = 0; index < layoutElementIds.Count; index++)
            {
                // Collect all information of Layout elements to remove (Layout groups, layout positions etc.)
                if (!modelLayout.DeviceToIndex.TryGetValue(layoutElementIds[index], out var modelLayoutIndex))
                    continue;

                itemsToRemove.Add(modelLayoutIndex);
                var layoutElement = modelLayout.Elements[modelLayoutIndex];
                // Only LayoutItems carry a system device. Images, labels and other elements are
                // captured but have no device to delete.
                if (layoutElement is LayoutItem layoutItem)
                {
                    systemDevices.Add(layoutItem.Device);
                    persistentLayoutElements[index] = PersistentLayoutModelWriter.SaveToPersistentElement(layoutItem);
                }
                else
                    persistentLayoutElements[index] = PersistentLayoutModelWriter.SaveToPersistentElement(layoutElement);
            }

            // Group membership is stored as element indices, so each group's indices are copied by
            // group ID before removal shifts them.
            foreach (var item in modelLayout.Groups)
            {
                var indices = new int[item.Items.Count];
                item.Items.CopyTo(indices, 0);
                modelLayoutGroups.Add(item.ID, indices);
            }

            // Layout Removing
            var removeItems = itemsToRemove.ToArray();
            // Removes all collected indices in one call rather than one at a time, because each
            // single removal would shift the remaining indices.
            modelLayout.RemoveItems(removeItems);

            // 2nd step: remove all system devices used in all layout files
            for (var index = 0; index < systemDevices.Count; index++)
            {
                // Looks up the bus behind each device's sole DMX slave interface. The entry is
                // null when the device has no such interface or it is not connected.
                var systemDevice = systemDevices[index];
                var busInterface = systemDevice.FindSoleInterface(DmxSlaveBusInterface.Type);
                busIds.Add(busInterface?.BusConnection?.Bus?.ID);
            }

            // A layout without LayoutItems stops here, because there are no devices to delete.
            if (systemDevices.Count <= 0) return;

            // Remove System devices (and stored system devices in this import)
            var systemDevicesToRemove = systemDevices.ToArray();
            // The devices are written out through PersistentModelWriter before they are deleted
            // from the system model.
            PersistentModelWriter.SaveDevices(systemDevicesToRemove);
            // Only batches of more than 100 devices are bracketed by a project-level update. For
            // example, 101 devices are bracketed, while 100 devices are deleted directly.
            if (systemDevicesToRemove.Length > 100)
                _systemModel.BeginUpdate(UpdateCallerType.Project);
            _systemModel.Delete(systemDevicesToRemove);
            if (systemDevicesToRemove.Length > 100)
                _systemModel.EndUpdate(UpdateCallerType.Project);
        }

        /// <summary>
        /// Writes the whole data tree as XML through XmlSerializer. The StreamWriter creates the
        /// file or overwrites an existing one, using UTF-8 encoding.
        /// </summary>
        private static bool ExportDataToFile(IeData exportData, string fileName)
        {
            if (exportData == null || string.IsNullOrWhiteSpace(fileName)) return false;
            // Serializing to file
            var xmlSerializer = new XmlSerializer(typeof(IeData));
            TextWriter textWriter = new StreamWriter(fileName);
            xmlSerializer.Serialize(textWriter, exportData);
            textWriter.Close();
            return true;
        }

        /// <summary>
        /// Parses the file twice. The first pass reads it as IeDataVersion only to get
        /// ModelVersionNo; the second reopens the file and reads the full IeData.
        /// </summary>
        private static IeData ImportLayoutToData(string fileName)
        {
            var xmlSerializer = new XmlSerializer(typeof(IeDataVersion));
            using (var inputStream = new FileStream(fileName, FileMode.Open))
            {
                var data = (IeDataVersion)xmlSerializer.Deserialize(inputStream);
                inputStream.Close();
                // A null result is reported to the user through the Notify/Layout logger instead
                // of throwing.
                if (data == null)
                {
                    var notificationLog = log4net.LogManager.GetLogger("Notify", "Layout");
                    notificationLog?.Error("Not supported file format.");
                    return null;
                }

                // Accepts model versions up to 1 and rejects anything higher. A file with
                // ModelVersionNo 2, for example, logs the update hint and returns null.
                if (data.ModelVersionNo > 1)
                {
                    var notificationLog = log4net.LogManager.GetLogger("Notify", "Layout");
                    notificationLog?.Error("Not supported file format:\nVersion:" +
                                           data.ModelVersionNo +
                                           "\nPlease update Sympholight to the current version!");
                    return null;
                }
            }

            var xmlSerializer1 = new XmlSerializer(typeof(IeData));
            using (var inputStream = new FileStream(fileName, FileMode.Open))
            {
                var data = (IeData)xmlSerializer1.Deserialize(inputStream);
                inputStream.Close();
                // XmlSerializer does not run deserialization callbacks itself, so the data's
                // post-load hook is invoked by hand before the data is used.
                data.OnDeserialized(null);
                return data;
            }
        }

        /// <summary>
        /// Builds an IeData snapshot of the given layout and of the show's controllers and
        /// universes. This is the export direction despite the method's name. It returns false only
        /// when the layout is null.
        /// </summary>
        private bool ImportModelLayoutToData(Layout modelLayout, out IeData data)
        {
            // Assigns the out value before the null check, so callers always receive a disposable
            // IeData even on failure.
            data = new IeData();
            if (modelLayout == null) return false;

            data = new IeData(1)
            {
                Layout =
                {
                    Name = modelLayout.Name,
                    Id = modelLayout.ID,
                    Dimensions = modelLayout.Dimensions,
                    UseCustomGridCellSize = modelLayout.UseCustomGridCellSize,
                    GridCellSizeX = modelLayout.GridCellSizeX,
                    GridCellSizeY = modelLayout.GridCellSizeY
                }
            };

            // Import first wildcard groups
            foreach (var lGroup in modelLayout.Groups)
            {
                // Wildcard groups are exported in a first pass because they define the fixture
                // entries. Ordinary groups in the second pass only link to fixtures by ID.
                if (!lGroup.IsWildcardGroup) continue;

                // Import wildcard group
                var itemFamily = GetLayoutItemFamilyByDeviceFunctionClass(lGroup.FunctionClass);
                // Each family has one item type in the data. The wildcard group's ID, name and
                // effect frame become that item type's properties.
                var layoutItemType = data.Layout.LayoutItemTypes.GetLayoutItemType(itemFamily);
                var layoutItems = data.Layout.LayoutItemTypes.GetLayoutItemType(itemFamily).LayoutItems;

                if (layoutItemType == null || layoutItems == null) continue;
                // Create IeLayoutGroup
                layoutItemType.Id = lGroup.ID;
                layoutItemType.Name = lGroup.Name;
                layoutItemType.EffectFramePosX = lGroup.EffectFramePosX;
                layoutItemType.EffectFramePosY = lGroup.EffectFramePosY;
                layoutItemType.EffectFramePosZ = lGroup.EffectFramePosZ;
                layoutItemType.EffectFrameSizeX = lGroup.EffectFrameSizeX;
                layoutItemType.EffectFrameSizeY = lGroup.EffectFrameSizeY;
                layoutItemType.EffectFrameSizeZ = lGroup.EffectFrameSizeZ;
                layoutItemType.EffectFrameRotX = lGroup.EffectFrameRotX;
                layoutItemType.EffectFrameRotY = lGroup.EffectFrameRotY;
                layoutItemType.EffectFrameRotZ = lGroup.EffectFrameRotZ;
                layoutItemType.IsEffectFrameAutoSize = lGroup.IsEffectFrameAutoSize;

                foreach (var item in lGroup.Items)
                {
                    // Group items are indices into Elements. The cast throws if an index points at
                    // an element that is not a LayoutItem, and null elements are skipped.
                    var layElement = (LayoutItem) modelLayout.Elements[item];
                    if (layElement == null) continue;

                    IeLayoutItem single = null;
                    // Only the three DMX families produce fixtures. DALI and None families add
                    // nothing, and any other enum value throws.
                    switch (itemFamily)
                    {
                        case LayoutItemFamily.DmxIntensity:
                        case LayoutItemFamily.DmxColor:
                        case LayoutItemFamily.DmxColorX:
                            // When the device's slave interface has no connected bus, the out
                            // values keep their defaults (Guid.Empty and -1). The fixture is still
                            // written with those defaults.
                            if (GetDmxUniverseBusDataFromDevice(layElement.Device,
                                out var universeId,
                                out var universeName, out var universeNo,
                                out var startAddress,
                                out var channelCount))
                            {
                                // Registers the fixture's universe under its bus ID. The channel
                                // count taken from the bus here is refreshed from the system model
                                // later in this method.
                                var universe = data.DmxUniverses.CheckAndCreateIfNotExistsUniverse(universeId, universeNo,
                                    universeName);
                                if (universe != null)
                                {
                                    universe.ChannelCount = channelCount;
                                    data.DmxUniverses.Add(universe);
                                }
                            }

                            // The fixture takes the device's ID as its own. The second pass
                            // resolves group links through that ID, so it must match the device ID
                            // used there.
                            single = new IeDmxFixture(null,
                                layElement.Device.Name, layElement.Device.Type.Name, layElement.Device.Type.Manufacturer,
                                itemFamily, layElement.Device.ID,
                                layElement.PosX, layElement.PosY, layElement.PosZ,
                                layElement.RotZ, layElement.RotY, layElement.RotX,
                                layElement.ScaleX, layElement.ScaleY, layElement.ScaleZ)
                            {
                                StartAddress = startAddress,
                                UniverseId = universeId
                            };
                            break;
                        case LayoutItemFamily.None:
                            break;
                        case LayoutItemFamily.DaliBallast:
                            break;
                        case LayoutItemFamily.DaliInput:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // Families that produced no fixture, such as DALI, add nothing to the item
                    // type.
                    if (single != null) layoutItems.Add(single);
                }
            }

            // Second pass over the same groups, this time handling only the non-wildcard ones.
            foreach (var lGroup in modelLayout.Groups)
            {
                if (lGroup.IsWildcardGroup) continue;

                // Exports all layout groups with its contained items
                var itemFamily = GetLayoutItemFamilyByDeviceFunctionClass(lGroup.FunctionClass);

                // Hole das IeLayoutItemType
                var layoutItems = data.Layout.LayoutItemTypes.GetLayoutItemType(itemFamily).LayoutItems;
                // Each non-wildcard group becomes an IeLayoutGroup under its family's item type,
                // with its effect frame values copied.
                var layoutGroups = data.Layout.LayoutItemTypes.GetLayoutItemType(itemFamily).LayoutGroups;

                // Erstelle ein IeLayoutGroup
                var ieLGroup = new IeLayoutGroup(layoutGroups,
                        lGroup.Name, lGroup.ID, itemFamily,
                        lGroup.IsEffectFrameAutoSize,
                        lGroup.EffectFramePosX, lGroup.EffectFramePosY, lGroup.EffectFramePosZ,
                        lGroup.EffectFrameSizeX, lGroup.EffectFrameSizeY, lGroup.EffectFrameSizeZ,
                        lGroup.EffectFrameRotX, lGroup.EffectFrameRotY, lGroup.EffectFrameRotZ
                    );
                layoutGroups.Add(ieLGroup);

                foreach (var item in lGroup.Items)
                {
                    // Uses the same index-to-element lookup as the first pass, so a non-LayoutItem
                    // element throws here too.
                    var layElement = (LayoutItem) modelLayout.Elements[item];
                    if (layElement == null) continue;

                    // Resolves the link by device ID against the fixtures exported in the first
                    // pass. A device that was not in a wildcard group has no fixture there.
                    var linkedLayoutItem =
                        layoutItems.CreateLinkedLayoutItemById(layElement.Device.ID);
                    // The link is dropped when no linked item is returned or when its fixture
                    // belongs to a different family than the group.
                    if (linkedLayoutItem == null || linkedLayoutItem.LayoutItem.ItemFamily != itemFamily) continue;
                    ieLGroup.LinkedLayoutItems.Add(linkedLayoutItem);
                }
            }

            // insert background items
            var backgroundItems = data.Layout.BackgroundItems;
            // Only images and labels are exported as background items. LayoutItems and any other
            // element types fall through the switch.
            foreach (var item in modelLayout.Elements)
                switch (item)
                {
                    case LayoutImage ueImage:
                    {
                        // The image's Text becomes the background item's name. Its image data and
                        // comment are carried across as-is.
                        var backImage = new IeBackgroundImage(backgroundItems, ueImage.Text,
                            ueImage.Id, ueImage.PosX, ueImage.PosY, ueImage.PosZ, ueImage.Width, ueImage.Height,
                            ueImage.RotZ, ueImage.RotY, ueImage.RotX)
                        {
                            ImageData = ueImage.ImageSource,
                            Comment = ueImage.Comment
                        };
                        data.Layout.AddBackgroundItem(backImage);
                        break;
                    }
                    case LayoutLabel ueLabel:
                    {
                        // Enum values are stored by name and colors as HTML strings.
                        // UpdateModelLayoutByData parses them back with Enum.Parse and
                        // ProPhotoColor, so the two sides must use the same names.
                        var backLabel = new IeBackgroundLabel(backgroundItems, string.Empty,
                            ueLabel.Id, ueLabel.PosX, ueLabel.PosY, ueLabel.PosZ, ueLabel.Width, ueLabel.Height,
                            ueLabel.RotZ, ueLabel.RotY, ueLabel.RotX)
                        {
                            TextData = ueLabel.Text,
                            Comment = ueLabel.Comment,
                            HorizontalAlignment = ueLabel.HorizontalAlignment.ToString(),
                            VerticalAlignment = ueLabel.VerticalAlignment.ToString(),
                            ForegroundColor = ueLabel.ForegroundColor.ToHtmlString(),
                            BackgroundColor = ueLabel.BackgroundColor.ToHtmlString(),
                            Font = ueLabel.Font,
                            FontSize = ueLabel.FontSize,
                            FontStretch = ueLabel.FontStretch.ToString(),
                            FontStyle = ueLabel.FontStyle.ToString(),
                            FontWeight = ueLabel.FontWeight.ToString()
                        };
                        data.Layout.AddBackgroundItem(backLabel);
                        break;
                    }
                }

            // Export controller and universe from SystemModel
            var imDevices = _devicesManager.GetAllDevicesInShow();
            // Every show device with a system device is a controller candidate. Only those feeding
            // an exported universe are kept.
            foreach (var imDevice in imDevices)
            {
                var systemDevice = imDevice.SystemDevice;
                if (systemDevice == null) continue;

                // Add Controller System Device
                var controller = new IeController(null, systemDevice.Name, systemDevice.ID, systemDevice.Type.Name);

                // Check bus interfaces (DMX Master etc.)
                var busInterfaces = systemDevice.BusInterfaces;
                // Only DMX master interfaces count. An unconnected interface yields Guid.Empty,
                // which is kept only if that ID is registered as a universe.
                foreach (var busInterface in busInterfaces)
                    if (busInterface.Type == DmxMasterBusInterface.Type)
                    {
                        var busId = busInterface.BusConnection?.Bus?.ID ?? Guid.Empty;
                        // Skips buses that no exported fixture uses, so the file lists only
                        // universes referenced by the layout.
                        if (!data.DmxUniverses.IsUniverseIdInUse(busId)) continue;
                        var cBus = new IeDmxUniverseCtrlBus(null, busId);
                        if (cBus != null)
                            controller.Buses.Add(cBus);
                    }

                // Add only if at least one child exists
                if (controller.Buses.Count > 0)
                    data.Controllers.Add(controller);
                else
                {
                    // A controller with no matching bus is disposed instead of being added to the
                    // data.
                    controller?.Dispose();
                }

                // Refresh all channel counts of universes
                foreach (var universe in data.DmxUniverses)
                {
                    // Overwrites each universe's channel count with the DmxBus channel attribute
                    // from the system model. Universes whose bus is missing or is not a DmxBus
                    // keep the count read from the fixture's device.
                    var systemModelBus = _systemModel.GetBus(universe.Id);
                    if (systemModelBus != null && systemModelBus.Type == DmxBus.Type)
                        universe.ChannelCount = systemModelBus.GetAttributeValue(DmxBus.AttributeChannels);
                }
            }

            // Reaching this point means the snapshot is complete, so every non-null layout yields
            // true.
            return true;
        }

        /// <summary>
        /// Creates model objects in a fixed order: devices, layout items and groups for each
        /// family, then background items, buses and controllers. Fixtures are connected to their
        /// buses last, because the buses must exist before any fixture can be connected.
        /// </summary>
        private void UpdateModelLayoutByData(Layout modelLayout, IeData data, UndoRedoItems undoRedoItems, bool doCleanupModelLayout)
        {
            if (modelLayout == null || data == null ||
                undoRedoItems == null)
                return;

            // The cleanup is skipped when the flag is false, which is how both public import paths
            // call this method.
            if (doCleanupModelLayout)
                CleanupModelLayout(modelLayout, null);

            // The handler is attached only for the duration of this method and detached at its
            // end, so groups created by this method are recorded in the caller's undo list.
            _tempUndoRedoItems = undoRedoItems;
            modelLayout.LayoutGroupsListChanged += HandleModelLayoutGroupsChanged;

            // Each family is wrapped in its own group-level update, which is closed at the end of
            // the family's loop body.
            foreach (var item in data.Layout.LayoutItemTypes)
            {
                // Update will be called after this layout type was completed
                _systemModel.BeginUpdate(UpdateCallerType.Group);

                IDeviceFunctionClass itemClass = null;
                // The None family leaves itemClass null. CreateLayoutGroup then returns null, so
                // no groups are made for that family, although its devices and layout items are
                // still created.
                switch (item.ItemFamily)
                {
                    case LayoutItemFamily.DmxIntensity:
                        itemClass = IntensityFaderFuncSpec.Class;
                        break;
                    case LayoutItemFamily.DmxColor:
                        itemClass = RgbFaderFuncSpec.Class;
                        break;
                    case LayoutItemFamily.DmxColorX:
                        itemClass = RgbwFaderFuncSpec.Class;
                        break;
                    case LayoutItemFamily.DaliBallast:
                        itemClass = DaliBallastFuncSpec.Class;
                        break;
                    case LayoutItemFamily.DaliInput:
                        itemClass = DaliOsmInputFuncSpec.Class;
                        break;
                    case LayoutItemFamily.None:
                        break;
                }

                var layoutElements =
                    new List<LayoutElement>(100); // Load the model for the layout only for non wildcard groups
                // Reuses the layout's existing wildcard group for this class. A new one is created
                // only when the file actually has items of this family.
                var modelLayoutGroup =
                    modelLayout.GetWildcardGroup(
                        itemClass); // Wildcard group has fixed ID (derived from a static Guid in IntensityFaderFuncSpec...)
                if (modelLayoutGroup == null && item.LayoutItems.Count > 0)
                // Only create the group if elements in this group exists
                {
                    // A newly created wildcard group takes the item type's name, ID and effect
                    // frame. Its auto-size flag is applied only after the family's items and
                    // groups are in place.
                    modelLayoutGroup = CreateLayoutGroup(modelLayout, itemClass, item.Name, item.Id, true);
                    if (modelLayoutGroup != null)
                    {
                        modelLayoutGroup.EffectFramePosX = item.EffectFramePosX;
                        modelLayoutGroup.EffectFramePosY = item.EffectFramePosY;
                        modelLayoutGroup.EffectFramePosZ = item.EffectFramePosZ;
                        modelLayoutGroup.EffectFrameSizeX = item.EffectFrameSizeX;
                        modelLayoutGroup.EffectFrameSizeY = item.EffectFrameSizeY;
                        modelLayoutGroup.EffectFrameSizeZ = item.EffectFrameSizeZ;
                        modelLayoutGroup.EffectFrameRotX = item.EffectFrameRotX;
                        modelLayoutGroup.EffectFrameRotY = item.EffectFrameRotY;
                        modelLayoutGroup.EffectFrameRotZ = item.EffectFrameRotZ;
                    }
                }

                // Create items for wildcard groups and other layout groups (if they exist)
                var lastSystemDeviceType = "";
                var lastManufacturer = "";
                // Caches the last resolved device type. For example, ten consecutive items of the
                // same manufacturer and type need one FindDeviceType call, and a change of either
                // triggers a new lookup.
                ISystemDeviceType deviceType = null;

                var systemDeviceIds = new List<Guid>(500);
                foreach (var layoutItem in item.LayoutItems)
                {
                    // Create wildcard layout item
                    if (!layoutItem.DeviceType.Equals(lastSystemDeviceType) ||
                        !layoutItem.Manufacturer.Equals(lastManufacturer) || deviceType == null)
                    {
                        lastManufacturer = layoutItem.Manufacturer;
                        lastSystemDeviceType = layoutItem.DeviceType;
                        deviceType = _systemModel.FindDeviceType(lastManufacturer, lastSystemDeviceType);
                    }

                    // An unknown device type skips the item entirely. Its LayoutItem reference
                    // stays null, so group links to it are dropped in the linking loop below.
                    if (deviceType == null) continue;
                    // The system device is created with the item's ID, which the merge has already
                    // remapped through SubstitutedIds.
                    var systemDevice = _systemModel.Create(deviceType, layoutItem.Id);
                    if (systemDevice == null) continue;

                    systemDevice.Name = layoutItem.Name;
                    // Back-reference used in the final pass to connect this device's slave
                    // interface to its universe.
                    layoutItem.SystemDevice = systemDevice;
                    systemDeviceIds.Add(systemDevice.ID);

                    // Pre Load the list of layout elements for a later insertion to the model
                    var modelLayoutItem = new LayoutItem(systemDevice, modelLayout, layoutItem.PosX, layoutItem.PosY,
                        layoutItem.PosZ,
                        layoutItem.RotZ, layoutItem.RotY, layoutItem.RotX,
                        layoutItem.ScaleX, layoutItem.ScaleY, layoutItem.ScaleZ);
                    // Back-reference used by the group-linking loop below to find the model
                    // element for each linked item.
                    layoutItem.LayoutItem = modelLayoutItem;
                    layoutElements.Add(modelLayoutItem);
                }

                // Adds the whole family's elements in one batch and keeps the returned index
                // changes for undo.
                var indexChanges = modelLayout.AddItems(false, layoutElements.ToArray());

                // Add layout items to undo (for devices that was created now)
                undoRedoItems.Add(new UrAddSystemDeviceItem(systemDeviceIds));
                // Undo entries are recorded per family: one for the created devices and one for
                // the inserted elements.
                undoRedoItems.Add(new UrAddUiElementItem(indexChanges));

                // Create layout groups and link all layout items
                foreach (var group in item.LayoutGroups)
                {
                    // Create layout group
                    var layoutGroup = CreateLayoutGroup(modelLayout, itemClass, group.Name, group.Id, false);
                    if (layoutGroup == null) continue;
                    layoutGroup.EffectFramePosX = group.EffectFramePosX;
                    layoutGroup.EffectFramePosY = group.EffectFramePosY;
                    layoutGroup.EffectFramePosZ = group.EffectFramePosZ;
                    layoutGroup.EffectFrameSizeX = group.EffectFrameSizeX;
                    layoutGroup.EffectFrameSizeY = group.EffectFrameSizeY;
                    layoutGroup.EffectFrameSizeZ = group.EffectFrameSizeZ;
                    layoutGroup.EffectFrameRotX = group.EffectFrameRotX;
                    layoutGroup.EffectFrameRotY = group.EffectFrameRotY;
                    layoutGroup.EffectFrameRotZ = group.EffectFrameRotZ;

                    // Link items to the group
                    var groupLayoutElements = new List<LayoutElement>(100);
                    foreach (var groupItem in group.LinkedLayoutItems)
                    {
                        // Only links whose fixture was actually created in the loop above are
                        // used.
                        if (groupItem?.LayoutItem?.LayoutItem == null) continue;
                        groupLayoutElements.Add(groupItem.LayoutItem.LayoutItem);
                    }

                    // Adds the elements to the group and records a group undo entry.
                    AddLayoutElementsToLayoutGroup(layoutGroup, groupLayoutElements.ToArray(), undoRedoItems);
                    layoutGroup.IsEffectFrameAutoSize = group.IsEffectFrameAutoSize;

                    // Add layout elements also to other layout groups (if layout group was renamed)
                    if (!string.IsNullOrEmpty(group.OriginName) && group.Name != group.OriginName)
                    {
                        // Handles groups renamed during the merge. If "Front" already existed and
                        // the import became "Front #1" with OriginName "Front", the same elements
                        // also join the existing "Front" group, provided its function class
                        // matches.
                        var oldGroup = modelLayout.GetGroupByName(group.OriginName);
                        if (oldGroup != null && oldGroup.FunctionClass == layoutGroup.FunctionClass)
                            oldGroup.Add(oldGroup.Layout.LayoutElementsToIndices(groupLayoutElements.ToArray()));
                    }
                }

                // Update wildcard group properties
                if (modelLayoutGroup != null)
                {
                    // The wildcard group's auto-size flag is applied after all of the family's
                    // items and groups have been added.
                    modelLayoutGroup.IsEffectFrameAutoSize = item.IsEffectFrameAutoSize;
                }

                // Closes the update opened at the top of this family's iteration.
                _systemModel.EndUpdate(UpdateCallerType.Group);
            }

            // Create all background items
            _systemModel.BeginUpdate(UpdateCallerType.Group);
            // Images and labels are collected separately and added as two batches, so all images
            // are inserted before any label.
            var backItems = new List<LayoutElement>();
            var backLabels = new List<LayoutElement>();
            foreach (var backItem in data.Layout.BackgroundItems)
            {
                // Imported images and labels are always created visible and unlocked.
                if (backItem is IeBackgroundImage backImage)
                    backItems.Add(new LayoutImage(modelLayout, backItem.Name, backItem.Comment, backImage.ImageData,
                            backItem.Width, backItem.Height, backItem.Id, backItem.PosX, backItem.PosY, backItem.PosZ,
                            backItem.RotZ, backItem.RotY, backItem.RotX)
                        {IsVisible = true, IsLocked = false});
                else if (backItem is IeBackgroundLabel backLabel)
                    backLabels.Add(new LayoutLabel(modelLayout, backLabel.TextData, backItem.Comment,
                            backItem.Width, backItem.Height, backItem.Id, backItem.PosX, backItem.PosY, backItem.PosZ,
                            backItem.RotZ, backItem.RotY, backItem.RotX)
                        {
                            FontSize = backLabel.FontSize,
                            HorizontalAlignment = (HorizontalAlignment) Enum.Parse(typeof(HorizontalAlignment),
                                backLabel.HorizontalAlignment, true),
                            VerticalAlignment =
                                (VerticalAlignment) Enum.Parse(typeof(VerticalAlignment), backLabel.VerticalAlignment,
                                    true),
                            ForegroundColor = new ProPhotoColor(backLabel.ForegroundColor),
                            BackgroundColor = new ProPhotoColor(backLabel.BackgroundColor),
                            Font = backLabel.Font,
                            FontStyle = (FontStyle) Enum.Parse(typeof(FontStyle), backLabel.FontStyle, true),
                            FontStretch = (FontStretch) Enum.Parse(typeof(FontStretch), backLabel.FontStretch, true),
                            FontWeight = (FontWeight) Enum.Parse(typeof(FontWeight), backLabel.FontWeight, true),
                            IsVisible = true,
                            IsLocked = false
                        });
            }

            // Each non-empty batch gets its own undo entry. An empty list records nothing.
            if (backItems.Count > 0)
            {
                var indexChanges = modelLayout.AddItems(true, backItems.ToArray());
                undoRedoItems.Add(new UrAddUiElementItem(indexChanges)); // Add to undo/redo function
                backItems.Clear();
            }

            if (backLabels.Count > 0)
            {
                var indexChanges = modelLayout.AddItems(true, backLabels.ToArray());
                undoRedoItems.Add(new UrAddUiElementItem(indexChanges)); // Add to undo/redo function
                backLabels.Clear();
            }

            // Create all universes
            var busIds = new List<Guid>();
            // Each universe becomes a DMX bus under its remapped ID. The bus name is derived from
            // the universe number and made unique.
            foreach (var universe in data.DmxUniverses)
            {
                // Null results are skipped and do not get an undo entry.
                var bus = CreateModelDmxBus(universe.UniverseNo, universe.Id, universe.ChannelCount);
                if (bus != null)
                    busIds.Add(bus.ID);
            }

            // All created buses share one undo entry.
            if (busIds.Count > 0)
                undoRedoItems.Add(new UrAddBusItem(busIds.ToArray()));

            // Create all controllers
            foreach (var controller in data.Controllers)
                CreateModelControllerSystemDevices(_systemModel, GetModelSystemDeviceType(controller.DeviceType),
                    controller.Id, controller.Name, undoRedoItems);

            // Set all UniverseIDs
            foreach (var item in data.Layout.LayoutItemTypes)
                foreach (var layoutItem in item.LayoutItems)
                {
                    // Only DMX fixtures carry a universe and start address. DALI items are
                    // skipped.
                    if (item.ItemFamily != LayoutItemFamily.DmxIntensity &&
                        item.ItemFamily != LayoutItemFamily.DmxColor &&
                        item.ItemFamily != LayoutItemFamily.DmxColorX) continue;

                    if (!(layoutItem is IeDmxFixture fixture)) continue;

                    // The fixture's UniverseId and the bus ID were remapped through the same
                    // SubstitutedIds map, so this lookup finds the bus created above.
                    var dmxBus = _systemModel.GetBus(fixture.UniverseId);
                    var slaveInterface = dmxBus?.GetRole(DmxBus.SlaveRole);
                    // Skips fixtures whose universe has no DMX slave role, for example when the
                    // bus was not created.
                    if (slaveInterface == null) continue;

                    var slaveDevice = layoutItem.SystemDevice;
                    if (slaveDevice == null)
                        continue;
                    // Devices whose type has no DMX slave interface cannot be attached and are
                    // left unconnected.
                    var busInterface = slaveDevice.FindSoleInterface(DmxSlaveBusInterface.Type);
                    if (busInterface == null)
                        continue;
                    // Connects the fixture to the universe's slave role and then sets its start
                    // address from the file.
                    busInterface.BusConnection = slaveInterface;
                    busInterface.SetAttributeValue(DmxSlaveBusInterface.AttributeStartAddress,
                        fixture.StartAddress);
                }

            _systemModel.EndUpdate(UpdateCallerType.Group);

            // Detaches the handler and clears the undo reference, so later group changes are no
            // longer recorded.
            modelLayout.LayoutGroupsListChanged -= HandleModelLayoutGroupsChanged;
            _tempUndoRedoItems = null;
        }

        /// <summary>
        /// Records an undo entry for each group added to the layout while an import is running.
        /// Removals, resets and batched adds of more than one item are ignored.
        /// </summary>
        private void HandleModelLayoutGroupsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
                e.NewItems.Count != 1 || _tempUndoRedoItems == null) return;

            foreach (var item in e.NewItems)
                if (item is LayoutGroup layoutGroup)
                    _tempUndoRedoItems?.Add(new UrAddLayoutGroupItem(layoutGroup.Layout.ID, layoutGroup.ID));
        }

        /// <summary>
        /// Compares against the static class instances by reference. Any other class, including
        /// null, maps to None.
        /// </summary>
        private LayoutItemFamily GetLayoutItemFamilyByDeviceFunctionClass(IDeviceFunctionClass deviceFunction)
        {
            if (deviceFunction == IntensityFaderFuncSpec.Class)
                return LayoutItemFamily.DmxIntensity;
            if (deviceFunction == RgbFaderFuncSpec.Class)
                return LayoutItemFamily.DmxColor;
            if (deviceFunction == RgbwFaderFuncSpec.Class)
                return LayoutItemFamily.DmxColorX;
            if (deviceFunction == DaliBallastFuncSpec.Class)
                return LayoutItemFamily.DaliBallast;
            if (deviceFunction == DaliOsmInputFuncSpec.Class)
                return LayoutItemFamily.DaliInput;
            return LayoutItemFamily.None;
        }

        /// <summary>
        /// Inverse of the mapping above. None and any unlisted value both give null.
        /// </summary>
        private DeviceFunctionClass GetDeviceFunctionByLayoutItemFamily(LayoutItemFamily layoutFamily)
        {
            switch (layoutFamily)
            {
                case LayoutItemFamily.None:
                    return null;
                case LayoutItemFamily.DmxIntensity:
                    return IntensityFaderFuncSpec.Class;
                case LayoutItemFamily.DmxColor:
                    return RgbFaderFuncSpec.Class;
                case LayoutItemFamily.DmxColorX:
                    return RgbwFaderFuncSpec.Class;
                case LayoutItemFamily.DaliBallast:
                    return DaliBallastFuncSpec.Class;
                case LayoutItemFamily.DaliInput:
                    return DaliOsmInputFuncSpec.Class;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The out values start as Guid.Empty, empty string and -1. The method returns false only
        /// for a null device and returns true even when no bus is connected.
        /// </summary>
        private static bool GetDmxUniverseBusDataFromDevice(ISystemDevice systemDevice, out Guid universeId,
            out string universeName, out int universeNo, out int startAddress, out int channelCount)
        {
            universeId = Guid.Empty;
            universeName = string.Empty;
            universeNo = -1;
            channelCount = -1;
            startAddress = -1;
            if (systemDevice == null) return false;
            var slaveInterface = systemDevice.FindSoleInterface(DmxSlaveBusInterface.Type);
            if (slaveInterface != null)
                if (!slaveInterface.TryGetAttributeValue(DmxSlaveBusInterface.AttributeStartAddress, out startAddress))
                    startAddress = -1;
            var bus = slaveInterface?.BusConnection?.Bus;
            if (bus == null) return true;
            universeName = bus.Name;
            universeId = bus.ID;
            channelCount = bus.GetAttributeValue(DmxBus.AttributeChannels);
            // The universe number is parsed from the bus name. When parsing fails, universeNo
            // becomes -1.
            if (!ParseStringUtility.ParseIntFast(universeName, out universeNo))
                universeNo = -1;
            return true;
        }

        /// <summary>
        /// A null function class yields no group. This is how the None family ends up with no
        /// groups during import.
        /// </summary>
        private LayoutGroup CreateLayoutGroup(Layout modelLayout, IDeviceFunctionClass deviceFunctionClass,
            string groupName, Guid groupId,
            bool isWildcard)
        {
            if (deviceFunctionClass == null)
                return null;
            return _layoutModel.CreateGroup(modelLayout, groupName, groupId, deviceFunctionClass, isWildcard);
        }

        /// <summary>
        /// Does nothing for a null group. Otherwise the elements are converted to indices and
        /// added, and the group is recorded for undo.
        /// </summary>
        private static void AddLayoutElementsToLayoutGroup(LayoutGroup modelLayoutGroup,
            LayoutElement[] newModelLayoutElements, UndoRedoItems undoRedoItems)
        {
            if (modelLayoutGroup == null)
                return;
            modelLayoutGroup.Add(modelLayoutGroup.Layout.LayoutElementsToIndices(newModelLayoutElements));
            undoRedoItems.Add(new UrAddLayoutGroupItem(modelLayoutGroup.Layout.ID, modelLayoutGroup.ID));
        }

        /// <summary>
        /// A universe number of 3 gives the name "U3" before it is made unique. The e:pix flag is
        /// set only above 512 channels, so 1024 channels gives true and 512 gives false.
        /// </summary>
        private IBus CreateModelDmxBus(int universeNo, Guid busId, int channelCount)
        {
            var bus = CreateModelBus(DmxBus.Type, "U" + universeNo, busId);
            bus.SetAttributeValue(DmxBus.AttributeChannels, channelCount);
            bus.SetAttributeValue(DmxBus.AttributeIsEpix, channelCount > 512);
            return bus;
        }

        /// <summary>
        /// An empty ID is replaced by a new GUID. When the system model offers a unique-name
        /// component for the bus type, it adjusts the suggested name.
        /// </summary>
        private IBus CreateModelBus(BusType busType, string name, Guid busId)
        {
            if (busId == Guid.Empty)
                busId = Guid.NewGuid();
            var uNameProvider = _systemModel.FindUniqueNameComponent(busType);
            if (uNameProvider != null)
                name = uNameProvider.SuggestName(name, false);
            return _systemModel.Create(busType, busId, -1, name);
        }

        /// <summary>
        /// Creates one controller with the given ID, gives it a unique name and records it for
        /// undo. An unknown type or an empty ID does nothing.
        /// </summary>
        private static void CreateModelControllerSystemDevices(ISystemModel systemModel, ISystemDeviceType deviceType,
            Guid deviceId, string name, UndoRedoItems undoRedoItems)
        {
            if (deviceType == null || deviceId == Guid.Empty) return;
            var devices = systemModel.Create(deviceType, new List<Guid> {deviceId});
            // Stops when the system model created no device, before any name or undo entry is set.
            if (devices.Length <= 0) return;
            var device = devices[0];
            var suggestedName = name;
            var uNameProvider = systemModel.FindUniqueNameComponent(deviceType);
            if (uNameProvider != null)
                suggestedName = uNameProvider.SuggestName(name, false);
            device.Name = suggestedName;
            undoRedoItems.Add(new UrAddControllerItem(deviceId)); // Add to undo/redo function

            // Busconnections for masters
            foreach (var interFace in deviceType.BusInterfaces)
                if (interFace.Type == DmxMasterBusInterface.Type ||
                    interFace.Type == DaliLineOutputBusInterface.Type)
                {
                    // The universe counter starts at 0 and is passed by reference, so port
                    // assignment continues numbering across devices.
                    var universeNo = 0;
                    foreach (var dev in devices)
                    {
                        var newUniverses = new List<IBus>(dev.AssignUniversesToPorts(ref universeNo));
                        var busIds = new List<Guid>();
                        foreach (var universe in newUniverses) busIds.Add(universe.ID);
                        if (busIds.Count > 0)
                            undoRedoItems.Add(new UrAddBusItem(busIds.ToArray()));
                    }

                    // Returns after the first DMX master or DALI line output interface, so ports
                    // are assigned once even when a type has several such interfaces.
                    return;
                }
        }

        /// <summary>
        /// Maps the controller type names stored in the file to known device types. Matching is
        /// exact and case-sensitive, and an unknown name gives null, which leaves that controller
        /// uncreated.
        /// </summary>
        private static ISystemDeviceType GetModelSystemDeviceType(string deviceType)
        {
            switch (deviceType)
            {
                //New Controller types (extended 1.92.56)
                case "SYMPL dmx Node":
                    return SymplNodeTypes.SymplDmx;
                case "SYMPL e:pix Node":
                    return SymplNodeTypes.SymplEpix;
                case "SYMPL dmx Pro Node":
                    return SymplNodeTypes.SymplProDmx;
                case "SYMPL e:pix Pro Node":
                    return SymplNodeTypes.SymplProEpix;
                case "SYMPL dmx Essential Node":
                    return SymplNodeTypes.SymplEssential;
                case "SYMPL essential2 Node":
                    return SymplNodeTypes.SymplEssential2;
                case "SYMPL dmx Pure Node":
                    return SymplNodeTypes.SymplPure;
                case "SYMPL bridge Node":
                    return SymplNodeTypes.SymplBridge;
                case "SYMPL fd Node":
                    return SymplNodeTypes.SymplFastDmx;
                case "SYMPL pixel Node":
                    return SymplNodeTypes.SymplPixel;
                case "LCE2":
                    return TiUsbInterfaceTypes.Lce2;
                case "LCE3":
                    return TiUsbInterfaceTypes.Lce3;
                case "Butler":
                    return LegacyENetControllerTypes.ButlerClassic;
                case "Butler XT":
                    return LegacyENetControllerTypes.ButlerXt;
                case "Butler XT2":
                    return LegacyENetControllerTypes.ButlerXt2;
                case "Butler S2":
                    return LegacyENetControllerTypes.ButlerS2;
                case "Butler PRO":
                    return LegacyENetControllerTypes.ButlerPro;
                case "Butler PRO e:pix":
                    return LegacyENetControllerTypes.ButlerProepix;
                case "ETH2DALI":
                    return LegacyENetControllerTypes.Eth2Dali;
            }

            return null;
        }

        // overwrite currentData with importData, only add not existing stuff, update existing
        private static bool MergeOnlyAdditionalNodeObjects(ref IeData mergedData, ref IeData currentData,
            ref IeData importData, UndoRedoItems undoRedoItems)
        {
            if (mergedData == null || currentData == null || importData == null
                || undoRedoItems == null)
                return false;

            // Dimensions are compared first. The message depends on the current layout: a current
            // value of 2 reports an attempt to put 3D into 2D.
            if (currentData.Layout.Dimensions != importData.Layout.Dimensions)
            {
                var notificationLog = log4net.LogManager.GetLogger("Notify", "Layout");
                notificationLog?.Error(currentData.Layout.Dimensions == 2
                    ? "You can not import a 3D layout to a 2D layout!"
                    : "You can not import a 2D layout to a 3D layout!");
                return false;
            }

            // 3D - 3D update 
            var mergedLayout = mergedData.Layout;
            var importLayout = importData.Layout;
            var currentLayout = currentData.Layout;

            // The merged layout keeps the target's name and ID, so merging never renames or
            // re-identifies the existing layout.
            mergedLayout.Name = currentLayout.Name;
            mergedLayout.Id = currentLayout.Id;

            // Update all group items
            foreach (var mLType in importLayout.LayoutItemTypes)
            {
                // Both lookups are by the same family. cLType is the import's own item type, and
                // lLType is its counterpart in the merged data.
                var lLType = mergedLayout.LayoutItemTypes.GetLayoutItemType(mLType.ItemFamily);
                var cLType = importLayout.LayoutItemTypes.GetLayoutItemType(mLType.ItemFamily);
                if (lLType == null || cLType == null) continue;

                lLType.Id = GetSubstitutedId(cLType.Id, undoRedoItems.SubstitutedIds);
                lLType.Name = cLType.Name;
                // Effect frame values are taken only from families that actually have items. Empty
                // families leave the merged defaults.
                if (cLType.LayoutItems.Count > 0)
                {
                    lLType.EffectFramePosX = cLType.EffectFramePosX;
                    lLType.EffectFramePosY = cLType.EffectFramePosY;
                    lLType.EffectFramePosZ = cLType.EffectFramePosZ;
                    lLType.EffectFrameSizeX = cLType.EffectFrameSizeX;
                    lLType.EffectFrameSizeY = cLType.EffectFrameSizeY;
                    lLType.EffectFrameSizeZ = cLType.EffectFrameSizeZ;
                    lLType.EffectFrameRotX = cLType.EffectFrameRotX;
                    lLType.EffectFrameRotY = cLType.EffectFrameRotY;
                    lLType.EffectFrameRotZ = cLType.EffectFrameRotZ;
                    lLType.IsEffectFrameAutoSize = cLType.IsEffectFrameAutoSize;
                }

                // Only DMX fixtures are copied. Other item kinds in the file are not carried into
                // the merged data.
                foreach (var item in mLType.LayoutItems)
                    if (item is IeDmxFixture fixture)
                    {
                        var copy = (IeDmxFixture) fixture.ShallowCopy();
                        copy.Id = GetSubstitutedId(fixture.Id, undoRedoItems.SubstitutedIds);
                        // Fixtures and universes are remapped through the same map, so a fixture's
                        // UniverseId still matches its universe's new ID.
                        copy.UniverseId = GetSubstitutedId(fixture.UniverseId, undoRedoItems.SubstitutedIds);
                        lLType.LayoutItems.Add(copy);
                    }

                foreach (var mGroup in mLType.LayoutGroups)
                {
                    var lGroup = (IeLayoutGroup) mGroup.ShallowCopy();
                    var cGroup = cLType.GetLayoutGroupByName(mGroup.Name);
                    lGroup.Id = GetSubstitutedId(mGroup.Id, undoRedoItems.SubstitutedIds);
                    // The new name must differ from all item type and group names in both the
                    // current and the merged layout. This prevents clashes with existing groups
                    // and with groups added earlier in this same merge.
                    lGroup.Name = GetUniqueGroupName(lGroup.Name, currentLayout, mergedLayout);
                    lLType.LayoutGroups.Add(lGroup);
                    // OriginName keeps the name as it was in the file. The rebuild uses it to also
                    // fill the existing group when the name had to change.
                    if (cGroup != null)
                        lGroup.OriginName = cGroup.Name;

                    foreach (var mLinkItem in mGroup.LinkedLayoutItems)
                    {
                        var lLinkedItem = (IeLinkedLayoutItem) mLinkItem.ShallowCopy();
                        // Link IDs and fixture IDs share the map, so a link keeps pointing at the
                        // remapped fixture.
                        lLinkedItem.Id = GetSubstitutedId(mLinkItem.Id, undoRedoItems.SubstitutedIds);
                        lGroup.LinkedLayoutItems.Add(lLinkedItem);
                    }
                }
            }

            // Update all background items
            foreach (var mBack in importLayout.BackgroundItems)
            {
                // Background items are copied with new IDs, so merging the same file twice creates
                // duplicates rather than replacing earlier ones.
                var lBack = (IeBackgroundItem) mBack.ShallowCopy();
                lBack.Id = GetSubstitutedId(mBack.Id, undoRedoItems.SubstitutedIds);
                mergedLayout.BackgroundItems.Add(lBack);
            }

            // Update Universe infos in layout
            foreach (var mBus in importData.DmxUniverses)
            {
                var lBus = (IeDmxUniverse) mBus.ShallowCopy();
                lBus.Id = GetSubstitutedId(mBus.Id, undoRedoItems.SubstitutedIds);
                mergedData.DmxUniverses.Add(lBus);
            }

            // Update controller
            foreach (var mCtrl in importData.Controllers)
            {
                IeController lCtrl = null;
                // IP controllers are copied through their own type so the copy keeps its subtype.
                if (mCtrl is IeIpController ipController)
                    lCtrl = (IeIpController) ipController.ShallowCopy();
                else
                    lCtrl = (IeController) mCtrl.ShallowCopy();

                if (lCtrl == null) continue;

                // Empty controller IDs get a fresh GUID without entering the map. Any other ID is
                // remapped like the rest.
                lCtrl.Id = mCtrl.Id == Guid.Empty ? Guid.NewGuid() : GetSubstitutedId(mCtrl.Id, undoRedoItems.SubstitutedIds);
                foreach (var mBus in mCtrl.Buses)
                {
                    var lBus = (IeControllerBus) mBus.ShallowCopy();
                    // Controller bus IDs use the same map as universe IDs, so each bus reference
                    // still points at its remapped universe.
                    lBus.Id = GetSubstitutedId(mBus.Id, undoRedoItems.SubstitutedIds);
                    lCtrl.Buses.Add(lBus);
                }

                // A controller ends up in the merged data only if it has at least one bus.
                // Otherwise it is disposed.
                if (lCtrl.Buses.Count > 0)
                    mergedData.Controllers.Add(lCtrl);
                else
                    lCtrl?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Appends shallow copies of every link in the source group to the destination group, each
        /// under an ID remapped through the undo map.
        /// </summary>
        private static void CopyLinkedLayoutItemsToLayoutGroup(IeLayoutGroup dstLayoutGroup,
            IeLayoutGroup impLayoutGroup, UndoRedoItems undoRedoItems)
        {
            foreach (var linkedLayoutItem in impLayoutGroup.LinkedLayoutItems)
            {
                var newLinkedLayoutItem = (IeLinkedLayoutItem) linkedLayoutItem.ShallowCopy();
                newLinkedLayoutItem.Id = GetSubstitutedId(linkedLayoutItem.Id, undoRedoItems.SubstitutedIds);
                dstLayoutGroup.LinkedLayoutItems.Add(newLinkedLayoutItem);
            }
        }

        /// <summary>
        /// Memoized remapping: the first lookup of an ID stores a new random GUID, and later
        /// lookups return the same one. For example, fixture ID A becomes B once, and every later
        /// reference to A also gets B.
        /// </summary>
        private static Guid GetSubstitutedId(Guid oldId, Dictionary<Guid, Guid> substitutedIds)
        {
            if (substitutedIds.TryGetValue(oldId, out var substitutedId)) return substitutedId;

            substitutedId = Guid.NewGuid();
            substitutedIds.Add(oldId, substitutedId);

            return substitutedId;
        }

        // Get a unique group name. If not possible add for each group type a counter to the group name
        private static string GetUniqueGroupName(string suggestedName, IeLayout layout1, IeLayout layout2 = null)
        {
            var names = new HashSet<string>();
            GetAllLayoutGroupNames(names, layout1, layout2);

            // The counter starts at 1 and is appended with " #". If "Front" and "Front #1" are
            // both taken, the result is "Front #2".
            int count = 1;
            var proposal = suggestedName;
            while (names.Contains(proposal))
            {
                proposal = suggestedName + " #" + count;
                count++;
            }
            return proposal;
        }

        /// <summary>
        /// Collects names from both layouts when they are given. A null layout contributes nothing.
        /// </summary>
        private static void GetAllLayoutGroupNames(HashSet<string> names, IeLayout layout1, IeLayout layout2 = null)
        {
            if (layout1 != null)
                GetAllLayoutGroupNames(names, layout1);
            if (layout2 != null)
                GetAllLayoutGroupNames(names, layout2);
        }

        /// <summary>
        /// Item type names are collected as well as group names, so a group can never take the name
        /// of a family's wildcard group.
        /// </summary>
        private static void GetAllLayoutGroupNames(HashSet<string> names, IeLayout layout)
        {
            foreach (var item in layout.LayoutItemTypes)
            {
                names.Add(item.Name);
                foreach (var group in item.LayoutGroups)
                    names.Add(group.Name);
            }
        }

        // Deep copy layout with layout items and groups
        private static bool CopyLayout(IeLayout dstLayout, IeLayout srcLayout)
        {
            if (dstLayout == null || srcLayout == null)
                return false;
            dstLayout.Name = srcLayout.Name;
            dstLayout.Id = srcLayout.Id;
            foreach (var layoutItemType in srcLayout.LayoutItemTypes)
            {
                var itemType = dstLayout.LayoutItemTypes.GetLayoutItemType(layoutItemType.ItemFamily);
                if (itemType == null) continue;
                foreach (var layoutItem in layoutItemType.LayoutItems)
                    itemType.LayoutItems.Add((IeLayoutItem) layoutItem.ShallowCopy());

                foreach (var layoutGroup in layoutItemType.LayoutGroups)
                {
                    var newLayoutGroup = (IeLayoutGroup) layoutGroup.ShallowCopy();
                    itemType.LayoutGroups.Add(newLayoutGroup);
                    foreach (var linkItem in layoutGroup.LinkedLayoutItems)
                        newLayoutGroup.LinkedLayoutItems.Add((IeLinkedLayoutItem) linkItem.ShallowCopy());
                }
            }

            foreach (var backItem in srcLayout.BackgroundItems)
                dstLayout.BackgroundItems.Add((IeBackgroundItem) backItem.ShallowCopy());

            return true;
        }

        #endregion
    }
}
