/*
 * Keeps a live set of RDM identifiers for the fixtures that a layout group's items are patched to,
 * by matching DMX start addresses between the configured system model and the discovered RDM
 * topology. Prepare builds a forward map from each layout item to the controllers and output ports
 * that drive its DMX bus. It then derives a reverse controller-to-port-to-item map from it and
 * rebuilds Identifiers by scanning the RDM run-time model under those ports. Events from the
 * system model, the RDM run-time model and the group's item list either patch the collections
 * directly or call SetDirty, which debounces them into one Prepare on a timer thread. Both maps
 * and the identifier collection are guarded by locking on the collections themselves, because the
 * timer and the event sources can run on different threads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using Torverex.Base.Collections;
using Torverex.Base.Utils;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Interfaces.Dmx.Topology;

namespace SympholightCore.Workflow.Blocks.Rdm.Engine
{
    /// <summary>
    /// Owns a timer and subscriptions to the system model, the RDM run-time model and the group, so
    /// Dispose must be called to detach them.
    /// </summary>
    internal sealed class RdmObserverBlockUpdater : IDisposable
    {
        private readonly ISystemModel _systemModel;
        private readonly RdmModelManager _rdmModelManager;
        private bool _isDisposed;
        /// <summary>
        /// Forward map from a layout item ID to one entry per controller, each listing that
        /// controller's DMX output indices whose bus also carries the item's slave interface.
        /// </summary>
        private readonly Dictionary<Guid, ICollection<ControllerPortMapping>> _layoutItemToControllerPortDictionary = new Dictionary<Guid, ICollection<ControllerPortMapping>>();
        /// <summary>
        /// Reverse of the forward map, rebuilt from it by UpdateReverseLookupDictionary: controller
        /// ID to port number to the layout items behind that port. Event handlers use it to test
        /// quickly whether a controller or port matters to this group.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<uint, HashSet<Guid>>> _controllerToPortAndLayoutItemDictionary = new Dictionary<Guid, Dictionary<uint, HashSet<Guid>>>();
        /// <summary>
        /// Backing store for Identifiers; only this class writes to it, while consumers get the
        /// read-only wrapper.
        /// </summary>
        private readonly ObservableRangeCollection<RdmIdentifier> _observedRdmIdentifiers = new ObservableRangeCollection<RdmIdentifier>();
        /// <summary>
        /// Debounce timer driven by SetDirty; it is one-shot, so each burst of SetDirty calls leads
        /// to a single rebuild.
        /// </summary>
        private readonly Timer _updateTimer = new Timer();

        /// <summary>
        /// One controller together with the distinct output indices it uses to reach one layout
        /// item.
        /// </summary>
        private sealed class ControllerPortMapping
        {
            public readonly Guid ControllerId;
            public readonly ICollection<byte> PortIndices;

            public ControllerPortMapping(Guid controllerId, ICollection<byte> portIndices)
            {
                ControllerId = controllerId;
                PortIndices = portIndices;
            }
        }

        /// <summary>
        /// Subscribes to all events immediately, but the maps and Identifiers stay empty until
        /// Prepare is called or a scheduled rebuild runs.
        /// </summary>
        public RdmObserverBlockUpdater(LayoutGroup layoutGroup, ISystemModel systemModel, RdmModelManager rdmModelManager)
        {
            if (layoutGroup == null)
            {
                throw new ArgumentNullException("layoutGroup");
            }

            if (systemModel == null)
            {
                throw new ArgumentNullException("systemModel");
            }

            if (rdmModelManager == null)
            {
                throw new ArgumentNullException("rdmModelManager");
            }

            // The wrapper reflects later changes to _observedRdmIdentifiers, so it only needs to
            // be created once here.
            Identifiers = new ReadOnlyObservableCollection<RdmIdentifier>(_observedRdmIdentifiers);
            _systemModel = systemModel;
            _rdmModelManager = rdmModelManager;
            // One-shot: after firing, the timer stays stopped until SetDirty restarts it.
            _updateTimer.AutoReset = false;
            _updateTimer.Elapsed += HandleUpdateTimer;
            CurrentGroup = layoutGroup;
            RegisterEventHandlers();
        }

        public ReadOnlyObservableCollection<RdmIdentifier> Identifiers { get; private set; }

        public LayoutGroup CurrentGroup { get; private set; }

        /// <summary>
        /// Full rebuild: recomputes the forward map for CurrentGroup, swaps it in, derives the
        /// reverse map and regenerates Identifiers. Called directly by owners and from the debounce
        /// timer.
        /// </summary>
        public void Prepare()
        {
            // The mapping is computed outside the lock, so the forward map is locked only for the
            // short clear-and-copy.
            var prepareControllerPortIdMappingForLayoutGroup = PrepareControllerPortIdMappingForLayoutGroup(CurrentGroup);

            if (prepareControllerPortIdMappingForLayoutGroup != null)
            {
                lock (_layoutItemToControllerPortDictionary)
                {
                    _layoutItemToControllerPortDictionary.Clear();
                    foreach (var mapping in prepareControllerPortIdMappingForLayoutGroup) _layoutItemToControllerPortDictionary.Add(mapping.Key, mapping.Value);
                }

                // Must follow the forward-map update, because the reverse map is derived from the
                // same mapping data.
                UpdateReverseLookupDictionary(prepareControllerPortIdMappingForLayoutGroup);

                // Runs last because it reads the freshly filled forward map.
                UpdateRdmIdentifiers();
            }
        }

        /// <summary>
        /// Inverts the forward map. Example: items A and B both reached through port 2 of
        /// controller C give C → {2 → {A, B}}. Byte port indices are widened to uint so the keys
        /// match the RDM port IDs used in later lookups.
        /// </summary>
        private void UpdateReverseLookupDictionary(Dictionary<Guid, ICollection<ControllerPortMapping>> controllerPortMapping)
        {
            lock (_controllerToPortAndLayoutItemDictionary)
            {
                // Cleared first so that controllers and ports which no longer drive any item drop
                // out.
                _controllerToPortAndLayoutItemDictionary.Clear();

                foreach (var kvp in controllerPortMapping)
                {
                    var layoutItemId = kvp.Key;
                    var controllerPortMappingsForLayoutItem = kvp.Value;

                    foreach (var controllerPortMappingForLayoutItem in controllerPortMappingsForLayoutItem)
                    {
                        Dictionary<uint, HashSet<Guid>> portDictionary;
                        if (!_controllerToPortAndLayoutItemDictionary.TryGetValue(controllerPortMappingForLayoutItem.ControllerId, out portDictionary))
                        {
                            portDictionary = new Dictionary<uint, HashSet<Guid>>();
                            _controllerToPortAndLayoutItemDictionary[controllerPortMappingForLayoutItem.ControllerId] = portDictionary;
                        }

                        foreach (var portId in controllerPortMappingForLayoutItem.PortIndices)
                        {
                            var port = (uint)portId;
                            if (!portDictionary.ContainsKey(port))
                            {
                                portDictionary[port] = new HashSet<Guid>();
                            }

                            portDictionary[port].Add(layoutItemId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the forward map for every element of the group that is a LayoutItem; other
        /// element kinds are skipped.
        /// </summary>
        private static Dictionary<Guid, ICollection<ControllerPortMapping>> PrepareControllerPortIdMappingForLayoutGroup(LayoutGroup layoutGroup)
        {
            if (layoutGroup == null)
            {
                throw new ArgumentNullException("layoutGroup");
            }

            var currentLayout = layoutGroup.Layout;

            var controllerPortMapping = new Dictionary<Guid, ICollection<ControllerPortMapping>>();

            foreach (var elementId in layoutGroup.Items)
            {
                // Group items are keys into the layout's element table; the as-cast turns elements
                // that are not LayoutItems into null.
                var layoutItem = currentLayout.Elements[elementId] as LayoutItem;
                if (layoutItem != null)
                {
                    var prepareControllerPortIdMappingForLayoutItem = GetControllerPortIdMappingFromSystemDevice(layoutItem.Device);

                    // Do not add empty collections into our dictionary.
                    if (prepareControllerPortIdMappingForLayoutItem != null)
                    {
                        controllerPortMapping[layoutItem.Id] = prepareControllerPortIdMappingForLayoutItem;
                    }
                }
            }

            return controllerPortMapping;
        }

        /// <summary>
        /// Works like the group variant but takes an explicit list of items; it is used when items
        /// are added incrementally.
        /// </summary>
        private static Dictionary<Guid, ICollection<ControllerPortMapping>> PrepareControllerPortIdMappingForLayoutItems(ICollection<LayoutItem> layoutItems)
        {
            if (layoutItems == null)
            {
                throw new ArgumentNullException("layoutItems");
            }

            var controllerPortMapping = new Dictionary<Guid, ICollection<ControllerPortMapping>>();

            foreach (var layoutItem in layoutItems)
            {
                var prepareControllerPortIdMappingForLayoutItem = GetControllerPortIdMappingFromSystemDevice(layoutItem.Device);

                // Do not add empty collections into our dictionary.
                if (prepareControllerPortIdMappingForLayoutItem != null)
                {
                    controllerPortMapping[layoutItem.Id] = prepareControllerPortIdMappingForLayoutItem;
                }
            }

            return controllerPortMapping;
        }

        /// <summary>
        /// Finds the controllers that drive a device. Starting from the device's sole DMX slave
        /// interface, it takes the bus's master role and keeps each master interface whose own bus
        /// lists this slave interface in its slave role. The result has one entry per controller,
        /// and the list is empty when the device has no slave interface, no bus or no master.
        /// </summary>
        private static ICollection<ControllerPortMapping> GetControllerPortIdMappingFromSystemDevice(ISystemDevice systemDevice)
        {
            if (systemDevice == null)
            {
                throw new ArgumentNullException("systemDevice");
            }

            var mapping = new Dictionary<Guid, HashSet<byte>>();

            var slaveBusInterface = systemDevice.FindSoleInterface(DmxSlaveBusInterface.Type);

            if (slaveBusInterface != null)
            {
                // Null-conditional chain: a slave interface that is not connected to a bus yields
                // null, and then no controllers are found.
                var masterRole = slaveBusInterface.BusConnection?.Bus?.GetRole(DmxBus.MasterRole);

                if (masterRole != null)
                {
                    // First, get all master containing devices
                    foreach (var masterBusInterface in masterRole.Devices)
                    {
                        var slaveRole = masterBusInterface?.BusConnection?.Bus?.GetRole(DmxBus.SlaveRole);

                        if (slaveRole != null && slaveRole.Devices.Contains(slaveBusInterface))
                        {
                            var dmxOutputIndex = masterBusInterface.GetDmxOutputIndex();
                            // Only indices 0 to 254 are kept, so the byte cast below cannot wrap;
                            // negative or larger values are dropped.
                            if (dmxOutputIndex >= 0 && dmxOutputIndex < 255)
                            {
                                var masterSystemDevice = masterBusInterface.Device;
                                var controllerGuid = masterSystemDevice.ID;

                                // A HashSet per controller collapses repeated indices; for
                                // example, two masters of controller G both at index 3 give G →
                                // {3} once.
                                if (!mapping.ContainsKey(controllerGuid))
                                {
                                    mapping[controllerGuid] = new HashSet<byte>();
                                }

                                mapping[controllerGuid]
                                   .Add((byte)dmxOutputIndex);
                            }
                        }
                    }
                }
            }

            var returnValue = new List<ControllerPortMapping>(mapping.Keys.Count);

            foreach (var controllerPortMapping in mapping.Keys)
            {
                var newControllerPortMapping = new ControllerPortMapping(
                    controllerPortMapping,
                    mapping[controllerPortMapping]);

                returnValue.Add(newControllerPortMapping);
            }

            return returnValue;
        }


        /// <summary>
        /// Collects the RDM identifiers of fixtures whose reported DMX start address equals the
        /// layout item's configured one. It searches the root devices and their sub-devices under
        /// each of the item's controller ports. Example: an item at address 17 on port 2 of
        /// controller C matches any root device or sub-device under RDM port (C, 2) that reports
        /// 17. Items missing from the map, or with address 0, give an empty set.
        /// </summary>
        private static IEnumerable<RdmIdentifier> FindRdmIdentifiersForLayoutItem(Dictionary<Guid, ICollection<ControllerPortMapping>> layoutItemControllerMappings, LayoutItem layoutItem, IRdmRunTimeModel rdmRunTimeModel)
        {
            if (layoutItemControllerMappings == null)
            {
                throw new ArgumentNullException("layoutItemControllerMappings");
            }

            if (layoutItem == null)
            {
                throw new ArgumentNullException("layoutItem");
            }

            if (rdmRunTimeModel == null)
            {
                throw new ArgumentNullException("rdmRunTimeModel");
            }

            // A set, so a fixture reachable through several ports is returned only once.
            var controllerGroupByDevicePort = new HashSet<RdmIdentifier>();

            ICollection<ControllerPortMapping> controllerPortMappings;
            if (layoutItemControllerMappings.TryGetValue(layoutItem.Id, out controllerPortMappings))
            {
                var dmxStartAddress = GetDmxStartAddress(layoutItem);

                // Address 0 means unset. Topology elements without the attribute also read as 0,
                // so skipping 0 here keeps all of them from matching.
                if (dmxStartAddress >= 1)
                {
                    foreach (var controllerPortMapping in controllerPortMappings)
                    {
                        foreach (var byteId in controllerPortMapping.PortIndices)
                        {
                            // Builds the RDM model key for the controller port to look up its
                            // run-time topology; a port that has not been discovered returns null
                            // and is skipped.
                            var controllerPortRdmId = new RdmModelElementId(controllerPortMapping.ControllerId, RdmModelElementTarget.Port)
                            {
                                PortId = byteId
                            };

                            var portTopologyElement = rdmRunTimeModel.GetTopologyElement(controllerPortRdmId);
                            if (portTopologyElement != null)
                            {
                                // per Port
                                foreach (var dimmingDeviceTopologyElement in portTopologyElement.ReadOnlyChildrenCollection.Values)
                                {
                                    // Check whether the device itself has an attribute with this address.
                                    var deviceDmxStartAddress = GetDmxStartAddress(dimmingDeviceTopologyElement);
                                    if (deviceDmxStartAddress == dmxStartAddress)
                                    {
                                        var mount = dimmingDeviceTopologyElement.Id.ToFixtureIdentifier();
                                        // Only possible device attribute is on a dimming device. Fixtures would always
                                        // have their attribute on the sub device level.
                                        if (mount != null)
                                        {
                                            controllerGroupByDevicePort.Add(mount.Value);
                                        }
                                    }

                                    // Sub-devices are checked independently of their root device,
                                    // so both are added when both report the address.
                                    foreach (var subDeviceTopologyElement in dimmingDeviceTopologyElement.ReadOnlyChildrenCollection.Values)
                                    {
                                        var subDeviceDmxStartAddress = GetDmxStartAddress(subDeviceTopologyElement);
                                        if (subDeviceDmxStartAddress == dmxStartAddress)
                                        {
                                            var mount = subDeviceTopologyElement.Id.ToFixtureIdentifier();
                                            if (mount != null)
                                            {
                                                controllerGroupByDevicePort.Add(mount.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return controllerGroupByDevicePort;
        }

        /// <summary>
        /// Reads the start address reported over RDM; a missing attribute, or one not typed as
        /// ushort, gives 0.
        /// </summary>
        private static ushort GetDmxStartAddress(RdmTopologyElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            var dmxStartAddress = (ushort)0;

            var dmxStartAddressAttribute = element.GetAttribute("DeviceInfo", "DMX512StartAddress") as RdmAttribute<ushort>;
            if (dmxStartAddressAttribute != null)
            {
                dmxStartAddress = dmxStartAddressAttribute.Value;
            }

            return dmxStartAddress;
        }

        /// <summary>
        /// Configured start address of a layout item, taken from its device's sole DMX slave
        /// interface; 0 when there is none.
        /// </summary>
        private static ushort GetDmxStartAddress(LayoutItem layoutItem)
        {
            if (layoutItem == null)
            {
                throw new ArgumentNullException("layoutItem");
            }

            var dmxBusInterfaceSlave = layoutItem.Device.FindSoleInterface(DmxSlaveBusInterface.Type);

            return GetDmxStartAddress(dmxBusInterfaceSlave);
        }

        /// <summary>
        /// Accepts only a DMX slave interface; anything else, including null, yields 0.
        /// </summary>
        private static ushort GetDmxStartAddress(IBusInterface dmxBusInterface)
        {
            var dmxStartAddress = (ushort)0;

            if (dmxBusInterface != null && dmxBusInterface.Type == DmxSlaveBusInterface.Type)
            {
                dmxStartAddress = (ushort)dmxBusInterface.GetAttributeValue(
                    DmxSlaveBusInterface.AttributeStartAddress);
            }

            return dmxStartAddress;
        }

        /// <summary>
        /// Unions the per-item results for every LayoutItem in the group; a null group gives an
        /// empty collection.
        /// </summary>
        private static ICollection<RdmIdentifier> GenerateMappedRdmIdentifierCollection(Dictionary<Guid, ICollection<ControllerPortMapping>> mappings, LayoutGroup layoutGroup, IRdmRunTimeModel rdmRunTimeModel)
        {
            var layoutGroupControllerRdmGuids = new HashSet<RdmIdentifier>();

            if (layoutGroup != null)
            {
                var currentLayout = layoutGroup.Layout;

                foreach (var elementId in layoutGroup.Items)
                {
                    var layoutItem = currentLayout.Elements[elementId] as LayoutItem;
                    if (layoutItem != null)
                    {
                        layoutGroupControllerRdmGuids.UnionWith(FindRdmIdentifiersForLayoutItem(mappings, layoutItem, rdmRunTimeModel));
                    }
                }
            }

            return layoutGroupControllerRdmGuids;
        }

        /// <summary>
        /// Debounce: each call stops and restarts the 1500 ms countdown, so a burst of events
        /// yields one Prepare. Example: calls at 0, 500 and 1000 ms produce a single rebuild at
        /// about 2500 ms.
        /// </summary>
        private void SetDirty()
        {
            // Locked so that event handlers on different threads do not interleave the stop,
            // interval and start steps.
            lock (_updateTimer)
            {
                _updateTimer.Enabled = false;
                _updateTimer.Interval = 1500; // [ms]
                _updateTimer.Enabled = true;
            }
        }

        /// <summary>
        /// True when the device's ID resolves to an element in the layout that the current group
        /// belongs to.
        /// </summary>
        private bool IsSystemDeviceInCurrentLayoutGroup(ISystemDevice systemDevice)
        {
            return systemDevice != null && CurrentGroup.Layout.GetElementByGuid(systemDevice.ID) != null;
        }

        /// <summary>
        /// Regenerates the identifier set from the forward map and the current RDM run-time model.
        /// It then replaces the observed collection in one range operation, so observers see a
        /// single update.
        /// </summary>
        private void UpdateRdmIdentifiers()
        {
            ICollection<RdmIdentifier> newIdentifiers;
            // Held during generation so the forward map cannot change while it is being read.
            lock (_layoutItemToControllerPortDictionary)
            {
                newIdentifiers = GenerateMappedRdmIdentifierCollection(_layoutItemToControllerPortDictionary, CurrentGroup, _rdmModelManager.RunTimeModel);
            }

            if (newIdentifiers != null)
            {
                lock (_observedRdmIdentifiers)
                {
                    _observedRdmIdentifiers.ReplaceRange(newIdentifiers);
                }
            }
        }

        /// <summary>
        /// Must be mirrored by UnregisterEventHandlers, which detaches from the same RunTimeModel
        /// and CurrentGroup instances.
        /// </summary>
        private void RegisterEventHandlers()
        {
            // Track DMX devices getting (dis)connected.
            _systemModel.DeviceConnected += HandleSystemDeviceConnected;
            _systemModel.DeviceDisconnected += HandleSystemDeviceDisconnected;
            _systemModel.AttributeChanged += HandleSystemModelAttributeChanged;

            _rdmModelManager.RunTimeModel.TopologyElementChanged += HandleRdmTopologyElementChanged;
            _rdmModelManager.RunTimeModel.RdmAttributeChanged += HandleRdmAttributeChanged;

            CurrentGroup.GroupItemsListChanged += HandleGroupItemsListChanged;
        }

        private void UnregisterEventHandlers()
        {
            _systemModel.DeviceConnected -= HandleSystemDeviceConnected;
            _systemModel.DeviceDisconnected -= HandleSystemDeviceDisconnected;
            _systemModel.AttributeChanged -= HandleSystemModelAttributeChanged;

            _rdmModelManager.RunTimeModel.TopologyElementChanged -= HandleRdmTopologyElementChanged;
            _rdmModelManager.RunTimeModel.RdmAttributeChanged -= HandleRdmAttributeChanged;

            CurrentGroup.GroupItemsListChanged -= HandleGroupItemsListChanged;
        }

        /// <summary>
        /// True when any of the given layout items is configured at this start address; address 0
        /// never counts as patched.
        /// </summary>
        private bool IsPatchedDmxAddress(ushort dmxStartAddress, ICollection<Guid> layoutItemGuids)
        {
            if (dmxStartAddress > 0)
            {
                foreach (var layoutItemGuid in layoutItemGuids)
                {
                    var layoutItem = CurrentGroup.Layout.GetElementByGuid(layoutItemGuid) as LayoutItem;

                    if (layoutItem != null && GetDmxStartAddress(layoutItem) == dmxStartAddress)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reacts to RDM start-address attributes. An Added attribute whose controller and port are
        /// tracked, and whose address matches a layout item behind that port, is added directly.
        /// Changed and Confirmed schedule a full rebuild, and other event types are ignored.
        /// </summary>
        private void HandleRdmAttributeChanged(object sender, RdmModelAttributeChangedEventArgs e)
        {
            var attribute = e.ModelElement as RdmAttribute<ushort>;
            if (attribute != null)
            {
                if (attribute.Identifier == "DmxStartAddress")
                {
                    var newDmxStartAddress = attribute.Value;
                    var rdmElementId = e.ModelElementId;

                    // Only elements that map to a fixture identifier matter here.
                    var descendentRdmId = rdmElementId.ToFixtureIdentifier();
                    if (descendentRdmId != null)
                    {
                        switch (e.EventType)
                        {
                            case RdmModelEventType.Added:
                                lock (_controllerToPortAndLayoutItemDictionary)
                                {
                                    Dictionary<uint, HashSet<Guid>> portDictionary;
                                    if (_controllerToPortAndLayoutItemDictionary.TryGetValue(rdmElementId.ControllerGuid, out portDictionary))
                                    {
                                        HashSet<Guid> layoutItems;
                                        // An element without a port ID cannot be matched to a
                                        // tracked port, so it is not added.
                                        if (rdmElementId.PortId.HasValue &&
                                            portDictionary.TryGetValue(rdmElementId.PortId.Value, out layoutItems) &&
                                            IsPatchedDmxAddress(newDmxStartAddress, layoutItems))
                                        {
                                            lock (_observedRdmIdentifiers)
                                            {
                                                // The Contains check keeps the collection free of
                                                // duplicates, in line with the set semantics of a
                                                // full rebuild.
                                                if (!_observedRdmIdentifiers.Contains(descendentRdmId.Value))
                                                {
                                                    _observedRdmIdentifiers.Add(descendentRdmId.Value);
                                                }
                                            }

                                            return;
                                        }
                                    }
                                }
                                break;
                            // A changed address can both add and remove matches, so a debounced
                            // full rebuild is used instead of patching the collection.
                            case RdmModelEventType.Changed:
                            case RdmModelEventType.Confirmed:
                                SetDirty();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles only removals. A removed controller or port schedules a rebuild when the reverse
        /// map tracks it, while a removed root or sub-device is dropped from Identifiers at once
        /// without a rebuild.
        /// </summary>
        private void HandleRdmTopologyElementChanged(object sender, RdmModelTopologyElementChangedEventArgs e)
        {
            switch (e.EventType)
            {
                case RdmModelEventType.Removed:
                    switch (e.ModelElementId.TargetModelElement)
                    {
                        case RdmModelElementTarget.Controller:
                            lock (_controllerToPortAndLayoutItemDictionary)
                            {
                                if (_controllerToPortAndLayoutItemDictionary.ContainsKey(e.ModelElementId.ControllerGuid))
                                {
                                    SetDirty();
                                }
                            }
                            break;
                        case RdmModelElementTarget.Port:
                            lock (_controllerToPortAndLayoutItemDictionary)
                            {
                                Dictionary<uint, HashSet<Guid>> portDictionary;
                                if (_controllerToPortAndLayoutItemDictionary.TryGetValue(e.ModelElementId.ControllerGuid, out portDictionary))
                                {
                                    if (e.ModelElementId.PortId.HasValue)
                                    {
                                        if (portDictionary.ContainsKey(e.ModelElementId.PortId.Value))
                                        {
                                            SetDirty();
                                        }
                                    }
                                }
                            }
                            break;
                        case RdmModelElementTarget.RootDevice:
                        case RdmModelElementTarget.SubDevice:
                            var descendentRdmId = e.ModelElementId.ToFixtureIdentifier();
                            if (descendentRdmId != null)
                            {
                                lock (_observedRdmIdentifiers)
                                {
                                    // Remove returns false and changes nothing when the identifier
                                    // was not observed.
                                    _observedRdmIdentifiers.Remove(descendentRdmId.Value);
                                }
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// A disconnect on a DMX bus matters when the slave side belongs to the current layout, or
        /// when the master side is a controller in the reverse map; either case schedules a
        /// rebuild.
        /// </summary>
        private void HandleSystemDeviceDisconnected(object sender, Torverex.Devices.Contracts.Internal.Configuration.EventArgs.BusRoleEventArgs e)
        {
            var busInterface = e.BusInterface;
            var busRole = e.BusRole;

            if (busRole.Bus != null && busRole.Bus.Type == DmxBus.Type)
            {
                if (busInterface.Type == DmxSlaveBusInterface.Type)
                {
                    if (IsSystemDeviceInCurrentLayoutGroup(busInterface.Device))
                    {
                        SetDirty();
                    }
                }
                else if (busInterface.Type == DmxMasterBusInterface.Type)
                {
                    lock (_controllerToPortAndLayoutItemDictionary)
                    {
                        if (_controllerToPortAndLayoutItemDictionary.ContainsKey(busInterface.Device.ID))
                        {
                            SetDirty();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a connect on a DMX bus, a slave in the current layout schedules a rebuild. For a
        /// master, the slaves on its bus are checked, and the first one found in the layout
        /// triggers SetDirty.
        /// </summary>
        private void HandleSystemDeviceConnected(object sender, Torverex.Devices.Contracts.Internal.Configuration.EventArgs.BusRoleEventArgs e)
        {
            var busInterface = e.BusInterface;
            var busRole = e.BusRole;

            if (busRole.Bus != null && busRole.Bus.Type == DmxBus.Type)
            {
                if (busInterface.Type == DmxSlaveBusInterface.Type)
                {
                    if (IsSystemDeviceInCurrentLayoutGroup(busInterface.Device))
                    {
                        SetDirty();
                    }
                }
                else if (busInterface.Type == DmxMasterBusInterface.Type)
                {
                    var slaveDevices = busInterface.BusConnection?.Bus?.GetRole(DmxBus.SlaveRole)?.Devices;
                    if (slaveDevices != null)
                    {
                        foreach (var device in slaveDevices)
                        {
                            if (IsSystemDeviceInCurrentLayoutGroup(device.Device))
                            {
                                SetDirty();
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A change to a DMX slave's configured start address changes which RDM fixtures match, so
        /// a rebuild is scheduled when the device is in the current layout.
        /// </summary>
        private void HandleSystemModelAttributeChanged(object sender, Torverex.Devices.Contracts.Internal.Configuration.EventArgs.AttributeEventArgs e)
        {
            var attribute = e.Attribute;
            var owner = attribute.Owner;

            if (owner.Type == DmxSlaveBusInterface.Type && attribute.Descriptor == DmxSlaveBusInterface.AttributeStartAddress)
            {
                var busInterface = owner as IBusInterface;

                if (busInterface != null)
                {
                    if (IsSystemDeviceInCurrentLayoutGroup(busInterface.Device))
                    {
                        SetDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, which is why the maps and the collection are accessed
        /// under locks.
        /// </summary>
        private void HandleUpdateTimer(object sender, ElapsedEventArgs e)
        {
            Prepare();
        }

        /// <summary>
        /// Keeps the maps in step with the group's item list. Added items are mapped and merged in,
        /// removed items are dropped, and Reset rebuilds everything; each path then rederives the
        /// reverse map and Identifiers. Other actions, such as Replace and Move, are ignored.
        /// </summary>
        private void HandleGroupItemsListChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var layoutItems = new List<LayoutItem>(notifyCollectionChangedEventArgs.NewItems.Count);

                    // The changed items are element indices into the layout's element table.
                    foreach (int newItem in notifyCollectionChangedEventArgs.NewItems)
                    {
                        var layoutItem = CurrentGroup.Layout.Elements[newItem] as LayoutItem;
                        if (layoutItem != null)
                        {
                            layoutItems.Add(layoutItem);
                        }
                    }

                    // Update for all newly added layout items, which is only the layout items in the current group.
                    var prepareControllerPortIdMappingForLayoutItems = PrepareControllerPortIdMappingForLayoutItems(layoutItems);
                    if (prepareControllerPortIdMappingForLayoutItems != null && prepareControllerPortIdMappingForLayoutItems.Count > 0)
                    {
                        lock (_layoutItemToControllerPortDictionary)
                        {
                            // Merges into the existing map rather than replacing it, so earlier
                            // items keep their mappings.
                            foreach (var mapping in prepareControllerPortIdMappingForLayoutItems) _layoutItemToControllerPortDictionary.Add(mapping.Key, mapping.Value);
                        }

                        lock (_layoutItemToControllerPortDictionary)
                        {
                            // The reverse lookup is rebuilt from the whole forward map while that
                            // map is locked, so the two stay consistent.
                            UpdateReverseLookupDictionary(_layoutItemToControllerPortDictionary);
                        }

                        UpdateRdmIdentifiers();
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    
                    bool removedItem = false;
                    
                    foreach (int oldItem in notifyCollectionChangedEventArgs.OldItems)
                    {
                        var layoutItem = CurrentGroup.Layout.Elements[oldItem] as LayoutItem;
                        if (layoutItem != null)
                        {
                            lock (_layoutItemToControllerPortDictionary)
                            {
                                // removedItem becomes true if any removed item actually had a
                                // mapping; items without one need no update.
                                removedItem |= _layoutItemToControllerPortDictionary.Remove(layoutItem.Id);
                            }
                        }
                    }

                    if (removedItem)
                    {
                        lock (_layoutItemToControllerPortDictionary)
                        {
                            UpdateReverseLookupDictionary(_layoutItemToControllerPortDictionary);
                        }

                        UpdateRdmIdentifiers();
                    }
                    break;
                // Reset recomputes the mapping inside the forward-map lock, and
                // UpdateReverseLookupDictionary takes the reverse map's lock nested inside it.
                case NotifyCollectionChangedAction.Reset:
                    // Update for all layout items
                    lock (_layoutItemToControllerPortDictionary)
                    {
                        _layoutItemToControllerPortDictionary.Clear();
                        var prepareControllerPortIdMappingForLayoutGroup = PrepareControllerPortIdMappingForLayoutGroup(CurrentGroup);
                        if (prepareControllerPortIdMappingForLayoutGroup != null)
                        {
                            foreach (var mapping in prepareControllerPortIdMappingForLayoutGroup) _layoutItemToControllerPortDictionary.Add(mapping.Key, mapping.Value);

                            UpdateReverseLookupDictionary(_layoutItemToControllerPortDictionary);
                        }
                    }
                    
                    UpdateRdmIdentifiers();
                    
                    break;
            }
        }

        /// <summary>
        /// Repeated calls do nothing. The timer handler is detached before the timer is disposed,
        /// so later ticks no longer call Prepare. The identifiers are cleared so observers see an
        /// empty set before the event sources are released.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed == false)
            {
                _isDisposed = true;
                _updateTimer.Elapsed -= HandleUpdateTimer;
                _updateTimer.Dispose();

                lock (_observedRdmIdentifiers)
                {
                    _observedRdmIdentifiers.Clear();
                }

                UnregisterEventHandlers();
            }
        }
    }
}
