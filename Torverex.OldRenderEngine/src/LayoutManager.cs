/*
 * Keeps the engine's channel group specs in step with a device layout model. The constructor
 * registers the wildcard groups and subscribes to the model's group list and layout collection.
 * When a group is added, a 2D or 3D spec is created in ChannelGroupSpecsManager and recorded in
 * _groupSpecs. The spec is then filled with the functions and positions the group's layout
 * reports, and the group's item changes are watched from then on. Element moves, rotations, scales
 * and resizes on a layout refresh only the positions of that layout's tracked groups.
 * PrepareModelChange drops all specs and mappings, and the resynchronize notifications later
 * refill each tracked group's contents.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine
{
    /// <summary>
    /// Routes changes in the device layout model to the engine.
    /// Also applies changes applied in the engine back to the device layout model.
    /// </summary>
    public sealed class LayoutManager : IModelObserver
    {
        /// <summary>
        /// Names given to the layout that Resynchronize creates and to the wildcard groups that the
        /// constructor registers; AllSymplTracesName is used exactly as spelled.
        /// </summary>
        public static string InitialLayoutName = "Layout 1";
        public static string AllDmxColorFixturesName = "All DMX-RGB Fixtures";
        public static string AllDmxColorXFixturesName = "All DMX-RGBW Fixtures";
        public static string AllDmxIntensityFixturesName = "All DMX-W Fixtures";
        public static string AllSymplTracesName = "All Syspltraces";

        /// <summary>
        /// ChannelGroupsManager is the client of LayoutManager.
        /// </summary>
        private readonly ChannelGroupSpecsManager _channelGroupsManager;

        /// <summary>
        /// When true, Resynchronize creates a default 2D layout whenever the model has no layouts.
        /// </summary>
        private readonly bool _createInitialLayout;

        private readonly LayoutModel _layoutModel;

        /// <summary>
        /// Maps each layout group to the channel group spec that it drives.
        /// </summary>
        private readonly Dictionary<LayoutGroup, ChannelGroupSpec> _groupSpecs;

        public LayoutModel LayoutModel => _layoutModel;

        /// <summary>
        /// Grid cell sizes passed to CreateLayout for the default layout; the constructor sets both
        /// to 250.0, so a new value only takes effect if it is set before Resynchronize creates
        /// that layout.
        /// </summary>
        public double InitialGridCellSizeX { get; set; }
        public double InitialGridCellSizeY { get; set; }

        /// <summary>
        /// The wildcard groups are registered before the handlers are attached, so only group and
        /// layout changes raised after the subscriptions reach LayoutGroupsChanged and
        /// LayoutsChanged; the cast requires model.Layouts to implement INotifyCollectionChanged.
        /// </summary>
        public LayoutManager(LayoutModel model, ChannelGroupSpecsManager channelGroupsManager, bool createInitialLayout)
        {
            this._layoutModel = model;
            this._channelGroupsManager = channelGroupsManager;
            this._createInitialLayout = createInitialLayout;
            this._groupSpecs = new Dictionary<LayoutGroup, ChannelGroupSpec>();

            InitialGridCellSizeX = 250.0;
            InitialGridCellSizeY = 250.0;

            model.AddWildcardGroup(RgbFaderFuncSpec.Class, AllDmxColorFixturesName);
            model.AddWildcardGroup(IntensityFaderFuncSpec.Class, AllDmxIntensityFixturesName);
            model.AddWildcardGroup(DaliBallastFuncSpec.Class, DaliConstants.AllDaliBallastsName);
            model.AddWildcardGroup(DaliOsmInputFuncSpec.Class, DaliConstants.AllDaliOsmInputsName);

            model.AddWildcardGroup(SymplTraceDeviceTypes.SymplTraceDeviceClass, AllSymplTracesName);

            model.AddWildcardGroup(RgbwFaderFuncSpec.Class, AllDmxColorXFixturesName);

            // The layouts of the devices are already loaded, but they may not
            // be connected automatically to the group manager.
            //
            model.LayoutGroupsListChanged +=
                new EventHandler<NotifyCollectionChangedEventArgs>(LayoutGroupsChanged);
            ((INotifyCollectionChanged)model.Layouts).CollectionChanged +=
                new NotifyCollectionChangedEventHandler(LayoutsChanged);
        }

        /// <summary>
        /// Returns null instead of throwing for an index outside 0..Count-1; with two layouts, for
        /// example, both -1 and 2 yield null.
        /// </summary>
        public Layout GetLayout(int index)
        {
            if (index < 0 || index >= LayoutModel.Layouts.Count)
            {
                return null;
            }
            return LayoutModel.Layouts[index];
        }

        #region IModelObserver Members

        public void BeforePrepareModelChange()
        {
        }

        /// <summary>
        /// Empties the manager's specs, the group mapping and Layout.LayoutNameComponent before the
        /// model changes; nothing is recreated here, so specs come back only through later group
        /// additions.
        /// </summary>
        public void PrepareModelChange()
        {
            _channelGroupsManager.Clear();
            _groupSpecs.Clear();
            Layout.LayoutNameComponent.Clear();
        }

        public bool Resynchronize()
        {
            // Runs only when the option is on and the model is empty; the call passes Guid.Empty
            // as the ID, 2 as the dimension count and the initial cell sizes.
            if (_createInitialLayout && LayoutModel.Layouts.Count == 0)
            {
                // For a really basic start, create a layout with default values, which
                // will work even for 'IntensityFaderFuncSpec'.
                //
                LayoutModel.CreateLayout(Guid.Empty, InitialLayoutName, 2, InitialGridCellSizeX, InitialGridCellSizeY, true);
            }
            return true;
        }

        /// <summary>
        /// Refills every tracked spec from its layout's current functions and positions, passing
        /// the stored spec so SyncLayoutGroup needs no dictionary lookup.
        /// </summary>
        public void NotifyResynchronizeCompleted()
        {
            // Layout group item types may have been added/removed, in which case
            // the functions being targeted have changed.
            // The previous connections are not maintained during the resynchronization
            // process, so connections are reestablished.
            // Connections are done in a new loop to ensure that the function lists
            // have been resynchronized for all layouts.
            //
            foreach (KeyValuePair<LayoutGroup, ChannelGroupSpec> pair in _groupSpecs)
            {
                SyncLayoutGroup(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Same rebuild as the overload above, limited to specs whose FunctionClass equals the
        /// given device type; other groups keep their current contents.
        /// </summary>
        public void NotifyResynchronizeCompleted(IDeviceFunctionClass deviceType)
        {
            // Layout group item types may have been added/removed, in which case
            // the functions being targeted have changed.
            // The previous connections are not maintained during the resynchronization
            // process, so connections are reestablished.
            // Connections are done in a new loop to ensure that the function lists
            // have been resynchronized for all layouts.
            //
            foreach (KeyValuePair<LayoutGroup, ChannelGroupSpec> pair in _groupSpecs)
            {
                if (pair.Value.FunctionClass == deviceType)
                {
                    SyncLayoutGroup(pair.Key, pair.Value);
                }
            }
        }

        public bool PrepareSaveToStream()
        {
            return true;
        }

        public void NotifySaveToStreamCompleted()
        {
        }

        #endregion

        /// <summary>
        /// Only Add and Remove are handled; any other action, such as Reset, Replace or Move,
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private void LayoutGroupsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add/remove new items from manager
            // Connect layout elements
            // When group elements change, manager must update
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        for (int index = 0; index < e.NewItems.Count; index++)
                        {
                            LayoutGroup added = (LayoutGroup)e.NewItems[index];
                            ChannelGroupSpec group;
                            // The owning layout's dimension picks a 2D or 3D spec; any other value
                            // throws, and groups earlier in the same batch stay registered and
                            // subscribed.
                            switch (added.Layout.Dimensions)
                            {
                                case 2:
                                    group = _channelGroupsManager.CreateGroup2D(
                                        added.ID, added.Name, added.FunctionClass, added.IsWildcardGroup);
                                    break;
                                case 3:
                                    group = _channelGroupsManager.CreateGroup3D(
                                        added.ID, added.Name, added.FunctionClass, added.IsWildcardGroup);
                                    break;
                                default:
                                    throw new InvalidOperationException("Invalid dimension value.");
                            }

                            // Indexer assignment replaces any spec already stored for the same
                            // group instead of throwing.
                            _groupSpecs[added] = group;

                            // Initial layout groups list will not contain added values
                            //
                            SyncLayoutGroup(added, group);

                            // Subscribed after the first sync, so each later change to the group's
                            // items re-runs SyncLayoutGroup through GroupItemsChanged.
                            added.GroupItemsListChanged +=
                                new EventHandler<NotifyCollectionChangedEventArgs>(GroupItemsChanged);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        for (int index = 0; index < e.OldItems.Count; index++)
                        {
                            LayoutGroup removed = (LayoutGroup)e.OldItems[index];
                            ChannelGroupSpec group;
                            // A group with no recorded spec is not deleted from the manager but is
                            // still unsubscribed; removing a handler that was never attached has
                            // no effect.
                            if (_groupSpecs.TryGetValue(removed, out group))
                            {
                                _groupSpecs.Remove(removed);
                                _channelGroupsManager.DeleteGroup(group);
                            }
                            removed.GroupItemsListChanged -=
                                new EventHandler<NotifyCollectionChangedEventArgs>(GroupItemsChanged);
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Passes null so that SyncLayoutGroup looks the spec up itself; item changes for a group
        /// missing from _groupSpecs, for example after PrepareModelChange, are ignored.
        /// </summary>
        private void GroupItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LayoutGroup group = (LayoutGroup)sender;

            // Update output list
            SyncLayoutGroup(group, null);
        }

        /// <summary>
        /// Rebuilds a spec's function list and positions from the group's items. With a null spec
        /// it looks one up and returns if none is found. It also returns without changes when the
        /// spec type doesn't match the layout's dimension, such as a 3D spec on a 2D layout, or
        /// when the dimension is neither 2 nor 3.
        /// </summary>
        private void SyncLayoutGroup(LayoutGroup layoutGroup, ChannelGroupSpec specGroup)
        {
            var cfs = new List<IDeviceFunction>();

            if (specGroup == null && !_groupSpecs.TryGetValue(layoutGroup, out specGroup))
            {
                return;
            }
            switch (layoutGroup.Layout.Dimensions)
            {
                case 2:
                    {
                        var positions = new List<Vector2D>();
                        var group2D = specGroup as ChannelGroup2DSpec;
                        if(group2D == null)
                        {
                            return;
                        }
                        // Both lists are built from the same items and function class and handed
                        // to Set together.
                        layoutGroup.Layout.GetFunctionsForItems(
                        	layoutGroup.Items, layoutGroup.FunctionClass, cfs);
                        layoutGroup.Layout.GetFunctionPositions2D(
                            layoutGroup.Items, layoutGroup.FunctionClass, positions);
                        group2D.Set(cfs, positions);
                        break;
                    }
                case 3:
                    {
                        var positions = new List<Vector3D>();
                        var group3D = specGroup as ChannelGroup3DSpec;
                        if(group3D == null)
                        {
                            return;
                        }
                        layoutGroup.Layout.GetFunctionsForItems(
                        	layoutGroup.Items, layoutGroup.FunctionClass, cfs);
                        layoutGroup.Layout.GetFunctionPositions3D(
                            layoutGroup.Items, layoutGroup.FunctionClass, positions);
                        group3D.Set(cfs, positions);
                        break;
                    }
            }
        }

        /// <summary>
        /// Actions other than Add and Remove, including Reset, are ignored here, unlike
        /// LayoutGroupsChanged, which throws on them.
        /// </summary>
        private void LayoutsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Connect and disconnect layout events
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        for (int index = 0; index < e.NewItems.Count; index++)
                        {
                            Layout added = (Layout)e.NewItems[index];

                            // All four element events share ElementsChanged, which refreshes
                            // positions only, never the function lists.
                            added.LayoutElementsMoved += ElementsChanged;
                            added.LayoutElementsRotated += ElementsChanged;
                            added.LayoutElementsScaled += ElementsChanged;
                            added.LayoutElementsResized += ElementsChanged;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        for (int index = 0; index < e.OldItems.Count; index++)
                        {
                            Layout removed = (Layout)e.OldItems[index];

                            removed.LayoutElementsMoved -= ElementsChanged;
                            removed.LayoutElementsRotated -= ElementsChanged;
                            removed.LayoutElementsScaled -= ElementsChanged;
                            removed.LayoutElementsResized -= ElementsChanged;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Updates only the positions of the sender layout's groups that have a spec in
        /// _groupSpecs; untracked groups are skipped.
        /// </summary>
        private void ElementsChanged(object sender, LayoutElementsChangedEventArgs e)
        {
            var layout = (Layout)sender;

            switch (layout.Dimensions)
            {
                case 2:
                    {
                        foreach (LayoutGroup group in layout.Groups)
                        {
                            ChannelGroupSpec baseSpecGroup;
                            if (_groupSpecs.TryGetValue(group, out baseSpecGroup))
                            {
                                var positions = new List<Vector2D>();
                                var specGroup = baseSpecGroup as ChannelGroup2DSpec;
                                // A spec of the wrong type ends the whole handler, so groups later
                                // in layout.Groups get no position update for this event.
                                if(specGroup == null)
                                {
                                    return;
                                }
                                layout.GetFunctionPositions2D(
                                    group.Items, group.FunctionClass, positions);
                                specGroup.UpdatePositions(positions);
                            }
                        }
                    }
                    break;
                case 3:
                    {
                        foreach (LayoutGroup group in layout.Groups)
                        {
                            ChannelGroupSpec baseSpecGroup;
                            if (_groupSpecs.TryGetValue(group, out baseSpecGroup))
                            {
                                var positions = new List<Vector3D>();
                                var specGroup = baseSpecGroup as ChannelGroup3DSpec;
                                if(specGroup == null)
                                {
                                    return;
                                }
                                layout.GetFunctionPositions3D(
                                    group.Items, group.FunctionClass, positions);
                                specGroup.UpdatePositions(positions);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
