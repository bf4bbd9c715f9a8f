/*
 * Finds RDM devices on one port by a binary search over UID ranges, then reads each found device
 * and its sub-devices into the run-time model. ProcessState sends the one request that fits
 * _currentRequestState. HandleRdmResponse reads the reply, updates the shared fields (bounds
 * stack, parameter queues, enumeration counters) and picks the next state. So the two must
 * alternate: one request, then its response, then the next ProcessState. A device is walked from
 * mute to DeviceInfo, SupportedParameters, manufacturer parameter descriptions, simple GETs and
 * multi-step GETs. Then each sub-device is walked the same way, and the search continues on the
 * next pending UID range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Discovery ends when a discovery request times out with no range left on the stack.
    /// </summary>
    internal class RdmCompleteDeviceDiscoveryState : RdmDiscoveryStateBase
    {
        #region RequestState

        /// <summary>
        /// ProcessState turns each value into the request it sends. Several values are re-entered
        /// once per index while an enumeration runs.
        /// </summary>
        protected enum RequestState
        {
            PrepareDiscovery,
            SendDiscoveryRequest,
            MuteDetectedDevice,
            RequestDeviceInfo,
            RequestSupportedParameters,
            RequestManufacturerSpecificParameterDescription,
            RequestSimpleParameters,
            RequestDmxPersonalityDescription,
            RequestSelfTestDescription,
            RequestMultiParameters,
            RequestSensorDefinition,
            RequestSensorValue,
            RequestSlotDescriptions,
            RequestLockStateDescriptions,
            RequestProductDetailIdList,
            RequestLanguageCapabilities,
            RequestSlotInfos,
            RequestDefaultSlotValues,
            RequestProxiedDevices,
            RequestStatusMessages,
            RequestStatusIdDescriptions
        }

        #endregion

        /// <summary>
        /// UID of the device now being muted and queried. Every GET in the walk is addressed to it,
        /// with _currentSubDeviceIndex choosing root or sub-device.
        /// </summary>
        protected RdmUniqueId _currentDevice;

        /// <summary>
        /// Last self-test number requested. Starts at 0 and is incremented before each request, so
        /// the first number sent is 1.
        /// </summary>
        private byte _currentSelfTestDescriptionNumber;
        /// <summary>
        /// Last personality index requested, counted from 1 up to _dmxPersonalityCount.
        /// </summary>
        private byte _currentDmxPersonalityDescriptionIndex;
        /// <summary>
        /// Lock-state index. 0 means the built-in Unlocked entry has not been saved yet, and
        /// requests start at 1.
        /// </summary>
        private byte _currentLockStateDescriptionIndex;
        /// <summary>
        /// Taken from the DeviceInfo reply, or 0 if it can't be parsed. It caps the personality
        /// description walk.
        /// </summary>
        private byte _dmxPersonalityCount;

        /// <summary>
        /// Model element that all replies are written to: the root device, or the sub-device being
        /// read.
        /// </summary>
        private RdmModelElementId _currentModelElementId;
        /// <summary>
        /// 0 while the root device is read; 1 and up while sub-devices are walked.
        /// </summary>
        private ushort _currentSubDeviceIndex;
        /// <summary>
        /// Element id of the first sub-device that answered DeviceInfo. Later sub-devices copy its
        /// supported-parameter list instead of asking again.
        /// </summary>
        private RdmModelElementId? _firstSubDeviceElementId;
        /// <summary>
        /// Each pushed pair comes from splitting a range. Its Right half is still waiting to be
        /// searched, and popping it resumes the search there.
        /// </summary>
        protected readonly Stack<RdmDiscoveryBoundPair> _stack = new Stack<RdmDiscoveryBoundPair>();

        /// <summary>
        /// UID range that the next DISC_UNIQUE_BRANCH covers.
        /// </summary>
        protected RdmDiscoveryBounds _bounds;
        protected RequestState _currentRequestState;
        /// <summary>
        /// Set by a SelfTestDescription NACK to end that walk early. RequestSelfTestDescription
        /// clears it when the walk ends.
        /// </summary>
        private bool _selfTestDescriptionQueryCompleted;
        /// <summary>
        /// -1 means the DMX footprint has not been read yet; any other value is the number of slots
        /// still to describe.
        /// </summary>
        private int _remainingSlotDesc = -1;

        /// <summary>
        /// Parameters asked with one plain GET each, in the order the model lists them.
        /// </summary>
        private Queue<RdmParameterId> _simpleGetParameterQueue = new Queue<RdmParameterId>();
        /// <summary>
        /// Parameters that need their own walk or follow-up requests (sensors, slots, status
        /// messages and the like).
        /// </summary>
        private Queue<RdmParameterId> _multiGetParameterQueue = new Queue<RdmParameterId>();
        /// <summary>
        /// Manufacturer-specific PIDs whose PARAMETER_DESCRIPTION is still to be asked, one per
        /// request.
        /// </summary>
        private Queue<ushort> _manufacturerSpecificPids = new Queue<ushort>();

        /// <summary>
        /// Status message ids with no predefined description. Each is asked for with
        /// StatusIdDescription before the messages are saved.
        /// </summary>
        private readonly HashSet<RdmStatusMessageId> _unknownStatusMessageIds =
            new HashSet<RdmStatusMessageId>();

        /// <summary>
        /// Status messages gathered from overflow and final replies. They are held until all
        /// unknown ids have descriptions.
        /// </summary>
        private readonly List<RdmStatusMessage> _pendingStatusMessages = new List<RdmStatusMessage>();

        /// <summary>
        /// -1 means SensorCount has not been read. Definition and value walks both count it down.
        /// </summary>
        private int _remainingSensors = -1;
        /// <summary>
        /// Incremented before each send, so -1 makes the first sensor index 0.
        /// </summary>
        private int _currentSensorIndex = -1;
        /// <summary>
        /// -1 means the SubDeviceCount has not been read for the current root device. Above 0 means
        /// sub-devices are still expected.
        /// </summary>
        private int _remainingSubDevices = -1;

        public RdmCompleteDeviceDiscoveryState(RdmPortDevice portDevice) : base(portDevice)
        {
            // The whole search range. The constructor pushes one split of it, while _bounds itself
            // stays the full range for the first branch request.
            _bounds = new RdmDiscoveryBounds(new RdmUniqueId(4294967296ul),
                new RdmUniqueId(140737488355327ul));

            _stack.Push(_bounds.Divide());

            // The first ProcessState sends DISC_UN_MUTE. Its response moves the machine to
            // SendDiscoveryRequest.
            _currentRequestState = RequestState.PrepareDiscovery;
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Always true, so any SelfTestDescription NACK ends the self-test walk.
        /// </summary>
        internal bool AbortSelfTestDescriptionEnumerationOnNoAcknowledge => true;

        /// <summary>
        /// True only after the root's SubDeviceCount was read as above 0 and not all sub-devices
        /// have answered DeviceInfo yet.
        /// </summary>
        private bool IsSubDeviceDetectionActive => _remainingSubDevices > 0;

        /// <summary>
        /// Raised with DiscoveryStarted when an element is first created, and with
        /// DiscoveryCompleted once its walk is done.
        /// </summary>
        public event EventHandler<RdmDeviceDiscoveryEventArgs> RdmDeviceDiscoveryEvent;
        public event EventHandler<RdmRootDeviceRediscoveredEventArgs> RdmRootDeviceRediscovered;

        /// <summary>
        /// Drives both the UID search and the per-device walk. Each branch sets
        /// _currentRequestState, or leaves it, for the next ProcessState call.
        /// </summary>
        public override void HandleRdmResponse(RdmRequest request, RdmResponse response)
        {
            // A null response changes nothing, so the next ProcessState repeats the current
            // request.
            if (response == null) return;

            // Special case for discovery unmute
            if (request.RequestStruct.ParameterId == RdmParameterId.DiscoveryUnmute)
            {
                // Any answer to the unmute starts the search on the current _bounds.
                _currentRequestState = RequestState.SendDiscoveryRequest;
                return;
            }

            RdmResponseKind kind = response.ResponseKind;

            switch (kind)
            {
                case RdmResponseKind.Discovery:
                    _currentRequestState = RequestState.SendDiscoveryRequest;
                    RdmDiscoveryBoundPair nextPair;

                    // A reply to a branch wider than one UID is not decoded. The range is halved
                    // and the left half searched first, while Right waits on the stack. For
                    // example, a reply over 0..7 leads to searching 0..3.
                    if (!_bounds.AreBoundsEqual)
                    {
                        nextPair = _bounds.Divide();
                        _stack.Push(nextPair);
                        _bounds = nextPair.Left;

                        break;
                    }

                    // Only a one-UID range is decoded. A readable UID is taken as the single
                    // device in it.
                    var decodedUid = RdmResponseHelper.DecodeUid((RdmDiscoveryMessage)response.MessageStruct);

                    RdmUniqueId uniqueId;
                    if (decodedUid.HasValue)
                    {
                        uniqueId = decodedUid.Value;
                        // The popped pair's Right becomes the range searched after this device has
                        // been muted and read, through ContinueDiscovery.
                        if (_stack.Count > 0)
                        {
                            var stateOfLastPair = _stack.Pop();
                            _bounds = stateOfLastPair.Right;
                        }

                        _currentDevice = uniqueId;
                        _currentRequestState = RequestState.MuteDetectedDevice;
                    }
                    else
                    {
                        // A single-UID range whose reply can't be decoded is split again, the same
                        // as a collision.
                        nextPair = _bounds.Divide();
                        _stack.Push(nextPair);
                        _bounds = nextPair.Left;
                    }

                    break;

                // Several devices answered at once, so the search goes into the left half of the
                // current range.
                case RdmResponseKind.Collision:
                    nextPair = _bounds.Divide();
                    _stack.Push(nextPair);
                    _bounds = nextPair.Left;
                    _currentRequestState = RequestState.SendDiscoveryRequest;
                    break;
                case RdmResponseKind.Timeout:
                    if (request.RequestStruct.CommandClass == RdmCommandClass.Discovery)
                    {
                        // No device lives in this range, so the search moves to the sibling half
                        // that waits on the stack.
                        if (_stack.Count > 0)
                        {
                            OnRdmDiscoveryRangeTimeout(_bounds);
                            var stateOfLastPair = _stack.Pop();
                            _bounds = stateOfLastPair.Right;
                            _currentRequestState = RequestState.SendDiscoveryRequest;
                            break;
                        }

                        // The stack is empty, so every range has been searched and discovery is
                        // reported as complete.
                        RaiseDiscoveryCompleted();
                    }
                    else
                    {
                        // A non-discovery GET timed out. OnRdmCommandTimeout decides whether to
                        // skip it or drop the device.
                        OnRdmCommandTimeout(request);
                    }

                    break;
                case RdmResponseKind.Normal:
                    HandleNormalRdmResponse(request, response);
                    break;
            }
        }

        /// <summary>
        /// Chooses how a timed-out GET is handled, keyed by its parameter id. It resumes an
        /// enumeration, makes up a default answer, or reports the device lost.
        /// </summary>
        private void OnRdmCommandTimeout(RdmRequest request)
        {
            RdmParameterId commandParameterId = request.RequestStruct.ParameterId;

            switch (commandParameterId)
            {
                // An enumeration timeout re-enters its own state. The index advances on every
                // request, and a timed-out sensor counts down like an answered one, so a
                // timed-out index is skipped, not retried.
                case RdmParameterId.SensorDefinition:
                    _remainingSensors--;
                    _currentRequestState = RequestState.RequestSensorDefinition;
                    break;
                case RdmParameterId.SelfTestDescription:
                    _currentRequestState = RequestState.RequestSelfTestDescription;
                    break;
                case RdmParameterId.DmxPersonalityDescription:
                    _currentRequestState = RequestState.RequestDmxPersonalityDescription;
                    break;
                case RdmParameterId.LockStateDescription:
                    _currentRequestState = RequestState.RequestLockStateDescriptions;
                    break;
                case RdmParameterId.SensorValue:
                    _remainingSensors--;
                    _currentRequestState = RequestState.RequestSensorValue;
                    break;
                // A FactoryDefaults timeout is answered locally. A GET response with a single
                // false byte is built from the request, with source and destination swapped, and
                // passed to CheckRdmResponse. The model stores false, and the walk goes on with
                // the simple parameters.
                case RdmParameterId.FactoryDefaults:
                    byte responseLength = 25;
                    RdmModelHelper.CheckRdmResponse(_currentModelElementId,
                        new RdmResponse(new RdmMessage
                        {
                            CommandClass = RdmCommandClass.GetResponse,
                            Destination = request.RequestStruct.Source,
                            Length = responseLength,
                            MessageCount = 1,
                            ParameterId = RdmParameterId.FactoryDefaults,
                            PDL = 1,
                            PortId = (byte)request.SourcePort,
                            SubStartCode = 1,
                            Source = request.RequestStruct.Destination,
                            SubDeviceIndex = request.RequestStruct.SubDeviceIndex,
                            TransactionNumber = request.RequestStruct.TransactionNumber
                        }, BitConverter.GetBytes(false), request.DestinationPort, responseLength + 2, RdmResponseKind.Normal,
                            request.PacketId), RdmModelManager
                    );
                    _currentRequestState = RequestState.RequestSimpleParameters;
                    break;
                case RdmParameterId.ParameterDescription:
                    _currentRequestState = RequestState.RequestManufacturerSpecificParameterDescription;
                    break;
                default:
                    // Any other timed-out GET reports the current device, at
                    // _currentSubDeviceIndex, as lost. The request state is not changed here.
                    RaiseRdmDeviceLost(
                        new RdmDeviceLostEventArgs(((RdmUniqueId)_currentDevice).ToFixtureIdentifier(
                            _currentSubDeviceIndex), PortDevice));
                    break;
            }
        }

        /// <summary>
        /// Sends exactly one request per call, except when a helper finds its queue or enumeration
        /// empty. In that case it falls through to the next step and sends that step's request in
        /// the same call.
        /// </summary>
        public override void ProcessState()
        {
            switch (_currentRequestState)
            {
                case RequestState.PrepareDiscovery:
                    RdmRequestHelper.SendDiscUnMute(PortDevice);
                    break;
                case RequestState.SendDiscoveryRequest:
                    RdmRequestHelper.SendDiscUniqueBranch(_bounds, PortDevice);
                    break;
                case RequestState.MuteDetectedDevice:
                    RdmRequestHelper.SendDiscMute(_currentDevice, PortDevice);
                    break;
                case RequestState.RequestDeviceInfo:
                    RdmRequestHelper.SendGetDeviceInfo(_currentDevice, PortDevice, _currentSubDeviceIndex);
                    break;
                case RequestState.RequestSupportedParameters:
                    RdmRequestHelper.SendGetSupportedParameters(_currentDevice, PortDevice, _currentSubDeviceIndex);
                    break;
                case RequestState.RequestProductDetailIdList:
                    RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice,
                        (ushort)RdmParameterId.ProductDetailIdList, _currentSubDeviceIndex);
                    break;
                case RequestState.RequestLanguageCapabilities:
                    RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice,
                        (ushort)RdmParameterId.LanguageCapabilities, _currentSubDeviceIndex);
                    break;
                case RequestState.RequestDefaultSlotValues:
                    RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice,
                        (ushort)RdmParameterId.DefaultSlotValue, _currentSubDeviceIndex);
                    break;
                case RequestState.RequestProxiedDevices:
                    RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice,
                        (ushort)RdmParameterId.ProxiedDevices, _currentSubDeviceIndex);
                    break;
                case RequestState.RequestSlotInfos:
                    RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice,
                        (ushort)RdmParameterId.SlotInfo, _currentSubDeviceIndex);
                    break;
                case RequestState.RequestManufacturerSpecificParameterDescription:
                    RequestNextParameterDescription();
                    break;
                case RequestState.RequestSimpleParameters:
                    RequestNextSimpleSupportedGetParameter();
                    break;
                case RequestState.RequestDmxPersonalityDescription:
                    RequestDmxPersonalityDescription();
                    break;
                case RequestState.RequestSelfTestDescription:
                    RequestSelfTestDescription();
                    break;
                case RequestState.RequestMultiParameters:
                    RequestNextMultiSupportedGetParameter();
                    break;
                case RequestState.RequestSensorDefinition:
                    RequestSensorDefinition();
                    break;
                case RequestState.RequestSensorValue:
                    RequestSensorValue();
                    break;
                case RequestState.RequestSlotDescriptions:
                    RequestSlotDescription();
                    break;
                case RequestState.RequestLockStateDescriptions:
                    RequestLockStateDescription();
                    break;
                case RequestState.RequestStatusMessages:
                    // Pending messages are cleared before a fresh STATUS_MESSAGES request, so
                    // replies from an earlier query are not mixed in.
                    _pendingStatusMessages.Clear();
                    RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice,
                        (ushort)RdmParameterId.StatusMessages, new byte[] { (byte)StatusReportLevels.Advisory },
                        _currentSubDeviceIndex);
                    break;
                case RequestState.RequestStatusIdDescriptions:
                    RequestStatusIdDescriptions();
                    break;
            }
        }

        /// <summary>
        /// Returns every counter, queue and the bounds stack to the start of a new discovery pass.
        /// </summary>
        public override void ResetState()
        {
            _currentRequestState = RequestState.PrepareDiscovery;
            _currentDevice = RdmUniqueId.Empty;
            _dmxPersonalityCount = 0;
            _currentDmxPersonalityDescriptionIndex = 0;
            _currentSelfTestDescriptionNumber = 0;
            _currentLockStateDescriptionIndex = 0;
            _remainingSlotDesc = -1;
            _currentModelElementId = default;
            _remainingSensors = -1;
            _currentSensorIndex = -1;
            _remainingSubDevices = -1;
            _currentSubDeviceIndex = 0;
            _selfTestDescriptionQueryCompleted = false;
            _simpleGetParameterQueue.Clear();
            _multiGetParameterQueue.Clear();
            _manufacturerSpecificPids.Clear();
            _pendingStatusMessages.Clear();
            _unknownStatusMessageIds.Clear();
            _bounds = new RdmDiscoveryBounds(new RdmUniqueId(4294967296ul),
                new RdmUniqueId(140737488355327ul));
            _stack.Clear();
            // Unlike the constructor, both halves of the pushed pair are the full range. A timeout
            // over the full range therefore pops and searches it once more before the empty stack
            // ends discovery.
            _stack.Push(new RdmDiscoveryBoundPair(_bounds, _bounds));
        }

        /// <summary>
        /// Called once the root device and all its sub-devices are done. It clears sub-device
        /// tracking and sends the next branch on the _bounds popped when the device was found.
        /// </summary>
        protected void ContinueDiscovery()
        {
            _remainingSubDevices = -1;
            _currentSubDeviceIndex = 0;
            _currentRequestState = RequestState.SendDiscoveryRequest;
            ProcessState();
        }

        /// <summary>
        /// Hook for derived states. It is called with the range that timed out, before the search
        /// moves to its sibling half.
        /// </summary>
        protected virtual void OnRdmDiscoveryRangeTimeout(RdmDiscoveryBounds bounds)
        {
        }

        /// <summary>
        /// Handles a NACK for each parameter. Most cases re-enter the state that issued the
        /// request, so an enumeration skips the refused index and goes on.
        /// </summary>
        protected virtual void HandleNoAcknowledgeResponse(RdmResponse response, RdmMessage rdmMessage,
            RdmRequest request)
        {
            RdmNackReason? reason = null;
            // A NACK reason is read only from a two-byte payload. The two bytes are passed to
            // ToUInt16 in reversed order; for example, payload {0x00, 0x05} becomes the array
            // {0x05, 0x00}.
            if (response.PayloadLength == 2)
                reason = (RdmNackReason)ByteConversion.ToUInt16(new[]
                {
                    response.PayloadBytes[1],
                    response.PayloadBytes[0]
                }, 0);

            switch (rdmMessage.ParameterId)
            {
                case RdmParameterId.SensorDefinition:
                    _remainingSensors--;
                    _currentRequestState = RequestState.RequestSensorDefinition;
                    break;
                case RdmParameterId.SensorValue:
                    _remainingSensors--;
                    _currentRequestState = RequestState.RequestSensorValue;
                    break;
                case RdmParameterId.SelfTestDescription:
                    // Because the flag is set, the re-entered RequestSelfTestDescription ends the
                    // walk instead of asking for the next number.
                    if (AbortSelfTestDescriptionEnumerationOnNoAcknowledge)
                        _selfTestDescriptionQueryCompleted = true;

                    _currentRequestState = RequestState.RequestSelfTestDescription;
                    break;
                case RdmParameterId.DmxPersonalityDescription:
                    _currentRequestState = RequestState.RequestDmxPersonalityDescription;
                    break;
                case RdmParameterId.LockStateDescription:
                    _currentRequestState = RequestState.RequestLockStateDescriptions;
                    break;
                case RdmParameterId.SlotDescription:
                    // A slot without description goes on to the next slot, so the walk ends with
                    // its count back at -1.
                    _currentRequestState = RequestState.RequestSlotDescriptions;
                    break;
                case RdmParameterId.DeviceInfo:
                    if (IsSubDeviceDetectionActive && reason.HasValue &&
                        reason.Value == RdmNackReason.SubDeviceOutOfRange)
                        _currentRequestState = RequestState.RequestMultiParameters;

                    _currentRequestState = RequestState.RequestSimpleParameters;
                    break;
                case RdmParameterId.ParameterDescription:
                    // The state is not changed. It stays at
                    // RequestManufacturerSpecificParameterDescription, so the next ProcessState
                    // asks for the next queued PID. The refused PID is read from the first two
                    // bytes of the request payload.
                    LogMissingParameterDescriptionErrror(ByteConversion.ToUInt16(request.Payload, 0));
                    break;
                case RdmParameterId.SubDeviceStatusReportThreshold:
                    // Only a root device that refuses with SubDeviceOutOfRange gets the parameter
                    // removed from its supported-parameters element. A sub-device's refusal is not
                    // logged.
                    if (rdmMessage.SubDeviceIndex == 0 && reason.HasValue &&
                        reason.Value == RdmNackReason.SubDeviceOutOfRange)
                    {
                        Log.Error(
                            $"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex} SUB_DEVICE_STATUS_REPORT_THRESHOLD is not supported on root devices.");
                        RemoveAttributeFromSupportedParameters(rdmMessage.ParameterId);
                    }

                    _currentRequestState = RequestState.RequestSimpleParameters;
                    break;
                case RdmParameterId.SupportedParameters:
                    // Without a supported-parameter list, the manufacturer description step is
                    // skipped. The GET queues are built from whatever the model already holds for
                    // this element.
                    PrepareRequestOfSimpleParameters();
                    break;
                default:
                    string reasonString = "Unknown Reason";
                    if (reason != null)
                    {
                        reasonString = System.Enum.GetName(typeof(RdmNackReason), reason.Value);

                        // UnknownPid drops the parameter from the model's supported-parameters
                        // element.
                        if (reason == RdmNackReason.UnknownPid)
                            RemoveAttributeFromSupportedParameters(rdmMessage.ParameterId);
                    }

                    // These three parameters are logged as warnings; any other NACK is logged as
                    // an error. In both cases the walk goes on with the next simple parameter.
                    if (rdmMessage.ParameterId == RdmParameterId.SoftwareVersionLabel ||
                        rdmMessage.ParameterId == RdmParameterId.IdentifyDevice ||
                        rdmMessage.ParameterId == RdmParameterId.DmxStartAddress)
                        Log.Warn(
                            $"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex}: Device does not respond to a required parameter. Parameter: {rdmMessage.ParameterId.ToFriendlyString()}");
                    else
                        Log.Error(
                            $"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex}: An unhandled NoAcknowledge response occurred. Reason: {reasonString}, Parameter: {rdmMessage.ParameterId.ToFriendlyString()}");

                    _currentRequestState = RequestState.RequestSimpleParameters;
                    break;
            }
        }

        /// <summary>
        /// Handles an overflow reply, which holds one chunk of a longer answer. The chunk is
        /// stored, and the state is left unchanged for the next ProcessState call.
        /// </summary>
        protected virtual void HandleAckOverflowResponse(RdmResponse response, RdmMessage rdmMessage,
            RdmRequest request)
        {
            switch (rdmMessage.ParameterId)
            {
                case RdmParameterId.SupportedParameters:
                    RdmModelHelper.CheckRdmResponse(_currentModelElementId, response, RdmModelManager);
                    break;
                case RdmParameterId.ProxiedDevices:
                case RdmParameterId.SlotInfo:
                case RdmParameterId.DefaultSlotValue:
                case RdmParameterId.ProductDetailIdList:
                case RdmParameterId.LanguageCapabilities:
                    RdmModelHelper.CheckRdmResponse(_currentModelElementId, response, RdmModelManager);
                    break;
                // Status messages are collected here and judged only when the final Acknowledge
                // arrives.
                case RdmParameterId.StatusMessages:
                    var messages = RdmResponseHelper.GetStatusMessages(response);
                    if (messages != null)
                        _pendingStatusMessages.AddRange(messages);
                    break;
                default:
                    Log.Error(
                        $"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex} Acknowledge overflow response is not supported for parameter {rdmMessage.ParameterId.ToFriendlyString()}");
                    break;
            }
        }

        /// <summary>
        /// Stores each acknowledged reply in the model and moves to the next step. In the default
        /// case the state stays the same, so the current simple GET queue or enumeration goes on.
        /// </summary>
        protected virtual void HandleAckResponse(RdmResponse response, RdmMessage rdmMessage, RdmRequest request)
        {
            switch (rdmMessage.ParameterId)
            {
                // The mute succeeded, so the device is silent for later branches and its model
                // element is created before DeviceInfo is asked.
                case RdmParameterId.DiscoveryMute:
                    OnRootDeviceDiscovered(_currentDevice);
                    _currentRequestState = RequestState.RequestDeviceInfo;
                    break;
                // This reply belongs to the root device, or to the sub-device at
                // _currentSubDeviceIndex if sub-devices are being walked.
                case RdmParameterId.DeviceInfo:
                    var isRootDevice = true;

                    if (IsSubDeviceDetectionActive)
                    {
                        OnSubDeviceDiscovered(_currentSubDeviceIndex);
                        // isRootDevice is true only for the first sub-device. It asks for its own
                        // supported parameters, while the sub-devices after it try to copy that
                        // list.
                        isRootDevice = _currentModelElementId.Equals(_firstSubDeviceElementId);
                    }

                    RdmModelHelper.CheckRdmResponse(_currentModelElementId, response, RdmModelManager);
                    RdmModelHelper.SetDiscovery(_currentModelElementId, RdmModelManager.RunTimeModel,
                        false);

                    // A missing or unreadable DeviceInfo leaves 0, so the personality description
                    // walk sends nothing.
                    _dmxPersonalityCount =
                        RdmModelHelper.ParseDeviceInfo(response)?.PersonalityCount ??
                               0;
                    // After the copy, the simple GET queues are built at once and the
                    // SupportedParameters request is skipped. If the copy fails, the sub-device is
                    // asked directly.
                    if (isRootDevice)
                        _currentRequestState = RequestState.RequestSupportedParameters;
                    else if (_firstSubDeviceElementId.HasValue && RdmModelHelper.CopySupportedParameters(
                            _firstSubDeviceElementId.Value, _currentModelElementId, RdmModelManager.RunTimeModel))
                        PrepareRequestOfSimpleParameters();
                    else
                        _currentRequestState = RequestState.RequestSupportedParameters;

                    break;
                case RdmParameterId.SupportedParameters:
                    RdmModelHelper.CheckRdmResponse(_currentModelElementId, response, RdmModelManager);
                    // The queue is rebuilt from the model after the list was stored. Every
                    // manufacturer PID gets a PARAMETER_DESCRIPTION request before the simple GETs
                    // start.
                    _manufacturerSpecificPids =
                        new Queue<ushort>(
                            RdmModelHelper.GetManufacturerSpecificParameterIds(_currentModelElementId, RdmModelManager
                                .RunTimeModel));
                    _currentRequestState = RequestState.RequestManufacturerSpecificParameterDescription;
                    break;
                case RdmParameterId.ParameterDescription:
                    SaveParameterDescription(response);
                    break;
                case RdmParameterId.SensorDefinition:
                    // The state stays as it is, so ProcessState asks for the next sensor index.
                    // Every reply, timeout or NACK counts down the sensors still to read.
                    _remainingSensors--;
                    RdmModelHelper.CheckRdmResponse(_currentModelElementId, response, RdmModelManager);
                    break;
                case RdmParameterId.SensorValue:
                    _remainingSensors--;
                    RdmModelHelper.CheckRdmResponse(_currentModelElementId, response, RdmModelManager);
                    break;
                // A LockState reply starts the lock-state description walk, which returns to the
                // simple GET queue when done.
                case RdmParameterId.LockState:
                    RdmModelHelper.CheckRdmResponse(_currentModelElementId, response, RdmModelManager);
                    _currentRequestState = RequestState.RequestLockStateDescriptions;
                    break;

                case RdmParameterId.StatusMessages:
                    // The unknown ids are rebuilt from all pending messages, including chunks from
                    // earlier overflow replies.
                    _unknownStatusMessageIds.Clear();

                    var statusMessages = RdmResponseHelper.GetStatusMessages(response);
                    if (statusMessages != null)
                    {
                        _pendingStatusMessages.AddRange(statusMessages);
                        // Ids with a predefined description are not added, so only those without
                        // one are asked about.
                        foreach (var statusMessage in _pendingStatusMessages)
                            if (RdmStatusMessageIdDescription.FindPredefinedStatusId(statusMessage.StatusMessageId) ==
                                null)
                                _unknownStatusMessageIds.Add(statusMessage.StatusMessageId);
                    }

                    _currentRequestState = RequestState.RequestStatusIdDescriptions;
                    break;
                // The reply is matched to First() again. That is the same id that
                // RequestStatusIdDescriptions sent, as long as the set is not changed between
                // request and reply.
                case RdmParameterId.StatusIdDescription:
                    if (_unknownStatusMessageIds.Count > 0)
                    {
                        var statusMessageId = _unknownStatusMessageIds.First();
                        RdmModelHelper.SaveStatusIdDescription(_currentModelElementId, response, statusMessageId,
                            RdmModelManager);
                        _unknownStatusMessageIds.Remove(statusMessageId);
                    }

                    _currentRequestState = RequestState.RequestStatusIdDescriptions;
                    break;
                // Each of these multi-step GETs is finished after one Acknowledge, so the multi
                // queue goes on.
                case RdmParameterId.ProxiedDevices:
                case RdmParameterId.SlotInfo:
                case RdmParameterId.DefaultSlotValue:
                case RdmParameterId.ProductDetailIdList:
                case RdmParameterId.LanguageCapabilities:
                    RdmModelHelper.CheckRdmResponse(_currentModelElementId, response, RdmModelManager);
                    _currentRequestState = RequestState.RequestMultiParameters;
                    break;
                // A queued-message reply is ignored and leaves the state as it is.
                case RdmParameterId.QueuedMesssage:
                    break;
                default:
                    RdmModelHelper.CheckRdmResponse(_currentModelElementId, response, RdmModelManager);
                    break;
            }
        }

        /// <summary>
        /// An ACK_TIMER reply is not followed up; the walk moves on to the next simple parameter.
        /// </summary>
        protected virtual void HandleAckTimerResponse(RdmResponse response, RdmMessage rdmMessage,
            RdmRequest request)
        {
            _currentRequestState = RequestState.RequestSimpleParameters;
        }

        /// <summary>
        /// Points the model target at the root element and resets sub-device tracking, so
        /// RequestNextSubDevice reads the SubDeviceCount again.
        /// </summary>
        protected virtual void OnRootDeviceDiscovered(RdmUniqueId currentDevice)
        {
            _currentModelElementId = currentDevice.ToRootDeviceModelElementId(PortDevice);
            _remainingSubDevices = -1;
            _currentSubDeviceIndex = 0;

            var element =
                RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId);
            // DiscoveryStarted is raised only for a root device that has no element yet. A device
            // already in the model gets no start event.
            if (element == null)
            {
                element = new RdmTopologyElement(_currentModelElementId, DateTime.Now, PortDevice
                    .RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel);
                RaiseDeviceDiscoveryStarted(element, PortDevice, DiscoveryType.CompleteDiscovery, false);
            }
        }

        /// <summary>
        /// Called for each sub-device that answers DeviceInfo. It counts it off, retargets the
        /// model to it and always creates a new element for it.
        /// </summary>
        protected virtual void OnSubDeviceDiscovered(ushort detectedSubDeviceIndex)
        {
            _remainingSubDevices--;
            _currentSubDeviceIndex = detectedSubDeviceIndex;

            _currentModelElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid,
                RdmModelElementTarget.RootDevice)
            {
                PortId = PortDevice.PortId,
                ManufacturerId = _currentDevice.ManufacturerId,
                DeviceId = _currentDevice.DeviceId,
                SubDeviceIndex = detectedSubDeviceIndex
            };

            var element = new RdmTopologyElement(_currentModelElementId, DateTime.Now, PortDevice
                .RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel);
            RaiseDeviceDiscoveryStarted(element, PortDevice, DiscoveryType.CompleteDiscovery,
                false);

            // Only the first sub-device to answer is recorded. RequestNextSubDevice clears this
            // for each new root device.
            if (_firstSubDeviceElementId == null) _firstSubDeviceElementId = _currentModelElementId;
        }

        /// <summary>
        /// Runs when both GET queues are empty. It asks the model to requery every supported
        /// parameter of the current element, then moves on to the next sub-device or ends the
        /// device.
        /// </summary>
        protected virtual void OnParameterRequestFinished()
        {
            var supportedParameterIds =
                RdmModelHelper.GetSupportedParameterList(
                    RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId), false, true);

            foreach (var parameter in supportedParameterIds)
                RdmModelHelper.RequeryProperty(_currentModelElementId, parameter, RdmModelManager);

            RequestNextSubDevice();
        }

        /// <summary>
        /// Raises RdmRootDeviceRediscovered for derived states.
        /// </summary>
        protected virtual void RaiseRdmRootDeviceRediscovered(RdmRootDeviceRediscoveredEventArgs e)
        {
            RdmRootDeviceRediscovered?.Invoke(this, e);
        }

        /// <summary>
        /// Sends DiscoveryStarted for an element to RdmDeviceDiscoveryEvent subscribers.
        /// </summary>
        protected void RaiseDeviceDiscoveryStarted(RdmTopologyElement element, RdmPortDevice port,
            DiscoveryType discoveryType, bool wasLost)
        {
            RdmDeviceDiscoveryEvent?.Invoke(this,
                new RdmDeviceDiscoveryEventArgs(element, port, discoveryType,
                    RdmDeviceDiscoveryEventType.DiscoveryStarted, wasLost));
        }

        /// <summary>
        /// Sends DiscoveryCompleted for an element to RdmDeviceDiscoveryEvent subscribers.
        /// </summary>
        protected void RaiseDeviceDiscoveryCompleted(RdmTopologyElement element, RdmPortDevice port,
            DiscoveryType discoveryType, bool wasLost)
        {
            RdmDeviceDiscoveryEvent?.Invoke(this,
                new RdmDeviceDiscoveryEventArgs(element, port, discoveryType,
                    RdmDeviceDiscoveryEventType.DiscoveryCompleted, wasLost));
        }

        /// <summary>
        /// Sends a normal reply to a handler chosen by its response type.
        /// </summary>
        private void HandleNormalRdmResponse(RdmRequest request, RdmResponse response)
        {
            var rdmMessage = (RdmMessage)response.MessageStruct;
            // The response type is taken from the message's PortId field. E1.20 responses carry
            // the response type in that byte.
            switch ((RdmResponseType)rdmMessage.PortId)
            {
                case RdmResponseType.NoAcknowledge:
                    HandleNoAcknowledgeResponse(response, rdmMessage, request);
                    break;
                case RdmResponseType.Acknowledge:
                    HandleAckResponse(response, rdmMessage, request);
                    break;
                case RdmResponseType.AcknowledgeOverflow:
                    HandleAckOverflowResponse(response, rdmMessage, request);
                    break;
                case RdmResponseType.AcknowledgeTimer:
                    HandleAckTimerResponse(response, rdmMessage, request);
                    break;
                default:
                    Notify.Error("A response with undefined response type has been received.");
                    break;
            }
        }

        /// <summary>
        /// Logs a refused PARAMETER_DESCRIPTION, but only for ids that are not values of
        /// RdmParameterId.
        /// </summary>
        private void LogMissingParameterDescriptionErrror(ushort parameterId)
        {
            if (!System.Enum.IsDefined(typeof(RdmParameterId), parameterId))
            {
                // The id is byte-swapped on little-endian hosts before its range is judged and
                // printed.
                if (RdmEndian.IsLittleEndian) parameterId = RdmEndian.SwapUInt16(parameterId);

                string range;
                // Ranges: up to 0x7fff, 0x8000 to 0xffdf, and 0xffe0 and above. For example,
                // 0x8001 is logged as manufacturer-specific.
                if (parameterId <= 0x7fff)
                    range = "(no E1.20)";
                else if (parameterId <= 0xffdf)
                    range = "(manufacturer-specific)";
                else
                    range = "(ESTA reserved)";

                Log.Warn(
                    $"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex} Unsupported parameter ID 0x{parameterId:X4} {range}");
            }
        }

        /// <summary>
        /// Builds both GET queues from the model for the current element and sets
        /// RequestSimpleParameters. It sends nothing, so the caller or the next ProcessState starts
        /// the queue.
        /// </summary>
        private void PrepareRequestOfSimpleParameters()
        {
            // Any manufacturer PIDs still queued are dropped, because the description step is over
            // once the simple GETs begin.
            _manufacturerSpecificPids.Clear();

            _multiGetParameterQueue =
                new Queue<RdmParameterId>(
                    RdmModelHelper.GetSupportedParameterIdListModelElement(_currentModelElementId, RdmModelManager));

            var simpleGetParameters =
                RdmModelHelper.GetSupportedParameterIdList(_currentModelElementId, RdmModelManager);
            // Two fixed ids are appended after the model's list, so they are asked last in the
            // simple queue.
            simpleGetParameters.Add((RdmParameterId)0xC000);
            simpleGetParameters.Add((RdmParameterId)0x0010);
            _simpleGetParameterQueue = new Queue<RdmParameterId>(simpleGetParameters);
            _currentRequestState = RequestState.RequestSimpleParameters;
        }

        /// <summary>
        /// Takes one entry per call. An empty queue ends the parameter walk for this element.
        /// </summary>
        private void RequestNextMultiSupportedGetParameter()
        {
            if (_multiGetParameterQueue.Any())
            {
                var parameter = _multiGetParameterQueue.Dequeue();
                switch (parameter)
                {
                    case RdmParameterId.SensorDefinition:
                        RequestSensorDefinition();
                        break;
                    // Queued messages are skipped and the next entry is taken at once.
                    case RdmParameterId.QueuedMesssage:
                        RequestNextMultiSupportedGetParameter();
                        break;
                    // STATUS_MESSAGES is always sent to sub-device 0 here. The reply moves on to
                    // the status-id description step.
                    case RdmParameterId.StatusMessages:
                        _pendingStatusMessages.Clear();
                        RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice,
                            (ushort)parameter, new byte[] { (byte)StatusReportLevels.Advisory }, 0);
                        break;
                    case RdmParameterId.ProxiedDevices:
                    case RdmParameterId.SlotInfo:
                    case RdmParameterId.DefaultSlotValue:
                    case RdmParameterId.ProductDetailIdList:
                    case RdmParameterId.LanguageCapabilities:
                        RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice, (ushort)parameter,
                            _currentSubDeviceIndex);
                        break;
                    case RdmParameterId.SlotDescription:
                        RequestSlotDescription();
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
        /// Walks sub-devices 1, 2 and so on, one per call. On the first call for a root device it
        /// reads SubDeviceCount from that root's DeviceInfo. When none remain, it completes the
        /// device and resumes the UID search.
        /// </summary>
        private void RequestNextSubDevice()
        {
            // -1 means this is the first call after the root device's walk, so
            // _currentModelElementId is still the root element.
            if (_remainingSubDevices == -1)
            {
                var element = RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId)
                    ?.GetElement("DeviceInfo");
                if (element != null)
                {
                    var attributeSubDeviceCount = element.GetAttribute(RdmStaticDefs.SubDeviceCount);
                    if (attributeSubDeviceCount != null)
                        _remainingSubDevices = ((RdmUInt16Attribute)attributeSubDeviceCount).Value;
                    else
                        Log.Error(
                            $"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8} The 'Sub-Device Count' does not exist in the 'Device Info'.");
                }

                // Counting starts before sub-device 1, with no first sub-device recorded for this
                // root.
                _currentSubDeviceIndex = 0;
                _firstSubDeviceElementId = null;
            }

            // Requests stop once the expected count has answered, or when the index reaches 512.
            if (_remainingSubDevices > 0 && _currentSubDeviceIndex < 512)
            {
                // The sub-device just walked is marked as discovered and reported complete before
                // the next one is asked.
                if (_currentSubDeviceIndex > 0)
                {
                    var existingSubDeviceId =
                        new RdmModelElementId(PortDevice.RdmControllerDevice.Guid,
                            RdmModelElementTarget.RootDevice)
                        {
                            ManufacturerId = _currentDevice.ManufacturerId,
                            DeviceId = _currentDevice.DeviceId,
                            PortId = PortDevice.PortId,
                            SubDeviceIndex = _currentSubDeviceIndex
                        };

                    var existingSubDevice = RdmModelManager.RunTimeModel.GetTopologyElement(existingSubDeviceId);
                    if (existingSubDevice != null)
                    {
                        RdmModelHelper.SetDiscovery(existingSubDevice, true);
                        RaiseDeviceDiscoveryCompleted(existingSubDevice, PortDevice, DiscoveryType.CompleteDiscovery,
                            false);
                    }
                }

                // With a SubDeviceCount of 2, indexes 1 and 2 are asked. After the second one
                // answers, remaining is 0 and the else branch closes the device.
                _currentSubDeviceIndex++;
                RdmRequestHelper.SendGetDeviceInfo(_currentDevice, PortDevice, _currentSubDeviceIndex);
            }
            else
            {
                // Completes the last walked sub-device, if there was one.
                if (_currentSubDeviceIndex > 0 && _currentSubDeviceIndex < 512)
                {
                    var existingSubDeviceId =
                        new RdmModelElementId(PortDevice.RdmControllerDevice.Guid,
                            RdmModelElementTarget.RootDevice)
                        {
                            ManufacturerId = _currentDevice.ManufacturerId,
                            DeviceId = _currentDevice.DeviceId,
                            PortId = PortDevice.PortId,
                            SubDeviceIndex = _currentSubDeviceIndex
                        };

                    var existingSubDevice = RdmModelManager.RunTimeModel.GetTopologyElement(existingSubDeviceId);
                    if (existingSubDevice != null)
                    {
                        RdmModelHelper.SetDiscovery(existingSubDevice, true);
                        RaiseDeviceDiscoveryCompleted(existingSubDevice, PortDevice, DiscoveryType.CompleteDiscovery,
                            false);
                    }
                }

                // The root element is marked as discovered and reported complete, and its device
                // flag is cleared, before the search moves on.
                var existingDevice =
                    _currentDevice.ToRootDeviceModelElementId(PortDevice);
                var device = RdmModelManager.RunTimeModel.GetTopologyElement(existingDevice);
                if (device != null)
                {
                    RdmModelHelper.SetDiscovery(device, true);
                    RaiseDeviceDiscoveryCompleted(device, PortDevice, DiscoveryType.CompleteDiscovery, false);
                    RdmModelHelper.SetDeviceFlag(existingDevice, RdmModelManager.RunTimeModel,
                        false);
                }

                ContinueDiscovery();
            }
        }

        /// <summary>
        /// Asks for slot descriptions from the highest slot down to 0, one per call. The DMX
        /// footprint sets the count; for example, a footprint of 3 sends slots 2, 1 and 0.
        /// </summary>
        private void RequestSlotDescription()
        {
            // The footprint is read only at the start of a walk. If it is missing, the count stays
            // -1 and the walk ends at once.
            if (_remainingSlotDesc == -1)
            {
                var attribute =
                    RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId)
                        ?.GetElement("DeviceInfo")
                        ?.GetAttribute(RdmStaticDefs.Dmx512Footprint);
                if (attribute != null)
                    _remainingSlotDesc = ((RdmUInt16Attribute)attribute).Value;
            }

            // An Acknowledge leaves the state at RequestSlotDescriptions, so each reply leads to
            // the next slot.
            if (_remainingSlotDesc > 0)
            {
                _currentRequestState = RequestState.RequestSlotDescriptions;
                RdmRequestHelper.SendUShortPayloadGetParameterRequest(_currentDevice, PortDevice,
                    (ushort)RdmParameterId.SlotDescription, (ushort)(_remainingSlotDesc - 1),
                    _currentSubDeviceIndex);
                _remainingSlotDesc--;
            }
            else
            {
                // Resetting to -1 makes the next element's walk read its own footprint.
                _remainingSlotDesc = -1;
                _currentRequestState = RequestState.RequestMultiParameters;
                RequestNextMultiSupportedGetParameter();
            }
        }

        /// <summary>
        /// Asks about one unknown status id per call. When none remain, it saves all pending
        /// messages and returns to the multi queue.
        /// </summary>
        private void RequestStatusIdDescriptions()
        {
            // Requests use First() and are sent to sub-device 0. The Acknowledge handler removes
            // the id, so the set shrinks on each answered request.
            if (_unknownStatusMessageIds.Count > 0)
            {
                var statusMessageId = _unknownStatusMessageIds.First();
                RdmRequestHelper.SendUShortPayloadGetParameterRequest(_currentDevice, PortDevice,
                    (ushort)RdmParameterId.StatusIdDescription, (ushort)statusMessageId, 0);
                return;
            }

            // Descriptions are looked up on the root device element, even while a sub-device is
            // being walked.
            var deviceModelElementId = _currentDevice.ToRootDeviceModelElementId(PortDevice);
            foreach (var statusMessage in _pendingStatusMessages)
            {
                var statusMessageIdDescription = RdmModelHelper.GetStatusMessageIdDescription(deviceModelElementId,
                    statusMessage.StatusMessageId, RdmModelManager.RunTimeModel);
                RdmModelHelper.SaveStatusMessage(_currentDevice, PortDevice,
                    new RdmStatusMessageWrapper(statusMessage, statusMessageIdDescription), RdmModelManager);
            }

            _pendingStatusMessages.Clear();
            _currentRequestState = RequestState.RequestMultiParameters;
            RequestNextMultiSupportedGetParameter();
        }

        /// <summary>
        /// Sends the next simple GET, or starts the self-test or personality walk for that entry.
        /// An empty queue moves on to the multi queue.
        /// </summary>
        private void RequestNextSimpleSupportedGetParameter()
        {
            if (_simpleGetParameterQueue.Any())
            {
                var parameter = _simpleGetParameterQueue.Dequeue();
                switch (parameter)
                {
                    case RdmParameterId.SelfTestDescription:
                        RequestSelfTestDescription();
                        break;
                    case RdmParameterId.DmxPersonalityDescription:
                        RequestDmxPersonalityDescription();
                        break;
                    // StatusIdDescription is skipped here, because it is only asked for ids found
                    // in status messages.
                    case RdmParameterId.StatusIdDescription:
                        RequestNextSimpleSupportedGetParameter();
                        break;
                    // An Acknowledge for these falls to the default case, which stores the reply
                    // and leaves the state unchanged, so the next entry follows.
                    default:
                        RdmRequestHelper.SendDefaultGetParameterRequest(_currentDevice, PortDevice, (ushort)parameter,
                            _currentSubDeviceIndex);
                        break;
                }
            }
            else
            {
                RequestNextMultiSupportedGetParameter();
            }
        }

        /// <summary>
        /// Asks for self-test numbers 1 through 255 until a NACK sets the completed flag. For
        /// example, a device with two tests answers 1 and 2 and NACKs 3, which ends the walk.
        /// </summary>
        private void RequestSelfTestDescription()
        {
            // The byte check stops after number 255: 254 is incremented to 255 and sent, and the
            // next call sees 255 and ends.
            if (_currentSelfTestDescriptionNumber < 0xff && !_selfTestDescriptionQueryCompleted)
            {
                _currentRequestState = RequestState.RequestSelfTestDescription;
                _currentSelfTestDescriptionNumber++;
                RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice,
                    (ushort)RdmParameterId.SelfTestDescription, new[] { _currentSelfTestDescriptionNumber },
                    _currentSubDeviceIndex);
            }
            else
            {
                // Both markers are reset so the next element's walk starts again from number 1.
                _currentSelfTestDescriptionNumber = 0;
                _selfTestDescriptionQueryCompleted = false;
                _currentRequestState = RequestState.RequestSimpleParameters;
                RequestNextSimpleSupportedGetParameter();
            }
        }

        /// <summary>
        /// Asks for personality descriptions 1 through _dmxPersonalityCount. For example, a count
        /// of 3 sends 1, 2 and 3, and a count of 0 moves on at once.
        /// </summary>
        private void RequestDmxPersonalityDescription()
        {
            if (_currentDmxPersonalityDescriptionIndex < _dmxPersonalityCount)
            {
                _currentRequestState = RequestState.RequestDmxPersonalityDescription;
                _currentDmxPersonalityDescriptionIndex++;
                RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice,
                    (ushort)RdmParameterId.DmxPersonalityDescription,
                    new[] { _currentDmxPersonalityDescriptionIndex },
                    _currentSubDeviceIndex);
            }
            else
            {
                // The count is cleared as well. Each element's walk uses the value from its own
                // DeviceInfo reply.
                _dmxPersonalityCount = 0;
                _currentDmxPersonalityDescriptionIndex = 0;
                _currentRequestState = RequestState.RequestSimpleParameters;
                RequestNextSimpleSupportedGetParameter();
            }
        }

        /// <summary>
        /// Walks lock-state descriptions from the stored LockState attribute. It saves a local
        /// Unlocked entry first, then asks one index per call and returns to the simple queue when
        /// done.
        /// </summary>
        private void RequestLockStateDescription()
        {
            var existingDevice =
                RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId);
            // Without a stored LockState attribute the walk ends at once and nothing is sent.
            var lockStateEventOverview =
                existingDevice?.GetAttribute("LockState", "LockState") as
                    RdmLockStateEventAttribute;

            var isFinished = true;
            if (lockStateEventOverview != null)
            {
                var lockStateCount = lockStateEventOverview.LockStateCount;
                // The Unlocked entry, id 0, is written to the model locally and is never requested
                // from the device.
                if (_currentLockStateDescriptionIndex == 0)
                    RdmModelHelper.SaveLockStateDescription(existingDevice,
                        new RdmRawLockStateDescription
                        {
                            Description = ByteConversion.StringToByteArray("Unlocked"),
                            LockStateId = 0
                        });

                // The walk ends once the index has passed LockStateCount.
                isFinished = _currentLockStateDescriptionIndex > lockStateCount;
            }

            if (isFinished)
            {
                _currentLockStateDescriptionIndex = 0;
                _currentRequestState = RequestState.RequestSimpleParameters;
                RequestNextSimpleSupportedGetParameter();
            }
            else
            {
                _currentRequestState = RequestState.RequestLockStateDescriptions;
                _currentLockStateDescriptionIndex++;
                RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice,
                    (ushort)RdmParameterId.LockStateDescription,
                    new[] { _currentLockStateDescriptionIndex }, _currentSubDeviceIndex);
            }
        }

        /// <summary>
        /// Asks for a sensor definition per call, for indexes 0 up to SensorCount minus 1. Every
        /// reply, NACK or timeout counts one sensor off. For example, a SensorCount of 2 sends 0
        /// and 1, then returns to the multi queue.
        /// </summary>
        private void RequestSensorDefinition()
        {
            // The count is read only at the start of the walk. If the attribute is missing, the
            // count stays -1 and no definition is asked.
            if (_remainingSensors == -1)
            {
                var attribute =
                    RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId)
                        ?.GetAttribute("DeviceInfo", "SensorCount");
                if (attribute != null)
                    _remainingSensors = ((RdmByteAttribute)attribute).Value;
            }

            if (_remainingSensors > 0)
            {
                _currentRequestState = RequestState.RequestSensorDefinition;
                _currentSensorIndex++;
                RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice,
                    (ushort)RdmParameterId.SensorDefinition,
                    new[] { (byte)_currentSensorIndex }, _currentSubDeviceIndex);
            }
            else
            {
                // Both markers go back to -1, so a later sensor-value walk reads SensorCount again
                // and starts at index 0.
                _currentSensorIndex = -1;
                _remainingSensors = -1;
                _currentRequestState = RequestState.RequestMultiParameters;
                RequestNextMultiSupportedGetParameter();
            }
        }

        /// <summary>
        /// Walks SENSOR_VALUE the same way as the definitions, counting sensors from DeviceInfo. If
        /// the model element is missing, it logs an error and returns to the multi queue.
        /// </summary>
        private void RequestSensorValue()
        {
            var element = RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId);
            // A missing element ends the walk without touching the counters.
            if (element != null)
            {
                if (_remainingSensors == -1)
                {
                    var attribute = element.GetAttribute("DeviceInfo", "SensorCount");
                    if (attribute != null)
                        _remainingSensors = ((RdmByteAttribute)attribute).Value;
                    else
                        Log.Error(
                            $"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex} The 'Sensor Count' does not exist in the 'Device Info'.");
                }

                if (_remainingSensors > 0)
                {
                    _currentRequestState = RequestState.RequestSensorValue;
                    _currentSensorIndex++;
                    RdmRequestHelper.SendBytePayloadGetParameterRequest(_currentDevice, PortDevice,
                        (ushort)RdmParameterId.SensorValue,
                        new[] { (byte)_currentSensorIndex }, _currentSubDeviceIndex);
                }
                else
                {
                    _currentSensorIndex = -1;
                    _remainingSensors = -1;
                    _currentRequestState = RequestState.RequestMultiParameters;
                    RequestNextMultiSupportedGetParameter();
                }
            }
            else
            {
                Log.Error(
                    $"{_currentDevice.ManufacturerId:X4}:{_currentDevice.DeviceId:X8}:{_currentSubDeviceIndex} The TopologyElement with ID {_currentModelElementId} to save the sensor value for does not exist.");
                _currentRequestState = RequestState.RequestMultiParameters;
                RequestNextMultiSupportedGetParameter();
            }
        }

        /// <summary>
        /// Adds the parsed description as a child element when the payload could be read. It then
        /// returns to the description state so the next manufacturer PID is asked.
        /// </summary>
        private void SaveParameterDescription(RdmResponse response)
        {
            var element = RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId);
            var paramDesc =
                RdmResponseHelper.GetRdmParamDescFromResponsePayload(response.PayloadBytes,
                    PortDevice, element);
            if (paramDesc != null) element.AddElement(paramDesc);

            _currentRequestState = RequestState.RequestManufacturerSpecificParameterDescription;
        }

        /// <summary>
        /// Sends one PARAMETER_DESCRIPTION request per call. Once the queue is empty, it builds the
        /// GET queues and sends the first simple request in the same call.
        /// </summary>
        private void RequestNextParameterDescription()
        {
            if (_manufacturerSpecificPids.Any())
            {
                RdmRequestHelper.SendGetParameterDescription(_currentDevice, _manufacturerSpecificPids.Dequeue(),
                    PortDevice, _currentSubDeviceIndex);
            }
            else
            {
                PrepareRequestOfSimpleParameters();
                RequestNextSimpleSupportedGetParameter();
            }
        }

        /// <summary>
        /// Maps the PID to its attribute name and removes it from the current element's
        /// supported-parameters element, if that element exists.
        /// </summary>
        private void RemoveAttributeFromSupportedParameters(RdmParameterId parameterId)
        {
            var attributeName = RdmStaticDefs.GetSupportedParameterIdentifierByPid(parameterId);
            var supportedParameters =
                RdmModelManager.RunTimeModel.GetTopologyElement(_currentModelElementId)?.GetElement(
                    RdmStaticDefs.SupportedParametersPrefix);
            if (supportedParameters != null) supportedParameters.RemoveAttribute(attributeName);
        }
    }
}
