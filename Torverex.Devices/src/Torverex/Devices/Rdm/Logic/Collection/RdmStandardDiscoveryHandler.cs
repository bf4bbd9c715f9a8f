/*
 * Processes RDM responses received on one port, updates the RDM run-time model and schedules
 * follow-up requests. HandleReceivedPacket dispatches each response by type to a handler and,
 * except for ACK_OVERFLOW, sets the event DoDiscovery waits on, so a discovery cycle ends once a
 * response is handled or a timeout passes. Status messages are gathered per responder, missing
 * descriptions of their IDs are requested one by one, and the messages reach the model once none
 * is missing. Model events, subscribed in the constructor and detached in Dispose, turn outside
 * attribute changes into commands and cancel polls of removed elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Logic.Packets;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Serialization;
using Torverex.Devices.Rdm.Serialization.ByteArrayReader;
using Torverex.Devices.Rdm.Structs;
using log4net;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Rdm.Logic.Collection
{
    /// <summary>
    /// Processes the RDM responses received on a port, keeps the RDM model up to date
    /// and schedules the follow-up requests.
    /// </summary>
    internal sealed partial class RdmStandardDiscoveryHandler : RdmDiscoveryHandler
    {
        /// <summary>
        /// Cancellation token passed to the wait in DoDiscovery; cancelling it ends a waiting
        /// discovery cycle with an OperationCanceledException.
        /// </summary>
        private readonly CancellationToken _token;
        /// <summary>
        /// Scheduler that every follow-up command built here is handed to; cancelled polls are
        /// removed from it as well.
        /// </summary>
        private readonly RdmScheduler _rdmScheduler;
        /// <summary>
        /// Scheduled poll commands per responder, read and removed by CancelScheduledPolls under a
        /// lock on this dictionary; each entry's list is what gets cancelled on the scheduler.
        /// </summary>
        private readonly Dictionary<RdmIdentifier, List<ScheduledRdmParameterCommand>> _scheduledPolls = new Dictionary<RdmIdentifier, List<ScheduledRdmParameterCommand>>();

        /// <summary>
        /// Status message IDs whose description is still to be fetched; rebuilt on every status
        /// messages ACK, and its first entry is both the ID requested next and the ID a received
        /// description is stored under.
        /// </summary>
        private readonly HashSet<RdmStatusMessageId> _statusIdsDescriptionPoll = new HashSet<RdmStatusMessageId>();

        /// <summary>
        /// A collection of currently pending status messages, kept apart per responder.
        /// </summary>
        private readonly Dictionary<RdmUniqueId, List<RdmStatusMessage>> _statusMessagesPoll = new Dictionary<RdmUniqueId, List<RdmStatusMessage>>();
        /// <summary>
        /// Set by the first Dispose call so later calls return without detaching the model events
        /// again.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Signalled when a response has been handled; DoDiscovery resets it and waits on it, and
        /// ResetPendingResponse clears it again.
        /// </summary>
        private readonly ManualResetEventSlim _intermediateRdmResponseReady;
        /// <summary>
        /// Built over the run-time model; RdmDeviceDiscovered subscriptions are passed straight
        /// through to it.
        /// </summary>
        private readonly RdmDiscoverHandlerPriorityChangeAggregator _rdmDiscoverHandlerPriorityChangeAggregator;

        public RdmStandardDiscoveryHandler(RdmScheduler rdmScheduler, RdmPortDevice portDevice, CancellationToken token) : base(portDevice)
        {
            _rdmScheduler = rdmScheduler;
            _token = token;
            _rdmDiscoverHandlerPriorityChangeAggregator = new RdmDiscoverHandlerPriorityChangeAggregator(RdmModelManager.RunTimeModel);
            // Each of these three subscriptions is undone in Dispose, which has to be called to
            // stop the model from calling into this handler.
            RdmModelManager.RunTimeModel.RdmAttributeChanged += RunTimeModel_RdmAttributeChanged;
            RdmModelManager.RunTimeModel.TopologyElementChanged += RunTimeModel_RdmTopologyElementAdded;
            RdmModelManager.RunTimeModel.PriorityChanged += RunTimeModel_PriorityChanged;
            _intermediateRdmResponseReady = new ManualResetEventSlim(false);
        }

        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            _rdmDiscoverHandlerPriorityChangeAggregator.Dispose();
            RdmModelManager.RunTimeModel.RdmAttributeChanged -= RunTimeModel_RdmAttributeChanged;
            RdmModelManager.RunTimeModel.TopologyElementChanged -= RunTimeModel_RdmTopologyElementAdded;
            RdmModelManager.RunTimeModel.PriorityChanged -= RunTimeModel_PriorityChanged;
        }

        /// <summary>
        /// Subscriptions are stored on the aggregator's event, not on this class, so raising the
        /// event is left to the aggregator.
        /// </summary>
        public event EventHandler<RdmIdentifier> RdmDeviceDiscovered
        {
            add => _rdmDiscoverHandlerPriorityChangeAggregator.RdmDeviceDiscovered += value;
            remove => _rdmDiscoverHandlerPriorityChangeAggregator.RdmDeviceDiscovered -= value;
        }

        /// <summary>
        /// Clears the pending status messages and waits for an intermediate RDM response.
        /// </summary>
        public override void DoDiscovery()
        {
            // Status messages gathered in the last cycle are dropped, so each cycle collects its
            // own for every responder.
            _statusMessagesPoll.Clear();
            _intermediateRdmResponseReady.Reset();

            // Waits up to 2500 ms when the scheduler uses a pipeline and 10 ms otherwise; the wait
            // ends early once HandleReceivedPacket or the overflow handler sets the event, and a
            // cancelled token ends it with an OperationCanceledException.
            _intermediateRdmResponseReady.Wait(_rdmScheduler.IsUsingPipeline() ? 2500 : 10, _token);
        }

        /// <summary>
        /// Resets the wait for a pending RDM response.
        /// </summary>
        public override void ResetPendingResponse()
        {
            _intermediateRdmResponseReady.Reset();
        }

        public override void HandleReceivedPacket(RdmTransmitItem scheduledItem, DmxPacket packet)
        {
            if (packet != null)
            {
                // Stays true for every response except ACK_OVERFLOW, so the event below is also
                // set for packets of another kind and for unknown response types.
                var handled = true;
                switch (packet.ResponseKind)
                {
                    case ERdmResponseKind.RdmResponse:
                    {
                        // The cast relies on packets of kind RdmResponse carrying an RdmPacketBase
                        // as their message struct.
                        var rdm = (RdmPacketBase) packet.MessageStruct;
                        switch ((ERdmResponseType) rdm.ResponseType)
                        {
                            case ERdmResponseType.Ack:
                                HandleAckResponse(packet, rdm, scheduledItem);
                                break;

                            case ERdmResponseType.AckOverflow:
                                HandleAckOverflowResponse(packet, rdm, scheduledItem);
                                // An overflow response sets the event itself only for the
                                // supported parameters list or an unknown parameter; for the other
                                // parameters the follow-up request it sends keeps DoDiscovery
                                // waiting.
                                handled = false;
                                break;

                            case ERdmResponseType.NackReason:
                                HandleNackResponse(packet, rdm, scheduledItem);
                                break;

                            case ERdmResponseType.AckTimer:
                                HandleAckTimerResponse(packet, rdm, scheduledItem);
                                break;

                            default:
                                LoggerRdm.Error("(NackIntermediate / ERdmCommandClass) RDM Packet has an invalid command class?");
                                break;
                        }

                        break;
                    }
                }

                if (handled)
                {
                    _intermediateRdmResponseReady.Set();
                }
            }
        }

        /// <summary>
        /// Schedules a single request for the parameter described by the given poll request.
        /// </summary>
        /// <param name="request">The poll request.</param>
        internal void SchedulePoll(RdmPollRequest request)
        {
            // Requests whose model element doesn't map to a fixture identifier are dropped without
            // any command.
            RdmIdentifier? identifier = request.RdmModelElementId.ToFixtureIdentifier();
            if (!identifier.HasValue)
            {
                return;
            }

            ScheduledRdmParameterCommand command = null;
            RdmParameterId parameterId = request.RdmParameterId;
            switch (parameterId)
            {
                case RdmParameterId.QueuedMesssage:
                    command = new QueuedMessageCommand(identifier.Value, PortDevice, RdmStatusMessageType.Advisory, 0);
                    break;

                case RdmParameterId.SensorValue:
                    // Only an RdmSensorPollRequest carries a sensor index; any other request for
                    // sensor values leaves command null.
                    var sensorRequest = request as RdmSensorPollRequest;
                    if (sensorRequest != null)
                    {
                        command = new SensorValueCommand(identifier.Value, PortDevice, sensorRequest.SensorIndex);
                    }
                    break;

                case RdmParameterId.StatusMessages:
                    command = new StatusMessagesCommand(identifier.Value, PortDevice, RdmStatusMessageType.Advisory);
                    break;

                // Every other parameter is polled with a plain GET for that parameter.
                default:
                    command = new ParameterGetCommand(identifier.Value, PortDevice, request.RdmParameterId);
                    break;
            }

            // Commands are scheduled once at InstantOnce priority, and only when IsValid accepts
            // them.
            if (ScheduledRdmCommand.IsValid(command, null))
            {
                _rdmScheduler.ScheduleRdmCommand(command, RdmSchedulerPriority.InstantOnce);
            }
        }

        /// <summary>
        /// Cancels the scheduled polls of the given responder and, for a root device, of its sub devices.
        /// </summary>
        /// <param name="identifier">The responder identifier.</param>
        internal void CancelScheduledPolls(RdmIdentifier identifier)
        {
            // The lock on the dictionary is re-entered by the recursive calls below on the same
            // thread, which C# locks allow, so a root device and its sub devices are cancelled in
            // one locked pass.
            lock (_scheduledPolls)
            {
                List<ScheduledRdmParameterCommand> lstUnitCmds;
                // A responder with no entry returns at once, even when it is a root device, so its
                // sub devices' polls are left as they are.
                if (!_scheduledPolls.TryGetValue(identifier, out lstUnitCmds))
                {
                    return;
                }

                // For a root device, each child in the model topology that maps to a fixture
                // identifier has its own polls cancelled first.
                if (identifier.IsRootDevice)
                {
                    RdmTopologyElement element = RdmModelManager.RunTimeModel.GetTopologyElement(RdmModelExtensions.GetModelElementId(identifier, PortDevice));
                    if (element != null)
                    {
                        foreach (RdmModelElementId childId in element.ReadOnlyChildrenCollection.Keys)
                        {
                            RdmIdentifier? childIdentifier = childId.ToFixtureIdentifier();
                            if (childIdentifier.HasValue)
                            {
                                CancelScheduledPolls(childIdentifier.Value);
                            }
                        }
                    }
                }

                // The entry is removed before its commands are cancelled on the scheduler, both
                // still inside the lock.
                _scheduledPolls.Remove(identifier);
                _rdmScheduler.CancelScheduledItems(lstUnitCmds);
            }
        }

        /// <summary>
        /// Builds the poll commands, with their priorities, for the supported parameters and sensors of a device.
        /// </summary>
        /// <param name="rcfElement">The topology element of the device.</param>
        /// <param name="portDevice">The port device.</param>
        /// <returns>The commands and their scheduler priorities.</returns>
        private static ICollection<Tuple<ScheduledRdmCommand, RdmSchedulerPriority>> CreatePollCommands(RdmTopologyElement rcfElement, RdmPortDevice portDevice)
        {
            var commands = new List<Tuple<ScheduledRdmCommand, RdmSchedulerPriority>>();
            // A null element or one that isn't a device yields an empty list, not null.
            if (rcfElement == null || !rcfElement.RdmModelElementId.IsDevice())
            {
                return commands;
            }

            List<RdmParameterId> supportedParameters = RdmModelHelper.GetSupportedParameterList(rcfElement, true, false);
            RdmIdentifier? identifier = rcfElement.RdmModelElementId.ToFixtureIdentifier();
            if (!identifier.HasValue)
            {
                return commands;
            }

            foreach (RdmParameterId parameterId in supportedParameters)
            {
                // The well-known definition, when found, supplies a default priority converted to
                // a scheduler priority.
                RdmWellKnownParameterDefinition definition = rcfElement.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(parameterId);
                RdmSchedulerPriority? priority = null;
                if (definition != null)
                {
                    priority = RdmPriorityConverter.ToSchedulerPriority(definition.DefaultSchedulerPriority);
                }

                // Queued messages and status messages get dedicated commands of advisory type,
                // using only the default priority; without one they add nothing.
                if (parameterId == RdmParameterId.QueuedMesssage)
                {
                    if (priority.HasValue)
                    {
                        commands.Add(new Tuple<ScheduledRdmCommand, RdmSchedulerPriority>(new QueuedMessageCommand(identifier.Value, portDevice, RdmStatusMessageType.Advisory, 0), priority.Value));
                    }
                    continue;
                }

                if (parameterId == RdmParameterId.StatusMessages)
                {
                    if (priority.HasValue)
                    {
                        commands.Add(new Tuple<ScheduledRdmCommand, RdmSchedulerPriority>(new StatusMessagesCommand(identifier.Value, portDevice, RdmStatusMessageType.Advisory), priority.Value));
                    }
                    continue;
                }

                // Every other parameter needs its own element in the topology element, whose
                // priority replaces the default; with no element, or a priority that converts to
                // null, the parameter adds no command.
                string pid = RdmStaticDefs.GetIdentifierByPid(parameterId);
                RdmElement element = rcfElement.GetElement(pid);
                if (element != null)
                {
                    priority = RdmPriorityConverter.ToSchedulerPriority(RdmPriorityConverter.GetPriority(element));
                    if (priority.HasValue)
                    {
                        commands.Add(new Tuple<ScheduledRdmCommand, RdmSchedulerPriority>(new ParameterGetCommand(identifier.Value, portDevice, parameterId), priority.Value));
                    }
                }
            }

            // Each sensor definition element adds a sensor value poll when it has an integer
            // SensorNumber attribute and a priority that converts to a scheduler priority.
            foreach (RdmElement sensorElement in rcfElement.GetElementsByPrefix("SensorDefinition"))
            {
                var sensorIndex = sensorElement.GetAttribute("SensorNumber") as RdmIntegerAttribute;
                RdmSchedulerPriority? sensorPriority = RdmPriorityConverter.ToSchedulerPriority(sensorElement.Priority);
                if (sensorPriority.HasValue && sensorIndex != null)
                {
                    commands.Add(new Tuple<ScheduledRdmCommand, RdmSchedulerPriority>(new SensorValueCommand(identifier.Value, portDevice, sensorIndex.Value), sensorPriority.Value));
                }
            }

            return commands;
        }

        #region Responses

        /// <summary>
        /// Handles an ACK_TIMER response by polling the queued messages once the announced delay has passed.
        /// </summary>
        /// <param name="sourceResponse">The source response.</param>
        /// <param name="header">The header.</param>
        /// <param name="originator">The originator.</param>
        private void HandleAckTimerResponse(DmxPacket sourceResponse, RdmPacketBase header, RdmTransmitItem originator)
        {
            // Only a two-byte payload is used; any other length schedules nothing.
            if (sourceResponse.PayloadLength == 2)
            {
                int delay = BitUtils.GetUInt16FromBytes(sourceResponse.PayloadBytes, 0);
                // The 16-bit value read from the payload is multiplied by 100 before being passed
                // as the queued message command's delay; a payload value of 25 gives 2500.
                delay *= 100;
                // The queued message poll is built for the source UID with a null sub device and
                // scheduled once at InstantOnce priority.
                _rdmScheduler.ScheduleRdmCommand(new QueuedMessageCommand(header.SourceUid.ToFixtureIdentifier((ushort?) null), PortDevice, RdmStatusMessageType.Advisory, delay), RdmSchedulerPriority.InstantOnce);
            }
        }

        /// <summary>
        /// Handles a NACK response and logs the reason.
        /// </summary>
        /// <param name="sourceResponse">The source response.</param>
        /// <param name="header">The header.</param>
        /// <param name="originator">The originator.</param>
        private void HandleNackResponse(DmxPacket sourceResponse, RdmPacketBase header, RdmTransmitItem originator)
        {
            ILog logger = Logger;
            RdmModelElementId responder = RdmModelExtensions.ToModelElementId(header, PortDevice);
            RdmNackReason? nackReason = null;
            // A NACK reason is decoded only from a two-byte payload; otherwise the reason stays
            // null and the text below stays "Other error".
            if (sourceResponse.PayloadLength == 2)
            {
                // The two payload bytes are swapped into a new array before being read as a 16-bit
                // value and cast to a NACK reason.
                nackReason = (RdmNackReason) BitUtils.GetUInt16FromBytes(new[] { sourceResponse.PayloadBytes[1], sourceResponse.PayloadBytes[0] }, 0);
            }

            bool isSetResponse = header.CommandClass == ERdmCommandClass.SetCommandResponse;
            // For a refused SET the attribute change is reverted in the run-time model, so it no
            // longer shows the value that was sent.
            if (isSetResponse)
            {
                RdmModelHelper.RevertAttributeChange(responder, header.ParameterId, RdmModelManager.RunTimeModel);
            }

            string nackReasonText = "Other error";
            if (nackReason.HasValue)
            {
                // Enum.GetName yields the member's name, or null for a value with no matching
                // member.
                nackReasonText = System.Enum.GetName(typeof(RdmNackReason), nackReason.Value);
                if (isSetResponse)
                {
                    // These two SET cases get a readable reason and are logged through the common
                    // RDM logger instead of the handler's own.
                    if (nackReason.Value == RdmNackReason.DataOutOfRange && header.ParameterId == RdmParameterId.LockState)
                    {
                        nackReasonText = "pincode is incorrect";
                        logger = LoggerRdm;
                    }
                    else if (nackReason.Value == RdmNackReason.WriteProtect)
                    {
                        nackReasonText = "parameter is write protected";
                        logger = LoggerRdm;
                    }
                    else if (nackReason.Value == RdmNackReason.SubDeviceOutOfRange && RdmModelManager.RunTimeModel.GetTopologyElement(responder) != null)
                    {
                        // A SubDeviceOutOfRange NACK for an element still in the model raises
                        // RdmDeviceLost for it; the reason text stays the enum name and the
                        // handler logger is kept.
                        RdmIdentifier? id = responder.ToFixtureIdentifier();

                        if (id.HasValue)
                        {
                            OnRdmDeviceLost(new RdmDeviceLostEventArgs(id.Value, PortDevice));
                        }
                    }
                }
            }

            // A responder with no sub device index is logged as sub device 0.
            int subDevice = responder.SubDeviceIndex.GetValueOrDefault();
            // The two format strings order their arguments differently, yet both print the reason
            // before the PID.
            logger.Error(isSetResponse
                ? string.Format("RDM Set command failed for responder Manufacturer = {0}, Device = {1} (SubDevice = {2})." + Environment.NewLine + "Reason = {4}, PID = {3}.", responder.ManufacturerId, responder.DeviceId, subDevice, header.ParameterId.ToFriendlyString(), nackReasonText)
                : string.Format("RDM command failed for responder Manufacturer = {0}, Device = {1} (SubDevice = {2})." + Environment.NewLine + "Reason = {3}, PID = {4}.", responder.ManufacturerId, responder.DeviceId, subDevice, nackReasonText, header.ParameterId.ToFriendlyString()));
        }

        /// <summary>
        /// Handles an ACK_OVERFLOW response by requesting the rest of the data.
        /// </summary>
        /// <param name="sourceResponse">The source response.</param>
        /// <param name="header">The header.</param>
        /// <param name="originator">The originator.</param>
        private void HandleAckOverflowResponse(DmxPacket sourceResponse, RdmPacketBase header, RdmTransmitItem originator)
        {
            RdmModelElementId responder = RdmModelExtensions.ToModelElementId(header, PortDevice);
            // The responder's UID is used both as the key for collected status messages and as the
            // target of the follow-up request.
            var devCntrlUid = new RdmUniqueId(header.SourceUid);
            switch (header.ParameterId)
            {
                case RdmParameterId.SupportedParameters:
                    // The supported parameters overflow is not stored here; setting the event lets
                    // the waiting discovery cycle continue.
                    _intermediateRdmResponseReady.Set();
                    break;
                case RdmParameterId.ProxiedDevices:
                case RdmParameterId.SlotInfo:
                case RdmParameterId.DefaultSlotValue:
                case RdmParameterId.ProductDetailIdList:
                case RdmParameterId.LanguageCapabilities:
                    // For these list-valued parameters the received part is merged into the model,
                    // then the same parameter is requested again for the same sub device to fetch
                    // the next part.
                    RdmModelHelper.PerformModelUpdateFromBody(responder, sourceResponse, RdmModelManager);
                    RdmRequestHelper.RequestParameter(devCntrlUid, PortDevice, (ushort) header.ParameterId, header.SubDevice);
                    break;
                case RdmParameterId.StatusMessages:

                    // Each overflow part of the status messages is appended to the responder's
                    // list, so the final ACK part sees all messages of the cycle.
                    var valuesToReplace = StatusMessageDataFormat.DeserializeFrom(sourceResponse);
                    if (valuesToReplace != null)
                    {
                        if (!_statusMessagesPoll.ContainsKey(devCntrlUid))
                        {
                            _statusMessagesPoll[devCntrlUid] = new List<RdmStatusMessage>();
                        }
                        _statusMessagesPoll[devCntrlUid].AddRange(valuesToReplace);
                    }

                    // The follow-up request repeats the payload of the original request, so this
                    // path needs the transmit item that produced the response.
                    RdmRequestHelper.RequestParameterWithPayload(devCntrlUid, PortDevice, (ushort) header.ParameterId, originator.Payload, 0);
                    break;
                default:
                    Logger.Error(string.Format("Invalid pid for (ScheduledRdmCommand), manufacturer {0:x4} with device id {1:x8} does not conform to our understanding of a known pid for this device. Please make sure csharp rdmmodel is up to date.", responder.ManufacturerId, responder.DeviceId, responder.SubDeviceIndex.GetValueOrDefault(), header.ParameterId.ToFriendlyString()));
                    // The error is logged and the event set so the discovery cycle is not kept
                    // waiting on a parameter this handler can't continue.
                    _intermediateRdmResponseReady.Set();
                    break;
            }
        }

        /// <summary>
        /// Handles an ACK response and updates the model with its data.
        /// </summary>
        /// <param name="sourceResponse">The source response.</param>
        /// <param name="header">The header.</param>
        /// <param name="originator">The originator.</param>
        private void HandleAckResponse(DmxPacket sourceResponse, RdmPacketBase header, RdmTransmitItem originator)
        {
            RdmModelElementId responder = RdmModelExtensions.ToModelElementId(header, PortDevice);
            RdmUniqueId source = header.SourceUid.ToUniqueId();
            RdmIdentifier? identifier = responder.ToFixtureIdentifier();

            switch (header.ParameterId)
            {
                case RdmParameterId.StatusMessages:
                    RdmStatusMessage[] result = StatusMessageDataFormat.DeserializeFrom(sourceResponse);
                    // The set of IDs lacking descriptions is rebuilt from scratch out of every
                    // message collected for this responder, including those from earlier overflow
                    // parts.
                    _statusIdsDescriptionPoll.Clear();
                    if (result != null)
                    {
                        if (!_statusMessagesPoll.ContainsKey(source))
                        {
                            _statusMessagesPoll[source] = new List<RdmStatusMessage>();
                        }
                        _statusMessagesPoll[source].AddRange(StatusMessageDataFormat.DeserializeFrom(sourceResponse));
                        foreach (RdmStatusMessage rdmStatusMessage in _statusMessagesPoll[source])
                        {
                            // An ID is queued for a description when it has no predefined
                            // description or the model has none stored for this responder; only
                            // IDs with both are skipped.
                            if (RdmStatusMessageIdDescription.FindPredefinedStatusId(rdmStatusMessage.StatusMessageId) == null || RdmModelHelper.GetRdmStatusIdDescription(RdmModelExtensions.ToModelElementId(source, PortDevice), rdmStatusMessage.StatusMessageId, RdmModelManager.RunTimeModel) == null)
                            {
                                _statusIdsDescriptionPoll.Add(rdmStatusMessage.StatusMessageId);
                            }
                        }
                    }

                    // Either requests the next missing description or, once none is missing,
                    // pushes the collected messages to the model.
                    RepollForStatusMessagesAsNeeded(source);
                    break;

                case RdmParameterId.StatusIdDescription:
                    if (_statusIdsDescriptionPoll.Count > 0)
                    {
                        // The first pending ID is the one RepollForStatusMessagesAsNeeded
                        // requested, so the description is stored under it and the ID removed;
                        // with IDs A and B pending, one response stores A and requests B, the next
                        // stores B and then pushes the messages.
                        RdmStatusMessageId statusSensorIdToStore = _statusIdsDescriptionPoll.First();
                        RdmModelHelper.PerformModelUpdateProcessForStatusIdDescription(responder, sourceResponse, statusSensorIdToStore, RdmModelManager);
                        _statusIdsDescriptionPoll.Remove(statusSensorIdToStore);
                    }

                    RepollForStatusMessagesAsNeeded(source);
                    break;

                default:
                    switch (header.CommandClass)
                    {
                        case ERdmCommandClass.GetCommandResponse:
                            RdmModelHelper.PerformModelUpdateFromBody(responder, sourceResponse, RdmModelManager);
                            // A proxied device count reply of exactly three bytes whose list
                            // changed flag is set triggers a request for the raw parameter number
                            // shown, for sub device 0.
                            if (header.ParameterId == RdmParameterId.ProxiedDeviceCount && sourceResponse.PayloadLength == 3 && BitUtils.ToStruct<ProxiedDeviceCountData>(sourceResponse.PayloadBytes).ListChanged)
                            {
                                RdmRequestHelper.RequestParameter(source, PortDevice, (ushort) 0x1000, 0);
                            }
                            break;

                        case ERdmCommandClass.SetCommandResponse:
                            // After a SET is acknowledged the model is updated from the response,
                            // and a parameter that is not write-only is read back with a GET
                            // scheduled at InstantOnce priority.
                            RdmModelHelper.PerformModelUpdateFromSetResponse(responder, sourceResponse, header, RdmModelManager);
                            RdmAccessibilityClass? accessibility = RdmModelHelper.GetAccessibilityClass(header.ParameterId, responder, RdmModelManager);
                            if (accessibility.HasValue && !accessibility.Value.IsWriteOnly() && identifier.HasValue)
                            {
                                _rdmScheduler.ScheduleRdmCommand(new ParameterGetCommand(identifier.Value, PortDevice, header.ParameterId), RdmSchedulerPriority.InstantOnce);
                            }
                            break;
                    }
                    break;
            }

            // A non-zero message count in any ACK header means queued messages are waiting on the
            // responder, so they are polled once more.
            if (header.MessageCount > 0 && identifier.HasValue)
            {
                _rdmScheduler.ScheduleRdmCommand(new QueuedMessageCommand(identifier.Value, PortDevice, RdmStatusMessageType.Advisory, 0), RdmSchedulerPriority.InstantOnce);
            }
        }

        private static int GetStatusIdInteger(string data)
        {
            var needle = ' ';

            if (!String.IsNullOrEmpty(data))
            {
                var value = 0;
                var needleIndex = string.Empty;
                for (var i = data.Length - 1; i >= 0; i--)
                {
                    if (data[i] == needle)
                    {
                        break;
                    }

                    needleIndex = data[i] + needleIndex;
                }

                if (int.TryParse(needleIndex, out value))
                {
                    return value;
                }

            }

            return -1;
        }

        #endregion Responses

        #region RDM Model Event Handlers

        /// <summary>
        /// Called when the RDM topology is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void RunTimeModel_RdmTopologyElementAdded(object sender, RdmModelTopologyElementChangedEventArgs args)
        {
            // Only removals are acted on; additions and other changes are ignored.
            if (args.EventType == RdmModelEventType.Removed)
            {
                RdmIdentifier? identifier = args.ModelElementId.ToFixtureIdentifier();

                if (identifier.HasValue)
                {
                    CancelScheduledPolls(identifier.Value);
                }
            }
        }

        /// <summary>
        /// Called when attribute changes are detected in the RDM model.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="RdmModelAttributeChangedEventArgs"/> instance containing the event data.</param>
        private void RunTimeModel_RdmAttributeChanged(object sender, RdmModelAttributeChangedEventArgs args)
        {
            if (args.EventType == RdmModelEventType.Changed)
            {
                var element = args.ModelElement;
                if (element != null)
                {
                    // Changes flagged FromInternal are ignored, so only changes made from outside
                    // lead to a command.
                    if (!args.FromInternal)
                    {
                        // Only elements beneath this handler's port device are handled.
                        if (args.IsChildOf(RdmModelExtensions.ToModelElementId(PortDevice)))
                        {
                            // if attribute was progamatically changed AND it was the descendent of our element
                            var scheduledItem = ScheduledItemFactory.Create(element, PortDevice);
                            // The factory builds a command for the changed element; it is
                            // scheduled once, and only when IsValid accepts it.
                            if (ScheduledRdmCommand.IsValid(scheduledItem, null))
                            {
                                try
                                {
                                    _rdmScheduler.ScheduleRdmCommand(scheduledItem, RdmSchedulerPriority.InstantOnce);
                                }
                                catch (Exception ex)
                                {
                                    // When scheduling throws, the identity for the log text is
                                    // taken from the element two parent levels above the changed
                                    // one, and the exception is logged, not rethrown.
                                    var cu = element.Parent.Parent.RdmModelElementId;
                                    Logger.Error($"Cannot resend request to rdm set change on (Manufacturer: {cu.ManufacturerId} Device Id: {cu.DeviceId}, SubDevice id: {cu.SubDeviceIndex.GetValueOrDefault()}) - Reason: {ex.Message}", ex);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion RDM Model Event Handlers

        #region RDM Response Process Helpers

        /// <summary>
        /// Repolls for status messages as needed.
        /// </summary>
        /// <param name="source">The source.</param>
        private void RepollForStatusMessagesAsNeeded(RdmUniqueId source)
        {
            // While any description is missing, only the first pending ID is requested, by the raw
            // parameter number shown with that ID as data, and the messages are not pushed yet.
            if (_statusIdsDescriptionPoll.Count > 0)
            {
                RdmStatusMessageId statusIdToPoll = _statusIdsDescriptionPoll.First();
                RdmRequestHelper.RequestParameter(source, PortDevice, (ushort) 0x3100, (ushort) statusIdToPoll, 0);
                return;
            }

            List<RdmStatusMessage> sourceStatusMessages;
            // A responder without collected messages has nothing to push.
            if (!_statusMessagesPoll.TryGetValue(source, out sourceStatusMessages))
            {
                return;
            }
            // Each message is paired with its description from the run-time model, which may be
            // missing, and written to the model's status sensor values.
            foreach (RdmStatusMessage statusMessage in sourceStatusMessages)
            {
                // Send the statuses to the model
                RdmStatusMessageIdDescription statusIdDescription = RdmModelHelper.GetRdmStatusIdDescription(RdmModelExtensions.ToModelElementId(source, PortDevice), statusMessage.StatusMessageId, RdmModelManager.RunTimeModel);
                RdmModelHelper.PerformModelUpdateForStatusSensorValues(source, PortDevice, new RdmStatusMessageWrapper(statusMessage, statusIdDescription), RdmModelManager);
            }
        }

        #endregion RDM Response Process Helpers

    }
}
