/*
 * Raises TagAppeared when a chosen BLE tag is reported through the SymplTrace interface
 * repository. It raises TagDisappeared once no report has arrived for the configured timeout. The
 * constructor caches the tag address, the discoverer filter and the timeout from properties, then
 * subscribes to the repository's TrackingTagDetectionTransmitted event, and OnDestroy
 * unsubscribes. The detection handler updates _lastDiscoveryTimestamp and _isDiscovered, and
 * OnTimerElapsed reads them to decide when the tag has disappeared.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Base.Utils;
using Newtonsoft.Json.Linq;
using SympholightCore.Workflow.Blocks.SymplTrace.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Engine
{
    internal sealed class SymplTraceTagTriggerRuntimeBlock : RuntimeBlock
    {
        private readonly ISymplTraceInterfaceRepository _symplTraceInterfaceRepository;
        
        private readonly RuntimeEventOutPort _portTagAppeared;
        private readonly RuntimeEventOutPort _portTagDisappeared;

        private string _tagAddress;
        private string _discoverer;
        /// <summary>
        /// Stored in microseconds: the property value in seconds is multiplied by 1,000,000, so 10
        /// becomes 10,000,000.
        /// </summary>
        private long _discoveryTimeout;

        /// <summary>
        /// Shared between the detection handler and the timer callback. It makes TagAppeared and
        /// TagDisappeared each fire only once per transition.
        /// </summary>
        private volatile bool _isDiscovered;
        private long _lastDiscoveryTimestamp;

        public SymplTraceTagTriggerRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            ISymplTraceInterfaceRepository symplTraceInterfaceRepository)
            : base(owner, notifyInitialized, SymplTraceTagTriggerBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null)
        {
            _symplTraceInterfaceRepository = symplTraceInterfaceRepository;

            _portTagAppeared = (RuntimeEventOutPort) GetPort(SymplTraceTagTriggerBlock.PortTagAppeared);
            _portTagDisappeared = (RuntimeEventOutPort) GetPort(SymplTraceTagTriggerBlock.PortTagDisappeared);

            _tagAddress = GetPropertyValue<string, string>(SymplTraceTagTriggerBlock.TagAddressProperty);
            _discoverer = GetPropertyValue<string, string>(SymplTraceTagTriggerBlock.DiscovererProperty);
            _discoveryTimeout = GetPropertyValue<long, long>(SymplTraceTagTriggerBlock.DiscoveryTimeoutProperty) * 1000000;

            _symplTraceInterfaceRepository.TrackingTagDetectionTransmitted += HandleSymplTraceInterfaceRepositoryTrackingTagDetectionTransmitted;
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            return true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _symplTraceInterfaceRepository.TrackingTagDetectionTransmitted -= HandleSymplTraceInterfaceRepositoryTrackingTagDetectionTransmitted;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (ReferenceEquals(property.Descriptor, SymplTraceTagTriggerBlock.TagAddressProperty))
            {
                _tagAddress = ((StringRuntimeBlockProperty) property).Value;
            }
            else if (ReferenceEquals(property.Descriptor, SymplTraceTagTriggerBlock.DiscovererProperty))
            {
                _discoverer = ((StringRuntimeBlockProperty) property).Value;
            }
            else if (ReferenceEquals(property.Descriptor, SymplTraceTagTriggerBlock.DiscoveryTimeoutProperty))
            {
                // Each cached setting is replaced as soon as its property changes, so a new tag
                // address applies from the next received message.
                _discoveryTimeout = ((Int64RuntimeBlockProperty) property).Value * 1000000;
            }
        }

        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            base.OnTimerElapsed(eventTimeInMicros);

            // With a 10 s timeout, the tag disappears on the first timer tick more than 10,000,000
            // µs after the latest matching detection.
            if (_isDiscovered && HighResolutionCounter.Microseconds - _lastDiscoveryTimestamp > _discoveryTimeout)
            {
                _isDiscovered = false;
                _portTagDisappeared.FireEvent();
            }
        }

        private void HandleSymplTraceInterfaceRepositoryTrackingTagDetectionTransmitted(object sender, ValueEventArgs<JObject> e)
        {
            // Any exception, whether from reading the JSON or from casting the sender to
            // ISymplTraceController, is caught, and that message produces no event.
            try
            {
                // A missing "type" key yields null, so the message is ignored.
                var type = e.Value["type"]?.Value<string>();

                if (type == "BLE")
                {
                    var address = e.Value["address"]?.Value<string>();

                    if (address == _tagAddress)
                    {
                        var controller = (ISymplTraceController) sender;

                        // When a discoverer is set, only detections from a controller whose name
                        // plus its identifier in parentheses matches are accepted. For example, a
                        // device "Hall" with identifier "A1" must match "Hall (A1)".
                        if (!String.IsNullOrEmpty(_discoverer) && _discoverer != controller.Device.Name + " (" + controller.LiveInterface.GetIdentifierString() + ")")
                            return;
                        
                        // Every accepted detection moves the timestamp forward. TagAppeared fires
                        // only when the tag was not already considered present.
                        _lastDiscoveryTimestamp = HighResolutionCounter.Microseconds;

                        if (!_isDiscovered)
                        {
                            _isDiscovered = true;
                            _portTagAppeared.FireEvent();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
