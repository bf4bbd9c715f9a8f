using System;
using System.Collections.Generic;
using System.Linq;
using A;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;

namespace Torverex.Devices.Rdm.Logic
{
    internal class RdmPortDiscovery : GKA
    {
        private const ulong FirstSearchUid = 4294967296ul;
        private const ulong LastSearchUid = 140737488355327ul;

        /// <summary>
        /// UID of the device being walked. It is set when a range yields a UID, used in every
        /// per-device call and log line, and set back to Empty by I.
        /// </summary>
        protected RdmUniqueId currentUid;
        /// <summary>
        /// Compared with 2 in both H and StartOrResume. E calls StartOrResume with 0, so
        /// VYA.H(PortDevice) is called. The first response raises the count to 1 and calls it
        /// again. The second raises it to 2, so StartOrResume calls K. Only the third and later
        /// responses reach the switch in H.
        /// </summary>
        protected int startupCycles;
        /// <summary>
        /// 0 means no self-test description has been requested yet; NextSelfTestDescription raises
        /// it before each request.
        /// </summary>
        private byte selfTestIndex;
        private byte personalityIndex;
        /// <summary>
        /// 0 marks the start of a lock-state loop, the point where NextLockStateDescription adds
        /// the index-0 description itself.
        /// </summary>
        private byte lockStateIndex;
        /// <summary>
        /// Set from the DeviceInfo reply and cleared with personalityIndex when the personality
        /// loop ends.
        /// </summary>
        private byte personalityCount;
        /// <summary>
        /// Element that every RdmModelHelper call and model lookup targets. It is the root element
        /// or the current sub-device's element.
        /// </summary>
        private RdmModelElementId currentElementId;
        /// <summary>
        /// 0 while the root device is handled; NextSubDevice raises it for each sub-device, and it
        /// goes with every per-device call.
        /// </summary>
        private ushort subDeviceIndex;
        /// <summary>
        /// First sub-device element of the current device. BeginSubDevice sets it only while it is
        /// null, and NextSubDevice clears it whenever the sub-device count is read again.
        /// </summary>
        private RdmModelElementId? firstSubDeviceElementId;
        protected TXA currentRange;
        private bool started;
        /// <summary>
        /// Each entry is the pair of halves from one split. Popping an entry and taking Right moves
        /// to the sibling of the most recent split, so the ranges are walked depth first.
        /// </summary>
        protected readonly Stack<UXA> pendingRanges = new Stack<UXA>();
        /// <summary>
        /// A HashSet, so a status id repeated across messages gets only one description request.
        /// </summary>
        private readonly HashSet<RdmStatusMessageId> unknownStatusIds = new HashSet<RdmStatusMessageId>();
        /// <summary>
        /// Collects messages across overflow replies and the final ACK. It is cleared before the
        /// request is sent and flushed in NextStatusIdDescription.
        /// </summary>
        private readonly List<RdmStatusMessage> statusMessages = new List<RdmStatusMessage>();
        /// <summary>
        /// Counts down from the model's slot count. The index sent is this value minus 1, so
        /// descriptions are asked from the highest slot down to 0.
        /// </summary>
        private int remainingSlotDescriptions = -1;
        /// <summary>
        /// Filled by StartParameterQueries and drained one id per reply by NextParameter. Once it
        /// is empty, additionalParameterQueue is worked through.
        /// </summary>
        private Queue<RdmParameterId> parameterQueue = new Queue<RdmParameterId>();
        private Queue<RdmParameterId> additionalParameterQueue = new Queue<RdmParameterId>();
        /// <summary>
        /// Parameter ids whose descriptions are requested before StartParameterQueries runs; filled
        /// from the model after a SupportedParameters ACK.
        /// </summary>
        private Queue<ushort> parameterDescriptionQueue = new Queue<ushort>();
        /// <summary>
        /// -1 means "read the count from the model". The ACK, NACK and no-response paths decrement
        /// it, not the Next methods.
        /// </summary>
        private int remainingSensors = -1;
        private int sensorIndex = -1;
        /// <summary>
        /// -1 until NextSubDevice reads the count; BeginSubDevice decrements it once for each
        /// sub-device that gets a DeviceInfo ACK.
        /// </summary>
        private int remainingSubDevices = -1;

        public RdmPortDiscovery(OYA port)
            : base(port)
        {
            // The stack starts with the split halves of the full range, so a first empty result
            // with pendingRanges not empty moves on to their Right half.
            currentRange = new TXA(new RdmUniqueId(FirstSearchUid), new RdmUniqueId(LastSearchUid));
            pendingRanges.Push(currentRange.H());
        }

        /// <summary>
        /// Because this returns true, a NACK on a self-test description ends that loop at once
        /// instead of trying the next index.
        /// </summary>
        internal bool AbortSelfTestDescriptionsOnNack => true;

        /// <summary>
        /// False both for the -1 "not read" value and once the count reaches 0, so the root device
        /// and the last sub-device are handled alike.
        /// </summary>
        private bool HasRemainingSubDevices => remainingSubDevices > 0;

        public event EventHandler<RdmDeviceDiscoveryEventArgs> DeviceDiscovery;

        public event EventHandler<RdmRootDeviceRediscoveredEventArgs> RootDeviceRediscovered;

        /// <summary>
        /// Called for each request and response pair. The response kind picks between range
        /// splitting, a UID result, an empty range and a device reply, and every branch ends by
        /// calling the next step.
        /// </summary>
        public override void H(OXA request, VXA response)
        {
            // A null response is dropped with no follow-up call.
            if (response == null)
            {
                return;
            }
            if (startupCycles < 2)
            {
                startupCycles++;
                StartOrResume();
                return;
            }
            switch (response.ResponseKind)
            {
                // While currentRange.H is false the range is split again and its Left half tried
                // next. Otherwise SYA.H is asked for a UID from the QXA struct.
                case XFA.E:
                    if (!currentRange.H)
                    {
                        UXA halves = currentRange.H();
                        pendingRanges.Push(halves);
                        currentRange = halves.Left;
                        VYA.H(currentRange, PortDevice);
                        break;
                    }
                    RdmUniqueId? foundUid = SYA.H((QXA)response.MessageStruct);
                    // The sibling half is taken before the device is walked, so K resumes the
                    // search from there once NextSubDevice has finished this device.
                    if (foundUid.HasValue)
                    {
                        RdmUniqueId uid = foundUid.Value;
                        if (pendingRanges.Count > 0)
                        {
                            currentRange = pendingRanges.Pop().Right;
                        }
                        currentUid = uid;
                        VYA.H(uid, PortDevice);
                    }
                    else
                    {
                        // No UID came back from SYA.H, so this range is narrowed in the same way
                        // as the case above.
                        UXA rangeHalves = currentRange.H();
                        pendingRanges.Push(rangeHalves);
                        currentRange = rangeHalves.Left;
                        VYA.H(currentRange, PortDevice);
                    }
                    break;
                case XFA.I:
                {
                    // This response kind always narrows: split, push, and go on with Left.
                    UXA rangeHalves = currentRange.H();
                    pendingRanges.Push(rangeHalves);
                    currentRange = rangeHalves.Left;
                    VYA.H(currentRange, PortDevice);
                    break;
                }
                case XFA.H:
                    // Only a request whose df is CFA.E counts as a range that yielded nothing. Any
                    // other request without a reply goes to HandleNoResponse so the parameter
                    // loops keep moving.
                    if (request.RequestStruct.df == CFA.E)
                    {
                        if (pendingRanges.Count > 0)
                        {
                            // The hook receives the range that yielded nothing before currentRange
                            // is replaced with the sibling half.
                            OnEmptyRange(currentRange);
                            currentRange = pendingRanges.Pop().Right;
                            VYA.H(currentRange, PortDevice);
                        }
                        else
                        {
                            // With no halves left on the stack, the search has no range to
                            // continue with, and J is called.
                            J();
                        }
                    }
                    else
                    {
                        HandleNoResponse(request);
                    }
                    break;
                case XFA.K:
                    HandleRdmResponse(request, response);
                    break;
            }
        }

        /// <summary>
        /// Mirrors the NACK and ACK routing for requests that got no reply, so every loop still
        /// advances. Sensor counters are decremented here just as they are on an ACK.
        /// </summary>
        private void HandleNoResponse(OXA request)
        {
            switch (request.RequestStruct.dg)
            {
                case RdmParameterId.SensorDefinition:
                    remainingSensors--;
                    NextSensorDefinition();
                    break;
                case RdmParameterId.SlotDescription:
                    NextSlotDescription();
                    break;
                case RdmParameterId.SelfTestDescription:
                    NextSelfTestDescription();
                    break;
                case RdmParameterId.DmxPersonalityDescription:
                    NextPersonalityDescription();
                    break;
                case RdmParameterId.LockStateDescription:
                    NextLockStateDescription();
                    break;
                case RdmParameterId.SensorValue:
                    remainingSensors--;
                    NextSensorValue();
                    break;
                // No reply is taken as a reply of false. A WXA is built with dc and dd swapped
                // relative to the request and a data length of 25, then passed on with the
                // one-byte payload of BitConverter.GetBytes(false) and a total length of 27.
                case RdmParameterId.FactoryDefaults:
                {
                    byte responseDataLength = 25;
                    RdmModelElementId elementId = currentElementId;
                    WXA responseStruct = default(WXA);
                    responseStruct.df = CFA.F;
                    responseStruct.dc = request.RequestStruct.dd;
                    responseStruct.db = responseDataLength;
                    responseStruct.F = 1;
                    responseStruct.dg = RdmParameterId.FactoryDefaults;
                    responseStruct.U = 1;
                    responseStruct.K = request.SourcePort;
                    responseStruct.H = 1;
                    responseStruct.dd = request.RequestStruct.dc;
                    responseStruct.de = request.RequestStruct.de;
                    responseStruct.I = request.RequestStruct.I;
                    RdmModelHelper.H(elementId, new VXA(responseStruct, BitConverter.GetBytes(false), request.DestinationPort, responseDataLength + 2, XFA.K, request.PacketId), RdmModelManager);
                    NextParameter();
                    break;
                }
                case RdmParameterId.ParameterDescription:
                    NextParameterDescription();
                    break;
                default:
                    NextParameter();
                    break;
            }
        }

        public override void Dispose()
        {
        }

        public override void E()
        {
            if (!started)
            {
                StartOrResume();
                started = true;
            }
        }

        /// <summary>
        /// Only the range stack differs from the constructor. It gets a pair whose two sides are
        /// both the full range, so popping either side gives the full range again.
        /// </summary>
        public override void I()
        {
            started = false;
            currentUid = RdmUniqueId.Empty;
            startupCycles = 0;
            personalityCount = 0;
            personalityIndex = 0;
            selfTestIndex = 0;
            lockStateIndex = 0;
            remainingSlotDescriptions = -1;
            currentElementId = default(RdmModelElementId);
            remainingSensors = -1;
            sensorIndex = -1;
            remainingSubDevices = -1;
            subDeviceIndex = 0;
            parameterQueue.Clear();
            additionalParameterQueue.Clear();
            parameterDescriptionQueue.Clear();
            statusMessages?.Clear();
            unknownStatusIds?.Clear();
            currentRange = new TXA(new RdmUniqueId(FirstSearchUid), new RdmUniqueId(LastSearchUid));
            pendingRanges.Clear();
            pendingRanges.Push(new UXA(currentRange, currentRange));
        }

        /// <summary>
        /// The branch on startupCycles is the one H relies on: below 2 it calls VYA.H(PortDevice),
        /// and from 2 on it resumes the range search.
        /// </summary>
        protected void StartOrResume()
        {
            if (startupCycles < 2)
            {
                VYA.H(PortDevice);
            }
            else
            {
                K();
            }
        }

        /// <summary>
        /// Clears the sub-device cursor so the next UID found starts at its root, then calls VYA.H
        /// with currentRange. NextSubDevice ends here, and so does the second startup cycle.
        /// </summary>
        protected override void K()
        {
            remainingSubDevices = -1;
            subDeviceIndex = 0;
            VYA.H(currentRange, PortDevice);
        }

        protected virtual void OnEmptyRange(TXA range)
        {
        }

        /// <summary>
        /// Every case ends by calling a step, so one NACK skips a single item instead of stopping
        /// the device walk.
        /// </summary>
        protected virtual void OnNackResponse(VXA response, WXA message, OXA request)
        {
            RdmNackReason? nackReason = null;
            // When the response's H is 2, its two payload bytes are given to MYA.bwk in reversed
            // order, and the result is read as an RdmNackReason; otherwise nackReason stays null.
            if (response.H == 2)
            {
                nackReason = (RdmNackReason)MYA.bwk(new byte[2] { response.PayloadBytes[1], response.PayloadBytes[0] }, 0);
            }
            switch (message.dg)
            {
                case RdmParameterId.SensorDefinition:
                    remainingSensors--;
                    NextSensorDefinition();
                    break;
                case RdmParameterId.SlotDescription:
                    NextSlotDescription();
                    break;
                case RdmParameterId.SelfTestDescription:
                    // With the property returning true, the loop index is set back to 0 and the
                    // next queued parameter is taken.
                    if (AbortSelfTestDescriptionsOnNack)
                    {
                        selfTestIndex = 0;
                        NextParameter();
                    }
                    else
                    {
                        NextSelfTestDescription();
                    }
                    break;
                case RdmParameterId.DmxPersonalityDescription:
                    NextPersonalityDescription();
                    break;
                case RdmParameterId.LockStateDescription:
                    NextLockStateDescription();
                    break;
                case RdmParameterId.DeviceInfo:
                    // Any DeviceInfo NACK moves on past this device or sub-device, so the range
                    // search goes on.
                    NextSubDevice();
                    break;
                case RdmParameterId.ParameterDescription:
                    // The parameter id comes from the request payload, because the NACK reply does
                    // not carry the id that was asked about.
                    HandleUnknownParameterDescription(MYA.bwk(request.Payload, 0));
                    break;
                case RdmParameterId.SubDeviceStatusReportThreshold:
                    // Only the root device (de 0) with reason SubDeviceOutOfRange is logged and
                    // has the parameter removed from the model element; any other NACK here just
                    // moves on.
                    if (message.de == 0 && nackReason == RdmNackReason.SubDeviceOutOfRange)
                    {
                        GKA.V.Error(string.Format(KAE.H(6433), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex));
                        RemoveParameter(message.dg);
                    }
                    NextParameter();
                    break;
                case RdmParameterId.SupportedParameters:
                    // With no supported-parameter list, descriptions are skipped and the queues
                    // are filled from whatever RdmModelHelper returns for the element.
                    StartParameterQueries();
                    break;
                default:
                    {
                        string text = KAE.H(6607);
                        if (nackReason.HasValue)
                        {
                            text = System.Enum.GetName(typeof(RdmNackReason), nackReason.Value);
                            // UnknownPid is the only reason that also removes the parameter from
                            // the element; every reason is logged by name, and a missing reason
                            // uses the fallback text.
                            if (nackReason == RdmNackReason.UnknownPid)
                            {
                                RemoveParameter(message.dg);
                            }
                        }
                        GKA.V.Error(string.Format(KAE.H(6636), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex, text, message.dg.ToFriendlyString()));
                        NextParameter();
                        break;
                    }
            }
        }

        /// <summary>
        /// Each partial reply goes to RdmModelHelper and the same request is sent again. The loop
        /// ends when a plain ACK arrives, and OnAckResponse then moves on.
        /// </summary>
        protected virtual void OnAckOverflowResponse(VXA response, WXA message, OXA request)
        {
            switch (message.dg)
            {
                case RdmParameterId.SupportedParameters:
                    RdmModelHelper.H(currentElementId, response, RdmModelManager);
                    VYA.H(currentUid, PortDevice, subDeviceIndex);
                    break;
                case RdmParameterId.ProxiedDevices:
                case RdmParameterId.SlotInfo:
                case RdmParameterId.DefaultSlotValue:
                case RdmParameterId.ProductDetailIdList:
                case RdmParameterId.LanguageCapabilities:
                    RdmModelHelper.H(currentElementId, response, RdmModelManager);
                    VYA.I(currentUid, PortDevice, (ushort)message.dg, subDeviceIndex);
                    break;
                case RdmParameterId.StatusMessages:
                {
                    RdmStatusMessage[] array = SYA.H(response);
                    if (array != null)
                    {
                        statusMessages.AddRange(array);
                    }
                    // The StatusMessages request is repeated with the payload of the original
                    // request, so the parts are appended to statusMessages until the final ACK.
                    VYA.H(currentUid, PortDevice, (ushort)message.dg, request.Payload, 0);
                    break;
                }
                default:
                    GKA.V.Error(string.Format(KAE.H(6822), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex, message.dg.ToFriendlyString()));
                    break;
            }
        }

        protected virtual void OnAckResponse(VXA response, WXA message, OXA request)
        {
            switch (message.dg)
            {
                // A DiscoveryMute ACK is where a found UID turns into a root element; VYA.E is
                // then called with sub-device 0.
                case RdmParameterId.DiscoveryMute:
                    BeginRootDevice(currentUid);
                    VYA.E(currentUid, PortDevice, 0);
                    break;
                case RdmParameterId.DeviceInfo:
                    {
                        // flag is true for the root device, because BeginRootDevice leaves
                        // remainingSubDevices at -1. For a sub-device it is true only when this is
                        // the first sub-device of the device.
                        bool flag = true;
                        if (HasRemainingSubDevices)
                        {
                            BeginSubDevice(subDeviceIndex);
                            flag = currentElementId.Equals(firstSubDeviceElementId);
                        }
                        RdmModelHelper.H(currentElementId, response, RdmModelManager);
                        RdmModelHelper.H(currentElementId, RdmModelManager.RunTimeModel, false);
                        GXA? deviceInfo = RdmModelHelper.H(response);
                        // A reply that RdmModelHelper.H cannot turn into a GXA leaves 0
                        // personalities, so the personality loop is skipped.
                        personalityCount = (byte)(deviceInfo.HasValue ? deviceInfo.Value.cq : 0);
                        if (flag)
                        {
                            VYA.H(currentUid, PortDevice, subDeviceIndex);
                        }
                        else if (firstSubDeviceElementId.HasValue && RdmModelHelper.H(firstSubDeviceElementId.Value, currentElementId, RdmModelManager.RunTimeModel))
                        {
                            StartParameterQueries();
                        }
                        else
                        {
                            VYA.H(currentUid, PortDevice, subDeviceIndex);
                        }
                        break;
                    }
                case RdmParameterId.SupportedParameters:
                    RdmModelHelper.H(currentElementId, response, RdmModelManager);
                    // Loads the ids that RdmModelHelper.H returns for this element.
                    // NextParameterDescription then requests them one per reply until the queue is
                    // empty.
                    parameterDescriptionQueue = new Queue<ushort>(RdmModelHelper.H(currentElementId, RdmModelManager.RunTimeModel));
                    NextParameterDescription();
                    break;
                case RdmParameterId.ParameterDescription:
                    StoreParameterDescription(response);
                    break;
                case RdmParameterId.SensorDefinition:
                    // The counter goes down on every ACK, NACK or timeout. The loop's next request
                    // depends on remainingSensors staying above zero.
                    remainingSensors--;
                    RdmModelHelper.H(currentElementId, response, RdmModelManager);
                    NextSensorDefinition();
                    break;
                case RdmParameterId.SlotDescription:
                    RdmModelHelper.H(currentElementId, response, RdmModelManager);
                    NextSlotDescription();
                    break;
                case RdmParameterId.SensorValue:
                    remainingSensors--;
                    RdmModelHelper.H(currentElementId, response, RdmModelManager);
                    NextSensorValue();
                    break;
                case RdmParameterId.SelfTestDescription:
                    RdmModelHelper.H(currentElementId, response, RdmModelManager);
                    NextSelfTestDescription();
                    break;
                case RdmParameterId.DmxPersonalityDescription:
                    RdmModelHelper.H(currentElementId, response, RdmModelManager);
                    NextPersonalityDescription();
                    break;
                case RdmParameterId.LockState:
                    RdmModelHelper.H(currentElementId, response, RdmModelManager);
                    NextLockStateDescription();
                    break;
                case RdmParameterId.LockStateDescription:
                    RdmModelHelper.H(currentElementId, response, RdmModelManager);
                    NextLockStateDescription();
                    break;
                case RdmParameterId.StatusMessages:
                {
                    // The set is cleared before scanning; every collected message whose id has no
                    // predefined description is added, and duplicate ids collapse into one entry.
                    unknownStatusIds.Clear();
                    RdmStatusMessage[] array = SYA.H(response);
                    if (array != null)
                    {
                        statusMessages.AddRange(array);
                        foreach (RdmStatusMessage statusMessage in statusMessages)
                        {
                            if (RdmStatusMessageIdDescription.FindPredefinedStatusId(statusMessage.StatusMessageId) == null)
                            {
                                unknownStatusIds.Add(statusMessage.StatusMessageId);
                            }
                        }
                    }
                    NextStatusIdDescription();
                    break;
                }
                case RdmParameterId.StatusIdDescription:
                    // The reply is paired with unknownStatusIds.First(), the same expression
                    // NextStatusIdDescription used to choose the request, and the set is not
                    // changed in between.
                    if (unknownStatusIds.Count > 0)
                    {
                        RdmStatusMessageId rdmStatusMessageId = unknownStatusIds.First();
                        RdmModelHelper.H(currentElementId, response, rdmStatusMessageId, RdmModelManager);
                        unknownStatusIds.Remove(rdmStatusMessageId);
                    }
                    NextStatusIdDescription();
                    break;
                case RdmParameterId.ProxiedDevices:
                case RdmParameterId.SlotInfo:
                case RdmParameterId.DefaultSlotValue:
                case RdmParameterId.ProductDetailIdList:
                case RdmParameterId.LanguageCapabilities:
                    RdmModelHelper.H(currentElementId, response, RdmModelManager);
                    NextAdditionalParameter();
                    break;
                // An ACK for this id calls nothing further.
                case RdmParameterId.QueuedMesssage:
                    break;
                default:
                    RdmModelHelper.H(currentElementId, response, RdmModelManager);
                    NextParameter();
                    break;
            }
        }

        /// <summary>
        /// An ACK_TIMER reply is not followed up; the walk goes straight to the next queued
        /// parameter.
        /// </summary>
        protected virtual void OnAckTimerResponse(VXA response, WXA message, OXA request)
        {
            NextParameter();
        }

        /// <summary>
        /// Clears the sub-device cursor so HasRemainingSubDevices is false for the root's
        /// DeviceInfo reply. DiscoveryStarted is raised only when the model has no element for this
        /// UID yet.
        /// </summary>
        protected virtual void BeginRootDevice(RdmUniqueId uid)
        {
            currentElementId = RdmModelExtensions.H(uid, PortDevice);
            remainingSubDevices = -1;
            subDeviceIndex = 0;
            if (RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId) == null)
            {
                RdmTopologyElement element = new RdmTopologyElement(currentElementId, DateTime.Now, PortDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel);
                RaiseDiscoveryStarted(element, PortDevice, DiscoveryType.CompleteDiscovery, false);
            }
        }

        /// <summary>
        /// Decrements remainingSubDevices and always raises DiscoveryStarted for the sub-device
        /// element. The ?? keeps only the first sub-device element for the later DeviceInfo
        /// comparison.
        /// </summary>
        protected virtual void BeginSubDevice(ushort index)
        {
            remainingSubDevices--;
            subDeviceIndex = index;
            currentElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.SubDevice)
            {
                PortId = (uint)PortDevice.PortId,
                ManufacturerId = currentUid.ManufacturerId,
                DeviceId = currentUid.DeviceId,
                SubDeviceIndex = index
            };
            RdmTopologyElement element = new RdmTopologyElement(currentElementId, DateTime.Now, PortDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel);
            RaiseDiscoveryStarted(element, PortDevice, DiscoveryType.CompleteDiscovery, false);
            firstSubDeviceElementId = firstSubDeviceElementId ?? currentElementId;
        }

        /// <summary>
        /// Calls RdmModelHelper.H for each parameter returned by GetSupportedParameterList for the
        /// current element, then hands control to NextSubDevice.
        /// </summary>
        protected virtual void FinishParameterQueries()
        {
            foreach (RdmParameterId item in RdmModelHelper.GetSupportedParameterList(RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId), false, true))
            {
                RdmModelHelper.H(currentElementId, item, RdmModelManager);
            }
            NextSubDevice();
        }

        protected virtual void OnRootDeviceRediscovered(RdmRootDeviceRediscoveredEventArgs args)
        {
            RootDeviceRediscovered?.Invoke(this, args);
        }

        protected void RaiseDiscoveryStarted(RdmTopologyElement element, OYA port, DiscoveryType discoveryType, bool flag)
        {
            DeviceDiscovery?.Invoke(this, new RdmDeviceDiscoveryEventArgs(element, port, discoveryType, RdmDeviceDiscoveryEventType.DiscoveryStarted, flag));
        }

        protected void RaiseDiscoveryCompleted(RdmTopologyElement element, OYA port, DiscoveryType discoveryType, bool flag)
        {
            DeviceDiscovery?.Invoke(this, new RdmDeviceDiscoveryEventArgs(element, port, discoveryType, RdmDeviceDiscoveryEventType.DiscoveryCompleted, flag));
        }

        private void HandleRdmResponse(OXA request, VXA response)
        {
            WXA message = (WXA)response.MessageStruct;
            // message.K, cast to KFA, chooses the handler. An unknown kind is logged and calls no
            // next step.
            switch ((KFA)message.K)
            {
                case KFA.I:
                    OnNackResponse(response, message, request);
                    break;
                case KFA.H:
                    OnAckResponse(response, message, request);
                    break;
                case KFA.K:
                    OnAckOverflowResponse(response, message, request);
                    break;
                case KFA.E:
                    OnAckTimerResponse(response, message, request);
                    break;
                default:
                    GKA.S.Error(KAE.H(6988));
                    break;
            }
        }

        private void HandleUnknownParameterDescription(ushort parameterId)
        {
            // IsDefined is tested on the value as read. Only an unknown id is byte-swapped on
            // little-endian hosts before it is classified into one of three bands for the warning.
            // For example, a swapped value of 32768 falls in the middle band (32768 to 65503).
            if (!System.Enum.IsDefined(typeof(RdmParameterId), parameterId))
            {
                if (RdmEndian.IsLittleEndian)
                {
                    parameterId = RdmEndian.SwapUInt16(parameterId);
                }
                string arg = (parameterId <= 32767) ? KAE.H(7105) : ((parameterId <= 65503) ? KAE.H(7126) : KAE.H(7173));
                GKA.V.Warn(string.Format(KAE.H(7204), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex, parameterId, arg));
            }
            NextParameterDescription();
        }

        /// <summary>
        /// The description queue is cleared so no leftover id can trigger another description
        /// request. The main queue is worked first, then the additional queue, and then
        /// FinishParameterQueries runs.
        /// </summary>
        private void StartParameterQueries()
        {
            parameterDescriptionQueue.Clear();
            additionalParameterQueue = new Queue<RdmParameterId>(RdmModelHelper.E(currentElementId, RdmModelManager));
            parameterQueue = new Queue<RdmParameterId>(RdmModelHelper.H(currentElementId, RdmModelManager));
            NextParameter();
        }

        /// <summary>
        /// Sensor, slot, sensor-value and status steps run their own loops and come back here when
        /// done. The other ids get a single request whose ACK or overflow reply returns here.
        /// </summary>
        private void NextAdditionalParameter()
        {
            if (additionalParameterQueue.Any())
            {
                RdmParameterId rdmParameterId = additionalParameterQueue.Dequeue();
                switch (rdmParameterId)
                {
                    case RdmParameterId.SensorDefinition:
                        NextSensorDefinition();
                        break;
                    case RdmParameterId.ProxiedDevices:
                        // ProxiedDevices is always sent with sub-device 0, not subDeviceIndex.
                        VYA.I(currentUid, PortDevice, (ushort)rdmParameterId, 0);
                        break;
                    case RdmParameterId.QueuedMesssage:
                        NextAdditionalParameter();
                        break;
                    case RdmParameterId.StatusMessages:
                        statusMessages.Clear();
                        // statusMessages is emptied before the request, so only this round's
                        // replies, including overflow parts, are collected. The payload is the
                        // single byte 2.
                        VYA.H(currentUid, PortDevice, (ushort)rdmParameterId, new byte[1] { 2 }, 0);
                        break;
                    case RdmParameterId.ProductDetailIdList:
                        VYA.I(currentUid, PortDevice, (ushort)rdmParameterId, subDeviceIndex);
                        break;
                    case RdmParameterId.LanguageCapabilities:
                        VYA.I(currentUid, PortDevice, (ushort)rdmParameterId, subDeviceIndex);
                        break;
                    case RdmParameterId.SlotInfo:
                        VYA.I(currentUid, PortDevice, (ushort)rdmParameterId, subDeviceIndex);
                        break;
                    case RdmParameterId.SlotDescription:
                        NextSlotDescription();
                        break;
                    case RdmParameterId.DefaultSlotValue:
                        VYA.I(currentUid, PortDevice, (ushort)rdmParameterId, subDeviceIndex);
                        break;
                    case RdmParameterId.SensorValue:
                        NextSensorValue();
                        break;
                }
            }
            else
            {
                FinishParameterQueries();
            }
        }

        private void NextSubDevice()
        {
            // -1 means the device's sub-devices are not counted yet. The count is read from an
            // attribute of the current element, and the index and first-sub-device marker are
            // reset.
            if (remainingSubDevices == -1)
            {
                RdmElement element = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId)?.GetElement(KAE.H(7315));
                if (element != null)
                {
                    RdmAttributeBase attribute = element.GetAttribute(KAE.H(7336));
                    if (attribute != null)
                    {
                        remainingSubDevices = ((AYA)attribute).Value;
                    }
                    else
                    {
                        GKA.V.Error(string.Format(KAE.H(7367), currentUid.ManufacturerId, currentUid.DeviceId));
                    }
                }
                subDeviceIndex = 0;
                firstSubDeviceElementId = null;
            }
            // Example with a count of 2. The first call moves the index from 0 to 1 and calls
            // VYA.E for 1; BeginSubDevice then lowers the count to 1. The next call completes
            // sub-device 1 and moves on to 2, and the count drops to 0. The last call completes
            // sub-device 2 and then the root. When a sub-device never gets a DeviceInfo ACK the
            // count is not lowered, and the 512 bound on the index ends the loop.
            if (remainingSubDevices > 0 && subDeviceIndex < 512)
            {
                // A sub-device's completion is raised only here, when the walk moves past it;
                // index 0 is the root, which is completed further down.
                if (subDeviceIndex > 0)
                {
                    RdmTopologyElement subDevice = RdmModelManager.RunTimeModel.GetTopologyElement(new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.SubDevice)
                    {
                        ManufacturerId = currentUid.ManufacturerId,
                        DeviceId = currentUid.DeviceId,
                        PortId = (uint)PortDevice.PortId,
                        SubDeviceIndex = subDeviceIndex
                    });
                    if (subDevice != null)
                    {
                        RdmModelHelper.H(subDevice, true);
                        RaiseDiscoveryCompleted(subDevice, PortDevice, DiscoveryType.CompleteDiscovery, false);
                    }
                }
                subDeviceIndex = (ushort)(subDeviceIndex + 1);
                VYA.E(currentUid, PortDevice, subDeviceIndex);
                return;
            }
            if (subDeviceIndex > 0 && subDeviceIndex < 512)
            {
                RdmTopologyElement lastSubDevice = RdmModelManager.RunTimeModel.GetTopologyElement(new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.SubDevice)
                {
                    ManufacturerId = currentUid.ManufacturerId,
                    DeviceId = currentUid.DeviceId,
                    PortId = (uint)PortDevice.PortId,
                    SubDeviceIndex = subDeviceIndex
                });
                if (lastSubDevice != null)
                {
                    RdmModelHelper.H(lastSubDevice, true);
                    RaiseDiscoveryCompleted(lastSubDevice, PortDevice, DiscoveryType.CompleteDiscovery, false);
                }
            }
            // The root element is completed last, after its sub-devices. K then resumes the range
            // search from the sibling half chosen when the UID was found.
            RdmModelElementId rootElementId = RdmModelExtensions.H(currentUid, PortDevice);
            RdmTopologyElement rootElement = RdmModelManager.RunTimeModel.GetTopologyElement(rootElementId);
            if (rootElement != null)
            {
                RdmModelHelper.H(rootElement, true);
                RaiseDiscoveryCompleted(rootElement, PortDevice, DiscoveryType.CompleteDiscovery, false);
                RdmModelHelper.E(rootElementId, RdmModelManager.RunTimeModel, false);
            }
            K();
        }

        private void NextSlotDescription()
        {
            // With a slot count of 3, the requests go out for indices 2, 1 and 0. The count then
            // goes back to -1 so the next element reads its own count.
            if (remainingSlotDescriptions == -1)
            {
                RdmElement element = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId)?.GetElement(KAE.H(7315));
                RdmAttributeBase rdmAttributeBase = (element != null) ? element.GetAttribute(KAE.H(7515)) : null;
                if (rdmAttributeBase != null)
                {
                    remainingSlotDescriptions = ((AYA)rdmAttributeBase).Value;
                }
            }
            if (remainingSlotDescriptions > 0)
            {
                VYA.I(currentUid, PortDevice, (ushort)8449, (ushort)(remainingSlotDescriptions - 1), subDeviceIndex);
                remainingSlotDescriptions--;
            }
            else
            {
                remainingSlotDescriptions = -1;
                NextAdditionalParameter();
            }
        }

        private void NextStatusIdDescription()
        {
            // One request per call while ids remain; the StatusIdDescription ACK removes the
            // answered id and calls back here.
            if (unknownStatusIds.Count > 0)
            {
                RdmStatusMessageId statusId = unknownStatusIds.First();
                VYA.I(currentUid, PortDevice, (ushort)12544, (ushort)statusId, 0);
                return;
            }
            foreach (RdmStatusMessage statusMessage in statusMessages)
            {
                // Descriptions are looked up on the root element of currentUid, not on
                // currentElementId, and each wrapped message is handed to RdmModelHelper.H before
                // the list is cleared.
                RdmStatusMessageIdDescription description = RdmModelHelper.H(RdmModelExtensions.H(currentUid, PortDevice), statusMessage.StatusMessageId, RdmModelManager.RunTimeModel);
                RdmModelHelper.H(currentUid, PortDevice, new RdmStatusMessageWrapper(statusMessage, description), RdmModelManager);
            }
            statusMessages.Clear();
            NextAdditionalParameter();
        }

        private void NextParameter()
        {
            // Each call takes one id, and its reply calls back here through the default ACK
            // branch. Self-test and personality ids enter their own loops instead.
            if (parameterQueue.Any())
            {
                RdmParameterId rdmParameterId = parameterQueue.Dequeue();
                switch (rdmParameterId)
                {
                    case RdmParameterId.SelfTestDescription:
                        NextSelfTestDescription();
                        break;
                    // StatusIdDescription requests come only from the StatusMessages flow, so the
                    // id is skipped here.
                    case RdmParameterId.StatusIdDescription:
                        NextParameter();
                        break;
                    default:
                        if (rdmParameterId == RdmParameterId.DmxPersonalityDescription)
                        {
                            NextPersonalityDescription();
                            break;
                        }
                        VYA.I(currentUid, PortDevice, (ushort)rdmParameterId, subDeviceIndex);
                        break;
                }
            }
            else
            {
                NextAdditionalParameter();
            }
        }

        private void NextSelfTestDescription()
        {
            // Requests indices 1 through 255, one per call. The call after index 255 resets the
            // index and moves on, unless a NACK ends the loop earlier.
            if (selfTestIndex < byte.MaxValue)
            {
                selfTestIndex++;
                VYA.H(currentUid, PortDevice, (ushort)8464, new byte[1] { selfTestIndex }, subDeviceIndex);
            }
            else
            {
                selfTestIndex = 0;
                NextParameter();
            }
        }

        private void NextPersonalityDescription()
        {
            // With 3 personalities, indices 1, 2 and 3 are requested. Both fields are then cleared
            // so the next device starts from 0. A count of 0 skips straight to NextParameter.
            if (personalityIndex < personalityCount)
            {
                personalityIndex++;
                VYA.H(currentUid, PortDevice, (ushort)57600, new byte[1] { personalityIndex }, subDeviceIndex);
                return;
            }
            personalityCount = 0;
            personalityIndex = 0;
            NextParameter();
        }

        /// <summary>
        /// Both the LockState ACK and each description reply call this. With no lock-state
        /// attribute on the element, the loop ends at once.
        /// </summary>
        private void NextLockStateDescription()
        {
            RdmTopologyElement rdmTopologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId);
            RdmLockStateEventAttribute rdmLockStateEventAttribute = rdmTopologyElement?.GetAttribute(KAE.H(7546), KAE.H(7546)) as RdmLockStateEventAttribute;
            bool flag = true;
            if (rdmLockStateEventAttribute != null)
            {
                int lockStateCount = rdmLockStateEventAttribute.LockStateCount;
                // Index 0 is never requested from the device. Instead a DXA with H 0 is built here
                // and passed to RdmModelHelper.H before the first request.
                if (lockStateIndex == 0)
                {
                    DXA unlockedDescription = default(DXA);
                    unlockedDescription.da = MYA.H(KAE.H(7565));
                    unlockedDescription.H = 0;
                    RdmModelHelper.H(rdmTopologyElement, unlockedDescription);
                }

                flag = lockStateIndex > lockStateCount;
            }
            if (flag)
            {
                lockStateIndex = 0;
                NextParameter();
                return;
            }
            lockStateIndex = (byte)(lockStateIndex + 1);
            VYA.H(currentUid, PortDevice, (ushort)16902, new byte[1] { lockStateIndex }, subDeviceIndex);
        }

        private void NextSensorDefinition()
        {
            // sensorIndex starts at -1, so the first request is for sensor 0. With 2 sensors,
            // indices 0 and 1 are sent while the callers bring the count down to 0.
            if (remainingSensors == -1)
            {
                RdmAttributeBase rdmAttributeBase = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId)?.GetAttribute(KAE.H(7315), KAE.H(7582));
                if (rdmAttributeBase != null)
                {
                    remainingSensors = ((TFA)rdmAttributeBase).Value;
                }
            }
            if (remainingSensors > 0)
            {
                sensorIndex++;
                VYA.H(currentUid, PortDevice, (ushort)2, new byte[1] { (byte)sensorIndex }, subDeviceIndex);
                return;
            }
            sensorIndex = -1;
            remainingSensors = -1;
            NextAdditionalParameter();
        }

        private void NextSensorValue()
        {
            // Works only when currentElementId has a controller Guid and the element exists. It
            // follows the same countdown as NextSensorDefinition and logs when the count attribute
            // or the element is missing.
            if (currentElementId.ControllerGuid != Guid.Empty)
            {
                RdmTopologyElement element = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId);
                if (element != null)
                {
                    if (remainingSensors == -1)
                    {
                        RdmAttributeBase attribute = element.GetAttribute(KAE.H(7315), KAE.H(7582));
                        if (attribute != null)
                        {
                            remainingSensors = ((TFA)attribute).Value;
                        }
                        else
                        {
                            GKA.V.Error(string.Format(KAE.H(7605), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex));
                        }
                    }
                    if (remainingSensors > 0)
                    {
                        sensorIndex++;
                        VYA.H(currentUid, PortDevice, (ushort)258, new byte[1] { (byte)sensorIndex }, subDeviceIndex);
                    }
                    else
                    {
                        sensorIndex = -1;
                        remainingSensors = -1;
                        NextAdditionalParameter();
                    }
                    return;
                }
                GKA.V.Error(string.Format(KAE.H(7753), currentUid.ManufacturerId, currentUid.DeviceId, subDeviceIndex, currentElementId));
            }
        }

        private void StoreParameterDescription(VXA response)
        {
            RdmTopologyElement element = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId);
            // SYA.H gets the raw payload with the port and element; a null result adds nothing,
            // and the description loop goes on either way.
            RdmElement description = SYA.H(response.PayloadBytes, PortDevice, element);
            if (description != null)
            {
                element.AddElement(description);
            }
            NextParameterDescription();
        }

        private void NextParameterDescription()
        {
            // Asks for one queued description per call; an empty queue moves on to
            // StartParameterQueries.
            if (parameterDescriptionQueue.Any())
            {
                VYA.E(currentUid, parameterDescriptionQueue.Dequeue(), PortDevice, subDeviceIndex);
            }
            else
            {
                StartParameterQueries();
            }
        }

        private void RemoveParameter(RdmParameterId parameterId)
        {
            // The attribute name comes from RdmStaticDefs.H, and it is removed from a child
            // element of the current topology element. A missing element or child means nothing is
            // removed.
            string attributeName = RdmStaticDefs.H(parameterId);
            RdmElement element = RdmModelManager.RunTimeModel.GetTopologyElement(currentElementId)?.GetElement(KAE.H(7943));
            if (element != null)
            {
                element.RemoveAttribute(attributeName);
            }
        }
    }
}
