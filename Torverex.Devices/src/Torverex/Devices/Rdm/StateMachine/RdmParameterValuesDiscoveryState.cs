/*
 * Keeps one port's RDM devices polled and answers their responses. ScheduleRdmDevice builds read
 * tasks for a root device and its children, records them per identifier, and hands them to the
 * port's scheduler engine. RemoveRdmDevice takes those tasks off again. HandleRdmResponse routes
 * each reply by response type: it saves or confirms attribute values, re-requests overflowed
 * lists, logs NACKs and reports lost devices. Runtime-model events subscribed in the constructor
 * drive the rest: outside attribute changes become one-off write tasks, priority changes move or
 * drop tasks, and removed topology elements lose their tasks. Status messages are buffered per
 * device and saved only after their unknown status ids have been described one request at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Write;
using Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Read;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Logic.Scheduler.Tasks;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;

namespace Torverex.Devices.Rdm.StateMachine
{
    /// <summary>
    /// Works on the single port device given at construction, and every task goes through
    /// PortDevice.Engine. It has no work loop of its own, so all activity starts from a response, a
    /// model event or a call to ScheduleRdmDevice or RemoveRdmDevice.
    /// </summary>
    internal sealed class RdmParameterValuesDiscoveryState : RdmDiscoveryStateBase
    {
        #region Private members

        /// <summary>
        /// Built over the runtime model in the constructor and disposed in Dispose. Its
        /// DiscoveryNeeded event is exposed here as FullDeviceDiscoveryNeeded.
        /// </summary>
        private readonly FullDiscoveryTriggerManager _triggerDiscoveryManager;

        /// <summary>
        /// Set on the first Dispose so that a second call neither disposes the trigger manager
        /// again nor unsubscribes the handlers twice.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Maps a fixture identifier (root or sub-device) to the device tasks scheduled for it, so
        /// they can be removed or re-prioritised later. Every read and write of it is made under
        /// lock on the dictionary itself.
        /// </summary>
        private readonly Dictionary<RdmIdentifier, List<RdmDeviceSchedulerTaskBase>> _taskDictionary =
            new Dictionary<RdmIdentifier, List<RdmDeviceSchedulerTaskBase>>();

        /// <summary>
        /// One set serves the whole port. The buffer keeps each device's messages apart, so they
        /// are saved only under the device that sent them.
        /// </summary>
        private readonly HashSet<RdmStatusMessageId> _unknownStatusMessageIds = new HashSet<RdmStatusMessageId>();
        /// <summary>
        /// Status messages gathered per device, across overflow chunks and the final Acknowledge. A
        /// device's entry lives until RequestStatusIdDescriptions finds no unknown ids left, saves
        /// its messages and removes it.
        /// </summary>
        private readonly Dictionary<RdmUniqueId, List<RdmStatusMessage>> _pendingStatusMessages = new Dictionary<RdmUniqueId, List<RdmStatusMessage>>(); 

        #endregion

        #region Public methods

        /// <summary>
        /// The three handlers attached here stay on the runtime model until Dispose detaches them.
        /// </summary>
        public RdmParameterValuesDiscoveryState(RdmPortDevice portDevice)
            : base(portDevice)
        {
            _triggerDiscoveryManager = new FullDiscoveryTriggerManager(RdmModelManager.RunTimeModel);
            RdmModelManager.RunTimeModel.RdmAttributeChanged += OnRdmAttributeChanged;
            RdmModelManager.RunTimeModel.TopologyElementChanged += OnRdmTopologyElementChanged;
            RdmModelManager.RunTimeModel.PriorityChanged += OnPriorityChanged;
        }

        /// <summary>
        /// Idempotent: only the first call does any work.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            _triggerDiscoveryManager.Dispose();

            RdmModelManager.RunTimeModel.RdmAttributeChanged -= OnRdmAttributeChanged;
            RdmModelManager.RunTimeModel.TopologyElementChanged -= OnRdmTopologyElementChanged;
            RdmModelManager.RunTimeModel.PriorityChanged -= OnPriorityChanged;
        }

        /// <summary>
        /// No delegate is stored here; subscribers are passed straight to the trigger manager, so
        /// they stop receiving once it is disposed.
        /// </summary>
        public event EventHandler<RdmIdentifier> FullDeviceDiscoveryNeeded
        {
            add { _triggerDiscoveryManager.DiscoveryNeeded += value; }
            remove { _triggerDiscoveryManager.DiscoveryNeeded -= value; }
        }

        /// <summary>
        /// Raised after every Normal response, whatever its response type, and even after an
        /// undefined type has been reported. It is not raised for null, timeout or collision
        /// responses.
        /// </summary>
        public event EventHandler ResponseReceived; 

        #endregion

        #region RdmDiscoveryStateBase members

        /// <summary>
        /// Intentionally empty: this state does no polling of its own.
        /// </summary>
        public override void ProcessState()
        {
        }

        public override void HandleRdmResponse(RdmRequest request, RdmResponse response)
        {
            // A null response is ignored, so no event is raised for it.
            if (response == null)
            {
                return;
            }

            switch (response.ResponseKind)
            {
                // A device-lost event is raised only for a directed request, and never for
                // DiscoveryUniqueBranch or DiscoveryUnmute, because a silent discovery request
                // does not mean a known device has gone.
                case RdmResponseKind.Timeout:
                    //
                    // A broadcast request was sent and no responses received.
                    //

                    //
                    // Retrieve the unique id to determine if request was broadcast or directed.
                    //
                    var deviceId = new RdmUniqueId(request.RequestStruct.Destination);

                    //
                    // If the unique id is not broadcast then a device has been lost.
                    //
                    if (!deviceId.IsBroadcast() &&
                        request.RequestStruct.ParameterId != RdmParameterId.DiscoveryUniqueBranch &&
                        request.RequestStruct.ParameterId != RdmParameterId.DiscoveryUnmute)
                    {
                        // The request holds the sub-device index in wire order.
                        ushort subDeviceIndex = Logic.RdmEndian.IsLittleEndian ? Logic.RdmEndian.SwapUInt16(request.RequestStruct.SubDeviceIndex) : request.RequestStruct.SubDeviceIndex;
                        // The byte swap turns the stored wire value into a host number. For
                        // example, a stored 0x0100 becomes sub-device 1 on a little-endian host.
                        RaiseRdmDeviceLost(new RdmDeviceLostEventArgs(deviceId.ToFixtureIdentifier(subDeviceIndex), PortDevice));
                    }
            
                    break;

                // Broken (collided) responses are dropped, and ResponseReceived is not raised for them.
                case RdmResponseKind.Collision:
                    break;

                case RdmResponseKind.Normal:

                    // In an RDM response the byte that carries the port id in a request carries
                    // the response type, hence the cast of PortId below.
                    var rdmMessage = (RdmMessage)response.MessageStruct;
                    switch ((RdmResponseType)rdmMessage.PortId)
                    {
                        case RdmResponseType.Acknowledge:
                            HandleAckResponse(response, rdmMessage, request);
                            break;

                        case RdmResponseType.AcknowledgeOverflow:
                            HandleAckOverflowResponse(response, rdmMessage, request);
                            break;

                        case RdmResponseType.NoAcknowledge:
                            HandleNoAcknowledgeResponse(response, rdmMessage, request);
                            break;

                        case RdmResponseType.AcknowledgeTimer:
                            HandleAckTimerResponse(response, rdmMessage, request);
                            break;

                        default:
                            // Reported through Notify, but the response still counts as received
                            // and the event below fires.
                            Notify.Error("A response with undefined response type has been received.");
                            break;
                    }
                    //
                    // Broadcast event
                    //
                    ResponseReceived?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Rebuilds the whole task set for a device: earlier tasks are dropped first, so calling
        /// this twice for the same device never leaves duplicate tasks in the engine.
        /// </summary>
        internal void ScheduleRdmDevice(RdmUniqueId deviceId)
        {
            // Removing the root identifier also removes the tasks tracked for its sub-devices,
            // through the recursion in RemoveRdmDevice.
            RemoveRdmDevice(deviceId.ToFixtureIdentifier());

            var tasks = new List<Tuple<RdmSchedulerTaskBase, RdmSchedulerPriority>>();
            var rootDevice = RdmModelManager.RunTimeModel.GetTopologyElement(deviceId.ToRootDeviceModelElementId(PortDevice));

            // The root's own tasks come first, then one batch per child element.
            tasks.AddRange(CreateSchedulerTasksForTopologyElement(rootDevice, PortDevice));

            foreach (var child in rootDevice.ReadOnlyChildrenCollection.Values)
            {
                tasks.AddRange(CreateSchedulerTasksForTopologyElement(child, PortDevice));
            }

            foreach (var task in tasks)
            {
                lock (_taskDictionary)
                {
                    // Only tasks of type RdmDeviceSchedulerTaskBase are recorded. Any other task
                    // would still be scheduled, but RemoveRdmDevice and OnPriorityChanged could
                    // not find it.
                    var deviceTask = task.Item1 as RdmDeviceSchedulerTaskBase;
                    if (deviceTask != null)
                    {
                        if (!_taskDictionary.ContainsKey(deviceTask.Identifier))
                        {
                            _taskDictionary[deviceTask.Identifier] = new List<RdmDeviceSchedulerTaskBase>();
                        }
                        _taskDictionary[deviceTask.Identifier].Add(deviceTask);
                    }
                }
                // Scheduling happens after the lock is released, one task at a time with the
                // priority paired to it.
                PortDevice.Engine.ScheduleTask(task.Item1, task.Item2);
            }
        }

        /// <summary>
        /// Does nothing when the identifier has no recorded tasks. For a root device it first
        /// clears each child that has tasks, then its own entry.
        /// </summary>
        internal void RemoveRdmDevice(RdmIdentifier identifier)
        {
            lock (_taskDictionary)
            {
               List<RdmDeviceSchedulerTaskBase> deviceTasks;
               if (!_taskDictionary.TryGetValue(identifier, out deviceTasks))
                {
                    return;
                }

                // Child identifiers are derived from the model's children, not from the
                // dictionary, so the root element must still be in the topology for its children
                // to be cleared here.
                if (identifier.IsRootDevice)
                {
                    var rootDevice = RdmModelManager.RunTimeModel.GetTopologyElement(identifier.ToRootDeviceModelElementId(PortDevice));
                    if (rootDevice != null)
                    {
                        foreach (var child in rootDevice.ReadOnlyChildrenCollection.Keys)
                        {
                            var childIdentifier = ((Model.RunTimeModel.RdmModelElementId)child).ToFixtureIdentifier();
                            if (childIdentifier != null)
                            {
                                // The recursive call takes the same lock again. C# locks are
                                // re-entrant on one thread, so this does not block.
                                RemoveRdmDevice(childIdentifier.Value);
                            }
                        }
                    }
                }

                // The entry is dropped before the engine call, and both steps happen while the
                // lock is held.
                _taskDictionary.Remove(identifier);

                PortDevice.Engine.RemoveTasks(deviceTasks);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns an empty list for a null element, an element that is not a device, or one
        /// without a fixture identifier. Otherwise it makes one read task per supported parameter
        /// that has a priority, plus one per sensor value element.
        /// </summary>
        private static ICollection<Tuple<RdmSchedulerTaskBase, RdmSchedulerPriority>>
            CreateSchedulerTasksForTopologyElement(RdmTopologyElement topologyElement, RdmPortDevice portDevice)
        {
            var tasks = new List<Tuple<RdmSchedulerTaskBase, RdmSchedulerPriority>>();
            if (topologyElement != null && topologyElement.Id.IsDevice())
            {
                // The two flags are passed through unchanged to the helper.
                var supportedParameters = RdmModelHelper.GetSupportedParameterList(topologyElement, true, false);

                var deviceId = topologyElement.Id.ToFixtureIdentifier();
                if (deviceId != null)
                {
                    foreach (RdmParameterId parameterId in supportedParameters)
                    {
                        var definition =
                            topologyElement.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(parameterId);

                        // Null when the design-time lookup has no entry or the default priority
                        // does not map to a scheduler priority. In either case no queued or status
                        // message task is made.
                        var priority = definition?.DefaultSchedulerPriority.ToSchedulerPriority();
                        switch (parameterId)
                        {
                            case RdmParameterId.QueuedMesssage:
                                
                                if (priority != null)
                                {
                                    // The last argument is 0 here. HandleAckTimerResponse puts the
                                    // device's requested wait in the same place.
                                    tasks.Add(new Tuple<RdmSchedulerTaskBase, RdmSchedulerPriority>(
                                        new RdmDeviceReadQueuedMessageTask(deviceId.Value, portDevice,
                                            RdmStatusMessageType.Advisory, 0), priority.Value));
                                }
                                break;
                            case RdmParameterId.StatusMessages:
                                if (priority != null)
                                {
                                    tasks.Add(new Tuple<RdmSchedulerTaskBase, RdmSchedulerPriority>(
                                        new RdmDeviceReadStatusMessageTask(deviceId.Value, portDevice,
                                            RdmStatusMessageType.Advisory), priority.Value));
                                }
                                break;
                            default:
                                // For ordinary parameters the design-time default computed above
                                // is replaced by the model element's current priority. A parameter
                                // whose element is missing, or whose priority maps to null, gets
                                // no task.
                                var moduleIdentifier = RdmStaticDefs.GetIdentifierByPid(parameterId);
                                var element = topologyElement.GetElement(moduleIdentifier);

                                if (element != null)
                                {
                                    priority = RdmParameterPriorityMapper.GetCurrentPriority(element).ToSchedulerPriority();

                                    if (priority != null)
                                    {
                                        tasks.Add(new Tuple<RdmSchedulerTaskBase, RdmSchedulerPriority>(
                                            new RdmDeviceReadParameterValueTask(deviceId.Value, portDevice, parameterId),
                                            priority.Value));
                                    }
                                }
                                break;
                        }
                    }

                    // Sensor elements are found by the SensorValue name as a prefix. Each one
                    // needs a byte SensorId attribute and a mappable priority, and its SensorId
                    // becomes the task's sensor index, which OnPriorityChanged later matches
                    // against.
                    foreach (var sensorElement in topologyElement.GetElementsByPrefix(RdmParameterId.SensorValue.ToString()))
                    {
                        var sensorIdAttribute = sensorElement.GetAttribute("SensorId") as RdmByteAttribute;
                        var priority = sensorElement.Priority.ToSchedulerPriority();

                        if (priority != null && sensorIdAttribute != null)
                        {
                            tasks.Add(new Tuple<RdmSchedulerTaskBase, RdmSchedulerPriority>(
                                new RdmDeviceReadSensorValueTask(deviceId.Value, portDevice, sensorIdAttribute.Value),
                                priority.Value));
                        }
                    }
                }
            }
            return tasks;
        }

        private void HandleAckTimerResponse(RdmResponse response, RdmMessage rdmMessage, RdmRequest request)
        {
            // Only a payload of exactly two bytes is used; any other length schedules nothing.
            if (response.PayloadLength == 2)
            {
                int responseTimeMs = ByteConversion.ToUInt16(response.PayloadBytes, 0);
                // The device reports its wait in units of 100 ms, so a value of 5 becomes 500 ms
                // before the queued message read is tried.
                responseTimeMs *= 100;

                // The delayed queued message read is addressed to the responding device and runs
                // once.
                PortDevice.Engine.ScheduleTask(
                        new RdmDeviceReadQueuedMessageTask(rdmMessage.Source.ToFixtureIdentifier(), PortDevice,
                            RdmStatusMessageType.Advisory, responseTimeMs),
                        RdmSchedulerPriority.InstantOnce);
            }
        }

        private void HandleNoAcknowledgeResponse(RdmResponse response, RdmMessage rdmMessage, RdmRequest request)
        {
            // Errors go to Log by default. Only the lock-PIN and write-protect cases below switch
            // to Notify.
            ILog notify = Log;
            Model.RunTimeModel.RdmModelElementId elementId = rdmMessage.GetModelIdFromMessage(PortDevice);

            RdmNackReason? reason = null;
            if (response.PayloadLength == 2)
            {
                // The two payload bytes are passed to ToUInt16 in reversed order, unlike the timer
                // value read in HandleAckTimerResponse.
                reason = (RdmNackReason)ByteConversion.ToUInt16(new[] {response.PayloadBytes[1], response.PayloadBytes[0]}, 0);
            }
            
            // After a failed set, the attribute is reset in the runtime model whatever the reason,
            // so the value that was rejected does not remain.
            if (rdmMessage.CommandClass == RdmCommandClass.SetResponse)
            {
                elementId.ResetAttribute(rdmMessage.ParameterId, RdmModelManager.RunTimeModel);
            }

            string strReason = "Unknown Reason";
            if (reason != null)
            {
                // Enum.GetName returns null for a value outside RdmNackReason. The log text then
                // shows an empty reason instead of the default.
                strReason = System.Enum.GetName(typeof (RdmNackReason), reason.Value);
                if (rdmMessage.CommandClass == RdmCommandClass.SetResponse)
                {
                    if (reason == RdmNackReason.DataOutOfRange &&
                        rdmMessage.ParameterId == RdmParameterId.LockState)
                    {
                        strReason = "Failed to switch the lock state. Incorrect PIN code was entered";
                        notify = Notify;
                    }
                    else if (reason == RdmNackReason.WriteProtect)
                    {
                        strReason = "The parameter is write protected";
                        notify = Notify;
                    }
                    else if (reason == RdmNackReason.SubDeviceOutOfRange &&
                             RdmModelManager.RunTimeModel.GetTopologyElement(elementId) != null)
                    {
                        var lostDeviceId = elementId.ToFixtureIdentifier();
                        if (lostDeviceId != null)
                        {
                            RaiseRdmDeviceLost(new RdmDeviceLostEventArgs(lostDeviceId.Value, PortDevice));
                        }
                    }
                }
            }

            // A message without a sub-device index is logged as sub-device 0. Manufacturer and
            // device ids are printed as 4 and 8 hex digits.
            int subDevice = elementId.SubDeviceIndex ?? 0;
            notify.Error((rdmMessage.CommandClass == RdmCommandClass.SetResponse ? string.Format("{0:X4}:{1:X8}:{2} " + "Failed to set the value for parameter \"{3}\". Reason: {4}",
                    elementId.ManufacturerId, elementId.DeviceId, subDevice, rdmMessage.ParameterId.ToFriendlyString(), strReason)
                :
                    string.Format("{0:X4}:{1:X8}:{2} " + "An NoAcknowledge response occurred. Reason: {3}, Parameter: {4}",
                    elementId.ManufacturerId, elementId.DeviceId, subDevice, strReason, rdmMessage.ParameterId.ToFriendlyString())));
        }

        /// <summary>
        /// Handles parts of a reply too large for one response. The received part is kept and the
        /// same request is sent again for the next part. Parameters not listed here are logged and
        /// not re-requested.
        /// </summary>
        private void HandleAckOverflowResponse(RdmResponse response, RdmMessage rdmMessage, RdmRequest request)
        {
            Model.RunTimeModel.RdmModelElementId elementId = rdmMessage.GetModelIdFromMessage(PortDevice);
            RdmUniqueId uniqueId = new RdmUniqueId(rdmMessage.Source);
            switch (rdmMessage.ParameterId)
            {
                case RdmParameterId.SupportedParameters:
                    //
                    // Save the data first.
                    //
                    RdmModelHelper.CheckRdmResponse(elementId, response, RdmModelManager);

                    //
                    // Then send a new request with the command increased.
                    //
                    RdmRequestHelper.SendGetSupportedParameters(uniqueId, PortDevice, rdmMessage.SubDeviceIndex);
                    break;

                case RdmParameterId.ProxiedDevices:
                case RdmParameterId.SlotInfo:
                case RdmParameterId.DefaultSlotValue:
                case RdmParameterId.ProductDetailIdList:
                case RdmParameterId.LanguageCapabilities:
                    //
                    // Save the data first.
                    //
                    RdmModelHelper.CheckRdmResponse(elementId, response, RdmModelManager);

                    //
                    // Then send a new get request with the command increased
                    //
                    RdmRequestHelper.SendDefaultGetParameterRequest(uniqueId, PortDevice, (ushort)rdmMessage.ParameterId,
                                                          rdmMessage.SubDeviceIndex);
                    break;

                case RdmParameterId.StatusMessages:
                    // A null result buffers nothing, but the follow-up request is still sent.
                    var messages = RdmResponseHelper.GetStatusMessages(response);
                    if (messages != null)
                    {
                        // Chunks add to the same per-device buffer that the final Acknowledge in
                        // HandleAckResponse extends and then processes.
                        if (!_pendingStatusMessages.ContainsKey(uniqueId))
                        {
                            _pendingStatusMessages[uniqueId] = new List<RdmStatusMessage>();
                        }
                        _pendingStatusMessages[uniqueId].AddRange(messages);
                    }
                    // The original request payload is sent again, so the follow-up asks for the
                    // same status type as the first request.
                    RdmRequestHelper.SendBytePayloadGetParameterRequest(uniqueId, PortDevice, (ushort)rdmMessage.ParameterId,
                        request.Payload, 0);
                    break;

                default:
                    Log.Error(string.Format("{0:X4}:{1:X8}:{2} " + "Acknowledge overflow response is not supported for parameter {3}",
                        elementId.ManufacturerId, elementId.DeviceId, elementId.SubDeviceIndex.GetValueOrDefault(), rdmMessage.ParameterId.ToFriendlyString()));
                    break;
            }
        }

        private void HandleAckResponse(RdmResponse response, RdmMessage rdmMessage, RdmRequest request)
        {
            // The element id, the source's unique id and the fixture identifier all come from the
            // message. The fixture identifier may be null, which turns off the read-back and
            // queued-message scheduling below.
            Model.RunTimeModel.RdmModelElementId elementId = rdmMessage.GetModelIdFromMessage(PortDevice);
            RdmUniqueId deviceId = rdmMessage.Source.ToUniqueId();
            RdmIdentifier? messageReceptorId = elementId.ToFixtureIdentifier();
            

            switch (rdmMessage.ParameterId)
            {
                case RdmParameterId.StatusMessages:
                    var statusMessages = RdmResponseHelper.GetStatusMessages(response);
                    // The unknown-id set serves the whole port and is emptied on every
                    // StatusMessages reply, so ids still pending from an earlier exchange are
                    // dropped.
                    _unknownStatusMessageIds.Clear();
                    if (statusMessages != null)
                    {
                        if (!_pendingStatusMessages.ContainsKey(deviceId))
                        {
                            _pendingStatusMessages[deviceId] = new List<RdmStatusMessage>();
                        }
                        _pendingStatusMessages[deviceId].AddRange(RdmResponseHelper.GetStatusMessages(response));
                        // The whole buffer is checked, including messages from earlier overflow
                        // chunks. An id counts as unknown when either lookup returns null, so even
                        // a predefined id with no description stored on the root device is
                        // requested. The set keeps each id only once.
                        foreach (var message in _pendingStatusMessages[deviceId])
                        {
                            if (RdmStatusMessageIdDescription.FindPredefinedStatusId(message.StatusMessageId) == null ||
                                deviceId.ToRootDeviceModelElementId(PortDevice).GetStatusMessageIdDescription(message.StatusMessageId, RdmModelManager.RunTimeModel) == null)
                            {
                                _unknownStatusMessageIds.Add(message.StatusMessageId);
                            }
                        }
                    }
                    // Called even when the reply held no messages. With no unknown ids it saves
                    // whatever is buffered for the device.
                    RequestStatusIdDescriptions(deviceId);
                    break;
                case RdmParameterId.StatusIdDescription:
                    if (_unknownStatusMessageIds.Count > 0)
                    {
                        // The reply is saved against whatever id First() returns now. That is the
                        // id that was requested only if the set has not changed since the request
                        // went out.
                        var statusMessageId = _unknownStatusMessageIds.First();
                        elementId.SaveStatusIdDescription(response, statusMessageId, RdmModelManager);
                        _unknownStatusMessageIds.Remove(statusMessageId);
                    }
                    // Continues the chain: either asks for the next unknown id or, once none
                    // remain, saves the buffered messages.
                    RequestStatusIdDescriptions(deviceId);
                    break;
                default:
                    //
                    // HandledScenarios:
                    //
                    // A parameter that's been requested using a get.
                    // A group parameter that's been set, i.e. master level.
                    //
                    switch (rdmMessage.CommandClass)
                    {
                        case RdmCommandClass.GetResponse:
                            // The value of every get reply is stored in the model before any
                            // follow-up request.
                            elementId.SaveAttribute(response, RdmModelManager);

                            if (rdmMessage.ParameterId == RdmParameterId.ProxiedDeviceCount)
                            {
                                // A three-byte ProxiedDeviceCount payload carries a list-change
                                // flag. When it is set, a fresh ProxiedDevices list is requested
                                // for the root device (sub-device 0).
                                if (response.PayloadLength == 3)
                                {
                                    var proxyDeviceCount =
                                        ByteConversion.ReadStructFromBytes<RdmRawProxiedDevices>(response.PayloadBytes);
                                    if (proxyDeviceCount.ListChanged)
                                    {
                                        RdmRequestHelper.SendDefaultGetParameterRequest(deviceId, PortDevice,
                                            (ushort)RdmParameterId.ProxiedDevices, 0);
                                    }
                                }
                            }

                            break;
                        case RdmCommandClass.SetResponse:
                            // The model marks the value as accepted by the device. The read-back
                            // below then picks up what the device actually holds.
                            elementId.ConfirmAttribute(response, rdmMessage, RdmModelManager);
                            RdmAccessibilityClass? acceptanceCriteria = RdmModelHelper.GetAccessibilityClass(rdmMessage.ParameterId, elementId, RdmModelManager);

                            //
                            // When an writeable attribute is set, the value of the attribute
                            // is read back right away.
                            //
                            if (acceptanceCriteria != null && !acceptanceCriteria.Value.IsWriteOnly() && messageReceptorId != null)
                            {
                                    PortDevice.Engine.ScheduleTask(new RdmDeviceReadParameterValueTask(messageReceptorId.Value, PortDevice,
                                    rdmMessage.ParameterId), RdmSchedulerPriority.InstantOnce);
                            }
                            break;
                    }
                    break;
            }

            //
            // Always check for queued message
            //
            if (rdmMessage.MessageCount > 0 && messageReceptorId != null)
            {
                PortDevice.Engine.ScheduleTask(
                    new RdmDeviceReadQueuedMessageTask(messageReceptorId.Value, PortDevice, RdmStatusMessageType.Advisory, 0), RdmSchedulerPriority.InstantOnce);
            }
        }

        /// <summary>
        /// The changed attribute's parent is taken as the device element. Only tasks recorded in
        /// _taskDictionary for a device on this port are affected. A null new priority removes the
        /// task from the engine but keeps it recorded, so a later non-null priority finds it and
        /// schedules it again.
        /// </summary>
        private void OnPriorityChanged(object sender, RdmSchedulerPriorityChangedEventArgs e)
        {
            var modelId = e.Element.Parent.Id;
            //
            // Only interested if the iterated device element is one of ours...
            //
            if (modelId.IsTreeElement(PortDevice.ToPortModelElementId()))
            {
                RdmIdentifier? identifier = modelId.ToFixtureIdentifier();
                if (identifier != null)
                {
                    lock (_taskDictionary)
                    {
                        //
                        // ... and that we have a task for it.
                        //
                        List<RdmDeviceSchedulerTaskBase> deviceTasks;
                        if (_taskDictionary.TryGetValue(identifier.Value, out deviceTasks))
                        {
                            RdmDeviceSchedulerTaskBase schedulerTask = null;

                            // Several sensor value tasks share one parameter id, so the sensor
                            // index parsed from the identifier's last word picks between them.
                            if (e.Element.Identifier.Contains(RdmParameterId.SensorValue.ToString()))
                            {
                                //
                                // Sensor values have multiple instances, hence select the task based on the index.
                                //
                                List<RdmDeviceReadSensorValueTask> sensorTasks =
                                    deviceTasks.FindAll(
                                        x => e.Element.Identifier.Contains(RdmStaticDefs.GetIdentifierByPid(x.ParameterId))).OfType
                                        <RdmDeviceReadSensorValueTask>().ToList();

                                //
                                // Locate the task from the last bit in the identity string.
                                //
                                int id = GetIdFromIdentifier(e.Element.Identifier);
                                // -1 means the identifier had no trailing number, so no sensor
                                // task is chosen and nothing changes.
                                if (id != -1)
                                {
                                    schedulerTask = sensorTasks.Find(x => x.SensorIndex == id);
                                }
                            }
                            else
                            {
                                // Other parameters are matched by an exact identifier match, so at
                                // most one task per parameter is expected.
                                schedulerTask = deviceTasks.Find(x => RdmStaticDefs.GetIdentifierByPid(x.ParameterId) == e.Element.Identifier);
                            }

                            if (schedulerTask != null)
                            {                                
                               RdmSchedulerPriority? schedulerPriority =
                                    e.NewValue.ToSchedulerPriority();

                                if (schedulerPriority != null)
                                {
                                      // A task already in the engine has its priority changed in
                                      // place. One removed earlier by a null priority is scheduled
                                      // anew.
                                      if (PortDevice.Engine.Contains(schedulerTask))
                                    {
                                        PortDevice.Engine.UpdatePriority(schedulerTask, schedulerPriority.Value);
                                    }
                                    else
                                    {
                                        PortDevice.Engine.ScheduleTask(schedulerTask, schedulerPriority.Value);
                                    }
                                }
                                else
                                {
                                    PortDevice.Engine.RemoveTask(schedulerTask);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the number after the last space of an attribute identifier to an index.
        /// </summary>
        private static int GetIdFromIdentifier(string identifier)
        {
            // Returns -1 for null or empty input, or when the text after the last space is not an
            // integer. For "X 12" the result is 12. An identifier with no space is parsed as a
            // whole, and one ending in a space yields an empty string and -1.
            const char delimiter = ' ';
            if (!string.IsNullOrEmpty(identifier))
            {
                int value;

                string numberString = string.Empty;
                // Walks backwards, putting each character in front of the ones collected so far,
                // until the first space from the end.
                for (int i = identifier.Length - 1; i >= 0; i--)
                {
                    if (identifier[i] == delimiter)
                    {
                        break;
                    }
                    numberString = identifier[i] + numberString;
                }

                if (int.TryParse(numberString, out value))
                {
                    return value;
                }
            }

            return -1;
        }

        private void OnRdmTopologyElementChanged(object sender, RdmModelTopologyElementChangedEventArgs e)
        {
            // Only removals are handled. Removing a root device also clears the tasks of its
            // sub-devices, if the root is still in the topology when this runs.
            if (e.EventType == RdmModelEventType.Removed)
            {
                var deviceIdentifier = e.ModelElementId.ToFixtureIdentifier();
                if (deviceIdentifier != null)
                {
                    RemoveRdmDevice(deviceIdentifier.Value);
                }
            }
        }

        private void OnRdmAttributeChanged(object sender, RdmModelAttributeChangedEventArgs e)
        {
            // Only Changed events for attributes under this port, and not flagged FromInternal,
            // are turned into write tasks. Other events are ignored.
            if (e.EventType == RdmModelEventType.Changed)
            {
                RdmAttributeBase modelElement = e.ModelElement;
                if (modelElement != null &&
                    !e.FromInternal &&
                    e.IsChildOf(PortDevice.ToPortModelElementId()))
                {
                    RdmDeviceSchedulerTaskBase task =
                        RdmWriteParameterTaskFactory.CreateTaskFromRdmAttribute(modelElement, PortDevice);
                    // The factory may return null, in which case nothing is written.
                    if (task != null)
                    {
                        try
                        {
                            PortDevice.Engine.ScheduleTask(task, RdmSchedulerPriority.InstantOnce);
                        }
                        catch (Exception scheduleException)
                        {
                            // A scheduling failure is logged and swallowed, so the model event
                            // that raised it is not interrupted. The attribute's grandparent
                            // supplies the device ids for the log prefix.
                            IRdmTopologyElementId identity = modelElement.Parent.Parent.Id;
                            Log.Error(string.Format("{0:X4}:{1:X8}:{2} " + "Failed to schedule RDM task. {3}",
                                                    identity.ManufacturerId, identity.DeviceId,
                                                    identity.SubDeviceIndex.GetValueOrDefault(), scheduleException.Message),
                                      scheduleException);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Drives a one-at-a-time chain: each StatusIdDescription reply removes one id and calls
        /// back here for the next. Only when the set is empty are the device's buffered messages
        /// saved with their descriptions and dropped from the buffer.
        /// </summary>
        private void RequestStatusIdDescriptions(RdmUniqueId deviceId)
        {
            //
            // Unknown status messages pending to request status id description.
            //
            if (_unknownStatusMessageIds.Count > 0)
            {
                // Only one description is asked for per call. The reply comes back through
                // HandleAckResponse, which removes that id and calls here again.
                var unknownMessageId = _unknownStatusMessageIds.First();
                // The status message id is sent as a ushort payload to the root device (sub-device
                // 0).
                RdmRequestHelper.SendUShortPayloadGetParameterRequest(deviceId, PortDevice, (ushort)RdmParameterId.StatusIdDescription,
                                                   (ushort)unknownMessageId, 0);
            }
            //
            // All unknown status messages handled.
            //
            else if (_pendingStatusMessages.TryGetValue(deviceId, out var pendingStatusMessages))
            {
                // Every pending message of this device is saved, with a description that may
                // still be null.
                foreach (var message in pendingStatusMessages)
                {
                    // The description is looked up again here, after the chain has stored any that
                    // were fetched.
                    var statusIdDescription =
                        deviceId.ToRootDeviceModelElementId(PortDevice)
                            .GetStatusMessageIdDescription(message.StatusMessageId, RdmModelManager.RunTimeModel);
                    deviceId.ToRootDeviceModelElementId(PortDevice)
                            .SaveStatusMessage(deviceId, PortDevice, new RdmStatusMessageWrapper(message, statusIdDescription), RdmModelManager);
                }
                // Clearing the device's buffer means a later StatusMessages reply starts with an
                // empty list for it.
                _pendingStatusMessages.Remove(deviceId);
            }
        } 
        #endregion
    }
}
