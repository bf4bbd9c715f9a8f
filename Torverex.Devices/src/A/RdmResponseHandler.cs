/*
 * Handles RDM responses for one port device. The abstract base holds the port device, its model
 * manager, two lazily created loggers and lock-free DeviceLost and ResponseProcessed events.
 * DefaultRdmResponseHandler sends each response to the handler for its ack type. Those handlers
 * update the runtime model through RdmModelHelper, schedule follow-up messages on
 * PortDevice.Engine or issue NFM calls, and raise DeviceLost when a target disappears. Status
 * messages are collected per target across ack and overflow responses, and their unknown status
 * IDs are resolved one by one before the messages are handed to the model. The handler also
 * listens to runtime model events, so Dispose must detach it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Extensions;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Logic.Repository;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Contracts.Internal.RdmMessageQueue;
using log4net;
using Torverex.Devices.Rdm.Enum;

namespace A
{
    /// <summary>
    /// Base for response handlers: derived classes supply Initialize, HandleResponse and Dispose,
    /// and raise the events through OnDeviceLost and OnResponseProcessed.
    /// </summary>
    internal abstract class RdmResponseHandler : IDisposable
    {
        /// <summary>
        /// Created on first read of Log and then reused, so GetLogger runs once in the normal case.
        /// </summary>
        private static ILog log;
        private static ILog secondaryLog;
        private readonly LFM portDevice;
        private readonly RdmModelManager rdmModelManager;
        /// <summary>
        /// Backing delegate for DeviceLost; it is only changed through the compare-exchange loops
        /// in the accessors.
        /// </summary>
        private EventHandler<RdmDeviceLostEventArgs> deviceLost;
        private EventHandler responseProcessed;

        public abstract void Dispose();
        public abstract void Initialize();
        public abstract void HandleResponse(UPM request, GPM response);

        protected RdmResponseHandler(LFM portDevice)
        {
            this.portDevice = portDevice;
            // Resolved once through PortDevice.RdmControllerDevice.RdmManager; a null portDevice
            // therefore fails here with a NullReferenceException.
            this.rdmModelManager = this.PortDevice.RdmControllerDevice.RdmManager.RdmModelManager;
        }

        protected LFM PortDevice => this.portDevice;
        protected RdmModelManager RdmModelManager => this.rdmModelManager;

        /// <summary>
        /// The ?? assignment stores the logger in the static field, so later reads skip GetLogger;
        /// both loggers share the second name argument.
        /// </summary>
        protected static ILog Log => RdmResponseHandler.log ?? (RdmResponseHandler.log = LogManager.GetLogger(CXX.E(4957), CXX.E(4964)));
        protected static ILog SecondaryLog => RdmResponseHandler.secondaryLog ?? (RdmResponseHandler.secondaryLog = LogManager.GetLogger(CXX.E(1165), CXX.E(4964)));

        public event EventHandler<RdmDeviceLostEventArgs> DeviceLost
        {
            add
            {
                EventHandler<RdmDeviceLostEventArgs> saved;
                EventHandler<RdmDeviceLostEventArgs> prev = this.deviceLost;

                // Lock-free subscribe: combine with a snapshot, then publish only if the field
                // still equals that snapshot; if another thread changed it meanwhile,
                // CompareExchange returns the newer value and the loop retries on it.
                do
                {
                    saved = prev;
                    EventHandler<RdmDeviceLostEventArgs> newval = (EventHandler<RdmDeviceLostEventArgs>)Delegate.Combine(saved, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref this.deviceLost, newval, saved);
                } while (prev != saved);
            }
            remove
            {
                EventHandler<RdmDeviceLostEventArgs> saved;
                EventHandler<RdmDeviceLostEventArgs> prev = this.deviceLost;
                // Same retry loop as add, with Delegate.Remove; removing a handler that was never
                // added leaves the list unchanged.
                do
                {
                    saved = prev;
                    EventHandler<RdmDeviceLostEventArgs> newval = (EventHandler<RdmDeviceLostEventArgs>)Delegate.Remove(saved, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref this.deviceLost, newval, saved);
                } while (prev != saved);
            }
        }

        public event EventHandler ResponseProcessed
        {
            add
            {
                EventHandler saved;
                EventHandler prev = this.responseProcessed;
                // Same compare-exchange retry pattern as DeviceLost, so concurrent subscribers
                // never overwrite each other.
                do
                {
                    saved = prev;
                    EventHandler newval = (EventHandler)Delegate.Combine(saved, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref this.responseProcessed, newval, saved);
                } while (prev != saved);
            }
            remove
            {
                EventHandler saved;
                EventHandler prev = this.responseProcessed;
                do
                {
                    saved = prev;
                    EventHandler newval = (EventHandler)Delegate.Remove(saved, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref this.responseProcessed, newval, saved);
                } while (prev != saved);
            }
        }

        public virtual void Start()
        {
            // nop
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResponseProcessed()
        {
            // The null-conditional call reads the field once, so a concurrent unsubscribe between
            // check and call cannot cause a NullReferenceException.
            this.responseProcessed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnDeviceLost(RdmDeviceLostEventArgs args)
        {
            this.deviceLost?.Invoke(this, args);
        }
    }

    internal sealed partial class DefaultRdmResponseHandler : RdmResponseHandler
    {
        /// <summary>
        /// Messages held per identifier until FlushPendingMessages hands them to the engine; all
        /// access in the shown code runs under a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<RdmIdentifier, List<FZM>> pendingMessages;
        /// <summary>
        /// Status message IDs from the last StatusMessages ack that still need a description; there
        /// is one set for all targets, and each StatusMessages ack clears it.
        /// </summary>
        private readonly HashSet<RdmStatusMessageId> unresolvedStatusIds;
        /// <summary>
        /// Status messages per target, collected over overflow chunks and the final ack, and
        /// removed once ProcessStatusMessages has published them.
        /// </summary>
        private readonly Dictionary<RdmUniqueId, List<RdmStatusMessage>> statusMessages;
        /// <summary>
        /// Its E event is exposed as IdentifierChanged, and it is disposed together with this
        /// handler.
        /// </summary>
        private readonly DependentResponseManager identifierMonitor;
        private bool disposed;
        /// <summary>
        /// Separate from the base field: the new ResponseProcessed event hides the base one, so
        /// callers holding this type subscribe here and callers holding the base type subscribe
        /// there. HandleResponse raises both.
        /// </summary>
        private EventHandler responseProcessed;

        public DefaultRdmResponseHandler(LFM portDevice)
            : base(portDevice)
        {
            this.pendingMessages = new Dictionary<RdmIdentifier, List<FZM>>();
            this.unresolvedStatusIds = new HashSet<RdmStatusMessageId>();
            this.statusMessages = new Dictionary<RdmUniqueId, List<RdmStatusMessage>>();
            this.identifierMonitor = new DependentResponseManager(this.RdmModelManager.RunTimeModel);
            // These three subscriptions keep this handler reachable from the runtime model until
            // Dispose removes them.
            this.RdmModelManager.RunTimeModel.RdmAttributeChanged += new EventHandler<RdmModelAttributeChangedEventArgs>(this.OnRdmAttributeChanged);
            this.RdmModelManager.RunTimeModel.TopologyElementChanged += new EventHandler<RdmModelTopologyElementChangedEventArgs>(this.OnTopologyElementChanged);
            this.RdmModelManager.RunTimeModel.PriorityChanged += new EventHandler<RdmSchedulerPriorityChangedEventArgs>(this.OnPriorityChanged);
        }

        public override void Dispose()
        {
            // The flag makes Dispose idempotent, so a second call does not dispose
            // identifierMonitor again.
            if (this.disposed)
            {
                return;
            }
            this.disposed = true;
            identifierMonitor.Dispose();
            // A new delegate over the same target and method compares equal, so -= removes the
            // handler added in the constructor.
            this.RdmModelManager.RunTimeModel.RdmAttributeChanged -= new EventHandler<RdmModelAttributeChangedEventArgs>(this.OnRdmAttributeChanged);
            this.RdmModelManager.RunTimeModel.TopologyElementChanged -= new EventHandler<RdmModelTopologyElementChangedEventArgs>(this.OnTopologyElementChanged);
            this.RdmModelManager.RunTimeModel.PriorityChanged -= new EventHandler<RdmSchedulerPriorityChangedEventArgs>(this.OnPriorityChanged);
        }

        public event EventHandler<RdmIdentifier> IdentifierChanged
        {
            add
            {
                // Subscriptions are forwarded to identifierMonitor and not stored here.
                this.identifierMonitor.E += value;
            }
            remove
            {
                this.identifierMonitor.E -= value;
            }
        }

        public new event EventHandler ResponseProcessed
        {
            add
            {
                EventHandler saved;
                EventHandler prev = this.responseProcessed;
                do
                {
                    saved = prev;
                    EventHandler newval = (EventHandler)Delegate.Combine(saved, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref this.responseProcessed, newval, saved);
                } while (prev != saved);
            }
            remove
            {
                EventHandler saved;
                EventHandler prev = this.responseProcessed;
                do
                {
                    saved = prev;
                    EventHandler newval = (EventHandler)Delegate.Remove(saved, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref this.responseProcessed, newval, saved);
                } while (prev != saved);
            }
        }

        public override void Initialize()
        {
        }

        public override void HandleResponse(UPM request, GPM response)
        {
            // A null response is ignored: nothing is raised and no events fire.
            if (response != null)
            {
                switch (response.ResponseKind)
                {
                    // QOM.K raises DeviceLost for the target built from the request's
                    // RequestStruct.bx and ca, and returns before any ResponseProcessed event is
                    // raised.
                    case QOM.K:
                    {
                        RdmUniqueId target = new RdmUniqueId(request.RequestStruct.bx);
                        ushort port = request.RequestStruct.ca;
                        this.OnDeviceLost(new RdmDeviceLostEventArgs(target.ToFixtureIdentifier(port), this.PortDevice));
                        return;
                    }
                    case QOM.J:
                    {
                        // The cast assumes MessageStruct holds a BGM whenever ResponseKind is
                        // QOM.J; any other type throws InvalidCastException.
                        BGM message = (BGM)response.MessageStruct;
                        switch ((AOM)message.J)
                        {
                            case AOM.E:
                                this.HandleAck(response, message, request);
                                break;
                            case AOM.J:
                                this.HandleAckOverflow(response, message, request);
                                break;
                            case AOM.K:
                                this.HandleNack(response, message, request);
                                break;
                            case AOM.M:
                                this.HandleAckTimer(response, message, request);
                                break;
                            default:
                                // Unknown ack types are only logged; the ResponseProcessed events
                                // below still fire.
                                RdmResponseHandler.SecondaryLog.Error(CXX.E(3965));
                                break;
                        }
                        // Raises the derived event and then the base one, so subscribers through
                        // either type are notified after every QOM.J response.
                        this.responseProcessed?.Invoke(this, EventArgs.Empty);
                        this.OnResponseProcessed();
                        break;
                    }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Picks the message type from the parameter ID and schedules it at InstantOnce. Nothing
        /// happens when the element ID has no fixture identifier.
        /// </summary>
        internal void ScheduleRefresh(GDM attribute)
        {
            RdmIdentifier? modelId = attribute.RdmModelElementId.ToFixtureIdentifier();
            if (modelId.HasValue)
            {
                FZM notify = null;
                switch (attribute.RdmParameterId)
                {
                    case RdmParameterId.QueuedMesssage:
                        notify = new TZM(modelId.Value, this.PortDevice, RdmStatusMessageType.Advisory, 0);
                        break;
                    case RdmParameterId.SensorValue:
                        // A SensorValue attribute that is not a DDM leaves notify null, so the
                        // ZZM.J check below decides whether anything is scheduled.
                        var runtimeSensor = attribute as DDM;
                        if (runtimeSensor == null)
                        {
                            break;
                        }

                        notify = new LZM(modelId.Value, this.PortDevice, runtimeSensor.SensorIndex);
                        break;
                    case RdmParameterId.StatusMessages:
                        notify = new NZM(modelId.Value, this.PortDevice, RdmStatusMessageType.Advisory);
                        break;
                    default:
                        notify = new YZM(modelId.Value, this.PortDevice, attribute.RdmParameterId);
                        break;
                }

                // The cast back to ZZM assumes every FZM built above is also a ZZM.
                if (ZZM.J(notify, null))
                {
                    // ReSharper disable once PossibleInvalidCastException
                    PortDevice.Engine.E((ZZM)notify, RdmSchedulerPriority.InstantOnce);
                }
            }
        }

        /// <summary>
        /// Hands all messages held for an identifier to the engine and removes them. For a root
        /// device, each child's messages are flushed first.
        /// </summary>
        internal void FlushPendingMessages(RdmIdentifier identifier)
        {
            // Monitor locks are reentrant, so the recursive calls for children take this lock
            // again on the same thread without blocking.
            lock (this.pendingMessages)
            {
                // Without an entry for the identifier nothing is flushed, not even the children of
                // a root device.
                if (!this.pendingMessages.TryGetValue(identifier, out List<FZM> dictionaryMessages))
                {
                    return;
                }
                if (identifier.IsRootDevice)
                {
                    RdmTopologyElement topologyElement = this.RdmModelManager.RunTimeModel.GetTopologyElement(RdmModelExtensions.M(identifier, this.PortDevice));
                    if (topologyElement != null)
                    {
                        // Example: a root with held messages and two children that also hold
                        // messages submits the first child's list, then the second's, and then its
                        // own.
                        foreach (IRdmTopologyElementId runtimeElementId in topologyElement.ReadOnlyChildrenCollection.Keys)
                        {
                            RdmIdentifier? nullable = ((RdmModelElementId)runtimeElementId).ToFixtureIdentifier();
                            if (nullable.HasValue)
                            {
                                this.FlushPendingMessages(nullable.Value);
                            }
                        }
                    }
                }
                // The entry is removed before submission, so a repeated flush for the same
                // identifier returns early.
                pendingMessages.Remove(identifier);
                PortDevice.Engine.E(dictionaryMessages);
            }
        }

        /// <summary>
        /// Builds (message, priority) pairs for each supported parameter and each sensor of a
        /// device element. Returns an empty list if the element is null, is not a device or has no
        /// fixture identifier.
        /// </summary>
        private static ICollection<Tuple<ZZM, RdmSchedulerPriority>> CreateNotifyMessages(RdmTopologyElement element, LFM portDevice)
        {
            var list = new List<Tuple<ZZM, RdmSchedulerPriority>>();
            if (element != null && element.Id.IsDevice())
            {
                // The two boolean arguments are passed to GetSupportedParameterList unchanged.
                List<RdmParameterId> declaredPids = RdmModelHelper.GetSupportedParameterList(element, true, false);
                RdmIdentifier? nullable = element.Id.ToFixtureIdentifier();
                if (nullable.HasValue)
                {
                    foreach (RdmParameterId id in declaredPids)
                    {
                        RdmWellKnownParameterDefinition definition =
                            element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(id);
                        // Priority taken from the design-time definition; when there is no
                        // definition it stays null, and the two special parameters below are then
                        // skipped.
                        RdmSchedulerPriority? defaultPriority = definition == null ? null : TFM.E(definition.DefaultSchedulerPriority);
                        switch (id)
                        {
                            case RdmParameterId.StatusMessages:
                                if (defaultPriority.HasValue)
                                {
                                    list.Add(
                                        new Tuple<ZZM, RdmSchedulerPriority>(
                                            new NZM(nullable.Value, portDevice, RdmStatusMessageType.Advisory), defaultPriority.Value));
                                }
                                // continue skips the generic lookup below, so status and queued
                                // message parameters are never also added as YZM entries.
                                continue;
                            case RdmParameterId.QueuedMesssage:
                                if (defaultPriority.HasValue)
                                {
                                    list.Add(
                                        new Tuple<ZZM, RdmSchedulerPriority>(
                                            new TZM(nullable.Value, portDevice, RdmStatusMessageType.Advisory, 0), defaultPriority.Value));
                                }
                                continue;

                        }
                        string rdmParameterIdString = RdmStaticDefs.GetIdentifierByPid(id);
                        // The explicit cast lets null through but throws InvalidCastException if
                        // GetElement returns something that is not an RdmElement.
                        var runtimeElement = (RdmElement)element.GetElement(rdmParameterIdString);
                        if (runtimeElement != null)
                        {
                            // For the generic case the priority comes from the runtime element,
                            // not from the design-time definition.
                            defaultPriority = TFM.E(TFM.E(runtimeElement));
                            if (defaultPriority.HasValue)
                            {
                                list.Add(
                                    new Tuple<ZZM, RdmSchedulerPriority>(
                                        new YZM(nullable.Value, portDevice, id), defaultPriority.Value));
                            }
                        }
                    }
                    // Sensors are found by name prefix and need both a priority and an RDM
                    // attribute; the attribute's Value is passed to LZM.
                    IEnumerable<RdmElement> elementsByPrefix = element.GetElementsByPrefix(CXX.E(4971));
                    foreach (RdmElement sensorElement in (IEnumerable<RdmElement>)elementsByPrefix)
                    {
                        var attribute = sensorElement.GetAttribute(CXX.E(4994)) as RDM;
                        RdmSchedulerPriority? nullable3 = TFM.E(sensorElement.Priority);
                        if (nullable3.HasValue && attribute != null)
                        {
                            list.Add(
                                new Tuple<ZZM, RdmSchedulerPriority>(
                                    new LZM(nullable.Value, portDevice, attribute.Value), nullable3.Value));
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Acts only when response.E equals 2; any other value leaves this ack without effect.
        /// </summary>
        private void HandleAckTimer(GPM response, BGM message, UPM request)
        {
            if (response.E == 2)
            {
                // Example: a payload value of 30 becomes 3000 after the multiplication and is
                // passed to TZM.
                int ltp = ByteConversion.ToUInt16(response.PayloadBytes, 0);
                ltp *= 100;
                PortDevice.Engine.E(new TZM(message.bz.ToFixtureIdentifier(), this.PortDevice, RdmStatusMessageType.Advisory, ltp), RdmSchedulerPriority.InstantOnce);
            }
        }

        private void HandleNack(GPM response, BGM message, UPM request)
        {
            // Errors go to Log by default; the cases below that are reported on SecondaryLog
            // switch the logger.
            ILog logger = RdmResponseHandler.Log;
            RdmModelElementId elementId = RdmModelExtensions.E(message, this.PortDevice);
            RdmNackReason? nackReason = null;
            if (response.E == 2)
            {
                // The first two payload bytes are passed to ToUInt16 in reversed order before the
                // cast to RdmNackReason.
                nackReason = (RdmNackReason)ByteConversion.ToUInt16(new[] { response.PayloadBytes[1], response.PayloadBytes[0] }, 0);
            }
            // For a failed set, RdmModelHelper is called with the parameter in message.cc before
            // the reason is examined.
            if (message.cb == ZOM.SetResponse)
            {
                RdmModelHelper.E(elementId, message.cc, this.RdmModelManager.RunTimeModel);
            }
            // Fallback text used when there is no reason, that is when response.E is not 2.
            string nackReasonName = CXX.E(3584);
            if (nackReason.HasValue)
            {
                // Enum.GetName returns null for a value that RdmNackReason does not define, so the
                // name logged below may be null.
                nackReasonName = Enum.GetName(typeof(RdmNackReason), nackReason.Value);
                if (message.cb == ZOM.SetResponse)
                {
                    // A LockState out-of-range and any write-protect reason on a set get fixed
                    // replacement texts and go to SecondaryLog.
                    if (nackReason.Value == RdmNackReason.DataOutOfRange && message.cc == RdmParameterId.LockState)
                    {
                        nackReasonName = CXX.E(5011);
                        logger = RdmResponseHandler.SecondaryLog;
                    }
                    else if (nackReason.Value == RdmNackReason.WriteProtect)
                    {
                        nackReasonName = CXX.E(5138);
                        logger = RdmResponseHandler.SecondaryLog;
                    }
                    else if (nackReason.Value == RdmNackReason.SubDeviceOutOfRange && this.RdmModelManager.RunTimeModel.GetTopologyElement(elementId) != null)
                    {
                        // SubDeviceOutOfRange for an element still in the topology raises
                        // DeviceLost, and is still logged on the default Log below.
                        RdmIdentifier? fixtureId = elementId.ToFixtureIdentifier();
                        if (fixtureId.HasValue)
                        {
                            this.OnDeviceLost(new RdmDeviceLostEventArgs(fixtureId.Value, this.PortDevice));
                        }
                    }
                }
            }
            // A missing sub-device index is logged as 0.
            int subdevice = elementId.SubDeviceIndex.GetValueOrDefault();
            // The two format strings take the same values, but the set variant puts the parameter
            // before the reason and the other variant puts it after.
            logger.Error((message.cb == ZOM.SetResponse
                                   ? string.Format(CXX.E(5367),
                                                   elementId.ManufacturerId,
                                                   elementId.DeviceId,
                                                   subdevice,
                                                   message.cc.ToFriendlyString(),
                                                   nackReasonName)
                                   : string.Format(CXX.E(5203),
                                                   elementId.ManufacturerId,
                                                   elementId.DeviceId,
                                                   subdevice,
                                                   nackReasonName,
                                                   message.cc.ToFriendlyString())));
        }

        /// <summary>
        /// Handles an overflow ack: list parameters are merged into the model and NFM is called for
        /// the same target, while status message chunks are stored until the final ack.
        /// </summary>
        private void HandleAckOverflow(GPM response, BGM message, UPM request)
        {
            RdmModelElementId elementId = RdmModelExtensions.E(message, this.PortDevice);
            RdmUniqueId target = new RdmUniqueId(message.bz);
            switch (message.cc)
            {
                // SupportedParameters uses the NFM.E overload with message.ca; the list parameters
                // below use NFM.K with the parameter ID and ca.
                case RdmParameterId.SupportedParameters:
                    RdmModelHelper.E(elementId, response, this.RdmModelManager);
                    NFM.E(target, this.PortDevice, message.ca);
                    return;
                case RdmParameterId.ProxiedDevices:
                case RdmParameterId.SlotInfo:
                case RdmParameterId.DefaultSlotValue:
                case RdmParameterId.ProductDetailIdList:
                case RdmParameterId.LanguageCapabilities:
                    RdmModelHelper.E(elementId, response, this.RdmModelManager);
                    NFM.K(target, this.PortDevice, (ushort)message.cc, message.ca);
                    return;
                case RdmParameterId.StatusMessages:
                    {
                        RdmStatusMessage[] messages = BFM.E(response);
                        if (messages != null)
                        {
                            // Chunks for one target are appended in arrival order; HandleAck adds
                            // the last chunk and then processes the whole list.
                            if (!this.statusMessages.ContainsKey(target))
                            {
                                this.statusMessages[target] = new List<RdmStatusMessage>();
                            }
                            this.statusMessages[target].AddRange(messages);
                        }
                        // NFM.E is called even when BFM.E returned null.
                        NFM.E(target, this.PortDevice, (ushort)message.cc, request.Payload, (ushort)0);
                        break;
                    }
                // Any other parameter in an overflow ack is only logged with its element and
                // sub-device (default 0).
                default:
                    RdmResponseHandler.Log.Error(string.Format(CXX.E(3799), elementId.ManufacturerId, elementId.DeviceId, elementId.SubDeviceIndex.GetValueOrDefault(), message.cc.ToFriendlyString()));
                    break;
            }
        }

        private void HandleAck(GPM response, BGM message, UPM request)
        {
            RdmModelElementId elementId = RdmModelExtensions.E(message, this.PortDevice);
            // target identifies the responder and is the key into statusMessages; port is its
            // fixture identifier, used for follow-up scheduling.
            RdmUniqueId target = message.bz.ToUniqueId();
            RdmIdentifier? port = elementId.ToFixtureIdentifier();
            switch (message.cc)
            {
                case RdmParameterId.StatusMessages:
                    {
                        RdmStatusMessage[] receivedMessages = BFM.E(response);
                        // Clearing here means one StatusMessages ack always starts a fresh round
                        // of ID resolution, even though earlier chunks are kept.
                        this.unresolvedStatusIds.Clear();
                        if (receivedMessages != null)
                        {
                            if (!this.statusMessages.ContainsKey(target))
                            {
                                this.statusMessages[target] = new List<RdmStatusMessage>();
                            }
                            this.statusMessages[target].AddRange(BFM.E(response));
                            // Scans the whole accumulated list, overflow chunks included. An ID
                            // counts as unresolved if it has no predefined description or the
                            // model lookup finds none.
                            foreach (RdmStatusMessage item in this.statusMessages[target])
                            {
                                if (RdmStatusMessageIdDescription.FindPredefinedStatusId(item.StatusMessageId) == null ||
                                    RdmModelHelper.E(RdmModelExtensions.E(target, this.PortDevice), item.StatusMessageId, this.RdmModelManager.RunTimeModel) == null)
                                {
                                    this.unresolvedStatusIds.Add(item.StatusMessageId);
                                }
                            }
                        }
                        // Either requests the next description or, when nothing is unresolved,
                        // publishes the messages.
                        this.ProcessStatusMessages(target);
                        break;
                    }
                case RdmParameterId.StatusIdDescription:
                    // Each description reply resolves the first open ID. Example: with two
                    // unresolved IDs, two description replies are needed before
                    // ProcessStatusMessages publishes the messages.
                    if (this.unresolvedStatusIds.Count > 0)
                    {
                        // HashSet order is not defined, so this matches the ID that
                        // ProcessStatusMessages requested only because both take First() from the
                        // same set.
                        RdmStatusMessageId statusMessageString = this.unresolvedStatusIds.First();
                        RdmModelHelper.E(elementId, response, statusMessageString, this.RdmModelManager);
                        this.unresolvedStatusIds.Remove(statusMessageString);
                    }
                    this.ProcessStatusMessages(target);
                    break;
                default:
                    switch (message.cb)
                    {
                        case ZOM.GetResponse:
                            {
                                RdmModelHelper.E(elementId, response, this.RdmModelManager);
                                // For ProxiedDeviceCount with response.E equal to 3, the payload
                                // is read as a KPM; if its E flag is set, NFM.K is called for
                                // ProxiedDevices.
                                if (message.cc == RdmParameterId.ProxiedDeviceCount && response.E == 3)
                                {
                                    var proxied = ByteConversion.ReadStructFromBytes<KPM>(response.PayloadBytes);
                                    if (proxied.E)
                                    {
                                        NFM.K(target, this.PortDevice, (ushort)RdmParameterId.ProxiedDevices, (ushort)0);
                                    }
                                }
                            }
                            break;
                        case ZOM.SetResponse:
                            {
                                RdmModelHelper.E(elementId, response, message, this.RdmModelManager);
                                // After a successful set, a YZM for the same parameter is
                                // scheduled, but only if the accessibility is known, is not
                                // write-only and the target has a fixture identifier.
                                RdmAccessibilityClass? accessibility = RdmModelHelper.E(message.cc, elementId, this.RdmModelManager);
                                if (accessibility.HasValue && !accessibility.Value.IsWriteOnly() && port.HasValue)
                                {
                                    PortDevice.Engine.E(new YZM(port.Value, this.PortDevice, message.cc), RdmSchedulerPriority.InstantOnce);
                                }

                            }
                            break;
                    }
                    break;
            }
            // Checked after every ack, whatever the parameter: a positive message.U schedules a
            // TZM with 0 for the target.
            if (message.U > 0 && port.HasValue)
            {
                PortDevice.Engine.E(new TZM(port.Value, this.PortDevice, RdmStatusMessageType.Advisory, 0), RdmSchedulerPriority.InstantOnce);
            }
        }

        /// <summary>
        /// Returns the integer after the last space, or -1. Example: "Sensor 12" gives "12" and so
        /// 12; "Sensor 12 " ends in a space, gives an empty string and so -1.
        /// </summary>
        private static int ParseTrailingNumber(string text)
        {
            char space = ' ';
            if (!string.IsNullOrEmpty(text))
            {
                int num;
                string s = string.Empty;
                // Reads backwards until the first space and prepends each character, so with no
                // space the whole text is parsed.
                for (int index = text.Length - 1; index >= 0; --index)
                {
                    if (text[index] == space)
                    {
                        break;
                    }
                    s = text[index].ToString() + s;
                }
                if (int.TryParse(s, out num))
                {
                    return num;
                }
            }
            return -1;
        }

        private void OnTopologyElementChanged(object sender, RdmModelTopologyElementChangedEventArgs args)
        {
            // Only removals matter: pending messages of the removed element, and of its children
            // if it is a root, are flushed to the engine.
            if (args.EventType == RdmModelEventType.Removed)
            {
                RdmIdentifier? nullable = args.ModelElementId.ToFixtureIdentifier();
                if (nullable.HasValue)
                {
                    this.FlushPendingMessages(nullable.Value);
                }
            }
        }

        private void OnRdmAttributeChanged(object sender, RdmModelAttributeChangedEventArgs args)
        {
            if (args.EventType == RdmModelEventType.Changed)
            {
                RdmAttributeBase modelElement = args.ModelElement;
                // Ignores changes raised internally and changes outside this port device, so only
                // external edits under this port schedule a message.
                if ((modelElement != null) && !args.FromInternal && args.IsChildOf(RdmModelExtensions.E(this.PortDevice)))
                {
                    FZM notifyMessage = CZM.E(modelElement, this.PortDevice);
                    if (ZZM.J(notifyMessage, null))
                    {
                        // A failing submission is logged and swallowed, so the exception does not
                        // reach the model's event raiser.
                        try
                        {
                            this.PortDevice.Engine.E((ZZM)notifyMessage, RdmSchedulerPriority.InstantOnce);
                        }
                        catch (Exception exception)
                        {
                            // The log entry names the topology element two parents above the
                            // attribute, and the cast assumes that parent's Id is an
                            // IRdmTopologyElementId.
                            IRdmTopologyElementId parent = (IRdmTopologyElementId)modelElement.Parent.Parent.Id;
                            RdmResponseHandler.Log.Error(string.Format(CXX.E(5517), parent.ManufacturerId, parent.DeviceId, parent.SubDeviceIndex.GetValueOrDefault(), exception.Message), exception);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Runs one step of the status flow: while unresolved IDs remain it requests a description
        /// for one of them; otherwise it publishes the target's collected messages.
        /// </summary>
        private void ProcessStatusMessages(RdmUniqueId target)
        {
            if (this.unresolvedStatusIds.Count > 0)
            {
                RdmStatusMessageId subId = this.unresolvedStatusIds.First();
                // The status message ID is cast to ushort and passed with StatusIdDescription; the
                // reply comes back through HandleAck.
                NFM.K(target, this.PortDevice, (ushort)RdmParameterId.StatusIdDescription, (ushort)subId, (ushort)0);
            }
            else if (this.statusMessages.TryGetValue(target, out List<RdmStatusMessage> targetMessages))
            {
                foreach (RdmStatusMessage item in targetMessages)
                {
                    // The description lookup may return null; the wrapper is built with whatever
                    // it returns.
                    RdmStatusMessageIdDescription description =
                        RdmModelHelper.E(RdmModelExtensions.E(target, this.PortDevice),
                                         item.StatusMessageId, this.RdmModelManager.RunTimeModel);
                    RdmModelHelper.E(target, this.PortDevice, new RdmStatusMessageWrapper(item, description), this.RdmModelManager);
                }
                // Removing the list makes the next StatusMessages poll start from an empty
                // collection for this target.
                this.statusMessages.Remove(target);
            }
        }
    }
}
