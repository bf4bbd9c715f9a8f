/*
 * Runs RDM discovery and device interrogation on one port as a state machine. K takes each
 * finished request and its response and sets the next DiscoveryState; D sends the request that
 * state calls for, so each D call depends on what K, a handler or a walker left in state. Branches
 * are walked depth first: the JEY from a branch's K() is pushed and its Left is searched, and
 * Right parts are popped once a branch ends. When a UID is found, the device is muted and queried
 * for device info, supported parameters, parameter descriptions, parameters and extended
 * parameters, and then each sub-device is queried the same way. Counters and queues in fields
 * carry each sub-walk across calls, and M resets them along with the branch search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Torverex.Base.Internal;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Contracts.Internal.Rdm.Model;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Contracts.Internal.RdmStructures;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;

namespace A;

/// <summary>
/// Subclasses can override the Handle*, Register*, FinishParameterQueries and OnBranchEmpty hooks.
/// The protected state, currentBranch and branchStack let them steer the walk.
/// </summary>
internal class RdmControllerStateMachine : JCY
{
    /// <summary>
    /// Each value picks what D sends next. The values are set by K, the handlers and the QueryNext*
    /// walkers, not in declaration order.
    /// </summary>
    protected enum DiscoveryState
    {
        UnmuteAll,
        DiscoverBranch,
        MuteDevice,
        GetDeviceInfo,
        GetSupportedParameters,
        GetParameterDescriptions,
        GetParameters,
        GetPersonalityDescriptions,
        GetSelfTestDescriptions,
        GetExtendedParameters,
        GetSensorDefinitions,
        GetSensorValues,
        GetSlotDescriptions,
        GetLockStateDescriptions,
        GetProductDetailIdList,
        GetLanguageCapabilities,
        GetSlotInfo,
        GetDefaultSlotValue,
        GetProxiedDevices,
        GetStatusMessages,
        GetStatusIdDescriptions
    }

    /// <summary>
    /// UID of the device being discovered or queried. It is set when a discovery response yields a
    /// RdmUniqueId, and M clears it to RdmUniqueId.Empty.
    /// </summary>
    protected RdmUniqueId currentUid;

    /// <summary>
    /// 1-based index of the last self-test description requested. It is incremented before each
    /// request and set back to 0 when the walk ends.
    /// </summary>
    private byte selfTestIndex;

    /// <summary>
    /// 1-based index of the last personality description requested. It runs from 1 up to
    /// personalityCount.
    /// </summary>
    private byte personalityIndex;

    /// <summary>
    /// Index of the last lock-state description requested; 0 means the walk has not started for
    /// this element.
    /// </summary>
    private byte lockStateIndex;

    /// <summary>
    /// Taken from the bi field of the device info response, or 0 when RdmModelHelper.K(packet)
    /// returns null.
    /// </summary>
    private byte personalityCount;

    /// <summary>
    /// Holds the JEY pairs whose Right part has not been searched yet. Popping one resumes the
    /// search there.
    /// </summary>
    protected readonly Stack<JEY> branchStack;

    /// <summary>
    /// Element that responses are stored against: the root id after a mute ack, and a sub-device id
    /// after RegisterSubDevice.
    /// </summary>
    private RdmModelElementId currentElementId;

    protected REY currentBranch;

    protected DiscoveryState state;

    /// <summary>
    /// 0 while the root is queried. ContinueWithNextSubDevice raises it to 1, 2, ... and stops
    /// before 512.
    /// </summary>
    private ushort subDeviceIndex;

    /// <summary>
    /// Status IDs from the last status message reply that have no predefined description. Being a
    /// set, each ID is requested once, and each is removed when its description is acknowledged.
    /// </summary>
    private readonly HashSet<RdmStatusMessageId> unknownStatusIds = new HashSet<RdmStatusMessageId>();

    private readonly List<RdmStatusMessage> statusMessages = new List<RdmStatusMessage>();

    /// <summary>
    /// -1 means the slot count has not been read from the model yet. After that it counts down as
    /// slot descriptions are requested.
    /// </summary>
    private int slotCount = -1;

    private Queue<RdmParameterId> pendingParameters = new Queue<RdmParameterId>();

    private Queue<RdmParameterId> pendingExtendedParameters = new Queue<RdmParameterId>();

    private Queue<ushort> pendingParameterDescriptions = new Queue<ushort>();

    /// <summary>
    /// -1 means not yet read. Otherwise it is decremented by every ack, nack or missing response to
    /// a sensor request, so the walk ends even when sensors do not answer.
    /// </summary>
    private int sensorCount = -1;

    /// <summary>
    /// Sent as the sensor number. It goes from -1 to 0 on the first request, so a count of 3 sends
    /// 0, 1 and 2.
    /// </summary>
    private int sensorIndex = -1;

    /// <summary>
    /// -1 until ContinueWithNextSubDevice reads the sub-device count from the model.
    /// RegisterSubDevice decrements it for each sub-device that answers device info.
    /// </summary>
    private int remainingSubDevices = -1;

    /// <summary>
    /// First sub-device registered for the current root. Later sub-devices are compared with it so
    /// that matching ones can skip the supported parameter and description requests.
    /// </summary>
    private RdmModelElementId? firstSubDeviceId;

    private bool selfTestDescriptionsAborted;

    /// <summary>
    /// Always true, so a NACK to any self-test description ends that walk. A missing response does
    /// not end it.
    /// </summary>
    internal bool AbortSelfTestDescriptionsOnNack => true;

    private bool HasSubDevices => remainingSubDevices > 0;

    public event EventHandler<RdmDeviceDiscoveryEventArgs> DeviceDiscovery;

    public event EventHandler<RdmRootDeviceRediscoveredEventArgs> RootDeviceRediscovered;

    public RdmControllerStateMachine(NTY helper)
        : base(helper)
    {
        // The root branch spans the two fixed UIDs. The stack starts with the JEY from its K(), so
        // the first empty branch pops to that pair's Right.
        currentBranch = new REY(new RdmUniqueId(4294967296u), new RdmUniqueId(140737488355327L));
        branchStack = new Stack<JEY>();
        branchStack.Push(currentBranch.K());
        state = DiscoveryState.UnmuteAll;
    }

    public override void Dispose()
    {
    }

    /// <summary>
    /// Turns the outcome of the last request into the next state. A null packet leaves everything
    /// unchanged. After an unmute request, branch discovery starts whatever came back.
    /// </summary>
    public override void K(XEY evt, QEY lastPacket)
    {
        if (lastPacket == null)
        {
            return;
        }

        if (evt.RequestStruct.bz == RdmParameterId.DiscoveryUnmute)
        {
            state = DiscoveryState.DiscoverBranch;
            return;
        }

        switch (lastPacket.ResponseKind)
        {
            // When currentBranch.get_K() is false, the branch is split and the search goes Left.
            // Otherwise, if BTY.K yields a UID, the next pending Right part becomes currentBranch
            // before muting the device, so discovery resumes past it later. If no UID comes out,
            // the branch is split further.
            case MXY.D:
                state = DiscoveryState.DiscoverBranch;
                if (!currentBranch.get_K())
                {
                    JEY split = currentBranch.K();
                    branchStack.Push(split);
                    currentBranch = split.Left;
                }
                else if (BTY.K((FEY)lastPacket.MessageStruct) is RdmUniqueId uid)
                {
                    if (branchStack.Count > 0)
                    {
                        currentBranch = branchStack.Pop().Right;
                    }

                    currentUid = uid;
                    state = DiscoveryState.MuteDevice;
                }
                else
                {
                    JEY split2 = currentBranch.K();
                    branchStack.Push(split2);
                    currentBranch = split2.Left;
                }

                break;
            // This response kind always splits the current branch and descends into its Left part.
            case MXY.M:
                {
                    JEY split2 = currentBranch.K();
                    branchStack.Push(split2);
                    currentBranch = split2.Left;
                    state = DiscoveryState.DiscoverBranch;
                    break;
                }
            // A missing response to a discovery request means the branch is empty. OnBranchEmpty
            // runs before the pop so overrides still see that branch, and with nothing left on the
            // stack, H() is called. A missing response to any other request goes to
            // HandleNoResponse.
            case MXY.K:
                if (evt.RequestStruct.bx == KXY.Discovery)
                {
                    if (branchStack.Count > 0)
                    {
                        OnBranchEmpty(currentBranch);
                        currentBranch = branchStack.Pop().Right;
                        state = DiscoveryState.DiscoverBranch;
                    }
                    else
                    {
                        H();
                    }
                }
                else
                {
                    HandleNoResponse(evt);
                }

                break;
            case MXY.S:
                HandleResponse(evt, lastPacket);
                break;
        }
    }

    /// <summary>
    /// Maps the PID of an unanswered request to the state that moves its walk on. The sensor cases
    /// decrement sensorCount so a silent sensor still counts toward the end of its walk.
    /// </summary>
    private void HandleNoResponse(XEY request)
    {
        RdmParameterId parameterId = request.RequestStruct.bz;
        switch (parameterId)
        {
            case RdmParameterId.SensorDefinition:
                sensorCount--;
                state = DiscoveryState.GetSensorDefinitions;
                return;
            // selfTestDescriptionsAborted is not set here, so the next index is still requested,
            // up to 255.
            case RdmParameterId.SelfTestDescription:
                state = DiscoveryState.GetSelfTestDescriptions;
                return;
            case RdmParameterId.DmxPersonalityDescription:
                state = DiscoveryState.GetPersonalityDescriptions;
                return;
            case RdmParameterId.LockStateDescription:
                state = DiscoveryState.GetLockStateDescriptions;
                return;
            case RdmParameterId.SensorValue:
                sensorCount--;
                state = DiscoveryState.GetSensorValues;
                return;
            // A missing factory defaults reply is replaced by a GET response built here, with a
            // one-byte false payload, and stored like a real answer. The message length is 25 and
            // the packet length is 27 (messageLength + 2). bu and bv are swapped from the request.
            case RdmParameterId.FactoryDefaults:
                {
                    byte messageLength = 25;
                    RdmModelElementId elementId = currentElementId;
                    BEY header = default(BEY);
                    header.bx = KXY.GetResponse;
                    header.bu = request.RequestStruct.bv;
                    header.bt = messageLength;
                    header.O = 1;
                    header.bz = RdmParameterId.FactoryDefaults;
                    header.J = 1;
                    header.S = request.SourcePort;
                    header.K = 1;
                    header.bv = request.RequestStruct.bu;
                    header.bw = request.RequestStruct.bw;
                    header.M = request.RequestStruct.M;
                    QEY packet = new QEY(header, BitConverter.GetBytes(false), request.DestinationPort, (byte)(messageLength + 2), MXY.S, request.PacketId);
                    global::Torverex.Devices.Rdm.Logic.RdmModelHelper.K(elementId, packet, RdmModelManager);
                    state = DiscoveryState.GetParameters;
                    break;
                }
            // The unanswered PID was already dequeued, so going back to this state requests the
            // next description.
            case RdmParameterId.ParameterDescription:
                state = DiscoveryState.GetParameterDescriptions;
                break;
            // Any other PID raises device-lost through Q for the current UID and sub-device, and
            // state is left as it was.
            default:
                Q(new RdmDeviceLostEventArgs(currentUid.ToFixtureIdentifier(subDeviceIndex), PortDevice));
                break;
        }
    }

    /// <summary>
    /// Sends the request for the current state. Walker states call their QueryNext* method, which
    /// can move state on and chain straight into the next walker when its own list is empty.
    /// </summary>
    public override void D()
    {
        switch (state)
        {
            case DiscoveryState.UnmuteAll:
                VTY.K(PortDevice);
                break;
            case DiscoveryState.DiscoverBranch:
                VTY.K(currentBranch, PortDevice);
                break;
            case DiscoveryState.MuteDevice:
                VTY.K(currentUid, PortDevice);
                break;
            case DiscoveryState.GetDeviceInfo:
                VTY.D(currentUid, PortDevice, subDeviceIndex);
                break;
            case DiscoveryState.GetSupportedParameters:
                VTY.K(currentUid, PortDevice, subDeviceIndex);
                break;
            case DiscoveryState.GetProductDetailIdList:
                VTY.M(currentUid, PortDevice, 28672, subDeviceIndex);
                break;
            case DiscoveryState.GetLanguageCapabilities:
                VTY.M(currentUid, PortDevice, 40960, subDeviceIndex);
                break;
            case DiscoveryState.GetDefaultSlotValue:
                VTY.M(currentUid, PortDevice, 8705, subDeviceIndex);
                break;
            case DiscoveryState.GetProxiedDevices:
                VTY.M(currentUid, PortDevice, 4096, subDeviceIndex);
                break;
            case DiscoveryState.GetSlotInfo:
                VTY.M(currentUid, PortDevice, 8193, subDeviceIndex);
                break;
            case DiscoveryState.GetParameterDescriptions:
                QueryNextParameterDescription();
                break;
            case DiscoveryState.GetParameters:
                QueryNextParameter();
                break;
            case DiscoveryState.GetPersonalityDescriptions:
                QueryNextPersonalityDescription();
                break;
            case DiscoveryState.GetSelfTestDescriptions:
                QueryNextSelfTestDescription();
                break;
            case DiscoveryState.GetExtendedParameters:
                QueryNextExtendedParameter();
                break;
            case DiscoveryState.GetSensorDefinitions:
                QueryNextSensorDefinition();
                break;
            case DiscoveryState.GetSensorValues:
                QueryNextSensorValue();
                break;
            case DiscoveryState.GetSlotDescriptions:
                QueryNextSlotDescription();
                break;
            case DiscoveryState.GetLockStateDescriptions:
                QueryNextLockStateDescription();
                break;
            // Messages collected from an earlier reply are dropped before a fresh status message
            // request, which carries the single payload byte 2.
            case DiscoveryState.GetStatusMessages:
                statusMessages.Clear();
                VTY.K(currentUid, PortDevice, 12288, new byte[1] { 2 }, subDeviceIndex);
                break;
            case DiscoveryState.GetStatusIdDescriptions:
                QueryNextStatusIdDescription();
                break;
        }
    }

    /// <summary>
    /// Returns to UnmuteAll with every counter at its not-loaded value and all queues empty. The
    /// stack is seeded with a JEY whose two parts are both the root branch, so the first empty
    /// branch pops back to the full root range.
    /// </summary>
    public override void M()
    {
        state = DiscoveryState.UnmuteAll;
        currentUid = RdmUniqueId.Empty;
        personalityCount = 0;
        personalityIndex = 0;
        selfTestIndex = 0;
        lockStateIndex = 0;
        slotCount = -1;
        currentElementId = default(RdmModelElementId);
        sensorCount = -1;
        sensorIndex = -1;
        remainingSubDevices = -1;
        subDeviceIndex = 0;
        selfTestDescriptionsAborted = false;
        pendingParameters.Clear();
        pendingExtendedParameters.Clear();
        pendingParameterDescriptions.Clear();
        statusMessages.Clear();
        unknownStatusIds.Clear();
        currentBranch = new REY(new RdmUniqueId(4294967296u), new RdmUniqueId(140737488355327L));
        branchStack.Clear();
        branchStack.Push(new JEY(currentBranch, currentBranch));
    }

    /// <summary>
    /// Goes straight to DiscoverBranch and not to UnmuteAll, so the search goes on from
    /// currentBranch, which was already moved past the last device found. D is called at once to
    /// send the branch request.
    /// </summary>
    protected void RestartDiscovery()
    {
        remainingSubDevices = -1;
        subDeviceIndex = 0;
        state = DiscoveryState.DiscoverBranch;
        D();
    }

    /// <summary>
    /// Hook called with the branch that got no discovery response, before the next Right part
    /// replaces it.
    /// </summary>
    protected virtual void OnBranchEmpty(REY branch)
    {
    }

    /// <summary>
    /// Handles a NACK by choosing how each walk continues. The reason is read only when
    /// packet.get_K() returns 2, from the first two payload bytes passed in reverse order to
    /// ByteConversion.ToUInt16.
    /// </summary>
    protected virtual void HandleNack(QEY packet, BEY header, XEY request)
    {
        RdmNackReason? nackReason = null;
        if (packet.get_K() == 2)
        {
            nackReason = (RdmNackReason)ByteConversion.ToUInt16(new byte[2] { packet.PayloadBytes[1], packet.PayloadBytes[0] }, 0);
        }

        switch (header.bz)
        {
            case RdmParameterId.SensorDefinition:
                sensorCount--;
                state = DiscoveryState.GetSensorDefinitions;
                break;
            case RdmParameterId.SensorValue:
                sensorCount--;
                state = DiscoveryState.GetSensorValues;
                break;
            case RdmParameterId.SelfTestDescription:
                if (AbortSelfTestDescriptionsOnNack)
                {
                    selfTestDescriptionsAborted = true;
                }

                state = DiscoveryState.GetSelfTestDescriptions;
                break;
            case RdmParameterId.DmxPersonalityDescription:
                state = DiscoveryState.GetPersonalityDescriptions;
                break;
            case RdmParameterId.LockStateDescription:
                state = DiscoveryState.GetLockStateDescriptions;
                break;
            case RdmParameterId.SlotDescription:
                // A slot without description goes on to the next slot, so the walk ends with its
                // count back at -1.
                state = DiscoveryState.GetSlotDescriptions;
                break;
            // A sub-device index out of range while sub-devices remain skips to extended
            // parameters. Any other device info NACK continues with parameter queries.
            case RdmParameterId.DeviceInfo:
                if (HasSubDevices && nackReason.HasValue && nackReason == RdmNackReason.SubDeviceOutOfRange)
                {
                    state = DiscoveryState.GetExtendedParameters;
                }
                else
                {
                    state = DiscoveryState.GetParameters;
                }

                break;
            // Only logs. state stays GetParameterDescriptions, the state in which this request is
            // sent, so the next description follows.
            case RdmParameterId.ParameterDescription:
                LogUnknownParameterId(ByteConversion.ToUInt16(request.Payload, 0));
                break;
            // When header.bw is 0 and the reason is SubDeviceOutOfRange, the PID is logged and its
            // attribute removed. In every case the parameter walk continues.
            case RdmParameterId.SubDeviceStatusReportThreshold:
                if (header.bw == 0 && nackReason.HasValue && nackReason == RdmNackReason.SubDeviceOutOfRange)
                {
                    JCY.L.Error(string.Format(LFD.K(3338), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex));
                    RemoveParameterAttribute(header.bz);
                }

                state = DiscoveryState.GetParameters;
                break;
            // Without a supported parameter list, no descriptions are fetched, and the queues are
            // built from what the model already holds.
            case RdmParameterId.SupportedParameters:
                PrepareParameterQueues();
                break;
            // With no reason, the default text from LFD.K(3512) is logged. An UnknownPid reason
            // also removes the PID's attribute. NACKs for the three listed PIDs are logged only as
            // warnings.
            default:
                {
                    string value = LFD.K(3512);
                    if (nackReason.HasValue)
                    {
                        value = Enum.GetName(typeof(RdmNackReason), nackReason);
                        if (nackReason == RdmNackReason.UnknownPid)
                        {
                            RemoveParameterAttribute(header.bz);
                        }
                    }

                    if (header.bz == RdmParameterId.SoftwareVersionLabel || header.bz == RdmParameterId.IdentifyDevice || header.bz == RdmParameterId.DmxStartAddress)
                    {
                        JCY.L.Warn(string.Format(LFD.K(3727), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex, header.bz.ToFriendlyString()));
                    }
                    else
                    {
                        JCY.L.Error(string.Format(LFD.K(3541), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex, value, header.bz.ToFriendlyString()));
                    }

                    state = DiscoveryState.GetParameters;
                    break;
                }
        }
    }

    /// <summary>
    /// Stores a partial reply without changing state. Status messages from each chunk are
    /// collected, and the final ACK decides which IDs need descriptions.
    /// </summary>
    protected virtual void HandleAckOverflow(QEY packet, BEY header, XEY request)
    {
        switch (header.bz)
        {
            case RdmParameterId.SupportedParameters:
                RdmModelHelper.K(currentElementId, packet, RdmModelManager);
                break;
            case RdmParameterId.ProxiedDevices:
            case RdmParameterId.SlotInfo:
            case RdmParameterId.DefaultSlotValue:
            case RdmParameterId.ProductDetailIdList:
            case RdmParameterId.LanguageCapabilities:
                RdmModelHelper.K(currentElementId, packet, RdmModelManager);
                break;
            case RdmParameterId.StatusMessages:
                {
                    RdmStatusMessage[] array = BTY.K(packet);
                    if (array != null)
                    {
                        statusMessages.AddRange(array);
                    }

                    break;
                }
            default:
                JCY.L.Error(string.Format(LFD.K(3893), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex, header.bz.ToFriendlyString()));
                break;
        }
    }

    /// <summary>
    /// Stores an acknowledged reply and moves the walks on. For PIDs that leave state unchanged,
    /// the walker that sent the request continues on the next D.
    /// </summary>
    protected virtual void HandleAck(QEY packet, BEY header, XEY request)
    {
        switch (header.bz)
        {
            case RdmParameterId.DiscoveryMute:
                RegisterRootDevice(currentUid);
                state = DiscoveryState.GetDeviceInfo;
                return;
            // flag is true for the root and for the first sub-device. A later sub-device that
            // RdmModelHelper.K reports as matching the first one reuses its queues through
            // PrepareParameterQueues and skips the supported parameter and description requests.
            case RdmParameterId.DeviceInfo:
                {
                    bool flag = true;
                    if (HasSubDevices)
                    {
                        RegisterSubDevice(subDeviceIndex);
                        flag = currentElementId.Equals(firstSubDeviceId);
                    }

                    RdmModelHelper.K(currentElementId, packet, RdmModelManager);
                    RdmModelHelper.K(currentElementId, RdmModelManager.RunTimeModel);
                    ZEY? zEY = RdmModelHelper.K(packet);
                    personalityCount = (byte)(zEY.HasValue ? zEY.Value.bi : 0);
                    if (flag)
                    {
                        state = DiscoveryState.GetSupportedParameters;
                    }
                    else if (firstSubDeviceId.HasValue && RdmModelHelper.K(firstSubDeviceId.Value, currentElementId, RdmModelManager.RunTimeModel))
                    {
                        PrepareParameterQueues();
                    }
                    else
                    {
                        state = DiscoveryState.GetSupportedParameters;
                    }

                    break;
                }
            case RdmParameterId.SupportedParameters:
                RdmModelHelper.K(currentElementId, packet, RdmModelManager);
                pendingParameterDescriptions = new Queue<ushort>(RdmModelHelper.K(currentElementId, RdmModelManager.RunTimeModel));
                state = DiscoveryState.GetParameterDescriptions;
                break;
            case RdmParameterId.ParameterDescription:
                AddParameterDescription(packet);
                break;
            // state is still GetSensorDefinitions, set before the request, so the next sensor
            // follows. The same holds for sensor values.
            case RdmParameterId.SensorDefinition:
                sensorCount--;
                RdmModelHelper.K(currentElementId, packet, RdmModelManager);
                break;
            case RdmParameterId.SensorValue:
                sensorCount--;
                RdmModelHelper.K(currentElementId, packet, RdmModelManager);
                break;
            case RdmParameterId.LockState:
                RdmModelHelper.K(currentElementId, packet, RdmModelManager);
                state = DiscoveryState.GetLockStateDescriptions;
                break;
            // IDs are collected from all messages gathered so far, including overflow chunks, and
            // are taken from statusMessages, not only from this reply.
            case RdmParameterId.StatusMessages:
                {
                    unknownStatusIds.Clear();
                    RdmStatusMessage[] array = BTY.K(packet);
                    if (array != null)
                    {
                        statusMessages.AddRange(array);
                        foreach (RdmStatusMessage item in statusMessages)
                        {
                            RdmStatusMessageIdDescription rdmStatusMessageIdDescription = RdmStatusMessageIdDescription.FindPredefinedStatusId(item.StatusMessageId);
                            if (rdmStatusMessageIdDescription == null)
                            {
                                unknownStatusIds.Add(item.StatusMessageId);
                            }
                        }
                    }

                    state = DiscoveryState.GetStatusIdDescriptions;
                    break;
                }
            // Relies on First() giving the same ID as when the request was built, because the set
            // is not changed in between. That ID gets the description and is then removed.
            case RdmParameterId.StatusIdDescription:
                if (unknownStatusIds.Count > 0)
                {
                    RdmStatusMessageId rdmStatusMessageId = unknownStatusIds.First();
                    RdmModelHelper.K(currentElementId, packet, rdmStatusMessageId, RdmModelManager);
                    unknownStatusIds.Remove(rdmStatusMessageId);
                }

                state = DiscoveryState.GetStatusIdDescriptions;
                break;
            case RdmParameterId.ProxiedDevices:
            case RdmParameterId.SlotInfo:
            case RdmParameterId.DefaultSlotValue:
            case RdmParameterId.ProductDetailIdList:
            case RdmParameterId.LanguageCapabilities:
                RdmModelHelper.K(currentElementId, packet, RdmModelManager);
                state = DiscoveryState.GetExtendedParameters;
                break;
            case RdmParameterId.QueuedMesssage:
                break;
            default:
                RdmModelHelper.K(currentElementId, packet, RdmModelManager);
                break;
        }
    }

    /// <summary>
    /// An ack timer reply is not waited for; the walk moves on to the next parameter.
    /// </summary>
    protected virtual void HandleAckTimer(QEY packet, BEY header, XEY request)
    {
        state = DiscoveryState.GetParameters;
    }

    /// <summary>
    /// Sets the root element as current and clears sub-device progress. The started event is raised
    /// only for an element not yet in the run-time model, so a rediscovered device raises none
    /// here.
    /// </summary>
    protected virtual void RegisterRootDevice(RdmUniqueId uid)
    {
        currentElementId = RdmModelExtensions.K(uid, PortDevice);
        remainingSubDevices = -1;
        subDeviceIndex = 0;
        if (RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId) == null)
        {
            RdmTopologyElement rdmTopologyElement = new RdmTopologyElement(currentElementId, DateTime.Now, PortDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel);
            OnDiscoveryStarted(rdmTopologyElement, PortDevice, DiscoveryType.CompleteDiscovery);
        }
    }

    /// <summary>
    /// Counts down remaining sub-devices and raises a started event for each one. firstSubDeviceId
    /// is only set if it is still null.
    /// </summary>
    protected virtual void RegisterSubDevice(ushort index)
    {
        remainingSubDevices--;
        subDeviceIndex = index;
        currentElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.SubDevice)
        {
            PortId = PortDevice.PortId,
            ManufacturerId = currentUid.ManufacturerId,
            DeviceId = currentUid.DeviceId,
            SubDeviceIndex = index
        };
        RdmTopologyElement subDeviceElement = new RdmTopologyElement(currentElementId, DateTime.Now, PortDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel);
        OnDiscoveryStarted(subDeviceElement, PortDevice, DiscoveryType.CompleteDiscovery);
        firstSubDeviceId = firstSubDeviceId ?? currentElementId;
    }

    /// <summary>
    /// Passes each PID from GetSupportedParameterList(element, false, true) to RdmModelHelper.K for
    /// the current element, then moves on to the next sub-device or to completion.
    /// </summary>
    protected virtual void FinishParameterQueries()
    {
        foreach (RdmParameterId item in RdmModelHelper.GetSupportedParameterList(RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId), false, true))
        {
            RdmModelHelper.K(currentElementId, item, RdmModelManager);
        }

        ContinueWithNextSubDevice();
    }

    protected virtual void OnRootDeviceRediscovered(RdmRootDeviceRediscoveredEventArgs args)
    {
        RootDeviceRediscovered?.Invoke(this, args);
    }

    protected void OnDiscoveryStarted(RdmTopologyElement element, NTY port, DiscoveryType discoveryType, bool flag = false)
    {
        DeviceDiscovery?.Invoke(this, new RdmDeviceDiscoveryEventArgs(element, port, discoveryType, RdmDeviceDiscoveryEventType.DiscoveryStarted, flag));
    }

    protected void OnDiscoveryCompleted(RdmTopologyElement element, NTY port, DiscoveryType discoveryType, bool flag = false)
    {
        DeviceDiscovery?.Invoke(this, new RdmDeviceDiscoveryEventArgs(element, port, discoveryType, RdmDeviceDiscoveryEventType.DiscoveryCompleted, flag));
    }

    /// <summary>
    /// Dispatches on header.S cast to SXY. Any value without a case is logged, and state is left
    /// unchanged.
    /// </summary>
    private void HandleResponse(XEY request, QEY response)
    {
        BEY header = (BEY)response.MessageStruct;
        switch ((SXY)header.S)
        {
            case SXY.M:
                HandleNack(response, header, request);
                break;
            case SXY.K:
                HandleAck(response, header, request);
                break;
            case SXY.S:
                HandleAckOverflow(response, header, request);
                break;
            case SXY.D:
                HandleAckTimer(response, header, request);
                break;
            default:
                JCY.P.Error(LFD.K(4059));
                break;
        }
    }

    /// <summary>
    /// Logs only PIDs that are not RdmParameterId members. After the byte swap on little-endian
    /// hosts, the value picks one of three labels: up to 32767, up to 65503, or above. For example,
    /// 32768 takes the middle label.
    /// </summary>
    private void LogUnknownParameterId(ushort parameterId)
    {
        if (!Enum.IsDefined(typeof(RdmParameterId), parameterId))
        {
            if (global::Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian)
            {
                parameterId = global::Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(parameterId);
            }

            string text = ((parameterId <= 32767) ? LFD.K(4176) : (parameterId <= 65503 ? LFD.K(4197) : LFD.K(4244)));
            JCY.L.Warn(string.Format(LFD.K(4275), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex, parameterId, text));
        }
    }

    /// <summary>
    /// Builds the extended queue from RdmModelHelper.cco and the regular queue from the returned
    /// set plus the two PIDs that are always queried, so they appear once even if already present.
    /// Nothing is sent here; callers call QueryNextParameter or leave it to D.
    /// </summary>
    private void PrepareParameterQueues()
    {
        pendingParameterDescriptions.Clear();
        pendingExtendedParameters = new Queue<RdmParameterId>(RdmModelHelper.cco(currentElementId, RdmModelManager));
        HashSet<RdmParameterId> hashSet = RdmModelHelper.K(currentElementId, RdmModelManager);
        hashSet.Add(RdmParameterId.SoftwareVersionLabel);
        hashSet.Add(RdmParameterId.IdentifyDevice);
        pendingParameters = new Queue<RdmParameterId>(hashSet);
        state = DiscoveryState.GetParameters;
    }

    /// <summary>
    /// Sends the next extended request or, once the queue is empty, finishes the element. Queued
    /// message entries are skipped by recursion. Status messages are requested for sub-device 0. A
    /// PID with no case here sends nothing on this call.
    /// </summary>
    private void QueryNextExtendedParameter()
    {
        if (pendingExtendedParameters.Any())
        {
            RdmParameterId rdmParameterId = pendingExtendedParameters.Dequeue();
            switch (rdmParameterId)
            {
                case RdmParameterId.SensorDefinition:
                    QueryNextSensorDefinition();
                    return;
                case RdmParameterId.QueuedMesssage:
                    QueryNextExtendedParameter();
                    return;
                case RdmParameterId.StatusMessages:
                    statusMessages.Clear();
                    VTY.K(currentUid, PortDevice, (ushort)rdmParameterId, new byte[1] { 2 }, 0);
                    break;
                case RdmParameterId.ProxiedDevices:
                case RdmParameterId.SlotInfo:
                case RdmParameterId.DefaultSlotValue:
                case RdmParameterId.ProductDetailIdList:
                case RdmParameterId.LanguageCapabilities:
                    VTY.M(currentUid, PortDevice, (ushort)rdmParameterId, subDeviceIndex);
                    break;
                case RdmParameterId.SlotDescription:
                    QueryNextSlotDescription();
                    break;
                case RdmParameterId.SensorValue:
                    QueryNextSensorValue();
                    break;
            }

            return;
        }

        FinishParameterQueries();
    }

    /// <summary>
    /// Moves from one sub-device to the next and then finishes the root. Example with a count of 2:
    /// index 1 is requested; its device info ack takes remaining to 1. On return, sub-device 1 is
    /// completed and index 2 is requested; its ack takes remaining to 0. On the last return,
    /// sub-device 2 and then the root are completed, and discovery restarts.
    /// </summary>
    private void ContinueWithNextSubDevice()
    {
        // Runs once per root. A missing attribute leaves the count at -1, which skips straight to
        // root completion.
        if (remainingSubDevices == -1)
        {
            RdmElement element = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId)?.GetElement(LFD.K(4386));
            if (element != null)
            {
                RdmAttributeBase rdmAttributeBase = element.GetAttribute(LFD.K(4407));
                if (rdmAttributeBase != null)
                {
                    remainingSubDevices = ((AUY)rdmAttributeBase).Value;
                }
                else
                {
                    JCY.L.Error(string.Format(LFD.K(4438), currentUid.ManufacturerId, currentUid.DeviceId));
                }
            }

            subDeviceIndex = 0;
            firstSubDeviceId = null;
        }

        // A device info NACK does not register its sub-device, so remaining is not decremented and
        // the next index is tried. The 512 bound stops this loop.
        if (remainingSubDevices > 0 && subDeviceIndex < 512)
        {
            if (subDeviceIndex > 0)
            {
                RdmModelElementId subDeviceId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.SubDevice)
                {
                    ManufacturerId = currentUid.ManufacturerId,
                    DeviceId = currentUid.DeviceId,
                    PortId = PortDevice.PortId,
                    SubDeviceIndex = subDeviceIndex
                };
                RdmTopologyElement rdmTopologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(subDeviceId);
                if (rdmTopologyElement != null)
                {
                    global::Torverex.Devices.Rdm.Logic.RdmModelHelper.K(rdmTopologyElement, true);
                    OnDiscoveryCompleted(rdmTopologyElement, PortDevice, DiscoveryType.CompleteDiscovery);
                }
            }

            subDeviceIndex++;
            VTY.D(currentUid, PortDevice, subDeviceIndex);
            return;
        }

        // Completes the last sub-device queried, if there was one, before the root is completed.
        if (subDeviceIndex > 0 && subDeviceIndex < 512)
        {
            RdmModelElementId subDeviceId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.SubDevice)
            {
                ManufacturerId = currentUid.ManufacturerId,
                DeviceId = currentUid.DeviceId,
                PortId = PortDevice.PortId,
                SubDeviceIndex = subDeviceIndex
            };
            RdmTopologyElement rdmTopologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(subDeviceId);
            if (rdmTopologyElement != null)
            {
                global::Torverex.Devices.Rdm.Logic.RdmModelHelper.K(rdmTopologyElement, true);
                OnDiscoveryCompleted(rdmTopologyElement, PortDevice, DiscoveryType.CompleteDiscovery);
            }
        }

        RdmModelElementId rootId = RdmModelExtensions.K(currentUid, PortDevice);
        RdmTopologyElement rdmTopologyElement2 = RdmModelManager.RunTimeModel.GetTopologyElement(rootId);
        if (rdmTopologyElement2 != null)
        {
            global::Torverex.Devices.Rdm.Logic.RdmModelHelper.K(rdmTopologyElement2, true);
            OnDiscoveryCompleted(rdmTopologyElement2, PortDevice, DiscoveryType.CompleteDiscovery);
            global::Torverex.Devices.Rdm.Logic.RdmModelHelper.D(rootId, RdmModelManager.RunTimeModel);
        }

        RestartDiscovery();
    }

    /// <summary>
    /// Reads the slot count once, then requests slot descriptions from the highest index down: a
    /// count of 3 sends 2, 1 and 0. A zero or missing count goes straight on to the extended
    /// parameters.
    /// </summary>
    private void QueryNextSlotDescription()
    {
        if (slotCount == -1)
        {
            RdmElement element = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId)?.GetElement(LFD.K(4386));
            RdmAttributeBase rdmAttributeBase = element?.GetAttribute(LFD.K(4586));
            if (rdmAttributeBase != null)
            {
                slotCount = ((AUY)rdmAttributeBase).Value;
            }
        }

        if (slotCount > 0)
        {
            state = DiscoveryState.GetSlotDescriptions;
            VTY.M(currentUid, PortDevice, 8449, (ushort)(slotCount - 1), subDeviceIndex);
            slotCount--;
        }
        else
        {
            slotCount = -1;
            state = DiscoveryState.GetExtendedParameters;
            QueryNextExtendedParameter();
        }
    }

    /// <summary>
    /// Requests the description of one unknown status ID at a time, for sub-device 0. When none
    /// remain, each collected message is stored with its looked-up description, the list is cleared
    /// and the extended walk continues.
    /// </summary>
    private void QueryNextStatusIdDescription()
    {
        if (unknownStatusIds.Count > 0)
        {
            RdmStatusMessageId rdmStatusMessageId = unknownStatusIds.First();
            VTY.M(currentUid, PortDevice, 12544, (ushort)rdmStatusMessageId, 0);
        }
        else
        {
            foreach (RdmStatusMessage statusMessage in statusMessages)
            {
                RdmStatusMessageIdDescription description = global::Torverex.Devices.Rdm.Logic.RdmModelHelper.K(RdmModelExtensions.K(currentUid, PortDevice), statusMessage.StatusMessageId, RdmModelManager.RunTimeModel);
                global::Torverex.Devices.Rdm.Logic.RdmModelHelper.K(currentUid, PortDevice, new RdmStatusMessageWrapper(statusMessage, description), RdmModelManager);
            }

            statusMessages.Clear();
            state = DiscoveryState.GetExtendedParameters;
            QueryNextExtendedParameter();
        }
    }

    /// <summary>
    /// Dequeues the next parameter. Self-test and personality descriptions start their own walks,
    /// status ID descriptions are skipped because the status message path requests them, and every
    /// other PID gets one request. An empty queue moves on to the extended parameters.
    /// </summary>
    private void QueryNextParameter()
    {
        if (pendingParameters.Any())
        {
            RdmParameterId rdmParameterId = pendingParameters.Dequeue();
            switch (rdmParameterId)
            {
                case RdmParameterId.SelfTestDescription:
                    QueryNextSelfTestDescription();
                    return;
                case RdmParameterId.StatusIdDescription:
                    QueryNextParameter();
                    return;
            }

            if (rdmParameterId == RdmParameterId.DmxPersonalityDescription)
            {
                QueryNextPersonalityDescription();
            }
            else
            {
                VTY.M(currentUid, PortDevice, (ushort)rdmParameterId, subDeviceIndex);
            }
        }
        else
        {
            QueryNextExtendedParameter();
        }
    }

    /// <summary>
    /// Requests self-test descriptions 1 to 255 until a NACK sets the abort flag. Ending the walk
    /// resets the index and the flag for the next element.
    /// </summary>
    private void QueryNextSelfTestDescription()
    {
        if (selfTestIndex < byte.MaxValue && !selfTestDescriptionsAborted)
        {
            state = DiscoveryState.GetSelfTestDescriptions;
            selfTestIndex++;
            VTY.K(currentUid, PortDevice, 8464, new byte[1] { selfTestIndex }, subDeviceIndex);
        }
        else
        {
            selfTestIndex = 0;
            selfTestDescriptionsAborted = false;
            state = DiscoveryState.GetParameters;
            QueryNextParameter();
        }
    }

    /// <summary>
    /// Requests personalities 1 to personalityCount; a count of 3 sends 1, 2 and 3. A count of 0
    /// goes straight back to the parameter walk.
    /// </summary>
    private void QueryNextPersonalityDescription()
    {
        if (personalityIndex < personalityCount)
        {
            state = DiscoveryState.GetPersonalityDescriptions;
            personalityIndex++;
            VTY.K(currentUid, PortDevice, 57600, new byte[1] { personalityIndex }, subDeviceIndex);
        }
        else
        {
            personalityCount = 0;
            personalityIndex = 0;
            state = DiscoveryState.GetParameters;
            QueryNextParameter();
        }
    }

    /// <summary>
    /// Without the lock-state attribute, the walk is skipped. Otherwise, on the first call an entry
    /// with index 0 is added to the element, and requests continue with rising indices until
    /// lockStateIndex exceeds LockStateCount.
    /// </summary>
    private void QueryNextLockStateDescription()
    {
        RdmTopologyElement topologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId);
        Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmLockStateEventAttribute rdmLockStateEventAttribute = topologyElement?.GetAttribute(LFD.K(4617), LFD.K(4617)) as Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmLockStateEventAttribute;
        bool flag = true;
        if (rdmLockStateEventAttribute != null)
        {
            int lockStateCount = rdmLockStateEventAttribute.LockStateCount;
            if (lockStateIndex == 0)
            {
                RdmTopologyElement element = topologyElement;
                VEY description = default(VEY);
                description.bs = ByteConversion.StringToByteArray(LFD.K(4636));
                description.K = 0;
                global::Torverex.Devices.Rdm.Logic.RdmModelHelper.K(element, description);
            }

            flag = lockStateIndex > lockStateCount;
        }

        if (flag)
        {
            lockStateIndex = 0;
            state = DiscoveryState.GetParameters;
            QueryNextParameter();
            return;
        }

        state = DiscoveryState.GetLockStateDescriptions;
        byte b = ++lockStateIndex;
        VTY.K(currentUid, PortDevice, 16902, new byte[1] { b }, subDeviceIndex);
    }

    /// <summary>
    /// Reads the sensor count from the model when it is -1. While it is above 0, the next sensor
    /// number is sent. When it reaches 0 or cannot be read, both counters go back to -1 and the
    /// extended walk continues.
    /// </summary>
    private void QueryNextSensorDefinition()
    {
        if (sensorCount == -1)
        {
            RdmAttributeBase rdmAttributeBase = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId)?.GetAttribute(LFD.K(4386), LFD.K(4653));
            if (rdmAttributeBase != null)
            {
                sensorCount = ((JUY)rdmAttributeBase).Value;
            }
        }

        if (sensorCount > 0)
        {
            state = DiscoveryState.GetSensorDefinitions;
            sensorIndex++;
            VTY.K(currentUid, PortDevice, 2, new byte[1] { (byte)sensorIndex }, subDeviceIndex);
            return;
        }

        sensorIndex = -1;
        sensorCount = -1;
        state = DiscoveryState.GetExtendedParameters;
        QueryNextExtendedParameter();
    }

    /// <summary>
    /// Works like the sensor definition walk with the sensor value PID, but logs when the element
    /// or count is missing and then continues with the extended parameters.
    /// </summary>
    private void QueryNextSensorValue()
    {
        RdmTopologyElement topologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId);
        if (topologyElement != null)
        {
            if (sensorCount == -1)
            {
                RdmAttributeBase rdmAttributeBase = topologyElement.GetAttribute(LFD.K(4386), LFD.K(4653));
                if (rdmAttributeBase != null)
                {
                    sensorCount = ((JUY)rdmAttributeBase).Value;
                }
                else
                {
                    JCY.L.Error(string.Format(LFD.K(4676), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex));
                }
            }

            if (sensorCount > 0)
            {
                state = DiscoveryState.GetSensorValues;
                sensorIndex++;
                VTY.K(currentUid, PortDevice, 258, new byte[1] { (byte)sensorIndex }, subDeviceIndex);
            }
            else
            {
                sensorIndex = -1;
                sensorCount = -1;
                state = DiscoveryState.GetExtendedParameters;
                QueryNextExtendedParameter();
            }
        }
        else
        {
            JCY.L.Error(string.Format(LFD.K(4824), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex, currentElementId));
            state = DiscoveryState.GetExtendedParameters;
            QueryNextExtendedParameter();
        }
    }

    /// <summary>
    /// Adds the element decoded from the payload by BTY.K, if any, and always returns to the
    /// description walk.
    /// </summary>
    private void AddParameterDescription(QEY packet)
    {
        RdmTopologyElement topologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId);
        RdmElement rdmElement = BTY.K(packet.PayloadBytes, PortDevice, topologyElement);
        if (rdmElement != null)
        {
            topologyElement.AddElement(rdmElement);
        }

        state = DiscoveryState.GetParameterDescriptions;
    }

    /// <summary>
    /// An empty queue means all descriptions are done. The parameter queues are built and the first
    /// parameter is requested in the same call.
    /// </summary>
    private void QueryNextParameterDescription()
    {
        if (pendingParameterDescriptions.Any())
        {
            VTY.D(currentUid, pendingParameterDescriptions.Dequeue(), PortDevice, subDeviceIndex);
        }
        else
        {
            PrepareParameterQueues();
            QueryNextParameter();
        }
    }

    /// <summary>
    /// Removes the attribute named by RdmStaticDefs.K from the element looked up with LFD.K(5014).
    /// Nothing happens when either lookup finds nothing.
    /// </summary>
    private void RemoveParameterAttribute(RdmParameterId parameterId)
    {
        string text = RdmStaticDefs.K(parameterId);
        RdmElement rdmElement = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId)?.GetElement(LFD.K(5014));
        if (rdmElement != null)
        {
            rdmElement.RemoveAttribute(text);
        }
    }
}
