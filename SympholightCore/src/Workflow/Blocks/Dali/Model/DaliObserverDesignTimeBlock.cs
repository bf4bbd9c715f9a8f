/*
 * Keeps the design-time DALI observer block's property list and its choices in step with the
 * chosen target and with live changes to devices and layouts. The constructor subscribes to
 * topology and layout-model events and fills the device choices, and OnDestroy detaches the same
 * handlers. The target property reshapes the list into no selector, a single device selector, or a
 * layout and group pair, while the device-state property adds at most one of the connection,
 * warning or error filter properties. The handlers refresh available values, rename listed entries
 * in place, and clear IsValid when the selected device, group or layout is removed.
 */
namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using Torverex.Base.Data;
    using Torverex.Contracts.Internal.EventArgs;
    using Torverex.Devices.Arrangement;
    using Torverex.Devices.Interfaces.Dali;
    using Torverex.Devices.Interfaces.Dali.Faders;
    using SympholightCore.DaliSL;
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Model;

    /// <summary>
    /// Encapsulates functionality for <see cref="DaliObserverDesignTimeBlock"/>.
    /// </summary>
    internal sealed class DaliObserverDesignTimeBlock : DesignTimeBlock
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DaliObserverDesignTimeBlock"/> class.
        /// </summary>
        /// <param name="owner">
        /// The <see cref="IDesignTimeWorkflowModel"/> that owns this block in design time.
        /// </param>
        /// <param name="posX">
        /// The x position, relative to the root of the parent tab view.
        /// </param>
        /// <param name="posY">
        /// The y position, relative to the root of the parent tab view.
        /// </param>
        /// <param name="tabView">
        /// The <see cref="Guid"/> which identifies the id of the tab view this block is contained in.
        /// </param>
        /// <param name="blockId">
        /// The globally unique identifier of this block.
        /// </param>
        /// <param name="scheduleMode">
        /// The block's schedule mode.
        /// </param>
        /// <param name="scheduleInstance">
        /// The Guid of the <see cref="WorkflowSchedule"/> this block belongs to.
        /// </param>
        /// <param name="layoutModel">
        /// The domain model of the layout.
        /// </param>
        /// <param name="daliManager">
        /// The DALI model.
        /// </param>
        /// <param name="topologyObserver">
        /// Observes the device topology.
        /// </param>
        public DaliObserverDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            LayoutModel layoutModel,
            ExternalDaliManager daliManager,
            WorkflowShowTopologyObserver topologyObserver)
            : base(
                owner,
                DaliObserverBlock.Type,
                posX,
                posY,
                tabView,
                blockId,
                scheduleMode,
                scheduleInstance,
                80)
        {
            // Set once here and used by every handler. OnDestroy unsubscribes from these same
            // instances, so they must stay the objects that were subscribed to.
            _layoutModel = layoutModel;
            _daliManager = daliManager;
            _topologyObserver = topologyObserver;

            // Each subscription here is undone in OnDestroy. Per-layout and per-group name
            // handlers are not attached here. They are attached only when the target becomes
            // DaliGroup or when layouts are added while a layout property exists.
            _topologyObserver.DevicesChanged += HandleTopologyObserverDevicesChanged;
            _topologyObserver.DeviceNameChanged += HandleTopologyObserverDeviceNameChanged;
            _layoutModel.LayoutGroupsListChanged += HandleLayoutModelLayoutGroupsListChanged;
            ((INotifyCollectionChanged)_layoutModel.Layouts).CollectionChanged += HandleLayoutModelLayoutsChanged;

            // Fills the device choices at creation. Nothing happens if the block has no device
            // property yet.
            UpdateSingleDeviceProperties();
        }
        #endregion

        #region Methods

        /// <summary>
        /// OnDestruction event
        /// </summary>
        protected override void OnDestroy()
        {
            // Removes the four constructor subscriptions. UnregisterLayoutEvents then detaches the
            // name handlers from every current layout and its DALI groups.
            base.OnDestroy();
            _topologyObserver.DevicesChanged -= HandleTopologyObserverDevicesChanged;
            _topologyObserver.DeviceNameChanged -= HandleTopologyObserverDeviceNameChanged;
            _layoutModel.LayoutGroupsListChanged -= HandleLayoutModelLayoutGroupsListChanged;

            UnregisterLayoutEvents(_layoutModel.Layouts);
            ((INotifyCollectionChanged)_layoutModel.Layouts).CollectionChanged -= HandleLayoutModelLayoutsChanged;
        }

        /// <summary>
        /// Property changed event
        /// </summary>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            // Dispatch compares only the descriptor reference. Descriptors not listed here get
            // only the base handling.
            if (property.Descriptor == DaliObserverBlock.PropertyDeviceState)
            {
                HandleDeviceStatePropertyChanged(((IDesignTimeBlockProperty<DaliDeviceStateEventArgs.DeviceStateType>)property).Value);
            }
            else if (property.Descriptor == DaliObserverBlock.PropertyTargetOfBlock)
            {
                // Picking a target, device or group sets the block valid again, undoing the false
                // set when a selected item was removed. Picking a layout does not change validity.
                IsValid = true;
                HandleTargetOfBlockPropertyChanged(((IDesignTimeBlockProperty<DaliObserverBlockTarget>)property).Value);
            }
            else if (property.Descriptor == DaliObserverBlock.PropertyLayout)
            {
                // A new layout selection rebuilds the group choices and may replace the chosen
                // group.
                HandleLayoutPropertyChanged(((IDesignTimeBlockProperty<GuidDescriptionPair>)property).Value);
            }
            else if (property.Descriptor == DaliObserverBlock.PropertyDaliDevice)
            {
                IsValid = true;
            }
            else if (property.Descriptor == DaliObserverBlock.PropertyDaliGroup)
            {
                IsValid = true;
            }
        }

        /// <summary>
        /// Builds a fresh pair from each layout's ID and name, in the model's order. An empty model
        /// gives an empty list.
        /// </summary>
        private IList<GuidDescriptionPair> GetAvailableLayouts()
        {
            List<GuidDescriptionPair> availableLayouts = new List<GuidDescriptionPair>();

            foreach (Layout layout in _layoutModel.Layouts)
            {
                availableLayouts.Add(new GuidDescriptionPair(layout.ID, layout.Name));
            }

            return availableLayouts;
        }

        /// <summary>
        /// Makes new DaliDevice entries holding only ID and name. Renames in
        /// HandleTopologyObserverDeviceNameChanged change these entries, not the manager's devices.
        /// </summary>
        private IList<DaliDevice> GetAvailableDaliDevices()
        {
            var availableDevices = new List<DaliDevice>();

            foreach (var dev in _daliManager.DaliDevices)
            {
                availableDevices.Add(new DaliDevice(dev.ID, dev.Name));
            }

            return availableDevices;
        }

        /// <summary>
        /// Returns null when the layout property is absent, is not a
        /// ValueDescriptionPairDesignTimeBlockProperty, or has no value. Otherwise the layout is
        /// looked up by the selected Id.
        /// </summary>
        private Layout GetSelectedLayoutFromLayoutProperty()
        {
            Layout result = null;
            var layoutProperty = GetProperty(DaliObserverBlock.PropertyLayout) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;

            if (layoutProperty?.Value != null)
            {
                result = _layoutModel.GetLayout(layoutProperty.Value.Id);
            }

            return result;
        }

        /// <summary>
        /// Offers only groups whose function class is DALI ballast or OSM input. This is the same
        /// filter the group name handlers use. A null layout yields an empty list.
        /// </summary>
        private static IList<GuidDescriptionPair> GetAvailableLayoutGroups(Layout layout)
        {
            var availableGroups = new List<GuidDescriptionPair>();
            if (layout != null)
            {
                foreach (var g in layout.Groups.Where(x => x.FunctionClass == DaliBallastFuncSpec.Class || x.FunctionClass == DaliOsmInputFuncSpec.Class))
                {
                    availableGroups.Add(new GuidDescriptionPair(g.ID, g.Name));
                }
            }

            return availableGroups;
        }

        private void UpdateSingleDeviceProperties()
        {
            var ballastProperty = GetProperty(DaliObserverBlock.PropertyDaliDevice);
            if (ballastProperty != null)
            {
                // The old value is read before the choices are replaced, so the previous selection
                // is matched against the new list. A null value stays null, and DaliDevice.Empty
                // with no listed devices becomes null.
                var value = ballastProperty.Value;
                var ballasts = GetAvailableDaliDevices();

                ((DesignTimeBlockProperty<DaliDevice>)ballastProperty).SetAvailableValues(ballasts);
                // An empty selection takes the first device when devices exist; a chosen device is
                // kept, using the listed entry with the same ID when there is one. Example: value
                // is DaliDevice.Empty and three devices are listed, so the first of the three
                // becomes the value.
                ballastProperty.Value = value != null && value != DaliDevice.Empty
                    ? (ballastProperty.AvailableValues.FirstOrDefault(x => x.ID == value.ID) ?? value)
                    : (value == DaliDevice.Empty && ballastProperty.AvailableValues.Count > 0 ? ballastProperty.AvailableValues[0] : null);
            }
        }

        /// <summary>
        /// Attaches the layout name handler and the group name handlers. The group filter matches
        /// UnregisterLayoutGroupsEvents, so every handler added here can be removed there.
        /// </summary>
        private void RegisterLayoutEvents(IEnumerable<Layout> layouts)
        {
            foreach (Layout layout in layouts)
            {
                layout.NameChanged += HandleLayoutNameChanged;
                RegisterLayoutGroupsEvents(layout.Groups);
            }
        }

        /// <summary>
        /// Mirrors RegisterLayoutEvents. It is used on target changes, on layout removal and in
        /// OnDestroy.
        /// </summary>
        private void UnregisterLayoutEvents(IEnumerable<Layout> layouts)
        {
            foreach (Layout layout in layouts)
            {
                layout.NameChanged -= HandleLayoutNameChanged;
                UnregisterLayoutGroupsEvents(layout.Groups);
            }
        }

        private void UnregisterLayoutGroupsEvents(IEnumerable<LayoutGroup> groups)
        {
            foreach (var group in groups.Where(x => x.FunctionClass == DaliBallastFuncSpec.Class || x.FunctionClass == DaliOsmInputFuncSpec.Class))
            {
                group.NameChanged -= HandleLayoutGroupNameChanged;
            }
        }

        private void RegisterLayoutGroupsEvents(IEnumerable<LayoutGroup> groups)
        {
            foreach (var group in groups.Where(x => x.FunctionClass == DaliBallastFuncSpec.Class || x.FunctionClass == DaliOsmInputFuncSpec.Class))
            {
                group.NameChanged += HandleLayoutGroupNameChanged;
            }
        }

        /// <summary>
        /// Renames the matching listed entry in place. Unlike layout and group renames, the
        /// property's value is not reassigned here.
        /// </summary>
        private void HandleTopologyObserverDeviceNameChanged(object sender, DeviceNameChangedEventArgs e)
        {
            var singleBallastProperty = GetProperty(DaliObserverBlock.PropertyDaliDevice);
            var listedBallast = singleBallastProperty?.AvailableValues.FirstOrDefault(x => x.ID == e.Id);
            if (listedBallast != null)
            {
                listedBallast.Name = e.Name;
            }
        }

        /// <summary>
        /// Ignored while the block has no device property, which is the case for the AllDaliDevices
        /// and DaliGroup targets.
        /// </summary>
        private void HandleTopologyObserverDevicesChanged(object sender, ListChangedEventArgs<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice> e)
        {
            var singleBallastProperty = GetProperty(DaliObserverBlock.PropertyDaliDevice);
            if (singleBallastProperty != null)
            {
                switch (e.Action)
                {
                    case ListAction.Add:
                        // Additions that contain no DALI device leave the choices alone.
                        if (e.NewItems != null && e.NewItems.Any(DaliTypes.IsDaliDevice))
                        {
                            UpdateSingleDeviceProperties();
                        }

                        break;
                    case ListAction.Remove:
                        if (e.OldItems != null && e.OldItems.Any(DaliTypes.IsDaliDevice))
                        {
                            // The selected ID is compared with every removed item. Because
                            // UpdateSingleDeviceProperties keeps an unmatched value, a removed
                            // selected device stays the value. For example, if device 7 is
                            // selected and removed, the value still holds 7 and IsValid false is
                            // the only mark.
                            var invalidate = singleBallastProperty.Value != null && e.OldItems.Any(x => x.ID == singleBallastProperty.Value.ID);
                            if (invalidate)
                            {
                                IsValid = false;
                            }

                            UpdateSingleDeviceProperties();
                        }

                        break;
                    case ListAction.Update:
                        // Updates always refresh the choices. Actions other than add, remove and
                        // update are ignored.
                        UpdateSingleDeviceProperties();
                        break;
                }
            }
        }

        /// <summary>
        /// Runs when the layout selection changes. It does nothing when the block has no group
        /// property of the pair type.
        /// </summary>
        private void HandleLayoutPropertyChanged(GuidDescriptionPair value)
        {
            var groupBlockProperty = GetProperty(DaliObserverBlock.PropertyDaliGroup) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
            if (groupBlockProperty != null)
            {
                // With no layout chosen, GetAvailableLayoutGroups gives no choices and the group
                // is cleared below.
                var selectedLayout = value != null ? _layoutModel.GetLayout(value.Id) : null;
                var availableGroups = GetAvailableLayoutGroups(selectedLayout);
                groupBlockProperty.SetAvailableValues(availableGroups);
                if (selectedLayout == null)
                {
                    groupBlockProperty.Value = null;
                }
                else if (groupBlockProperty.Value == null || !availableGroups.Contains(groupBlockProperty.Value))
                {
                    // A kept group stays selected. Otherwise the first choice is taken. For
                    // example, a layout offers groups A and B while C is selected, so A becomes
                    // the value. With no choices the value becomes null.
                    groupBlockProperty.Value = availableGroups.Count > 0 ? availableGroups[0] : null;
                }
            }
        }

        /// <summary>
        /// Group lists change model-wide, so added DALI groups get the name handler whichever
        /// layout they belong to.
        /// </summary>
        private void HandleLayoutModelLayoutGroupsListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var groupBlockProperty = GetProperty(DaliObserverBlock.PropertyDaliGroup) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
            if (groupBlockProperty != null)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        RegisterLayoutGroupsEvents(e.NewItems.Cast<LayoutGroup>());
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        var removedItems = e.OldItems.Cast<LayoutGroup>().ToList();
                        UnregisterLayoutGroupsEvents(removedItems);

                        // The block becomes invalid only when the removed groups include the
                        // selected one. The stale group value is kept, not cleared.
                        var invalidate = removedItems.FirstOrDefault(group => groupBlockProperty.Value != null && groupBlockProperty.Value.Id.Equals(group.ID)) != null;

                        if (invalidate)
                        {
                            IsValid = false;
                        }

                        break;
                }

                // After every action the group choices are rebuilt from the currently selected
                // layout. The group value is not touched here.
                groupBlockProperty.SetAvailableValues(GetAvailableLayoutGroups(GetSelectedLayoutFromLayoutProperty()));
            }
        }

        /// <summary>
        /// Runs only while a layout property exists. That property is created when the target
        /// becomes DaliGroup.
        /// </summary>
        private void HandleLayoutModelLayoutsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var layoutBlockProperty = GetProperty(DaliObserverBlock.PropertyLayout) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
            if (layoutBlockProperty != null)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        RegisterLayoutEvents(e.NewItems.Cast<Layout>());
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        var removedItems = e.OldItems.Cast<Layout>().ToList();
                        UnregisterLayoutEvents(removedItems);

                        // This compares the selected layout's Id with the removed layouts. A match
                        // empties the group choices and marks the block invalid, but the layout
                        // value itself is left in place.
                        var invalidate = removedItems.FirstOrDefault(layout => layoutBlockProperty.Value != null && layoutBlockProperty.Value.Id.Equals(layout.ID)) != null;
                        if (invalidate)
                        {
                            ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> groupBlockProperty =
                                GetProperty(DaliObserverBlock.PropertyDaliGroup) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;

                            groupBlockProperty?.SetAvailableValues(new GuidDescriptionPair[0]);

                            IsValid = false;
                        }

                        break;
                }

                // Fresh pairs replace the earlier entries after every action. Later name lookups
                // therefore go by Id, not by object.
                layoutBlockProperty.SetAvailableValues(GetAvailableLayouts());
            }
        }

        /// <summary>
        /// Updates the listed layout's name in place. The selected value is reassigned only when it
        /// is that same layout.
        /// </summary>
        private void HandleLayoutNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            var layoutBlockProperty = GetProperty(DaliObserverBlock.PropertyLayout) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;

            if (layoutBlockProperty != null)
            {
                // Only events raised by a Layout are handled, and other senders are ignored.
                var layout = sender as Layout;
                if (layout != null)
                {
                    var item = layoutBlockProperty.AvailableValues.FirstOrDefault(x => layout.ID.Equals(x.Id));
                    if (item != null)
                    {
                        item.Name = e.NewValue;
                        // Reassigning the same item makes the property raise a change, so the
                        // displayed name of the selected layout is refreshed. Nothing is reassigned
                        // when no value is set.
                        var updateProperty = layoutBlockProperty.Value != null && layoutBlockProperty.Value.Id.Equals(layout.ID);
                        if (updateProperty)
                        {
                            layoutBlockProperty.Value = item;
                        }
                    }
                }
            }
        }

        private void HandleLayoutGroupNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // Handles renames of DALI groups from any layout. Only an entry currently offered in
            // the group choices is renamed.
            var group = sender as LayoutGroup;
            if (group != null)
            {
                var groupBlockProperty = GetProperty(DaliObserverBlock.PropertyDaliGroup) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
                var item = groupBlockProperty?.AvailableValues.FirstOrDefault(desc => desc.Id.Equals(group.ID));

                if (item != null)
                {
                    item.Name = e.NewValue;
                    // As with layouts, nothing is reassigned when the group property holds no
                    // value.
                    var updateProperty = groupBlockProperty.Value != null && groupBlockProperty.Value.Id.Equals(group.ID);
                    if (updateProperty)
                    {
                        groupBlockProperty.Value = item;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps at most one state-filter property, matching the chosen state type. The Any type
        /// shows none of them.
        /// </summary>
        private void HandleDeviceStatePropertyChanged(DaliDeviceStateEventArgs.DeviceStateType eventType)
        {
            // Changes are made on a copy and applied at the end through SetProperties. Removing a
            // property that is not in the list leaves the list unchanged.
            List<IDesignTimeBlockProperty> properties = new List<IDesignTimeBlockProperty>(Properties);
            // The insert point is the position just after the device-state property. If that
            // property is missing, FindIndex gives -1 and the index becomes 0.
            var index = properties.FindIndex(x => x.Descriptor == DaliObserverBlock.PropertyDeviceState) + 1;

            switch (eventType)
            {
                case DaliDeviceStateEventArgs.DeviceStateType.Any:
                    {
                        properties.Remove(GetProperty(DaliObserverBlock.PropertyConnectionStates));
                        properties.Remove(GetProperty(DaliObserverBlock.PropertyWarningStates));
                        properties.Remove(GetProperty(DaliObserverBlock.PropertyErrorStates));
                        break;
                    }
                case DaliDeviceStateEventArgs.DeviceStateType.Connection:
                    {
                        properties.Remove(GetProperty(DaliObserverBlock.PropertyWarningStates));
                        properties.Remove(GetProperty(DaliObserverBlock.PropertyErrorStates));

                        if (!properties.Any(x => x.Descriptor == DaliObserverBlock.PropertyConnectionStates))
                        {
                            // Connection states go directly after the device-state property, while
                            // warning and error states go one position further. For example, with
                            // device state at position 2, connection goes to 3 and warning or
                            // error goes to 4. A property already present is not added again.
                            properties.Insert(index, CreateDesignTimeProperties(DaliObserverBlock.PropertyConnectionStates)[0]);
                        }

                        break;
                    }
                case DaliDeviceStateEventArgs.DeviceStateType.Warning:
                    {
                        properties.Remove(GetProperty(DaliObserverBlock.PropertyConnectionStates));
                        properties.Remove(GetProperty(DaliObserverBlock.PropertyErrorStates));

                        if (!properties.Any(x => x.Descriptor == DaliObserverBlock.PropertyWarningStates))
                        {
                            properties.Insert(index + 1, CreateDesignTimeProperties(DaliObserverBlock.PropertyWarningStates)[0]);
                        }

                        break;
                    }
                case DaliDeviceStateEventArgs.DeviceStateType.Error:
                    {
                        properties.Remove(GetProperty(DaliObserverBlock.PropertyConnectionStates));
                        properties.Remove(GetProperty(DaliObserverBlock.PropertyWarningStates));

                        if (!properties.Any(x => x.Descriptor == DaliObserverBlock.PropertyErrorStates))
                        {
                            properties.Insert(index + 1, CreateDesignTimeProperties(DaliObserverBlock.PropertyErrorStates)[0]);
                        }

                        break;
                    }
            }

            // Applies the whole reordered list at once.
            SetProperties(properties);
        }

        /// <summary>
        /// Rebuilds the selector properties for the chosen target. New selectors are placed
        /// directly after the target property.
        /// </summary>
        private void HandleTargetOfBlockPropertyChanged(DaliObserverBlockTarget targetOfBlock)
        {
            List<IDesignTimeBlockProperty> properties = new List<IDesignTimeBlockProperty>(Properties);

            IDesignTimeBlockProperty[] newProperties = null;
            switch (targetOfBlock)
            {
                case DaliObserverBlockTarget.AllDaliDevices:
                    {
                        // The AllDaliDevices and DaliDevice targets use no layouts, so the layout
                        // and group name handlers are detached.
                        UnregisterLayoutEvents(_layoutModel.Layouts);

                        properties.Remove(GetProperty(DaliObserverBlock.PropertyDaliDevice));
                        properties.Remove(GetProperty(DaliObserverBlock.PropertyDaliGroup));
                        properties.Remove(GetProperty(DaliObserverBlock.PropertyLayout));

                        break;
                    }
                case DaliObserverBlockTarget.DaliDevice:
                    {
                        UnregisterLayoutEvents(_layoutModel.Layouts);

                        properties.Remove(GetProperty(DaliObserverBlock.PropertyDaliGroup));
                        properties.Remove(GetProperty(DaliObserverBlock.PropertyLayout));

                        // A new device property is built from the current DALI devices.
                        newProperties = new IDesignTimeBlockProperty[]
                        {
                            DaliObserverBlock.CreateSingleBallastProperty(this, GetAvailableDaliDevices()),
                        };

                        break;
                    }
                case DaliObserverBlockTarget.DaliGroup:
                    {
                        // Attaches name handlers to every current layout and its DALI groups, so
                        // renames show in the layout and group choices.
                        RegisterLayoutEvents(_layoutModel.Layouts);

                        properties.Remove(GetProperty(DaliObserverBlock.PropertyDaliDevice));

                        var layoutProperty = DaliObserverBlock.CreateGuidDescriptionPairProperty(DaliObserverBlock.PropertyLayout, this, GetAvailableLayouts());

                        // The first group choices come from the new layout property's initial
                        // value, and they are empty when it has none.
                        Layout selectedLayout = layoutProperty.Value != null ? _layoutModel.GetLayout(layoutProperty.Value.Id) : null;

                        newProperties = new IDesignTimeBlockProperty[]
                        {
                            layoutProperty,
                            DaliObserverBlock.CreateGuidDescriptionPairProperty(DaliObserverBlock.PropertyDaliGroup, this, GetAvailableLayoutGroups(selectedLayout))
                        };

                        break;
                    }
            }

            if (newProperties != null)
            {
                // New properties are inserted in order after the target property. For example,
                // with the target at position 1, the layout goes to 2 and the group to 3. If the
                // target is missing, insertion starts at 0.
                var index = properties.FindIndex(x => x.Descriptor == DaliObserverBlock.PropertyTargetOfBlock) + 1;
                for (int i = 0; i < newProperties.Length; ++i)
                {
                    properties.Insert(index + i, newProperties[i]);
                }
            }

            SetProperties(properties);
        }

        #endregion

        #region Fields

        /// <summary>
        /// The layout, device and topology sources are assigned in the constructor and unsubscribed
        /// from in OnDestroy.
        /// </summary>
        private readonly LayoutModel _layoutModel;
        private readonly ExternalDaliManager _daliManager;
        private readonly WorkflowShowTopologyObserver _topologyObserver;
        #endregion
    }
}
