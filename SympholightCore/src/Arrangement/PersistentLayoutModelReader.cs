/*
 * Rebuilds the layouts of a LayoutModel from a PersistentLayoutModel, either by loading (creating
 * what is new) or by updating layouts already in the model. Each saved layout is read in a fixed
 * order: device items first, then images and labels, then groups, because group membership is
 * stored per item and turned into element indices while the items are appended. Saved items name
 * devices that are resolved through the system model. Saved groups name a function class that is
 * looked up in a static registry, and entries that resolve to nothing are skipped. Only the update
 * path asks UserFeedbackProvider what to do with a non-wildcard group whose ID already exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torverex.Base.Data.Arrangement;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Interfaces.Dali.Faders;
using static Torverex.Devices.Interfaces.SymplTrace.Topology.SymplTraceDeviceTypes;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using SympholightCore.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.LayoutModel;

namespace SympholightCore.Arrangement;

/// <summary>
/// Each instance is bound to one LayoutModel and one ISystemModel; everything built while reading a
/// layout lives in local lists for that single call.
/// </summary>
public sealed class PersistentLayoutModelReader : IPersistentModelReader {
    /// <summary>
    /// Both load and update reject a model whose Version differs from this value, whether older or
    /// newer.
    /// </summary>
    public const int PersistentModelVersion = 6;

    #region Fields

    /// <summary>
    /// Maps a saved function class name to its class object; filled once by the static constructor
    /// and only read afterwards.
    /// </summary>
    private static readonly Dictionary<string, IDeviceFunctionClass> _functionClassRegistry;

    private readonly LayoutModel _model;
    /// <summary>
    /// Resolves the device reference of each saved item; an item whose device it cannot find is
    /// left out of the layout.
    /// </summary>
    private readonly ISystemModel _systemModel;

    #endregion

    #region Static initialization

    [SuppressMessage("ReSharper", "StyleCop.SA1202")]
    static PersistentLayoutModelReader() {
        // Seven function classes are registered; a saved group naming any other class is skipped
        // with a warning.
        _functionClassRegistry = [];
        // Dictionary.Add throws on a repeated key, so two registered classes sharing a Name would
        // make the type initializer fail.
        _functionClassRegistry.Add(RgbFaderFuncSpec.Class.Name, RgbFaderFuncSpec.Class);
        _functionClassRegistry.Add(RgbwFaderFuncSpec.Class.Name, RgbwFaderFuncSpec.Class);
        _functionClassRegistry.Add(IntensityFaderFuncSpec.Class.Name, IntensityFaderFuncSpec.Class);
        _functionClassRegistry.Add(ByteFaderFuncSpec.Class.Name, ByteFaderFuncSpec.Class);
        _functionClassRegistry.Add(DaliBallastFuncSpec.Class.Name, DaliBallastFuncSpec.Class);
        _functionClassRegistry.Add(DaliOsmInputFuncSpec.Class.Name, DaliOsmInputFuncSpec.Class);
        _functionClassRegistry.Add(SymplTraceDeviceClass.Name, SymplTraceDeviceClass);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Grid cell width given to a layout that AddPersistentLayout creates when the saved layout has
    /// UseCustomGridCellSize false; set it before loading. The update path ignores it and uses the
    /// saved sizes.
    /// </summary>
    public double InitialGridCellSizeX { get; set; } = 250;

    /// <summary>
    /// Grid cell height, used under the same condition as InitialGridCellSizeX.
    /// </summary>
    public double InitialGridCellSizeY { get; set; } = 250;

    #endregion

    #region Constructor

    internal PersistentLayoutModelReader(LayoutModel model, ISystemModel systemModel) {
        _model = model;
        _systemModel = systemModel;
    }

    #endregion

    #region IPersistentModelReader implementation

    /// <summary>
    /// Read only by GetLayoutGroup on the update path; when it is null, every group with a matching
    /// ID is merged without asking.
    /// </summary>
    public IUserFeedbackProvider<PatchImportAction> UserFeedbackProvider {
        get; set;
    }

    /// <summary>
    /// These three getters describe the pairing to the caller: LayoutModel is the editable side,
    /// PersistentLayoutModel the saved side, and PersistentModelVersion the accepted version.
    /// </summary>
    public Type GetEditableModelType() {
        return typeof(LayoutModel);
    }

    public Type GetPersistentModelType() {
        return typeof(PersistentLayoutModel);
    }

    public int GetPersistentModelVersion() {
        return PersistentModelVersion;
    }

    /// <summary>
    /// Adds every saved layout in order and stops at the first one that fails, returning false;
    /// layouts added before that point stay in the model. A null Layouts list counts as success
    /// with nothing added.
    /// </summary>
    public bool LoadFromPersistentModel(IPersistentModel persistentModel) {
        // The as cast yields null for any other model type, and the next check turns that into
        // false instead of an exception.
        var persistentLayoutModel = persistentModel as PersistentLayoutModel;

        // If the persistent model isn't a PersistentLayoutModel, give up.
        if (persistentLayoutModel == null || persistentLayoutModel.Version != PersistentModelVersion) {
            return false;
        }

        // Read all layouts from within the SML file.
        if (persistentLayoutModel.Layouts != null) {
            foreach (PersistentLayout persistentLayout in persistentLayoutModel.Layouts) {
                // The created or found layout is discarded here; only success matters, and index
                // stays -1, so new layouts are appended.
                if (!AddPersistentLayout(persistentLayout, out _)) {
                    return false;
                }
            }
        }

        // The persistent model has been successfully read.
        return true;
    }

    /// <summary>
    /// Same type and version checks as LoadFromPersistentModel, but each layout goes through
    /// UpdateLayoutFromPersistentModel, which matches layouts by name and dimensions instead of by
    /// ID and merges into them.
    /// </summary>
    public bool UpdateFromPersistentModel(IPersistentModel persistentModel) {
        var persistentLayoutModel = persistentModel as PersistentLayoutModel;

        // If the persistent model isn't a PersistentLayoutModel, give up.
        if (persistentLayoutModel == null || persistentLayoutModel.Version != PersistentModelVersion) {
            return false;
        }

        // Read all layouts from within the SML file.
        if (persistentLayoutModel.Layouts != null) {
            foreach (PersistentLayout persistentLayout in persistentLayoutModel.Layouts) {
                if (!UpdateLayoutFromPersistentModel(persistentLayout)) {
                    return false;
                }
            }
        }

        // The persistent model has been successfully read.
        return true;
    }

    #endregion

    #region Interface

    /// <summary>
    /// Finds the target layout by the saved ID or creates one, fills it through
    /// ReadPersistentLayout, and puts it into the model only if it is not already there. A
    /// non-negative index inserts a new layout at that position; the default -1 appends it. The out
    /// layout is set even when false is returned.
    /// </summary>
    public bool AddPersistentLayout(PersistentLayout persistentLayout, out Layout layout, int index = -1) {
        // Get the grid dimension.
        double gridDimensionX = persistentLayout.GridCellSizeX;
        double gridDimensionY = persistentLayout.GridCellSizeY;

        // If the model did not specify a grid cell size, we just use the default one for all layouts.
        if (!persistentLayout.UseCustomGridCellSize) {
            gridDimensionX = InitialGridCellSizeX;
            gridDimensionY = InitialGridCellSizeY;
        }

        // Try to find the specified layout.
        layout = _model.GetLayout(persistentLayout.ID);

        // Create a new layout if there is none yet; a loaded layout keeps its saved name.
        if (layout == null) {
            // Dimensions is clamped to 2 or 3: a saved 1 becomes 2, and a saved 5 becomes 3.
            layout = new Layout(
                model: _model,
                name: persistentLayout.Name,
                id: persistentLayout.ID,
                dimensions: Math.Max(val1: 2, val2: Math.Min(val1: 3, persistentLayout.Dimensions)),
                gridCellSizeX: gridDimensionX,
                gridCellSizeY: gridDimensionY,
                isVisible: persistentLayout.IsVisible,
                isLocked: persistentLayout.IsLocked,
                checkName: false);
        }

        // This also runs for a layout found by ID: device items not yet present and groups with
        // new IDs are added, and new image and label objects are created for every saved entry
        // each time.
        if (!ReadPersistentLayout(persistentLayout, layout)) {
            return false;
        }

        // A layout found by its ID is already in the model.
        if (_model.Layouts.Contains(layout)) {
            // An existing layout keeps its current position and is not added twice; index is
            // ignored in that case.
            return true;
        }

        if (index >= 0) {
            _model.InsertLayout(index, layout);
        }
        else {
            _model.AddLayout(layout);
        }

        // Succeeded.
        return true;
    }

    /// <summary>
    /// Builds a new image element from saved data. Pan, Tilt and Roll go to RotZ, RotY and RotX,
    /// Preview becomes IsVisible, and the saved Width and Height are passed as the original size.
    /// </summary>
    public static LayoutImage GetLayoutImage(Layout layout, PersistentImage persistentImage) {
        var layoutImage = new LayoutImage(layout: layout, text: persistentImage.Name, comment: persistentImage.Comment, imageSource: persistentImage.ImageData, originalWidth: persistentImage.Width, originelHeight: persistentImage.Height, id: persistentImage.Id, posX: persistentImage.PosX, posY: persistentImage.PosY, posZ: persistentImage.PosZ, rotZ: persistentImage.Pan, rotY: persistentImage.Tilt, rotX: persistentImage.Roll) {IsVisible = persistentImage.Preview, IsLocked = persistentImage.Locked};

        return layoutImage;
    }

    /// <summary>
    /// Builds a new label. Alignment and font fields are stored as enum text and parsed
    /// case-insensitively, so "center" and "Center" give the same value; Enum.Parse throws for a
    /// null string or for text that is neither a member name nor a number.
    /// </summary>
    public static LayoutLabel GetLayoutLabel(Layout layout, PersistentLabel label) {
        var layoutLabel = new LayoutLabel(
            layout: layout,
            text: label.Text,
            comment: label.Comment,
            width: label.Width,
            height: label.Height,
            id: label.Id,
            posX: label.PosX,
            posY: label.PosY,
            posZ: label.PosZ,
            rotZ: label.Pan,
            rotY: label.Tilt,
            rotX: label.Roll) {
                FontSize = label.FontSize,
                HorizontalAlignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), label.HorizontalAlignment, ignoreCase: true),
                VerticalAlignment = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), label.VerticalAlignment, ignoreCase: true),
                ForegroundColor = new ProPhotoColor(label.ForegroundColor),
                BackgroundColor = new ProPhotoColor(label.BackgroundColor),
                Font = label.Font,
                FontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), label.FontStyle, ignoreCase: true),
                FontStretch = (FontStretch)Enum.Parse(typeof(FontStretch), label.FontStretch, ignoreCase: true),
                FontWeight = (FontWeight)Enum.Parse(typeof(FontWeight), label.FontWeight, ignoreCase: true),
                IsVisible = label.Preview,
                IsLocked = label.Locked,
            };

        return layoutLabel;
    }

    /// <summary>
    /// Returns null for a name that is not in the registry; both group readers treat null as an
    /// unknown class and skip that group.
    /// </summary>
    private static IDeviceFunctionClass GetFunctionClass(string name) {
        _functionClassRegistry.TryGetValue(name, out IDeviceFunctionClass functionClass);

        return functionClass;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Items are read first so that their indices start right after the elements the layout already
    /// had. Images and labels are appended after them, and groups come last because they need those
    /// indices. itemsInGroups gets one list per saved group, wildcards included.
    /// </summary>
    private bool ReadPersistentLayout(PersistentLayout persistentLayout, Layout layout) {
        // Initialize the temporary lists which are used to fill the layout groups.
        var itemsInGroups = new List<int>[persistentLayout.Groups.Count];
        for (int i = 0; i < itemsInGroups.Length; ++i) {
            itemsInGroups[i] = [];
        }

        // Add all items to the layout.
        int[] allItemIndices = ReadItems(persistentLayout, layout, itemsInGroups);

        // Add all images and labels to the layout.
        ReadImages(persistentLayout, layout);
        ReadLabels(persistentLayout, layout);

        // Add all groups to the layout.
        if (!ReadGroups(persistentLayout, layout, allItemIndices, itemsInGroups)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates only groups whose ID is not yet in the layout; an existing group with that ID is
    /// left as it is, members included. Example: saved groups [wildcard, A, B] get columns -1, 0
    /// and 1, so A is filled from itemsInGroups[0], B from itemsInGroups[1], and the wildcard group
    /// takes every index returned by ReadItems.
    /// </summary>
    private static bool ReadGroups(PersistentLayout persistentLayout, Layout layout, int[] allItemIndices, List<int>[] itemsInGroups) {
        var layoutGroups = new List<LayoutGroup>(persistentLayout.Groups.Count);
        // i walks every persistent group, and j counts the non-wildcard ones, skipped and existing
        // groups included: column j of the membership strings belongs to the j-th non-wildcard
        // group, as the writer lays them out.
        for (int i = 0, j = 0; i < persistentLayout.Groups.Count; ++i) {
            PersistentLayoutGroup persistentLayoutGroup = persistentLayout.Groups[i];
            int column = persistentLayoutGroup.IsWildcardGroup ? -1 : j++;
            IDeviceFunctionClass functionClass = GetFunctionClass(persistentLayoutGroup.FunctionClass);

            // If the specified function class is not in the registry, ignore the layout group.
            if (functionClass == null) {
                // Only a warning is logged; loading goes on, and the skipped group's column is not
                // reused by the next group.
                ShowFileManager.Log.Warn("Ignoring layout group with unknown function class " + (persistentLayoutGroup.FunctionClass ?? "<null>"));
                continue;
            }

            // Create a new layout group.
            LayoutGroup layoutGroup = layout.GetGroupByGuid(persistentLayoutGroup.ID);
            if (layoutGroup == null) {
                layoutGroup = new LayoutGroup(
                    parent: layout,
                    name: persistentLayoutGroup.Name,
                    id: persistentLayoutGroup.ID,
                    functionClass: functionClass,
                    isWildcardGroup: persistentLayoutGroup.IsWildcardGroup,
                    isVisible: persistentLayoutGroup.IsVisible,
                    isLocked: persistentLayoutGroup.IsLocked,
                    effectFrameIsAutoSize: persistentLayoutGroup.IsEffectFrameAutoSize,
                    effectFramePosX: persistentLayoutGroup.EffectFramePosX,
                    effectFramePosY: persistentLayoutGroup.EffectFramePosY,
                    effectFramePosZ: persistentLayoutGroup.EffectFramePosZ,
                    effectFrameSizeX: persistentLayoutGroup.EffectFrameSizeX,
                    effectFrameSizeY: persistentLayoutGroup.EffectFrameSizeY,
                    effectFrameSizeZ: persistentLayoutGroup.EffectFrameSizeZ,
                    effectFrameRotX: persistentLayoutGroup.EffectFrameRotX,
                    effectFrameRotY: persistentLayoutGroup.EffectFrameRotY,
                    effectFrameRotZ: persistentLayoutGroup.EffectFrameRotZ);

                // Fill the group with all indices of all items which are known to be in this group.
                if (persistentLayoutGroup.IsWildcardGroup) {
                    // Only items added in this pass are in allItemIndices; elements the layout
                    // already had do not join a new wildcard group here.
                    layoutGroup.Add(allItemIndices);
                }
                else {
                    layoutGroup.Add(itemsInGroups[column].ToArray());
                }

                // Add the group to the groups which are later batch-added to the layout.
                layoutGroups.Add(layoutGroup);
            }
        }

        // Batch-add the layout groups so the layout fires a number of events which is independent from the group count.
        layout.AddGroups(layoutGroups.ToArray(), checkName: true);

        // No path in this method returns false; the result only feeds the check in
        // ReadPersistentLayout.
        return true;
    }

    /// <summary>
    /// Uses the same column numbering as ReadGroups. The difference is that a group whose ID
    /// already exists is returned by GetLayoutGroup, possibly after asking the user, and receives
    /// the imported indices too, so existing groups are filled as well as new ones. Here
    /// allItemIndices also holds the positions of existing items matched by device.
    /// </summary>
    private bool UpdateGroups(PersistentLayout persistentLayout, Layout layout, int[] allItemIndices, List<int>[] itemsInGroups) {
        var layoutGroups = new List<LayoutGroup>(persistentLayout.Groups.Count);
        for (int i = 0, j = 0; i < persistentLayout.Groups.Count; ++i) {
            PersistentLayoutGroup persistentLayoutGroup = persistentLayout.Groups[i];
            int column = persistentLayoutGroup.IsWildcardGroup ? -1 : j++;
            IDeviceFunctionClass functionClass = GetFunctionClass(persistentLayoutGroup.FunctionClass);

            // If the specified function class is not in the registry, ignore the layout group.
            if (functionClass == null) {
                ShowFileManager.Log.Warn("Ignoring layout group with unknown function class " + (persistentLayoutGroup.FunctionClass ?? "<null>"));
                continue;
            }

            // Create a new layout group
            LayoutGroup layoutGroup = GetLayoutGroup(layout, persistentLayoutGroup, functionClass);

            if (layoutGroup != null) {
                // Fill the group with all indices of all items which are known to be in this group.
                if (persistentLayoutGroup.IsWildcardGroup) {
                    layoutGroup.Add(allItemIndices);
                }
                else {
                    // These indices come from UpdateItems, so a device already at index 2 keeps 2
                    // and a newly added one gets the next free index.
                    layoutGroup.Add(itemsInGroups[column].ToArray());
                }

                // Add the group to the groups which are later batch-added to the layout.
                layoutGroups.Add(layoutGroup);
            }
        }
        // Batch-add the layout groups so the layout fires a number of events which is independent from the group count.
        layout.AddGroups(layoutGroups.ToArray(), checkName: true);

        return true;
    }

    /// <summary>
    /// Searches the layout for a group with the saved ID. A wildcard group, or a call with no
    /// feedback provider, is merged without asking. Otherwise the provider decides. Merge keeps the
    /// current members and adds the imported ones. Replace passes an empty array to Replace before
    /// the imported indices are added. Rename writes a fresh GUID and an "_import" suffix into the
    /// persistent object itself; the search then continues, and since no group carries the new
    /// GUID, a new group is built from the renamed data.
    /// </summary>
    private LayoutGroup GetLayoutGroup(Layout layout, PersistentLayoutGroup persistentLayoutGroup, IDeviceFunctionClass functionClass) {
        foreach (LayoutGroup layoutGroup in layout.Groups) {
            if (layoutGroup.ID == persistentLayoutGroup.ID) {
                IUserFeedbackProvider<PatchImportAction> feedbackProvider = UserFeedbackProvider;

                if (layoutGroup.IsWildcardGroup || feedbackProvider == null) {
                    return layoutGroup;
                }

                PatchImportAction action = feedbackProvider.RequestFeedback(layoutGroup, persistentLayoutGroup);

                switch (action) {
                case PatchImportAction.Merge:
                    return layoutGroup;

                case PatchImportAction.Replace:
                    layoutGroup.Replace(new int[] { });
                    return layoutGroup;

                case PatchImportAction.Rename:
                    persistentLayoutGroup.ID = Guid.NewGuid();
                    persistentLayoutGroup.Name += "_import";
                    break;

                default:
                    // Any PatchImportAction value other than the three handled ones ends the
                    // update with this exception.
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        // Reached for an unknown ID or after Rename; functionClass is used only here, for the new
        // group.
        return new LayoutGroup(
            parent: layout,
            name: persistentLayoutGroup.Name,
            id: persistentLayoutGroup.ID,
            functionClass: functionClass,
            isWildcardGroup: persistentLayoutGroup.IsWildcardGroup,
            isVisible: persistentLayoutGroup.IsVisible,
            isLocked: persistentLayoutGroup.IsLocked,
            effectFrameIsAutoSize: persistentLayoutGroup.IsEffectFrameAutoSize,
            effectFramePosX: persistentLayoutGroup.EffectFramePosX,
            effectFramePosY: persistentLayoutGroup.EffectFramePosY,
            effectFramePosZ: persistentLayoutGroup.EffectFramePosZ,
            effectFrameSizeX: persistentLayoutGroup.EffectFrameSizeX,
            effectFrameSizeY: persistentLayoutGroup.EffectFrameSizeY,
            effectFrameSizeZ: persistentLayoutGroup.EffectFrameSizeZ,
            effectFrameRotX: persistentLayoutGroup.EffectFrameRotX,
            effectFrameRotY: persistentLayoutGroup.EffectFrameRotY,
            effectFrameRotZ: persistentLayoutGroup.EffectFrameRotZ);
    }

    /// <summary>
    /// Builds a LayoutItem for each saved item whose device exists and is not yet in the layout,
    /// then adds them all in one AddItems call. Each accepted item gets index elementsCount +
    /// successCount, and only accepted items are counted. Example: with 4 existing elements and
    /// saved items [A, missing, B], A gets 4, B gets 5, and the method returns [4, 5]. These
    /// indices assume AddItems appends the new elements, in order, after the existing ones.
    /// </summary>
    private int[] ReadItems(PersistentLayout persistentLayout, Layout layout, List<int>[] itemsInGroups) {
        var successCount = 0;
        int elementsCount = layout.Elements.Count;
        var layoutElements = new List<LayoutElement>();

        // Iterate over the specified items.
        for (int i = 0; i < persistentLayout.Items.Count; ++i) {
            PersistentLayoutItem persistentLayoutItem = persistentLayout.Items[i];

            // Try to get the appropriate system device.
            ISystemDevice systemDevice = _systemModel.GetDevice(persistentLayoutItem.Device);

            // The duplicate check compares the device ID with the elements already in the layout.
            if (systemDevice == null || layout.GetElementByGuid(systemDevice.ID) != null) {
                continue;
            }

            // Add the item to the layout.
            layoutElements.Add(new LayoutItem(systemDevice, layout, persistentLayoutItem.PosX, persistentLayoutItem.PosY, persistentLayoutItem.PosZ, persistentLayoutItem.Pan, persistentLayoutItem.Tilt, persistentLayoutItem.Roll, persistentLayoutItem.ScaleX, persistentLayoutItem.ScaleY, persistentLayoutItem.ScaleZ));

            // Check all possible flags of the current item and assign them to the appropriate item group.
            SetGroupMembership(persistentLayoutItem, itemsInGroups, elementsCount + successCount);

            // The count rises only after membership is recorded, so the index passed to
            // SetGroupMembership is this item's own final position.
            ++successCount;
        }

        layout.AddItems(skipAutomaticGroups: true, layoutElements.ToArray());

        // This yields the indices after the existing elements, matching the indices handed to
        // SetGroupMembership above.
        var result = new int[successCount];
        for (int i = 0; i < successCount; ++i) {
            result[i] = elementsCount + i;
        }

        return result;
    }

    /// <summary>
    /// Reuses a layout item whose Id matches the device, updating its transform in place and
    /// keeping its index, or creates one and gives it the next index after the existing elements.
    /// Example: with 5 elements, a device already at index 2 followed by a new device yields [2,
    /// 5]. The result holds one index per resolved saved item, existing or new, so a wildcard group
    /// covers both.
    /// </summary>
    private int[] UpdateItems(PersistentLayout persistentLayout, Layout layout, List<int>[] itemsInGroups) {
        var successCount = 0;
        int elementsCount = layout.Elements.Count;
        var layoutElements = new List<int>();
        var newLayoutElements = new List<LayoutElement>(persistentLayout.Items.Count);

        // Iterate over the specified items.
        for (int i = 0; i < persistentLayout.Items.Count; ++i) {
            PersistentLayoutItem persistentLayoutItem = persistentLayout.Items[i];

            // Try to get the appropriate system device.
            ISystemDevice systemDevice = _systemModel.GetDevice(persistentLayoutItem.Device);

            if (systemDevice == null) {
                continue;
            }

            // Add the item to the layout
            int layoutElementIndex = GetLayoutItem(layout, systemDevice, persistentLayoutItem, out LayoutItem layoutItem);
            newLayoutElements.Add(layoutItem);
            // A negative result means GetLayoutItem built a new item; it takes the next slot after
            // the existing elements.
            if (layoutElementIndex < 0) {
                layoutElementIndex = elementsCount + successCount;
                ++successCount;
            }

            // Check all possible flags of the current item and assign them to the appropriate item group.
            SetGroupMembership(persistentLayoutItem, itemsInGroups, layoutElementIndex);
            layoutElements.Add(layoutElementIndex);
        }

        layout.AddItems(skipAutomaticGroups: true, newLayoutElements.ToArray());

        return layoutElements.ToArray();
    }

    /// <summary>
    /// Creates a new label for every saved entry without matching it against labels already in the
    /// layout; a null Labels list adds nothing.
    /// </summary>
    private static void ReadLabels(PersistentLayout persistentLayout, Layout layout) {
        if (persistentLayout.Labels != null) {
            var layoutElements = new LayoutElement[persistentLayout.Labels.Count];
            for (int i = 0; i < persistentLayout.Labels.Count; i++) {
                PersistentLabel persistentLayoutLabel = persistentLayout.Labels[i];
                LayoutLabel label = GetLayoutLabel(layout, persistentLayoutLabel);
                layoutElements[i] = label;
            }

            layout.AddItems(skipAutomaticGroups: true, layoutElements);
        }
    }

    /// <summary>
    /// Matches each saved label to the first existing label with equal Text and copies the saved
    /// properties onto it, resetting Depth to 0; a saved label with no match becomes a new label.
    /// Matched and new labels are passed together to AddItems.
    /// </summary>
    private static void UpdateLabels(PersistentLayout persistentLayout, Layout layout) {
        if (persistentLayout.Labels != null) {
            var layoutElements = new List<LayoutElement>();
            for (int i = 0; i < persistentLayout.Labels.Count; i++) {
                PersistentLabel persistentLayoutLabel = persistentLayout.Labels[i];
                LayoutLabel label = null;
                foreach (LayoutElement layoutElement in layout.Elements) {
                    if (layoutElement is LayoutLabel layoutLabel && layoutLabel.Text == persistentLayoutLabel.Text) {
                        label = layoutLabel;
                        layoutLabel.Text = label.Text;
                        layoutLabel.Comment = persistentLayoutLabel.Comment;
                        layoutLabel.FontSize = persistentLayoutLabel.FontSize;
                        layoutLabel.HorizontalAlignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), persistentLayoutLabel.HorizontalAlignment, ignoreCase: true);
                        layoutLabel.VerticalAlignment = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), persistentLayoutLabel.VerticalAlignment, ignoreCase: true);
                        layoutLabel.ForegroundColor = new ProPhotoColor(persistentLayoutLabel.ForegroundColor);
                        layoutLabel.BackgroundColor = new ProPhotoColor(persistentLayoutLabel.BackgroundColor);
                        layoutLabel.Font = persistentLayoutLabel.Font;
                        layoutLabel.FontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), persistentLayoutLabel.FontStyle, ignoreCase: true);
                        layoutLabel.FontStretch = (FontStretch)Enum.Parse(typeof(FontStretch), persistentLayoutLabel.FontStretch, ignoreCase: true);
                        layoutLabel.FontWeight = (FontWeight)Enum.Parse(typeof(FontWeight), persistentLayoutLabel.FontWeight, ignoreCase: true);
                        layoutLabel.Width = persistentLayoutLabel.Width;
                        layoutLabel.Height = persistentLayoutLabel.Height;
                        layoutLabel.Depth = 0;
                        layoutLabel.PosX = persistentLayoutLabel.PosX;
                        layoutLabel.PosY = persistentLayoutLabel.PosY;
                        layoutLabel.PosZ = persistentLayoutLabel.PosZ;
                        layoutLabel.RotZ = persistentLayoutLabel.Pan;
                        layoutLabel.RotY = persistentLayoutLabel.Tilt;
                        layoutLabel.RotX = persistentLayoutLabel.Roll;
                        layoutLabel.IsVisible = persistentLayoutLabel.Preview;
                        layoutLabel.IsLocked = persistentLayoutLabel.Locked;
                        break;
                    }
                }

                if (label == null) {
                    label = GetLayoutLabel(layout, persistentLayoutLabel);
                }

                layoutElements.Add(label);
            }

            layout.AddItems(skipAutomaticGroups: true, layoutElements.ToArray());
        }
    }

    /// <summary>
    /// Creates a new image for every saved entry without matching it against existing images; a
    /// null Images list adds nothing.
    /// </summary>
    private static void ReadImages(PersistentLayout persistentLayout, Layout layout) {
        if (persistentLayout.Images != null) {
            var layoutElements = new LayoutElement[persistentLayout.Images.Count];
            for (int i = 0; i < persistentLayout.Images.Count; i++) {
                PersistentImage persistentImage = persistentLayout.Images[i];
                LayoutImage image = GetLayoutImage(layout, persistentImage);
                layoutElements[i] = image;
            }

            layout.AddItems(skipAutomaticGroups: true, layoutElements);
        }
    }

    /// <summary>
    /// Matches a saved image to the first existing image whose ImageSource compares equal to
    /// ImageData with ==, and updates only position, rotation, comment and size; name, visibility
    /// and lock state stay unchanged. A saved image with no match is created as new.
    /// </summary>
    private static void UpdateImages(PersistentLayout persistentLayout, Layout layout) {
        if (persistentLayout.Images != null) {
            var layoutElements = new List<LayoutElement>();
            for (int i = 0; i < persistentLayout.Images.Count; i++) {
                PersistentImage persistentImage = persistentLayout.Images[i];
                LayoutImage image = null;
                foreach (LayoutElement layoutElement in layout.Elements) {
                    if (layoutElement is LayoutImage layoutImage && layoutImage.ImageSource == persistentImage.ImageData) {
                        image = layoutImage;
                        image.PosX = persistentImage.PosX;
                        image.PosY = persistentImage.PosY;
                        image.PosZ = persistentImage.PosZ;
                        image.RotZ = persistentImage.Pan;
                        image.RotY = persistentImage.Tilt;
                        image.RotX = persistentImage.Roll;
                        image.Comment = persistentImage.Comment;
                        image.Width = persistentImage.Width;
                        image.Height = persistentImage.Height;
                        break;
                    }
                }

                if (image == null) {
                    image = GetLayoutImage(layout, persistentImage);
                }

                layoutElements.Add(image);
            }

            layout.AddItems(skipAutomaticGroups: true, layoutElements.ToArray());
        }
    }

    /// <summary>
    /// Position k of the membership string stands for the k-th non-wildcard group of the persistent
    /// layout (slot k), and an 'X' there adds the given index to that slot. Characters past the group count are ignored, as is
    /// a group with no character. For example, "X.X" with two groups adds the index to group 0
    /// only. A null or empty string adds nothing.
    /// </summary>
    private static void SetGroupMembership(PersistentLayoutItem persistentLayoutItem, List<int>[] itemsInGroups, int successCount) {
        // Check the group attribute length of the SML element; if the groups were changed but the show file was not updated, data loss could occur
        if (!string.IsNullOrEmpty(persistentLayoutItem.GroupMembership)) {
            // The string is pinned with fixed and read through a pointer; countToLoop keeps k
            // below both the string length and the number of slots, so neither the pointer nor
            // itemsInGroups is indexed past its end.
            unsafe {
                fixed (char* charArr = persistentLayoutItem.GroupMembership) {
                    int countToLoop = Math.Min(itemsInGroups.Length, persistentLayoutItem.GroupMembership.Length);
                    for (int k = 0; k < countToLoop; ++k) {
                        // Only an uppercase 'X' marks membership; any other character, including
                        // 'x', leaves the slot alone.
                        if (charArr[k] == 'X') {
                            // The parameter named successCount holds the element index computed by
                            // the caller, not a count.
                            itemsInGroups[k].Add(successCount);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds or creates the target layout with GetLayout, then merges items, images, labels and
    /// groups in the same order as ReadPersistentLayout. The layout joins the model only after
    /// UpdateGroups returns true, and only if it is not already in it.
    /// </summary>
    private bool UpdateLayoutFromPersistentModel(PersistentLayout persistentLayout) {
        Layout layout = GetLayout(persistentLayout);

        // Initialize the temporary lists which are used to fill the layout groups.
        var itemsInGroups = new List<int>[persistentLayout.Groups.Count];
        for (int i = 0; i < itemsInGroups.Length; ++i) {
            itemsInGroups[i] = [];
        }

        // Add all items to the layout.
        int[] allItemIndices = UpdateItems(persistentLayout, layout, itemsInGroups);

        // Add all images and labels to the layout.
        UpdateImages(persistentLayout, layout);
        UpdateLabels(persistentLayout, layout);

        // Add all groups to the layout.
        if (UpdateGroups(persistentLayout, layout, allItemIndices, itemsInGroups)) {
            if (!_model.Layouts.Contains(layout)) {
                _model.AddLayout(layout);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Matches a layout by Name and Dimensions rather than by ID, comparing the saved Dimensions
    /// before any clamping. A new layout takes the saved ID and the saved grid sizes directly,
    /// ignoring UseCustomGridCellSize and InitialGridCellSizeX/Y, and is not added to the model
    /// here.
    /// </summary>
    private Layout GetLayout(PersistentLayout persistentLayout) {
        foreach (Layout config in _model.Layouts) {
            if (config.Name == persistentLayout.Name && config.Dimensions == persistentLayout.Dimensions) {
                return config;
            }
        }

        var newLayout = new Layout(
            model: _model,
            name: persistentLayout.Name,
            id: persistentLayout.ID,
            dimensions: Math.Max(val1: 2, val2: Math.Min(val1: 3, persistentLayout.Dimensions)),
            gridCellSizeX: persistentLayout.GridCellSizeX,
            gridCellSizeY: persistentLayout.GridCellSizeY,
            isVisible: persistentLayout.IsVisible,
            isLocked: persistentLayout.IsLocked);

        return newLayout;
    }

    /// <summary>
    /// Scans the elements for a LayoutItem whose Id equals the device ID. On a match it copies
    /// position, rotation (Pan, Tilt and Roll to RotZ, RotY and RotX) and scale onto that item and
    /// returns its index. Otherwise it builds a new item, which is not yet in the layout, and
    /// returns -1.
    /// </summary>
    private static int GetLayoutItem(Layout layout, ISystemDevice systemDevice, PersistentLayoutItem persistentLayoutItem, out LayoutItem layoutItem) {
        for (int i = 0; i < layout.Elements.Count; i++) {
            LayoutElement layoutElement = layout.Elements[i];
            layoutItem = layoutElement as LayoutItem;
            if (layoutItem != null && layoutItem.Id == systemDevice.ID) {
                layoutItem.PosX = persistentLayoutItem.PosX;
                layoutItem.PosY = persistentLayoutItem.PosY;
                layoutItem.PosZ = persistentLayoutItem.PosZ;
                layoutItem.RotZ = persistentLayoutItem.Pan;
                layoutItem.RotY = persistentLayoutItem.Tilt;
                layoutItem.RotX = persistentLayoutItem.Roll;
                layoutItem.ScaleX = persistentLayoutItem.ScaleX;
                layoutItem.ScaleY = persistentLayoutItem.ScaleY;
                layoutItem.ScaleZ = persistentLayoutItem.ScaleZ;
                return i;
            }
        }
        layoutItem = new LayoutItem(systemDevice, layout, persistentLayoutItem.PosX, persistentLayoutItem.PosY, persistentLayoutItem.PosZ, persistentLayoutItem.Pan, persistentLayoutItem.Tilt, persistentLayoutItem.Roll, persistentLayoutItem.ScaleX, persistentLayoutItem.ScaleY, persistentLayoutItem.ScaleZ);
        return -1;
    }

    #endregion
}
