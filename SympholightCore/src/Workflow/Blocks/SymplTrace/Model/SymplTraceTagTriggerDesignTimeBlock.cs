/*
 * Design-time tag trigger block whose two properties list the choices the editor offers: tag
 * addresses and SymplTrace controllers acting as discoverers. Tag addresses are collected from BLE
 * tag detections reported by the SymplTrace interface repository. Discoverer choices are rebuilt
 * from the topology model whenever controllers are added, removed or renamed, or whenever an mDNS
 * identifier attribute changes. Event handlers are attached in the constructor and detached in
 * OnDestroy, and both happen in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.Protocols.MDns.Topology;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Newtonsoft.Json.Linq;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Model
{
    internal sealed class SymplTraceTagTriggerDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// BLE addresses seen so far. Entries are only added, so the list of offered addresses only
        /// grows during the block's lifetime.
        /// </summary>
        private readonly HashSet<string> _discoveredTags = new HashSet<string>();

        private readonly ISymplTraceInterfaceRepository _symplTraceInterfaceRepository;
        private readonly ISynchronizationTarget _synchronizationTarget;

        private readonly IDesignTimeBlockProperty<string> _tagAddressProperty;
        private readonly IDesignTimeBlockProperty<string> _discovererProperty;

        private readonly WorkflowShowTopologyObserver _workflowShowTopologyObserver;

        public SymplTraceTagTriggerDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY,
            Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance,
            WorkflowShowTopologyObserver workflowShowTopologyObserver, ISymplTraceInterfaceRepository symplTraceInterfaceRepository,
            ISynchronizationTarget synchronizationTarget)
            : base(owner, SymplTraceTagTriggerBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
            _workflowShowTopologyObserver = workflowShowTopologyObserver;
            _symplTraceInterfaceRepository = symplTraceInterfaceRepository;
            _synchronizationTarget = synchronizationTarget;

            _tagAddressProperty = GetProperty(SymplTraceTagTriggerBlock.TagAddressProperty);
            _discovererProperty = GetProperty(SymplTraceTagTriggerBlock.DiscovererProperty);

            // The tag address can be typed freely, so a tag that has not been detected yet can
            // still be entered. The discoverer can only be picked from the list.
            _tagAddressProperty.CanEditText = true;
            _discovererProperty.CanEditText = false;

            ((DesignTimeBlockProperty<string>)_tagAddressProperty).SetAvailableValues(new List<string>());
            // The discoverer list is filled once here and then kept current by the topology
            // handlers attached below.
            UpdateDiscoveryPropertyValues();

            _workflowShowTopologyObserver.DevicesChanged += HandleWorkflowShowTopologyObserverDevicesChanged;
            _workflowShowTopologyObserver.DeviceNameChanged += HandleWorkflowShowTopologyObserverDeviceNameChanged;
            _workflowShowTopologyObserver.AttributeChanged += HandleWorkflowShowTopologyObserverAttributeChanged;
            _symplTraceInterfaceRepository.TrackingTagDetectionTransmitted += HandleSymplTraceInterfaceRepositoryTrackingTagDetectionTransmitted;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _workflowShowTopologyObserver.DevicesChanged -= HandleWorkflowShowTopologyObserverDevicesChanged;
            _workflowShowTopologyObserver.DeviceNameChanged -= HandleWorkflowShowTopologyObserverDeviceNameChanged;
            _workflowShowTopologyObserver.AttributeChanged -= HandleWorkflowShowTopologyObserverAttributeChanged;
            _symplTraceInterfaceRepository.TrackingTagDetectionTransmitted -= HandleSymplTraceInterfaceRepositoryTrackingTagDetectionTransmitted;
        }

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            if (property == _tagAddressProperty)
            {
                // The block's displayed target follows the typed or chosen tag address.
                TargetDisplayName = _tagAddressProperty.Value;
            }
        }

        private void HandleWorkflowShowTopologyObserverDevicesChanged(object sender, ListChangedEventArgs<ISystemDevice> e)
        {
            // The list is rebuilt only when at least one added or removed device is a SymplTrace
            // controller.
            if ((e.OldItems != null && e.OldItems.Any(d => d.Type == SymplTraceDeviceTypes.SymplTraceController)) ||
                (e.NewItems != null && e.NewItems.Any(d => d.Type == SymplTraceDeviceTypes.SymplTraceController)))
            {
                UpdateDiscoveryPropertyValues();
            }
        }

        private void HandleWorkflowShowTopologyObserverDeviceNameChanged(object sender, DeviceNameChangedEventArgs e)
        {
            var device = _workflowShowTopologyObserver.Model.GetDevice(e.Id);
            if (device != null)
            {
                if (device.Type == SymplTraceDeviceTypes.SymplTraceController)
                {
                    UpdateDiscoveryPropertyValues();
                }

                string deviceEndpoint = device.FindSoleInterface(MDnsDiscoverableBusInterface.Type)?.GetAttributeValue(MDnsDiscoverableBusInterface.AttributeIdentifier);
                // If the current discoverer choice contains the renamed device's mDNS endpoint,
                // the choice is rewritten with the new name, so "Old (X)" becomes "New (X)" for
                // endpoint X.
                if (deviceEndpoint != null && _discovererProperty.Value != null && _discovererProperty.Value.Contains(deviceEndpoint))
                {
                    _discovererProperty.Value = device.Name + " (" + deviceEndpoint + ")";
                }
            }
        }

        private void HandleWorkflowShowTopologyObserverAttributeChanged(object sender, DeviceAttributeChangedEventArgs e)
        {
            // This fires for an mDNS identifier change on any device type, because the endpoint
            // shown in each entry comes from that attribute.
            if (e.Attribute.Descriptor == MDnsDiscoverableBusInterface.AttributeIdentifier)
            {
                UpdateDiscoveryPropertyValues();
            }
        }

        private void HandleSymplTraceInterfaceRepositoryTrackingTagDetectionTransmitted(object sender, ValueEventArgs<JObject> e)
        {
            if (e.Value["type"]?.Value<string>() == "BLE")
            {
                string address = e.Value["address"]?.Value<string>();
                if (!string.IsNullOrEmpty(address))
                {
                    // HashSet.Add returns false for an address already seen, so a repeated
                    // detection does not refresh the list.
                    if (_discoveredTags.Add(address))
                    {
                        // The new list is built inside the action passed to the synchronization
                        // target, so it holds every address collected up to the moment the action
                        // runs.
                        _synchronizationTarget.ExecuteSynchronized(() =>
                        {
                            ((DesignTimeBlockProperty<string>)_tagAddressProperty).SetAvailableValues(_discoveredTags.ToList());
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Each SymplTrace controller in the topology becomes an entry "Name (endpoint)". A
        /// controller without an mDNS interface gives an empty endpoint, so "Hall" becomes "Hall
        /// ()".
        /// </summary>
        private void UpdateDiscoveryPropertyValues()
        {
            ((DesignTimeBlockProperty<string>)_discovererProperty).SetAvailableValues(
                _workflowShowTopologyObserver.Model.Devices
                    .Where(d => d.Type == SymplTraceDeviceTypes.SymplTraceController)
                    .Select(d => d.Name + " (" + d.FindSoleInterface(MDnsDiscoverableBusInterface.Type)?.GetAttributeValue(MDnsDiscoverableBusInterface.AttributeIdentifier) + ")")
                    .ToList());
        }
    }
}
