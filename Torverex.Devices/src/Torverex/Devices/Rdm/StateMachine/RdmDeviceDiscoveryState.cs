/*
 * Runs RDM discovery on one port. A binary search over the unique-ID range finds each responder
 * and mutes it. The found device then goes through a fixed chain of GET requests, and each reply
 * is stored in the run-time model. Every reply or timeout enters through HandleRdmResponse, which
 * either narrows the search or passes the reply to a handler for its response type; that handler
 * saves the data and sends the next request itself. The per-device chain is DEVICE_INFO,
 * SUPPORTED_PARAMETERS, descriptions of manufacturer-specific PIDs, a queue of simple GETs, a
 * queue of multi-part GETs, and then each sub-device in turn. ContinueDiscovery then resumes the
 * search in the range left in _bounds. Enumeration cursors live in fields, and ResetState returns
 * them all to their starting values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.StateMachine
{
    /// <summary>
    /// Uses PortDevice, RdmModelManager, Log and RaiseDiscoveryCompleted from
    /// RdmDiscoveryStateBase. Subclasses can hook the virtual handlers and the On… methods.
    /// </summary>
    internal class RdmDeviceDiscoveryState : RdmDiscoveryStateBase
    {
        #region Fields

        /// <summary>
        /// Depth-first search stack. Each time a range is split, the pair is pushed and the left
        /// half is searched first. The right half is searched only when the pair is popped, after a
        /// found device or after a discovery timeout.
        /// </summary>
        protected readonly Stack<RdmDiscoveryBoundPair> _stack = new Stack<RdmDiscoveryBoundPair>();

        /// <summary>
        /// UID of the responder being queried. Every GET in the parameter chain is addressed to
        /// this device until the search moves on.
        /// </summary>
        protected RdmUniqueId _currentDevice;
        /// <summary>
        /// Range covered by the next DISC_UNIQUE_BRANCH. After a device is found, it already holds
        /// the next range to search, so ContinueDiscovery can resume from it.
        /// </summary>
        protected RdmDiscoveryBounds _bounds;
        /// <summary>
        /// Counts non-null responses received before branching starts. It is compared with 2 in
        /// both HandleRdmResponse and StartDiscovery.
        /// </summary>
        private int _executionCounter = 0;

        private bool _discoveryStarted;
        /// <summary>
        /// Last self-test number requested. 0 means no enumeration is running, so the first request
        /// uses 1.
        /// </summary>
        private byte _currentSelfTestDescriptionNumber = 0;
        /// <summary>
        /// Last personality index requested. It runs from 1 up to _dmxPersonalityCount.
        /// </summary>
        private byte _currentDmxPersonalityDescriptionIndex = 0;

        /// <summary>
        /// Last lock-state description index requested. 0 means the next call starts a new
        /// enumeration and first stores the built-in "Unlocked" entry.
        /// </summary>
        private byte _currentLockStateDescriptionIndex = 0;

        /// <summary>
        /// Number of personalities taken from the last DEVICE_INFO reply. It is 0 when the reply
        /// could not be decoded.
        /// </summary>
        private byte _dmxPersonalityCount;
        /// <summary>
        /// Manufacturer-specific PIDs still waiting for a PARAMETER_DESCRIPTION request. The queue
        /// is filled from SUPPORTED_PARAMETERS and drained one PID per reply.
        /// </summary>
        private Queue<ushort> _manufacturerSpecificPids = new Queue<ushort>();
        /// <summary>
        /// Slot descriptions still to request. -1 means not yet loaded from the DMX512 footprint.
        /// </summary>
        private int _remainingSlotDesc = -1;
        /// <summary>
        /// Status message IDs with no predefined description. For each one, a STATUS_ID_DESCRIPTION
        /// is requested before the messages are saved.
        /// </summary>
        private readonly HashSet<RdmStatusMessageId> _unknownStatusMessageIds = new HashSet<RdmStatusMessageId>();
        /// <summary>
        /// PIDs requested with one plain GET each, or with a small enumeration. Rebuilt per device
        /// or sub-device in BeginRequestOfSimpleParameters.
        /// </summary>
        private Queue<RdmParameterId> _simpleGetParameterQueue = new Queue<RdmParameterId>();
        /// <summary>
        /// PIDs whose data comes in several requests (per sensor, per slot, or across
        /// ACK_OVERFLOW). This queue is worked after the simple queue is empty.
        /// </summary>
        private Queue<RdmParameterId> _multiGetParameterQueue = new Queue<RdmParameterId>();
        /// <summary>
        /// Model element that saved attributes go to. It is the root device, or the sub-device
        /// currently being queried.
        /// </summary>
        private RdmModelElementId _currentModelElementId;
        /// <summary>
        /// Sub-device index put in outgoing GETs. 0 addresses the root device.
        /// </summary>
        private ushort _currentSubDeviceIndex;

        //Members for sub device iteration
        private int _remainingSensors = -1;
        /// <summary>
        /// _remainingSensors uses -1 for "not loaded". _currentSensorIndex starts at -1, so the
        /// first increment requests sensor 0.
        /// </summary>
        private int _currentSensorIndex = -1;
        /// <summary>
        /// Sub-devices still expected. -1 means the count has not been read from DEVICE_INFO yet.
        /// While it is above 0, DEVICE_INFO replies are treated as sub-device replies.
        /// </summary>
        private int _remainingSubDevices = -1;
        /// <summary>
        /// First sub-device that answered DEVICE_INFO. Later sub-devices try to copy its
        /// supported-parameter list instead of requesting their own.
        /// </summary>
        private RdmModelElementId? _firstSubDeviceElementId;
        /// <summary>
        /// Status messages collected across ACK_OVERFLOW parts and the final ACK. They are saved
        /// together once all unknown IDs have descriptions.
        /// </summary>
        private readonly List<RdmStatusMessage> _pendingStatusMessages = new List<RdmStatusMessage>();

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with the whole search range already split once, so the first branch after the
        /// unmute phase covers _bounds and the split pair waits on the stack.
        /// </summary>
        public RdmDeviceDiscoveryState(RdmPortDevice portDevice) : base(portDevice)
        {
            _bounds = new RdmDiscoveryBounds(new RdmUniqueId(0x0100000000), new RdmUniqueId(0x7FFFFFFFFFFF));
            _stack.Push(_bounds.Divide());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Fixed to true, so a NACK on SELF_TEST_DESCRIPTION ends that enumeration instead of
        /// trying the next number.
        /// </summary>
        internal bool AbortSelfTestDescriptionEnumerationOnNoAcknowledge => true;

        /// <summary>
        /// True only while a known sub-device count still has devices left. It stays false while
        /// the count is -1 or has reached 0.
        /// </summary>
        private bool IsSubDeviceDetectionActive => _remainingSubDevices > 0;
        #endregion

        #region Events

        public event EventHandler<RdmDeviceDiscoveryEventArgs> RdmDeviceDiscoveryEvent;

        public event EventHandler<RdmRootDeviceRediscoveredEventArgs> RdmRootDeviceRediscovered;

        #endregion

        #region Methods

        public override void Dispose()
        {
            // Nothing to do here
        }

        /// <summary>
        /// Entry point for every reply or timeout. Discovery, collision and discovery-timeout
        /// results steer the binary search here. Normal replies go to HandleNormalRdmResponse.
        /// </summary>
        public override void HandleRdmResponse(RdmRequest request, RdmResponse response)
        {
            // A null response is dropped without sending anything, so the chain stalls until some
            // other call drives it.
            if (response == null)
                return;

            // Trace: ProcessState sends the first DISC_UN_MUTE with the counter at 0. The first
            // response raises it to 1 and a second unmute is sent. The second response raises it
            // to 2, and StartDiscovery now branches instead. Any non-null response counts,
            // including a timeout.
            if (_executionCounter < 2) //This _executionCounter must be increased because it is the only way to make sure that the devices are muted in RDM Devices
            {
                _executionCounter++;
                StartDiscovery();
                return;
            }

            switch (response.ResponseKind)
            {
                case RdmResponseKind.Discovery:
                    // A reply over a range wider than one UID is not decoded. The range is split
                    // again until a single UID remains, even if only one device answered.
                    if (!_bounds.AreBoundsEqual)
                    {
                        var boundPair = _bounds.Divide();

                        _stack.Push(boundPair);

                        _bounds = boundPair.Left;

                        RdmRequestHelper.SendDiscUniqueBranch(_bounds, PortDevice);
                        return;
                    }

                    // With the range down to one UID, the reply is decoded. A decodable UID means
                    // exactly one device answered there.
                    var guid = RdmResponseHelper.DecodeUid((RdmDiscoveryMessage)response.MessageStruct);
                    if (guid != null)
                    {
                        var newGuid = guid.Value;
                        if (_stack.Count > 0)
                        {
                            // The right half of the last split becomes the range that
                            // ContinueDiscovery searches once this device is done.
                            _bounds = _stack.Pop().Right;
                        }

                        _currentDevice = newGuid;
                        // The chain goes on in HandleAckResponse: the mute ACK leads to
                        // OnRootDeviceDiscovered and DEVICE_INFO.
                        RdmRequestHelper.SendDiscMute(newGuid, PortDevice);
                    }
                    else
                    {
                        // A reply that cannot be decoded is treated like a collision: split and
                        // search the left half.
                        var boundPair = _bounds.Divide();

                        _stack.Push(boundPair);

                        _bounds = boundPair.Left;

                        RdmRequestHelper.SendDiscUniqueBranch(_bounds, PortDevice);
                    }

                    return;
                case RdmResponseKind.Collision:
                    // Several devices answered in this range, so the left half is tried first and
                    // the right half waits on the stack.
                    var pair = _bounds.Divide();

                    _stack.Push(pair);

                    _bounds = pair.Left;

                    RdmRequestHelper.SendDiscUniqueBranch(_bounds, PortDevice);

                    return;
                case RdmResponseKind.Timeout:
                    // For discovery requests, a timeout means no device in _bounds, so the search
                    // backtracks. Any other timeout is a GET with no answer.
                    if (request.RequestStruct.CommandClass == RdmCommandClass.Discovery)
                    {
                        if (_stack.Count > 0)
                        {
                            // Subclass hook that sees the silent range before _bounds is replaced.
                            OnRdmDiscoveryRangeTimeout(_bounds);
                            _bounds = _stack.Pop().Right;
                            RdmRequestHelper.SendDiscUniqueBranch(_bounds, PortDevice);
                        }
                        else
                        {
                            // Nothing left to search: the whole UID range has been covered.
                            RaiseDiscoveryCompleted();
                        }
                    }
                    else
                    {
                        // The timed-out GET is skipped so the chain does not stall.
                        HandleRdmCommandTimeout(request);
                    }

                    return;
                case RdmResponseKind.Normal:
                    HandleNormalRdmResponse(request, response);
                    break;
            }
        }

        /// <summary>
        /// Moves each enumeration on past the missing answer. Sensor counters are decremented so a
        /// silent sensor still counts toward the total. Most other PIDs just continue with the
        /// simple queue.
        /// </summary>
        private void HandleRdmCommandTimeout(RdmRequest request)
        {
            switch (request.RequestStruct.ParameterId)
            {
                case RdmParameterId.SensorDefinition:
                    _remainingSensors--;
                    RequestSensorDefinition();
                    break;
                case RdmParameterId.SelfTestDescription:
                    RequestSelfTestDescription();
                    break;
                case RdmParameterId.DmxPersonalityDescription:
                    RequestDmxPersonalityDescription();
                    break;
                case RdmParameterId.LockStateDescription:
                    RequestLockStateDescription();
                    break;
                case RdmParameterId.SensorValue:
                    _remainingSensors--;
                    RequestSensorValue();
                    break;
                case RdmParameterId.FactoryDefaults:
                    // For FACTORY_DEFAULTS, a reply with a one-byte false payload is built with
                    // source and destination swapped. It is saved as if the device had sent it, so
                    // the model still gets the attribute.
                    var len = (byte)25; //standard response length e1.20
                    var rdmResponse = new RdmResponse(new RdmMessage
                    {
                        CommandClass = RdmCommandClass.GetResponse,
                        Destination = request.RequestStruct.Source,
                        Length = len,
                        MessageCount = 0x1,
                        ParameterId = RdmParameterId.FactoryDefaults,
                        PayloadLength = 1,
                        PortId = request.SourcePort,
                        SSC = 1,
                        Source = request.RequestStruct.Destination,
                        SubDeviceIndex = request.RequestStruct.SubDeviceIndex,
                        TransactionNumber = request.RequestStruct.TransactionNumber
                    }, BitConverter.GetBytes(false), request.DestinationPort, len + 2, RdmResponseKind.Normal, request.PacketId);
                    RdmModelHelper.SaveAttribute(_currentModelElementId, rdmResponse, RdmModelManager);

                    RequestNextSimpleSupportedGetParameter();
                    break;
                case RdmParameterId.ParameterDescription:
                    RequestNextParameterDescription();
                    break;
                default:
                    RequestNextSimpleSupportedGetParameter();
                    break;
            }
        }

        /// <summary>
        /// Sends the first unmute only once. Every later step is driven by responses through
        /// HandleRdmResponse.
        /// </summary>
        public override void ProcessState()
        {
            if (!_discoveryStarted)
            {
                StartDiscovery();
                _discoveryStarted = true;
            }
        }

        /// <summary>
        /// Returns every cursor, queue and counter to its starting value and restores the full
        /// search range. The stack gets a pair whose halves are both the full range, not a split
        /// pair as in the constructor.
        /// </summary>
        public override void ResetState()
        {
            _discoveryStarted = false;
            _currentDevice = RdmUniqueId.Empty;
            _executionCounter = 0;
            _dmxPersonalityCount = 0;
            _currentDmxPersonalityDescriptionIndex = 0;
            _currentSelfTestDescriptionNumber = 0;
            _currentLockStateDescriptionIndex = 0;
            _remainingSlotDesc = -1;
            _currentModelElementId = new RdmModelElementId();
            _remainingSensors = -1;
            _currentSensorIndex = -1;
            _remainingSubDevices = -1;
            _currentSubDeviceIndex = 0;
            _simpleGetParameterQueue.Clear();
            _multiGetParameterQueue.Clear();
            _manufacturerSpecificPids.Clear();
            _pendingStatusMessages.Clear();
            _unknownStatusMessageIds.Clear();
            _bounds = new RdmDiscoveryBounds(new RdmUniqueId(0x0100000000), new RdmUniqueId(0x7FFFFFFFFFFF));
            _stack.Clear();
            _stack.Push(new RdmDiscoveryBoundPair(_bounds, _bounds));
        }

        /// <summary>
        /// Sends the unmute broadcast while fewer than two responses have arrived. Otherwise it
        /// starts branching on _bounds.
        /// </summary>
        protected void StartDiscovery()
        {
            if (_executionCounter < 2)
            {
                RdmRequestHelper.SendDiscUnMute(PortDevice);
            }
            else
            {
                ContinueDiscovery();
            }
        }

        /// <summary>
        /// Resets sub-device state so the next device found starts with its count not loaded, then
        /// branches over the current _bounds.
        /// </summary>
        protected override void ContinueDiscovery()
        {
            _remainingSubDevices = -1;
            _currentSubDeviceIndex = 0;

            RdmRequestHelper.SendDiscUniqueBranch(_bounds, PortDevice);
        }

        protected virtual void OnRdmDiscoveryRangeTimeout(RdmDiscoveryBounds bounds)
        {
        }

        /// <summary>
        /// Handles NACKs by parameter. Enumerations move on or stop, unsupported PIDs are removed
        /// from the model, and most paths continue with the simple queue so one refusal does not
        /// stop the device.
        /// </summary>
        protected virtual void HandleNoAcknowledgeResponse(RdmResponse response, RdmMessage rdmMessage, RdmRequest request)
        {
            RdmNackReason? reason = null;
            // The reason code is used only when the payload is exactly two bytes, which are passed
            // in reversed order before conversion. Any other length leaves the reason null.
            if (response.PayloadLength == 2)
            {
                reason = (RdmNackReason)ByteConversion.ToUInt16(new byte[]
                {
                    response.PayloadBytes[1], response.PayloadBytes[0]
                }, 0);
            }

            switch (rdmMessage.ParameterId)
            {
                case RdmParameterId.SensorDefinition:
                    _remainingSensors--;
                    RequestSensorDefinition();
                    break;

                case RdmParameterId.SelfTestDescription:
                    if (AbortSelfTestDescriptionEnumerationOnNoAcknowledge)
                    {
                        _currentSelfTestDescriptionNumber = 0;
                        RequestNextSimpleSupportedGetParameter();
                        break;
                    }

                    RequestSelfTestDescription();
                    break;

                case RdmParameterId.DmxPersonalityDescription:
                    RequestDmxPersonalityDescription();
                    break;

                case RdmParameterId.LockStateDescription:
                    RequestLockStateDescription();
                    break;

                case RdmParameterId.DeviceInfo:
                    // Only SUB_DEVICE_OUT_OF_RANGE during sub-device detection moves on to the
                    // next index; this does not lower _remainingSubDevices, so gaps in the
                    // numbering are skipped. Any other DEVICE_INFO NACK sends nothing further.
                    if (IsSubDeviceDetectionActive && reason.HasValue && reason.Value == RdmNackReason.SubDeviceOutOfRange)
                    {
                        RequestNextSubDevice();
                    }
                    break;

                case RdmParameterId.ParameterDescription:
                    //In case of a NAK the PID is the first two bytes of the sent payload
                    var requestedPid = ByteConversion.ToUInt16(request.Payload, 0);
                    LogErrorAndRequestNextParameterDescription(requestedPid);
                    break;

                case RdmParameterId.SubDeviceStatusReportThreshold:
                    // Refused on the root device (sub-device 0) as out of range, the PID is
                    // dropped from the supported list so it is not treated as supported.
                    if (rdmMessage.SubDeviceIndex == 0 && reason.HasValue && reason.Value == RdmNackReason.SubDeviceOutOfRange)
                    {
                        Log.Error($"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex} SUB_DEVICE_STATUS_REPORT_THRESHOLD is not supported on root devices.");
                        RemoveAttributeFromSupportedParameters(rdmMessage.ParameterId);
                    }
                    RequestNextSimpleSupportedGetParameter();
                    break;

                case RdmParameterId.SupportedParameters:
                    // Without a supported-parameter list, the device goes straight to the simple
                    // and multi queues built from what the model already holds.
                    BeginRequestOfSimpleParameters();
                    break;

                default:
                    var reasonString = "Unknown Reason";
                    if (reason.HasValue)
                    {
                        reasonString = System.Enum.GetName(typeof(RdmNackReason), reason.Value);
                        // A device that calls the PID unknown has it removed from its supported
                        // parameters in the model.
                        if (reason == RdmNackReason.UnknownPid)
                        {
                            RemoveAttributeFromSupportedParameters(rdmMessage.ParameterId);
                        }
                    }

                    // These three PIDs are logged as warnings; every other unhandled NACK is
                    // logged as an error.
                    if (!(rdmMessage.ParameterId == RdmParameterId.SoftwareVersionLabel ||
                        rdmMessage.ParameterId == RdmParameterId.IdentifyDevice ||
                        rdmMessage.ParameterId == RdmParameterId.DmxStartAddress))
                    {
                        Log.Error($"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex}: An unhandled NoAcknowledge response occurred. Reason: {reasonString}, Parameter: {rdmMessage.ParameterId.ToFriendlyString()}");
                    }
                    else
                    {
                        Log.Warn($"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex}: Device does not respond to a required parameter. Parameter: {rdmMessage.ParameterId.ToFriendlyString()}");
                    }

                    RequestNextSimpleSupportedGetParameter();
                    break;
            }
        }

        /// <summary>
        /// ACK_OVERFLOW means more data follows. Each part is saved or collected, and the same GET
        /// is sent again to fetch the next part. The final plain ACK is handled in
        /// HandleAckResponse.
        /// </summary>
        protected virtual void HandleAckOverflowResponse(RdmResponse response, RdmMessage rdmMessage, RdmRequest request)
        {
            switch (rdmMessage.ParameterId)
            {
                case RdmParameterId.SupportedParameters:
                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    // SUPPORTED_PARAMETERS is re-requested for the same sub-device. The final ACK
                    // then fills the manufacturer-specific PID queue.
                    RdmRequestHelper.SendGetSupportedParameters(_currentDevice, PortDevice, _currentSubDeviceIndex);
                    break;
                case RdmParameterId.ProxiedDevices:
                case RdmParameterId.SlotInfo:
                case RdmParameterId.DefaultSlotValue:
                case RdmParameterId.ProductDetailIdList:
                case RdmParameterId.LanguageCapabilities:
                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice, (ushort)rdmMessage.ParameterId, _currentSubDeviceIndex);
                    break;
                case RdmParameterId.StatusMessages:
                    var newMessages = RdmResponseHelper.GetStatusMessages(response);
                    if (newMessages != null)
                    {
                        // Parts are gathered in _pendingStatusMessages so the final ACK can check
                        // all of them for unknown IDs.
                        _pendingStatusMessages.AddRange(newMessages);
                    }

                    // The repeat request reuses the original payload, so it asks for the same
                    // status type.
                    RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice, (ushort)rdmMessage.ParameterId, request.Payload);
                    break;
                default:
                    Log.Error($"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex} Acknowledge overflow response is not supported for parameter {rdmMessage.ParameterId.ToFriendlyString()}");
                    break;
            }
        }

        /// <summary>
        /// Main driver of the per-device chain. Each ACK saves its data in the model and picks the
        /// next request, so the order of the cases below is the order in which a device is queried.
        /// </summary>
        protected virtual void HandleAckResponse(RdmResponse response, RdmMessage rdmMessage, RdmRequest request)
        {
            switch (rdmMessage.ParameterId)
            {
                case RdmParameterId.DiscoveryMute:
                    // The mute ACK confirms the device found by the search. Its model element is
                    // created and its DEVICE_INFO for sub-device 0 is requested.
                    OnRootDeviceDiscovered(_currentDevice);
                    RdmRequestHelper.SendGetDeviceInfo(_currentDevice, PortDevice, 0);
                    break;
                case RdmParameterId.DeviceInfo:
                    var isRootDevice = true;
                    // During sub-device detection the reply belongs to the sub-device just
                    // requested. The first sub-device that answers is treated like the root and
                    // requests its own supported-parameter list.
                    if (IsSubDeviceDetectionActive)
                    {
                        OnSubDeviceDiscovered(_currentSubDeviceIndex);
                        isRootDevice = _currentModelElementId.Equals(_firstSubDeviceElementId);
                    }

                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    // The element is marked as not yet complete. RequestNextSubDevice sets it
                    // complete once all its parameters are done.
                    RdmModelHelper.SetDiscoveryCompletedState(_currentModelElementId, RdmModelManager.RunTimeModel, false);
                    // Personality count for the later DMX_PERSONALITY_DESCRIPTION enumeration. It
                    // becomes 0 when the reply cannot be decoded.
                    _dmxPersonalityCount = (byte)(RdmModelHelper.ExtractDeviceInfoFromRdmResponse(response)?.DMX512PersonalitiesCount ?? 0);

                    if (isRootDevice)
                    {
                        RdmRequestHelper.SendGetSupportedParameters(_currentDevice, PortDevice, _currentSubDeviceIndex);
                    }
                    else if (_firstSubDeviceElementId != null
                             && RdmModelHelper.CopySupportedParameters(_firstSubDeviceElementId.Value, _currentModelElementId, RdmModelManager.RunTimeModel))
                    {
                        BeginRequestOfSimpleParameters();
                    }
                    else
                    {
                        RdmRequestHelper.SendGetSupportedParameters(_currentDevice, PortDevice, _currentSubDeviceIndex);
                    }
                    break;
                case RdmParameterId.SupportedParameters:
                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    // Builds the queue of PIDs that need a PARAMETER_DESCRIPTION before the simple
                    // queue starts.
                    _manufacturerSpecificPids = new Queue<ushort>(RdmModelHelper.GetManufacturerSpecificPidList(_currentModelElementId, RdmModelManager.RunTimeModel));
                    RequestNextParameterDescription();
                    break;
                case RdmParameterId.ParameterDescription:
                    SaveAndRequestNextParameterDescription(response);
                    break;
                case RdmParameterId.SensorDefinition:
                    // _remainingSensors drops on every ACK, NACK or timeout, while
                    // _currentSensorIndex advances on every request.
                    _remainingSensors--;
                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    RequestSensorDefinition();
                    break;
                case RdmParameterId.SlotDescription:
                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    RequestSlotDescription();
                    break;
                case RdmParameterId.SensorValue:
                    _remainingSensors--;
                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    RequestSensorValue();
                    break;
                case RdmParameterId.SelfTestDescription:
                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    RequestSelfTestDescription();
                    break;
                case RdmParameterId.DmxPersonalityDescription:
                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    RequestDmxPersonalityDescription();
                    break;
                case RdmParameterId.LockState:
                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    // A LOCK_STATE reply starts the lock-state description enumeration instead of
                    // returning to the queue.
                    RequestLockStateDescription();
                    break;
                case RdmParameterId.LockStateDescription:
                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    RequestLockStateDescription();
                    break;
                case RdmParameterId.StatusMessages:
                    // The set is rebuilt from every collected message, including earlier overflow
                    // parts, so IDs already described by the standard are never requested.
                    _unknownStatusMessageIds.Clear();
                    var statusMessages = RdmResponseHelper.GetStatusMessages(response);

                    if (statusMessages != null)
                    {
                        _pendingStatusMessages.AddRange(statusMessages);

                        foreach (var statusMessage in _pendingStatusMessages)
                        {
                            var knownIdDescription = RdmStatusMessageIdDescription.FindPredefinedStatusId(statusMessage.StatusMessageId);
                            if (knownIdDescription == null)
                            {
                                _unknownStatusMessageIds.Add(statusMessage.StatusMessageId);
                            }
                        }
                    }

                    RequestStatusIdDescriptions();

                    break;
                case RdmParameterId.StatusIdDescription:
                    if (_unknownStatusMessageIds.Count > 0)
                    {
                        // The set is not changed between sending and receiving, so First() gives
                        // the same ID that RequestStatusIdDescriptions asked about.
                        var messageId = _unknownStatusMessageIds.First();
                        RdmModelHelper.SaveStatusIdDescription(_currentModelElementId, response, messageId, RdmModelManager);
                        _unknownStatusMessageIds.Remove(messageId);
                    }

                    RequestStatusIdDescriptions();
                    break;
                case RdmParameterId.ProxiedDevices:
                case RdmParameterId.SlotInfo:
                case RdmParameterId.DefaultSlotValue:
                case RdmParameterId.ProductDetailIdList:
                case RdmParameterId.LanguageCapabilities:
                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    // These replies complete a multi-queue entry; ACK_OVERFLOW parts were saved
                    // earlier in HandleAckOverflowResponse.
                    RequestNextMultiSupportedGetParameter();
                    break;
                case RdmParameterId.QueuedMesssage:
                    // QUEUED_MESSAGE replies send nothing further.
                    break;
                default:
                    RdmModelHelper.SaveAttribute(_currentModelElementId, response, RdmModelManager);
                    RequestNextSimpleSupportedGetParameter();
                    break;
            }
        }

        /// <summary>
        /// No retry after ACK_TIMER; the parameter is skipped and the simple queue continues.
        /// </summary>
        protected virtual void HandleAckTimerResponse(RdmResponse response, RdmMessage rdmMessage, RdmRequest request)
        {
            RequestNextSimpleSupportedGetParameter();
        }

        /// <summary>
        /// Points the chain at the root device's model element and resets sub-device state. The
        /// discovery-started event is raised only when the model has no element for this device
        /// yet.
        /// </summary>
        protected virtual void OnRootDeviceDiscovered(RdmUniqueId currentDevice)
        {
            _currentModelElementId = currentDevice.ToRootDeviceModelElementId(PortDevice);
            _remainingSubDevices = -1;
            _currentSubDeviceIndex = 0;

            if (RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId) == null)
            {
                var element = new RdmTopologyElement(_currentModelElementId, DateTime.Now, PortDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel);
                RaiseDeviceDiscoveryStarted(element, PortDevice, DiscoveryType.CompleteDiscovery, false);
            }
        }

        /// <summary>
        /// Each answering sub-device uses up one of the expected count and gets its own model
        /// element. Unlike the root path, the event is raised every time. The first one becomes the
        /// source of copied supported parameters.
        /// </summary>
        protected virtual void OnSubDeviceDiscovered(ushort detectedSubDeviceIndex)
        {
            _remainingSubDevices--;
            _currentSubDeviceIndex = detectedSubDeviceIndex;
            _currentModelElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid,
                                                                RdmModelElementTarget.SubDevice)
            {
                PortId = PortDevice.PortId,
                ManufacturerId = _currentDevice.ManufacturerId,
                DeviceId = _currentDevice.DeviceId,
                SubDeviceIndex = detectedSubDeviceIndex
            };

            var element = new RdmTopologyElement(_currentModelElementId, DateTime.Now, PortDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel);
            RaiseDeviceDiscoveryStarted(element, PortDevice, DiscoveryType.CompleteDiscovery, false);

            _firstSubDeviceElementId ??= _currentModelElementId;
        }

        /// <summary>
        /// Called when both queues are empty. It stores the write-only entries from the
        /// supported-parameter list and then moves on to sub-devices or to the next search step.
        /// </summary>
        protected virtual void OnParameterRequestFinished()
        {
            var supportedParameters = RdmModelHelper.GetSupportedParameterList(RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId), false, true);
            foreach (var parameter in supportedParameters)
            {
                RdmModelHelper.SaveWriteOnlyAttribute(_currentModelElementId, parameter, RdmModelManager);
            }
            RequestNextSubDevice();
        }

        protected virtual void RaiseRdmRootDeviceRediscovered(RdmRootDeviceRediscoveredEventArgs e)
        {
            RdmRootDeviceRediscovered?.Invoke(this, e);
        }

        protected void RaiseDeviceDiscoveryStarted(RdmTopologyElement element, RdmPortDevice port, DiscoveryType discoveryType, bool wasLost)
        {
            RdmDeviceDiscoveryEvent?.Invoke(this, new RdmDeviceDiscoveryEventArgs(element, port, discoveryType, RdmDeviceDiscoveryEventType.DiscoveryStarted, wasLost));
        }

        protected void RaiseDeviceDiscoveryCompleted(RdmTopologyElement element, RdmPortDevice port, DiscoveryType discoveryType, bool wasLost)
        {
            RdmDeviceDiscoveryEvent?.Invoke(this, new RdmDeviceDiscoveryEventArgs(element, port, discoveryType, RdmDeviceDiscoveryEventType.DiscoveryCompleted, wasLost));
        }

        /// <summary>
        /// The reply's PortId byte is read as the response type; in E1.20 responses that field
        /// carries the Response Type.
        /// </summary>
        private void HandleNormalRdmResponse(RdmRequest request, RdmResponse response)
        {
            var message = (RdmMessage)response.MessageStruct;
            switch ((RdmResponseType)message.PortId)
            {
                case RdmResponseType.NoAcknowledge:
                    HandleNoAcknowledgeResponse(response, message, request);
                    break;
                case RdmResponseType.Acknowledge:
                    HandleAckResponse(response, message, request);
                    break;
                case RdmResponseType.AcknowledgeOverflow:
                    HandleAckOverflowResponse(response, message, request);
                    break;
                case RdmResponseType.AcknowledgeTimer:
                    HandleAckTimerResponse(response, message, request);
                    break;
                default:
                    Notify.Error("A response with undefined response type has been received.");
                    break;
            }
        }

        /// <summary>
        /// Logs a refused PARAMETER_DESCRIPTION only when the PID is not a known enum value. It
        /// always goes on to the next queued PID.
        /// </summary>
        private void LogErrorAndRequestNextParameterDescription(ushort parameterId)
        {
            if (!System.Enum.IsDefined(typeof(RdmParameterId), parameterId))
            {
                // The PID was read from the request payload in wire order. On little-endian hosts
                // it is swapped before the range check and the log.
                if (RdmEndian.IsLittleEndian)
                {
                    parameterId = RdmEndian.SwapUInt16(parameterId);
                }

                string info;
                // PID ranges: up to 0x7FFF is the standard range, up to 0xFFDF
                // manufacturer-specific, and above that reserved.
                if (parameterId <= 0x7FFF)
                {
                    info = "(no E1.20)";
                }
                else if (parameterId <= 0xFFDF)
                {
                    info = "(manufacturer-specific)";
                }
                else
                {
                    info = "(ESTA reserved)";
                }

                Log.Warn($"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex} Unsupported parameter ID 0x{parameterId:X4} {info}");
            }

            RequestNextParameterDescription();
        }

        /// <summary>
        /// Ends the parameter-description phase and rebuilds both GET queues from the current
        /// element's supported parameters.
        /// </summary>
        private void BeginRequestOfSimpleParameters()
        {
            _manufacturerSpecificPids.Clear();
            _multiGetParameterQueue = new Queue<RdmParameterId>(RdmModelHelper.GetMultiGetParameterPids(_currentModelElementId, RdmModelManager));
            _simpleGetParameterQueue = new Queue<RdmParameterId>(RdmModelHelper.GetSimpleGetParameterPids(_currentModelElementId, RdmModelManager));
            RequestNextSimpleSupportedGetParameter();
        }

        #region RequestNextXers

        /// <summary>
        /// Works the multi queue one PID at a time. Each enumeration helper comes back here when it
        /// finishes, and an empty queue ends the device's parameter phase.
        /// </summary>
        private void RequestNextMultiSupportedGetParameter()
        {
            if (_multiGetParameterQueue.Any())
            {
                var pid = _multiGetParameterQueue.Dequeue();
                switch (pid)
                {
                    case RdmParameterId.SensorDefinition:
                        RequestSensorDefinition();
                        break;
                    case RdmParameterId.ProxiedDevices:
                        // PROXIED_DEVICES is sent without a sub-device index, unlike the other
                        // default requests here.
                        RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice, (ushort)pid);
                        break;
                    case RdmParameterId.QueuedMesssage:
                        RequestNextMultiSupportedGetParameter();
                        break;
                    case RdmParameterId.StatusMessages:
                        _pendingStatusMessages.Clear();
                        // Pending messages are cleared first, so overflow parts gathered for this
                        // request are not mixed with older ones.
                        RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice, (ushort)pid, new byte[] { 0x02 });
                        break;
                    case RdmParameterId.ProductDetailIdList:
                        RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice, (ushort)pid, _currentSubDeviceIndex);
                        break;
                    case RdmParameterId.LanguageCapabilities:
                        RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice, (ushort)pid, _currentSubDeviceIndex);
                        break;
                    case RdmParameterId.SlotInfo:
                        RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice, (ushort)pid, _currentSubDeviceIndex);
                        break;
                    case RdmParameterId.SlotDescription:
                        RequestSlotDescription();
                        break;
                    case RdmParameterId.DefaultSlotValue:
                        RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice, (ushort)pid, _currentSubDeviceIndex);
                        break;
                    case RdmParameterId.SensorValue:
                        RequestSensorValue();
                        break;
                }
            }
            else
            {
                OnParameterRequestFinished();
            }
        }

        /// <summary>
        /// Steps through sub-devices after the current element's parameters are done. Before each
        /// new DEVICE_INFO it marks the previous sub-device complete. When none remain, it
        /// completes the last sub-device and the root, then resumes the search.
        /// </summary>
        private void RequestNextSubDevice()
        {
            // The first call after a root device loads the expected count and starts numbering
            // from 0. If the attribute is missing the count stays -1, so the else branch runs and
            // no sub-device is queried.
            if (_remainingSubDevices == -1)
            {
                var deviceInfoElement = RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId)?.GetElement("DeviceInfo");
                if (deviceInfoElement != null)
                {
                    var subDeviceCountAttr = deviceInfoElement.GetAttribute("Sub-DeviceCount");
                    if (subDeviceCountAttr != null)
                    {
                        _remainingSubDevices = ((RdmUInt16Attribute)subDeviceCountAttr).Value;
                    }
                    else
                    {
                        Log.Error($"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8} The 'Sub-Device Count' does not exist in the 'Device Info'.");
                    }
                }

                _currentSubDeviceIndex = 0;
                _firstSubDeviceElementId = null;
            }

            // Example with a count of 2: index 1 is requested and its ACK lowers the count to 1.
            // After its parameters, sub-device 1 is completed and index 2 is requested. Its ACK
            // lowers the count to 0, so the next call takes the else branch.
            if (_remainingSubDevices > 0 && _currentSubDeviceIndex < 512) // 0x200
            {
                // Index 0 is the root, so nothing is completed on the first pass.
                if (_currentSubDeviceIndex > 0 && _currentSubDeviceIndex < 512) // 0x200
                {
                    var subDeviceElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.SubDevice)
                    {
                        ManufacturerId = _currentDevice.ManufacturerId,
                        DeviceId = _currentDevice.DeviceId,
                        PortId = PortDevice.PortId,
                        SubDeviceIndex = _currentSubDeviceIndex
                    };

                    var element = RdmModelManager.RunTimeModel.GetTopologyElement(subDeviceElementId);

                    if (element != null)
                    {
                        RdmModelHelper.SetDiscoveryCompletedState(element, true);
                        RaiseDeviceDiscoveryCompleted(element, PortDevice, DiscoveryType.CompleteDiscovery, false);
                    }
                }

                _currentSubDeviceIndex++;
                RdmRequestHelper.SendGetDeviceInfo(_currentDevice, PortDevice, _currentSubDeviceIndex);
            }
            else
            {
                if (_currentSubDeviceIndex > 0 && _currentSubDeviceIndex < 512) // 0x200
                {
                    var subDeviceElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.SubDevice)
                    {
                        ManufacturerId = _currentDevice.ManufacturerId,
                        DeviceId = _currentDevice.DeviceId,
                        PortId = PortDevice.PortId,
                        SubDeviceIndex = _currentSubDeviceIndex
                    };

                    var element = RdmModelManager.RunTimeModel.GetTopologyElement(subDeviceElementId);

                    if (element != null)
                    {
                        RdmModelHelper.SetDiscoveryCompletedState(element, true);
                        RaiseDeviceDiscoveryCompleted(element, PortDevice, DiscoveryType.CompleteDiscovery, false);
                    }
                }

                var rootDevice = _currentDevice.ToRootDeviceModelElementId(PortDevice);
                var rootElement = RdmModelManager.RunTimeModel.GetTopologyElement(rootDevice);
                if (rootElement != null)
                {
                    RdmModelHelper.SetDiscoveryCompletedState(rootElement, true);
                    RaiseDeviceDiscoveryCompleted(rootElement, PortDevice, DiscoveryType.CompleteDiscovery, false);
                    // Clears the root's trigger-discovery flag so the device is not queued for
                    // discovery again.
                    RdmModelHelper.SaveTriggerDiscoveryAttribute(rootDevice, RdmModelManager.RunTimeModel, false);
                }

                ContinueDiscovery();
            }
        }

        /// <summary>
        /// Requests slot descriptions from the highest slot down. Example: a footprint of 3
        /// requests slots 2, 1 and 0; the next call resets to -1 and the multi queue continues.
        /// </summary>
        private void RequestSlotDescription()
        {
            // If the footprint attribute is missing, the counter stays -1 and the multi queue
            // continues straight away.
            if (_remainingSlotDesc == -1)
            {
                var attr = RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId)?.GetElement("DeviceInfo")?.GetAttribute("DMX512Footprint");
                if (attr != null)
                {
                    _remainingSlotDesc = ((RdmUInt16Attribute)attr).Value;
                }
            }

            if (_remainingSlotDesc > 0)
            {
                var currentSlot = (ushort)(_remainingSlotDesc - 1);

                RdmRequestHelper.SendUShortPayloadGetParameterRequest(_currentDevice,
                    PortDevice,
                    (ushort)RdmParameterId.SlotDescription,
                    currentSlot,
                    _currentSubDeviceIndex);
                _remainingSlotDesc--;
            }
            else
            {
                _remainingSlotDesc = -1;
                RequestNextMultiSupportedGetParameter();
            }
        }

        /// <summary>
        /// Asks for descriptions of unknown IDs one at a time. When none remain, it saves every
        /// pending message with its description, looked up on the root device, and clears the list.
        /// </summary>
        private void RequestStatusIdDescriptions()
        {
            if (_unknownStatusMessageIds.Count > 0)
            {
                var messageId = _unknownStatusMessageIds.First();
                RdmRequestHelper.SendUShortPayloadGetParameterRequest(_currentDevice, PortDevice, (ushort)RdmParameterId.StatusIdDescription, (ushort)messageId);
                return;
            }

            foreach (var statusMessage in _pendingStatusMessages)
            {
                var rdmStatusIdDescription = RdmModelHelper.GetStatusMessageIdDescription(_currentDevice.ToRootDeviceModelElementId(PortDevice), statusMessage.StatusMessageId, RdmModelManager.RunTimeModel);
                RdmModelHelper.SaveStatusMessage(_currentDevice, PortDevice, new RdmStatusMessageWrapper(statusMessage, rdmStatusIdDescription), RdmModelManager);
            }

            _pendingStatusMessages.Clear();
            RequestNextMultiSupportedGetParameter();
        }

        /// <summary>
        /// Works the simple queue. SELF_TEST_DESCRIPTION and DMX_PERSONALITY_DESCRIPTION start
        /// numbered enumerations, while STATUS_ID_DESCRIPTION is skipped because it is requested
        /// per status ID. An empty queue passes control to the multi queue.
        /// </summary>
        private void RequestNextSimpleSupportedGetParameter()
        {
            if (_simpleGetParameterQueue.Any())
            {
                var pid = _simpleGetParameterQueue.Dequeue();
                switch (pid)
                {
                    case RdmParameterId.SelfTestDescription:
                        RequestSelfTestDescription();
                        break;
                    case RdmParameterId.StatusIdDescription:
                        RequestNextSimpleSupportedGetParameter();
                        break;
                    case RdmParameterId.DmxPersonalityDescription:
                        RequestDmxPersonalityDescription();
                        break;
                    default:
                        RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice, (ushort)pid, _currentSubDeviceIndex);
                        break;
                }
            }
            else
            {
                RequestNextMultiSupportedGetParameter();
            }
        }

        /// <summary>
        /// Tries self-test numbers 1 through 255 in turn. Reaching 255 resets the cursor and
        /// returns to the simple queue.
        /// </summary>
        private void RequestSelfTestDescription()
        {
            if (_currentSelfTestDescriptionNumber < 255)
            {
                _currentSelfTestDescriptionNumber++;
                RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice, (ushort)RdmParameterId.SelfTestDescription, new[] { _currentSelfTestDescriptionNumber }, _currentSubDeviceIndex);
            }
            else
            {
                _currentSelfTestDescriptionNumber = 0;
                RequestNextSimpleSupportedGetParameter();
            }
        }

        /// <summary>
        /// Example with three personalities: it sends 1, 2 and 3, then resets the cursor and count
        /// and continues the simple queue. With a count of 0 it continues at once.
        /// </summary>
        private void RequestDmxPersonalityDescription()
        {
            if (_currentDmxPersonalityDescriptionIndex < _dmxPersonalityCount)
            {
                _currentDmxPersonalityDescriptionIndex++;
                RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice, (ushort)RdmParameterId.DmxPersonalityDescription, new[] { _currentDmxPersonalityDescriptionIndex }, _currentSubDeviceIndex);
            }
            else
            {
                _dmxPersonalityCount = 0;
                _currentDmxPersonalityDescriptionIndex = 0;
                RequestNextSimpleSupportedGetParameter();
            }
        }

        /// <summary>
        /// The count comes from the stored LOCK_STATE attribute. Without it, the enumeration ends
        /// at once. Otherwise the built-in "Unlocked" entry for state 0 is saved first, and indices
        /// are requested one by one until the index exceeds the count.
        /// </summary>
        private void RequestLockStateDescription()
        {
            var element = RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId);
            var lockStateAttribute = element?.GetAttribute("LockState", "LockState") as RdmLockStateEventAttribute;

            var moreElements = true;
            if (lockStateAttribute != null)
            {
                int lockStateCount = lockStateAttribute.LockStateCount;

                if (_currentLockStateDescriptionIndex == 0)
                {
                    var unlocked = new RdmLockStateDescription
                    {
                        Description = ByteConversion.StringToByteArray("Unlocked"),
                        LockStateRequested = 0,
                    };
                    RdmModelHelper.SaveLockStateDescription(element, unlocked);
                }

                moreElements = _currentLockStateDescriptionIndex > lockStateCount;
            }

            if (moreElements)
            {
                _currentLockStateDescriptionIndex = 0;
                RequestNextSimpleSupportedGetParameter();
            }
            else
            {
                _currentLockStateDescriptionIndex++;
                RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice, (ushort)RdmParameterId.LockStateDescription, new[] { _currentLockStateDescriptionIndex }, _currentSubDeviceIndex);
            }
        }

        /// <summary>
        /// Loads the sensor count on first use, then requests one definition per call. Each ACK,
        /// NACK or timeout lowers the count, and the counters reset when it reaches 0.
        /// </summary>
        private void RequestSensorDefinition()
        {
            if (_remainingSensors == -1)
            {
                var attr = RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId)?.GetAttribute("DeviceInfo", "SensorCount");
                if (attr != null)
                {
                    _remainingSensors = ((RdmByteAttribute)attr).Value;
                }
            }

            if (_remainingSensors > 0)
            {
                _currentSensorIndex++;
                RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice, (ushort)RdmParameterId.SensorDefinition, new[] { (byte)_currentSensorIndex }, _currentSubDeviceIndex);
            }
            else
            {
                //Abort here and start next request
                _currentSensorIndex = -1;
                _remainingSensors = -1;
                RequestNextMultiSupportedGetParameter();
            }
        }

        /// <summary>
        /// Same counting as sensor definitions, but the count is read from the element itself. If
        /// that element is missing, the error is logged and nothing is sent.
        /// </summary>
        private void RequestSensorValue()
        {
            if (_currentModelElementId.ControllerGuid != Guid.Empty)
            {
                var element = RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId);
                if (element != null)
                {
                    if (_remainingSensors == -1)
                    {
                        var attr = element.GetAttribute("DeviceInfo", "SensorCount");
                        if (attr != null)
                        {
                            _remainingSensors = ((RdmByteAttribute)attr).Value;
                        }
                        else
                        {
                            Log.Error($"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex} The 'Sensor Count' does not exist in the 'Device Info'.");
                        }
                    }

                    if (_remainingSensors > 0)
                    {
                        _currentSensorIndex++;
                        RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice, (ushort)RdmParameterId.SensorValue, new byte[] { (byte)_currentSensorIndex }, _currentSubDeviceIndex);
                    }
                    else
                    {
                        //Abort here and start next request
                        _currentSensorIndex = -1;
                        _remainingSensors = -1;
                        RequestNextMultiSupportedGetParameter();
                    }
                }
                else
                {
                    Log.Error($"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex} The TopologyElement with ID {_currentModelElementId} to save the sensor value for does not exist.");
                }
            }
        }

        /// <summary>
        /// Adds the decoded description to the current element. An undecodable payload is dropped,
        /// and the next PID is requested either way.
        /// </summary>
        private void SaveAndRequestNextParameterDescription(RdmResponse response)
        {
            var element = RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId);
            var parameterDescription = RdmResponseHelper.GetRdmParamDescFromResponsePayload(response.PayloadBytes, PortDevice, element);

            if (parameterDescription != null)
            {
                element.AddElement(parameterDescription);
            }

            RequestNextParameterDescription();
        }

        /// <summary>
        /// Sends one PARAMETER_DESCRIPTION per queued manufacturer-specific PID. An empty queue
        /// moves on to the simple and multi GET queues.
        /// </summary>
        private void RequestNextParameterDescription()
        {
            if (_manufacturerSpecificPids.Any())
            {
                RdmRequestHelper.SendGetParameterDescription(_currentDevice, _manufacturerSpecificPids.Dequeue(), PortDevice, _currentSubDeviceIndex);
            }
            else
            {
                BeginRequestOfSimpleParameters();
            }
        }

        /// <summary>
        /// Removes the PID's attribute from the current element's supported-parameter list. It does
        /// nothing when the element or list is missing.
        /// </summary>
        private void RemoveAttributeFromSupportedParameters(RdmParameterId parameterId)
        {
            var ident = RdmStaticDefs.GetSupportedParameterIdentifierByPid(parameterId);
            var supportedParameters = RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId)?.GetElement("SupportedParameter");
            if (supportedParameters == null)
            {
                return;
            }

            supportedParameters.RemoveAttribute(ident);
        }

        #endregion
        #endregion
    }
}
