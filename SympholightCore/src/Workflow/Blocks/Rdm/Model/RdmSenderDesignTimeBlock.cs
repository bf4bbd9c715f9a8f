/*
 * Builds the editable property list of a workflow block that sends RDM messages. The list depends
 * on the selected send target: a controller choice, a port choice, and a list of destination UIDs.
 * RDM-capable controllers found in the system model are cached in a static map that every instance
 * of the block shares. Only the instance that the static instance set enumerates first updates
 * that map when topology-observer events arrive. Every instance then repopulates its controller
 * combobox from the map. RDM model changes and device discoveries refresh the UID list through the
 * synchronization target. The constructor subscribes to the RDM manager and topology observer
 * events, and OnDestroy must unsubscribe them and empties the shared map once no instance remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Data;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Contracts.Internal.EventArgs;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Rdm.Model
{
internal sealed class RdmSenderDesignTimeBlock : EventTriggeredDesignTimeBlock
{
    /// <summary>
    /// Holds every live instance. The instance returned by First() is the only one that fills and
    /// updates the shared controller map, and OnControllerListChanged walks the whole set so each
    /// block sees the change.
    /// </summary>
    private static readonly HashSet<RdmSenderDesignTimeBlock> _blockInstances = new HashSet<RdmSenderDesignTimeBlock>();
    /// <summary>
    /// Maps controller device ID to the pair shown in the controller combobox. It is shared by all
    /// instances, written only by the instance enumerated first, and emptied in OnDestroy when the
    /// last instance goes away.
    /// </summary>
    private static readonly Dictionary<Guid, GuidDescriptionPair> _controllerGuidDescriptionPairs = new Dictionary<Guid, GuidDescriptionPair>();
    private readonly SympholightRdmManager _rdmManager;
    private readonly WorkflowShowTopologyObserver _topologyObserver;
    private readonly ISynchronizationTarget _synchronizationTarget;
    /// <summary>
    /// Snapshot of the properties the block has before any dynamic ones are added. GetAllProperties
    /// starts from this snapshot on every call, so the controller and port properties appear only
    /// when the current target calls for them.
    /// </summary>
    private readonly List<IDesignTimeBlockProperty> _staticBlockProperties;
    private readonly ISystemModel _systemModel;
    /// <summary>
    /// Set to true while GetAllProperties creates and fills the port property.
    /// HandlePortPropertyChanged reads it and skips its SetProperties call, which stops a rebuild
    /// from starting inside a rebuild.
    /// </summary>
    private bool _initPortProperty;

    public RdmSenderDesignTimeBlock(
        IDesignTimeWorkflowModel owner,
        double posX,
        double posY,
        Guid tabView,
        Guid blockId,
        WorkflowScheduleModes scheduleMode,
        Guid scheduleInstance,
        SympholightRdmManager rdmManager,
        WorkflowShowTopologyObserver topologyObserver,
        ISynchronizationTarget synchronizationTarget)
        : base(owner, RdmSenderBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, "Send")
    {
        // The block registers itself before the First() check below, so a sole instance becomes
        // the one that fills the shared map.
        _blockInstances.Add(this);

        this._rdmManager = rdmManager;
        this._topologyObserver = topologyObserver;
        this._synchronizationTarget = synchronizationTarget;
        this._systemModel = topologyObserver.Model;

        // ToList copies the properties as they stand now, before SetProperties at the end of the
        // constructor adds the target-dependent ones.
        this._staticBlockProperties = new List<IDesignTimeBlockProperty>(this.Properties.ToList());

        this._rdmManager.ModelManager.RunTimeModel.TopologyElementChanged += this.HandleRdmTopologyElementChanged;
        this._rdmManager.RdmDeviceDiscoveryEvent += this.HandleRdmDeviceDiscovered;

        topologyObserver.DevicesChanged += this.HandleTopologyObserverDevicesChanged;
        topologyObserver.DeviceNameChanged += this.HandleTopologyObserverDeviceNameChanged;

        SetPropertyValue(EventTriggeredBlock.IsEventBased, true);

        // Only the first instance will repopulate this static.
        if (_blockInstances.First() == this)
        {
            // Entries are written by device ID, so a controller that is already cached is
            // overwritten rather than duplicated. Nothing is removed here, so stale entries are
            // cleared only by topology events or by OnDestroy.
            foreach (ISystemDevice device in _systemModel.Devices)
            {
                if (IsRdmController(device))
                {
                    _controllerGuidDescriptionPairs[device.ID] = new GuidDescriptionPair(device.ID, device.Name);
                }
            }
        }

        // Fills the destination UID choices once at construction time. The list always contains at
        // least the broadcast entry, even when the target has no controller or port yet.
        PopulateRdmDestinationUidCombobox();

        this.SetProperties(this.GetAllProperties());
    }

    /// <summary>
    /// Returns true as soon as any bus interface of the DMX master type carries the RDM-enabled
    /// attribute. Only the attribute's presence is checked, not its value. For example, a device
    /// whose second interface is a DMX master with that attribute counts as a controller, while a
    /// device whose DMX master has no such attribute does not.
    /// </summary>
    private static bool IsRdmController(ISystemDevice device)
    {
        foreach (var busInterface in device.BusInterfaces)
        {
            if (busInterface.Descriptor.Type == DmxMasterBusInterface.Type)
            {
                var isRdmAttribute = busInterface.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled);
                if (isRdmAttribute != null)
                {
                    return true;
                }
            }
        }

        return false;
    }

    protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
    {
        base.OnPropertyChanged(property);

        // The target property is matched by descriptor reference. The controller and port
        // properties are matched by identifier, because they may be fresh instances created by
        // CreateDesignTimeInstance.
        if (property.Descriptor == RdmSenderBlock.PropertyTargetOfBlock)
        {
            this.HandleTargetOfBlockPropertyChanged(((IDesignTimeBlockProperty<RdmSenderBlockTarget>)property).Value);
        }
        else if (property.Descriptor.Identifier == RdmSenderBlock.PropertyIdentifierOfController.Identifier)
        {
            this.HandleControllerPropertyChanged((ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>)property);
        }
        else if (property.Descriptor.Identifier == RdmSenderBlock.PropertyIdentifierOfPort.Identifier)
        {
            this.HandlePortPropertyChanged((ValueDescriptionPairDesignTimeBlockProperty<IndexDescriptionPair>)property);
        }
    }

    /// <summary>
    /// Deregistration comes before the count check. When the last block is destroyed, the map is
    /// cleared, so the next block to be created rebuilds it from the system model. The handlers are
    /// detached so that the manager and observer stop calling into a destroyed block and stop
    /// holding a reference to it.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        _blockInstances.Remove(this);

        if (_blockInstances.Count == 0)
        {
            _controllerGuidDescriptionPairs.Clear();
        }

        this._rdmManager.ModelManager.RunTimeModel.TopologyElementChanged -= this.HandleRdmTopologyElementChanged;
        this._rdmManager.RdmDeviceDiscoveryEvent -= this.HandleRdmDeviceDiscovered;
        this._topologyObserver.DevicesChanged -= this.HandleTopologyObserverDevicesChanged;
        this._topologyObserver.DeviceNameChanged -= this.HandleTopologyObserverDeviceNameChanged;
    }

    private void HandleTargetOfBlockPropertyChanged(RdmSenderBlockTarget targetOfBlock)
    {
        // Changing the block target is enough to add/remove other fields, regardless of their current value.
        this.SetProperties(this.GetAllProperties());
    }

    /// <summary>
    /// A null selection is replaced with the first available value, which
    /// PopulateRdmControllerCombobox sets to the empty placeholder pair. Any real selection
    /// rebuilds the property list, so the port property is added or dropped to match.
    /// </summary>
    private void HandleControllerPropertyChanged(ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> property)
    {
        // Default Controller selection is always the first one on the list if the user doesn't select one.
        if (property.Value == null)
        {
            property.Value = property.AvailableValues.First();
        }
        else
        {
            this.SetProperties(this.GetAllProperties());
        }
    }

    /// <summary>
    /// A null selection is replaced with the first listed port. A real change rebuilds the list
    /// only outside GetAllProperties; inside it, _initPortProperty is true.
    /// </summary>
    private void HandlePortPropertyChanged(ValueDescriptionPairDesignTimeBlockProperty<IndexDescriptionPair> property)
    {
        if (property.Value == null)
        {
            // Default Port selection is the first Port of the Controller.
            property.Value = property.AvailableValues.First();
        }
        else if (!_initPortProperty)
        {
            // Property has changed because the user has specifically done something.
            this.SetProperties(this.GetAllProperties());
        }
    }

    /// <summary>
    /// Returns the static snapshot plus the target-dependent properties. ControllerPorts adds the
    /// controller property. SinglePort adds the controller property, and also the port property
    /// once a real controller is chosen. AllControllers, or any other target, adds nothing. It also
    /// sets the destination UID property so it cannot be unset and accepts typed text.
    /// </summary>
    private List<IDesignTimeBlockProperty> GetAllProperties()
    {
        List<IDesignTimeBlockProperty> result = new List<IDesignTimeBlockProperty>();
        result.AddRange(this._staticBlockProperties);

        IDesignTimeBlockProperty<string> destinationUidBlockProperty = this.GetProperty(
            RdmSenderBlock.PropertyDestinationUid);
        destinationUidBlockProperty.CanUnsetValue = false;
        destinationUidBlockProperty.CanEditText = true;

        IDesignTimeBlockProperty<RdmSenderBlockTarget> targetOfBlockProperty = this.GetProperty(RdmSenderBlock.PropertyTargetOfBlock);
        // With no target property, only the static snapshot is returned.
        if (targetOfBlockProperty == null)
        {
            return result;
        }

        switch (targetOfBlockProperty.Value)
        {
            case RdmSenderBlockTarget.ControllerPorts:
                {
                    // The block reuses its existing controller property if it has one. Otherwise
                    // it creates a new instance, which keeps the property across rebuilds.
                    ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> rdmControllerIdentifierBlockProperty = this.GetProperty(
                        RdmSenderBlock.PropertyIdentifierOfController) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>
                        ?? RdmSenderBlock.PropertyIdentifierOfController.CreateDesignTimeInstance(this) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
                    if (rdmControllerIdentifierBlockProperty == null)
                    {
                        break;
                    }

                    rdmControllerIdentifierBlockProperty.CanUnsetValue = false;
                    PopulateRdmControllerCombobox(rdmControllerIdentifierBlockProperty);
                    result.Add(rdmControllerIdentifierBlockProperty);
                    break;
                }
            case RdmSenderBlockTarget.SinglePort:
                {
                    var controllerIdentifierBlockProperty = this.GetProperty(RdmSenderBlock.PropertyIdentifierOfController)
                        ?? RdmSenderBlock.PropertyIdentifierOfController.CreateDesignTimeInstance(this);

                    if (controllerIdentifierBlockProperty is ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> rdmControllerIdentifierValuePair)
                    {
                        rdmControllerIdentifierValuePair.CanUnsetValue = false;
                        PopulateRdmControllerCombobox(rdmControllerIdentifierValuePair);
                        result.Add(rdmControllerIdentifierValuePair);

                        // Port property is also dependent on the value of the Controller property.

                        if (rdmControllerIdentifierValuePair != null && rdmControllerIdentifierValuePair.Value != RdmSenderBlock.EmptyGuidPair)
                        {
                            // The finally block resets the flag even if filling the port list
                            // throws. Otherwise later user changes to the port would never rebuild
                            // the list.
                            try
                            {
                                this._initPortProperty = true;

                                var portIdentifierBlockProperty = this.GetProperty(RdmSenderBlock.PropertyIdentifierOfPort)
                                    ?? RdmSenderBlock.PropertyIdentifierOfPort.CreateDesignTimeInstance(this);
                                if (portIdentifierBlockProperty is ValueDescriptionPairDesignTimeBlockProperty<IndexDescriptionPair> portIdentifierValuePair)
                                {
                                    portIdentifierValuePair.CanUnsetValue = false;
                                    PopulateRdmPortCombobox(portIdentifierValuePair);
                                    result.Add(portIdentifierValuePair);
                                }
                            }
                            finally
                            {
                                this._initPortProperty = false;
                            }
                        }

                        // Runs after the controller and port are settled, because the SinglePort
                        // UID list is filtered by both values.
                        PopulateRdmDestinationUidCombobox();
                    }

                    break;
                }
        }

        return result;
    }

    /// <summary>
    /// Reads the controller selection from the block itself, not from the caller. It lists the
    /// device's DMX outputs, keeps those whose index is not -1 and is at most 255, and labels them
    /// one-based. For example, output indexes 0 and 3 become "Port 1" and "Port 4". An unknown
    /// controller ID yields an empty port list.
    /// </summary>
    private void PopulateRdmPortCombobox(ValueDescriptionPairDesignTimeBlockProperty<IndexDescriptionPair> portIdentifierBlockProperty)
    {
        var controllerIdentifierBlockProperty = this.GetProperty(RdmSenderBlock.PropertyIdentifierOfController) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
        if (portIdentifierBlockProperty == null || controllerIdentifierBlockProperty == null)
        {
            return;
        }

        List<IndexDescriptionPair> availablePorts = new List<IndexDescriptionPair>();
        Guid controllerId = controllerIdentifierBlockProperty.Value.Id;
        var systemDevice = this._systemModel.GetDevice(controllerId);
        if (systemDevice != null)
        {
            var outputs = systemDevice.FindDmxOutputs();
            for (int i = 0; i < outputs.Count; i++)
            {
                var output = outputs[i];
                var index = output.GetDmxOutputIndex();
                if (index != -1 & index <= byte.MaxValue)
                {
                    availablePorts.Add(new IndexDescriptionPair(index, string.Format("Port {0}", index + 1)));
                }
            }
        }

        // The available ports are replaced first. The current value is kept unless it is null, in
        // which case the first port is chosen.
        portIdentifierBlockProperty.SetAvailableValues(availablePorts);
        if (portIdentifierBlockProperty.Value == null)
        {
            portIdentifierBlockProperty.Value = availablePorts.First();
        }
    }

    /// <summary>
    /// The choices are the empty placeholder followed by the cached controllers. A selection that
    /// is null, or whose ID is no longer cached (for example after the controller was removed from
    /// the topology), falls back to the placeholder.
    /// </summary>
    private static void PopulateRdmControllerCombobox(ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> controllerIdentifierBlockProperty)
    {
        if (controllerIdentifierBlockProperty == null)
        {
            return;
        }

        var availableControllers = _controllerGuidDescriptionPairs.Values.ToList();
        availableControllers.Insert(0, RdmSenderBlock.EmptyGuidPair);
        controllerIdentifierBlockProperty.SetAvailableValues(availableControllers);
        if (controllerIdentifierBlockProperty.Value == null || !_controllerGuidDescriptionPairs.ContainsKey(controllerIdentifierBlockProperty.Value.Id))
        {
            controllerIdentifierBlockProperty.Value = availableControllers.First();
        }
    }

    /// <summary>
    /// The broadcast UID is always the first choice. SinglePort then adds the devices found on the
    /// selected controller and port. ControllerPorts adds the manufacturer broadcast entries for
    /// the selected controller. AllControllers adds them for all controllers, by passing null.
    /// </summary>
    private void PopulateRdmDestinationUidCombobox()
    {
        var targetOfBlockProperty = this.GetProperty(RdmSenderBlock.PropertyTargetOfBlock);
        var destinationUidBlockProperty = this.GetProperty(RdmSenderBlock.PropertyDestinationUid) as StringDesignTimeBlockProperty;
        if (destinationUidBlockProperty == null || targetOfBlockProperty == null)
        {
            return;
        }

        List<String> availableUids = new List<string>
            {
                RdmSenderBlock.BroadcastIdWrapper.ToString()
            };

        switch (targetOfBlockProperty.Value)
        {
            case RdmSenderBlockTarget.SinglePort:
                var singlePortId = this.GetProperty(RdmSenderBlock.PropertyIdentifierOfPort);
                var singlePortController = this.GetProperty(RdmSenderBlock.PropertyIdentifierOfController);
                if (singlePortId != null && singlePortController != null)
                {
                    availableUids.AddRange(RdmBlockHelper.GetAvailableDeviceStrings(
                        this._rdmManager.ModelManager,
                        singlePortController.Value.Id,
                        singlePortId.Value.Index));
                }
                break;
            case RdmSenderBlockTarget.AllControllers:
                availableUids.AddRange(RdmBlockHelper.GetAvailableManufacturerBroadcastDeviceStrings(
                        this._rdmManager.ModelManager, null));
                break;
            case RdmSenderBlockTarget.ControllerPorts:
                var ctlPortsControllerId = this.GetProperty(RdmSenderBlock.PropertyIdentifierOfController);
                if (ctlPortsControllerId != null)
                {
                    availableUids.AddRange(RdmBlockHelper.GetAvailableManufacturerBroadcastDeviceStrings(
                        this._rdmManager.ModelManager, ctlPortsControllerId.Value.Id));
                }
                break;
        }

        destinationUidBlockProperty.SetAvailableValues(availableUids);
    }

    private void HandleRdmTopologyElementChanged(object sender, RdmModelTopologyElementChangedEventArgs args)
    {
        // Only Changed events are acted on. Other RDM model event types leave the UID list as it
        // is.
        if (args.EventType == RdmModelEventType.Changed)
        {
            if (IsRdmComboboxRefreshNeeded(args.ModelElementId))
            {
                // The UID list is repopulated through the synchronization target rather than on
                // the thread that raised the event.
                this._synchronizationTarget.ExecuteSynchronized(PopulateRdmDestinationUidCombobox);
            }
        }
    }

    /// <summary>
    /// Decides whether an RDM model element touches this block's UID list. SinglePort needs both
    /// the controller GUID and the port to match; for example, a change on port 2 of the selected
    /// controller is ignored when port 1 is selected. ControllerPorts needs only the controller to
    /// match. AllControllers always matches.
    /// </summary>
    private bool IsRdmComboboxRefreshNeeded(RdmModelElementId affectedElementId)
    {
        bool result = false;
        var targetOfBlockProperty = this.GetProperty(RdmSenderBlock.PropertyTargetOfBlock);
        switch (targetOfBlockProperty.Value)
        {
            case RdmSenderBlockTarget.SinglePort:
                var singlePortId = this.GetProperty(RdmSenderBlock.PropertyIdentifierOfPort);
                var singlePortController = this.GetProperty(RdmSenderBlock.PropertyIdentifierOfController);
                if (singlePortId != null && singlePortController != null)
                {
                    result = affectedElementId.ControllerGuid == singlePortController.Value.Id &&
                        affectedElementId.PortId == singlePortId.Value.Index;
                }
                break;
            case RdmSenderBlockTarget.AllControllers:
                result = true;
                break;
            case RdmSenderBlockTarget.ControllerPorts:
                var ctlPortsControllerId = this.GetProperty(RdmSenderBlock.PropertyIdentifierOfController);
                if (ctlPortsControllerId != null)
                {
                    result = affectedElementId.ControllerGuid == ctlPortsControllerId.Value.Id;
                }
                break;
        }

        return result;
    }

    private void HandleRdmDeviceDiscovered(object sender, RdmDeviceDiscoveryEventArgs e)
    {
        // Only a completed discovery of a device adds UID entries. Other discovery event types
        // leave the list unchanged.
        if (e.EventType == RdmDeviceDiscoveryEventType.DiscoveryCompleted &&
            IsRdmComboboxRefreshNeeded(e.Element.Id))
        {
            this._synchronizationTarget.ExecuteSynchronized(PopulateRdmDestinationUidCombobox);
        }
    }

    /// <summary>
    /// Only the instance enumerated first updates the shared map. Each lambda ORs its helper's
    /// result into controllerListChanged. After the switch, that flag decides whether all blocks
    /// repopulate their controller comboboxes.
    /// </summary>
    private void HandleTopologyObserverDevicesChanged(object sender, ListChangedEventArgs<ISystemDevice> e)
    {
        bool controllerListChanged = false;
        if (_blockInstances.First() == this)
        {
            switch (e.Action)
            {
                // A Clear removes the cached entries for the devices listed in OldItems, the same
                // as a Remove.
                case ListAction.Clear:
                    this._synchronizationTarget.ExecuteSynchronized(() =>
                    {
                        controllerListChanged |= RemoveDevicesInternal(e.OldItems);
                    });
                    break;
                case ListAction.Remove:
                    this._synchronizationTarget.ExecuteSynchronized(() =>
                    {
                        if (e.OldItems != null)
                        {
                            controllerListChanged |= RemoveDevicesInternal(e.OldItems);
                        }
                    });
                    break;
                case ListAction.Modify:
                    // Modify treats NewItems as the complete surviving list. For example, with
                    // cached {A, B, C} and NewItems {A, C, D}, only B is removed, and D is not
                    // added.
                    if (e.NewItems != null)
                    {
                        // If we don't get an Add event for a device that already exists, don't create a new instance of it 
                        // just remove the ones that no longer exist.
                        HashSet<Guid> guidsToRemove = new HashSet<Guid>(_controllerGuidDescriptionPairs.Keys);
                        guidsToRemove.ExceptWith(e.NewItems
                            .Select(x => x.ID));

                        this._synchronizationTarget.ExecuteSynchronized(() =>
                        {
                            controllerListChanged |= RemoveDevicesInternal(guidsToRemove);
                        });
                    }
                    break;
                case ListAction.Add:
                    this._synchronizationTarget.ExecuteSynchronized(() =>
                    {
                        controllerListChanged |= AddDevicesInternal(e.NewItems);
                    });
                    break;
            }

            if (controllerListChanged)
            {
                OnControllerListChanged();
            }
        }
    }

    /// <summary>
    /// A rename updates the name of a cached controller and repopulates every controller combobox.
    /// Renames of devices that are not cached controllers, or renames seen by any instance other
    /// than the first, do nothing.
    /// </summary>
    private void HandleTopologyObserverDeviceNameChanged(object sender, DeviceNameChangedEventArgs e)
    {
        if (_blockInstances.First() == this && _controllerGuidDescriptionPairs.TryGetValue(e.Id, out GuidDescriptionPair guidDescriptionPair))
        {
            guidDescriptionPair.Name = e.Name;
            OnControllerListChanged();
        }
    }

    /// <summary>
    /// Repopulates the controller combobox of every live block. Blocks whose selected controller
    /// has disappeared fall back to the empty placeholder.
    /// </summary>
    private void OnControllerListChanged()
    {
        foreach (var block in _blockInstances)
        {
            // Each lambda captures its own copy of the loop variable block, so it fills that
            // block's property even if it runs after the loop moves on.
            this._synchronizationTarget.ExecuteSynchronized(() =>
            {
                var rdmControllerIdentifierBlockProperty = block.GetProperty(RdmSenderBlock.PropertyIdentifierOfController) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
                PopulateRdmControllerCombobox(rdmControllerIdentifierBlockProperty);
            });
        }
    }

    /// <summary>
    /// Caches each device that passes IsRdmController and returns true if at least one did. Devices
    /// that are already cached are overwritten.
    /// </summary>
    private static bool AddDevicesInternal(IList<ISystemDevice> systemDevices)
    {
        bool result = false;
        foreach (var device in systemDevices)
        {
            if (IsRdmController(device))
            {
                _controllerGuidDescriptionPairs[device.ID] = new GuidDescriptionPair(device.ID, device.Name);
                result = true;
            }
        }

        return result;
    }

    private static void ClearDevicesInternal()
    {
        _controllerGuidDescriptionPairs.Clear();
    }

    /// <summary>
    /// Returns true if at least one listed device was in the cache. IDs that are not cached are
    /// ignored.
    /// </summary>
    private static bool RemoveDevicesInternal(IList<ISystemDevice> systemDevices)
    {
        bool result = false;
        foreach (var device in systemDevices)
        {
            result |= _controllerGuidDescriptionPairs.Remove(device.ID);
        }

        return result;
    }

    /// <summary>
    /// Removes cached controllers by GUID; the Modify branch uses this overload. It returns true if
    /// any GUID was present.
    /// </summary>
    private static bool RemoveDevicesInternal(IEnumerable<Guid> guids)
    {
        bool result = false;
        foreach (var guid in guids)
        {
            result |= _controllerGuidDescriptionPairs.Remove(guid);
        }

        return result;
    }
}
}
