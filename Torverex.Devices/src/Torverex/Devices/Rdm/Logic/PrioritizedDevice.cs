/*
 * Runs one RDM port as a state machine that serves one request at a time, and maps parameter
 * priorities to scheduler rounds. A request enters through PerformOutputPacket, which records it
 * and its wait time and then sends it. Replies come in through OnRdmDatagramReceived, which fills
 * a double buffer and signals an event. Run cycles through Capture, Wait, Timeout and Received,
 * resending or reporting a Zero response when no reply comes, and CheckDataReceived sorts the
 * replies before they go to the context's discharge queue. The mode, the pending packet and the
 * delay are shared between Run and the callers of PerformOutputPacket.
 */
namespace Torverex.Devices.Rdm.Logic {
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;

/// <summary>
/// RDM device on one port of an RDM controller.
/// </summary>
internal sealed class RdmPortDevice : IDisposable, IRdmControllerDeviceExternalState
{
    /// <summary>
    /// Advanced only by CheckSequenceOfNewPacket, which Version calls, so each read of Version
    /// moves it on: from 4 it becomes 5 and Version gives 4; from 255 it wraps to 0 and Version
    /// gives (byte)(0 - 1) = 255.
    /// </summary>
    private byte _seq;

    // Sequence or discovery mode.
    private DiscoveryMode _currentDiscoveryMode;
    /// <summary>
    /// Milliseconds the Wait state blocks for a reply. PerformOutputPacket sets it from the
    /// packet's ExpiringTime and Capture resets it to 0; Wait never uses less than 10.
    /// </summary>
    private int _currentDiscoveryModeDelay;

    /// <summary>
    /// The request waiting for a reply. It is null after Capture until PerformOutputPacket sets it;
    /// while it is null, Timeout goes straight back to Capture and Received drops the datagram.
    /// </summary>
    private OutputUniqueBranchPacket _udPacket;

    /// <summary>
    /// One-shot action that the next Capture pass runs and then clears. It is guarded by
    /// _lockobject because SetOnStopDiscoveryAction can set it from another thread.
    /// </summary>
    private Action _onDiscoveryStop;
    /// <summary>
    /// Set by StopUniqueBranch to end the Run loop. Run clears it on entry, so a stop requested
    /// before Run starts has no effect.
    /// </summary>
    private bool _stopDiscoverBranch;

    private bool _isDisposed;
    /// <summary>
    /// Part of Run's loop condition, so clearing it through Disable ends the loop at its next pass.
    /// </summary>
    private bool _isEnabled;

    private readonly log4net.ILog _log = log4net.LogManager.GetLogger("Torverex.Devices.RdmControllerDevice", "Torverex.Devices.Rdm.Logic");
    
    private readonly object _lockobject = new object();
    /// <summary>
    /// Lets only one Run loop run at a time, and the loop holds it for its whole life. IsAvailable
    /// therefore treats a count of 0 as the loop running, and Dispose acquires it to wait for the
    /// loop to end.
    /// </summary>
    private readonly SemaphoreSlim _discoverySemaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Cancelled by Dispose; Run links it with the caller's token, so either one stops the loop.
    /// </summary>
    private readonly CancellationTokenSource _cancelController = new CancellationTokenSource();
    /// <summary>
    /// Written by OnRdmDatagramReceived; the Received state swaps it and reads it.
    /// </summary>
    private readonly DoubleBuffer<IDatagram> _receiveBuffer = new DoubleBuffer<IDatagram>();
    /// <summary>
    /// Signals that a datagram was written, and Wait blocks on it. Capture, Timeout, Received,
    /// Enable and Disable reset it so that an old signal is not taken as the reply to a newer
    /// request.
    /// </summary>
    private readonly ManualResetEvent _receiveEvent = new ManualResetEvent(false);

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="context">Context.</param>
    /// <param name="rdmControllerDevice">The RDM device to whom a virtual RDM device is attached to.</param>
    /// <param name="portId">Port Id.</param>
    /// <param name="deviceId">Common device Id in UUID.</param>
    public RdmPortDevice(RdmContext context, RdmControllerDevice rdmControllerDevice, byte portId, uint deviceId)
    {
        // Only the controller is checked; a null context is accepted.
        if (rdmControllerDevice == null)
        {
            throw new ArgumentException("Device Id and rdm device, will not be null.", nameof(rdmControllerDevice));
        }

        // The manufacturer part is a fixed constant; only the device part comes from the caller.
        UniqueId = new RdmUniqueId((ushort)0x453A, deviceId);
        Context = context;
        
        RdmControllerDevice = rdmControllerDevice;
        PortId = portId;
        // Created after every other property is assigned and given this instance; this class later
        // calls its Enable, Disable, OnDiscoveryStart and Dispose.
        Engine = new RdmManagementEngine(this);
    }

    /// <summary>
    /// Disposer.
    /// </summary>
    public void Dispose()
    {
        // The flag makes a second Dispose do nothing.
        if (!_isDisposed)
        {
            _isDisposed = true;
            // Disable clears IsEnabled so a running loop leaves at its next check. The cancel
            // below also breaks Capture's short delay, but a Wait already blocked on the event
            // still runs to its timeout before the semaphore comes free.
            Disable();
            _cancelController.Cancel();
            // A running loop releases the semaphore when it leaves, so waiting here keeps it from
            // touching the event or semaphore after they are disposed.
            _discoverySemaphore.Wait();
            // The engine and the handles are disposed only after the semaphore is held, so no loop
            // is still running when they go.
            Engine.Dispose();
            _receiveEvent.Dispose();
            _discoverySemaphore.Dispose();
            _cancelController.Dispose();
            RdmControllerDevice = null;
        }
    }

    /// <summary>
    /// IsEnabled.
    /// </summary>
    public bool IsEnabled
    {
        get
        {
            return _isEnabled;
        }
        private set
        {
            _isEnabled = value;
        }
    }

    /// <summary>
    /// UniqueId.
    /// </summary>
    public RdmUniqueId UniqueId { get; }

    /// <summary>
    /// Context.
    /// </summary>
    public RdmContext Context { get; }

    /// <summary>
    /// RdmControllerDevice.
    /// </summary>
    public RdmControllerDevice RdmControllerDevice { get; private set; }

    /// <summary>
    /// PortId.
    /// </summary>
    public byte PortId { get; }

    /// <summary>
    /// Version.
    /// </summary>
    public byte Version => (byte)(this.CheckSequenceOfNewPacket() - 1);

    /// <summary>
    /// Engine.
    /// </summary>
    public RdmManagementEngine Engine { get; }

    /// <summary>
    /// Returns true when RDM device is enabled and not busy.
    /// </summary>
    public bool IsAvailable { get { return this.IsEnabled == true && this._discoverySemaphore.CurrentCount == 0; } }

    /// <summary>
    /// Notified when availability of this device is changed.
    /// </summary>
    public event EventHandler<bool> OnChangedAvailability;

    /// <summary>
    /// SetOnStopDiscoveryAction.
    /// Will be performed once after discover stop.
    /// </summary>
    /// <param name="stopDiscoveryAction">stopDiscoveryAction.</param>
    public void SetOnStopDiscoveryAction(Action stopDiscoveryAction)
    {
        // A null action is ignored and any earlier action stays in place; a new non-null action
        // replaces one that has not run yet.
        if (stopDiscoveryAction != null)
        {
            lock (this._lockobject)
            {
                // Run invokes this action and clears it under the same lock during its next
                // Capture pass, on the Run thread.
                this._onDiscoveryStop = stopDiscoveryAction;
            }
        }
    }

    /// <summary>
    /// StopUniqueBranch.
    /// </summary>
    public void StopUniqueBranch()
    {
        // Takes effect only when the loop next checks its condition, after the current state step
        // has finished.
        this._stopDiscoverBranch = true;
    }

    /// <summary>
    /// Enable.
    /// </summary>
    public void Enable()
    {
        if (!IsEnabled)
        {
            // Reset before enabling, so a signal left over from earlier is not read as a reply
            // once Run starts waiting.
            this._receiveEvent.Reset();
            this.IsEnabled = true;
            this.Engine.Enable();
            // Listeners hear only real changes, because the guard skips repeated calls.
            this.OnChangedAvailability?.Invoke(this, true);
        }
    }

    /// <summary>
    /// Disable.
    /// </summary>
    public void Disable()
    {
        if (IsEnabled)
        {
            // Cleared before the engine is disabled, so the Run loop stops at its next check.
            this.IsEnabled = false;
            this._receiveEvent.Reset();
            Engine.Disable();
            this.OnChangedAvailability?.Invoke(this, false);
        }
    }

    /// <summary>
    /// OnRdmDatagramReceived.
    /// </summary>
    /// <param name="datagram">datagram.</param>
    public void OnRdmDatagramReceived(IDatagram datagram)
    {
        // A null datagram is dropped without a signal.
        if (datagram != null)
        {
            // The datagram is written before the event is set, so it is already in the buffer when
            // Run wakes into Received.
            this._receiveBuffer.Write(datagram);
            this._receiveEvent.Set();
        }
    }

    /// <summary>
    /// Run.
    /// </summary>
    /// <param name="token">token.</param>
    public void Run(CancellationToken token)
    {
        // The linked source lets either Dispose or the caller's token stop the loop, and it is
        // disposed when Run returns.
        using (CancellationTokenSource cs = CancellationTokenSource.CreateLinkedTokenSource(this._cancelController.Token, token))
        {
            // If another Run holds the semaphore, this gives up after 10 ms and returns without
            // doing anything; if the token is already cancelled, it throws
            // OperationCanceledException instead.
            if (this._discoverySemaphore.Wait(10, cs.Token) == true)
            {
                try
                {
                    // Each loop starts in Capture, so the engine is asked for the first request.
                    this._currentDiscoveryMode = DiscoveryMode.Capture;
                    this._stopDiscoverBranch = false;
                    // The loop ends on disable, cancellation or StopUniqueBranch, and these are
                    // checked only between state steps.
                    while (this.IsEnabled && cs.IsCancellationRequested == false && this._stopDiscoverBranch == false)
                    {
                        switch (this._currentDiscoveryMode)
                        {
                            case DiscoveryMode.Capture:
                                // Capture clears what the finished exchange left behind (the
                                // signal, the stop action, the delay and the pending packet)
                                // before it asks the engine to start.
                                this._receiveEvent.Reset();
                                lock (this._lockobject)
                                {
                                    _onDiscoveryStop?.Invoke();
                                    _onDiscoveryStop = null;
                                }
                                this._currentDiscoveryModeDelay = 0;
                                // The delay and the packet are cleared before OnDiscoveryStart, so
                                // a packet that this call sends through PerformOutputPacket stays
                                // pending with its own delay.
                                this._udPacket = null;
                                // The loop moves to Wait whether or not this call sends anything.
                                // With nothing pending, Wait times out after 10 ms and Timeout
                                // returns to Capture, so an idle port runs Capture about every 20
                                // ms.
                                this.Engine.OnDiscoveryStart();
                                this._currentDiscoveryMode = DiscoveryMode.Wait;
                                // If the token is cancelled, this wait throws and Run leaves
                                // through the finally, which releases the semaphore.
                                Task.Delay(10, cs.Token).Wait(cs.Token);
                                break;
                            case DiscoveryMode.Wait:
                                // Waits for the packet's ExpiringTime with a floor of 10 ms: an
                                // ExpiringTime of 150 waits 150 ms, while 0 or no packet waits 10
                                // ms.
                                if (this._receiveEvent.WaitOne(Math.Max(10, this._currentDiscoveryModeDelay)))
                                {
                                    this._currentDiscoveryMode = DiscoveryMode.Received;
                                }
                                else
                                {
                                    this._currentDiscoveryMode = DiscoveryMode.Timeout;
                                }
                                break;
                            case DiscoveryMode.Timeout:
                                if (_udPacket != null)
                                {
                                    // Timeouts are logged only for requests other than unique
                                    // branch and unmute.
                                    bool isStateChecker = _udPacket.ParameterId != RdmParameterId.DiscoveryUniqueBranch && _udPacket.ParameterId != RdmParameterId.DiscoveryUnmute;
                                    // Number of the attempt that timed out. With RetryMax 5 and
                                    // RetryCounter 5 it is 1 and is logged as (1/5); once the
                                    // counter reaches 0 it is 6, and the warning reports alltry-1,
                                    // that is 5 timeouts.
                                    int alltry = _udPacket.RetryMax - _udPacket.RetryCounter + 1;
                                    string com = DebugInformation(_udPacket);
                                    // Cleared before the resend, so only a signal raised after
                                    // this point can end the next Wait.
                                    this._receiveEvent.Reset();
                                    if (_udPacket.RetryEnabled == true && _udPacket.RetryCounter > 0)
                                    {
                                        if (isStateChecker)
                                        {
                                            _log.Debug(DebugInformation(_udPacket) + $" {_udPacket.Request.RequestStruct.ParameterId.ToFriendlyString()} timeout is {_udPacket.ExpiringTime} wait count ({alltry}/{_udPacket.RetryMax})");
                                        }
                                        // The counter drops before the resend, and
                                        // PerformOutputPacket puts the loop back into Wait with
                                        // the packet's full ExpiringTime.
                                        _udPacket.RetryCounter--;
                                        PerformOutputPacket(_udPacket);
                                    }
                                    else
                                    {
                                        if (isStateChecker)
                                        {
                                            _log.Warn($"{com} Timeout {alltry-1} times. {_udPacket.Request.RequestStruct.ParameterId.ToFriendlyString()} expired.");
                                        }
                                        // Capture is set before the Zero response goes out, so a packet the
                                        // handler sends meanwhile keeps its Wait.
                                        _currentDiscoveryMode = DiscoveryMode.Capture;
                                        // Silence is reported as a Zero response with empty data
                                        // and length 0, carrying the request's destination port
                                        // and packet id, so a request that never got a reply still
                                        // produces a result.
                                        WriteToDischargeQueueAndRaiseEvent(_udPacket.Request, new TorverexRdmResponse(new ZeroDatagram(new byte[0]), new byte[0], _udPacket.Request.DestinationPort, 0, MessageStructType.Zero, _udPacket.Request.PacketId));
                                    }
                                }
                                else
                                {
                                    // With nothing pending, a timeout only restarts the cycle.
                                    _currentDiscoveryMode = DiscoveryMode.Capture;
                                }
                                break;
                            case DiscoveryMode.Received:
                                this._receiveEvent.Reset();
                                // The swap makes the written datagrams readable. CheckDataReceived
                                // then picks the next mode: Capture for an accepted reply, Timeout
                                // for none, and Wait when nothing is pending or the datagram has
                                // no data.
                                this._receiveBuffer.Swap();
                                CheckDataReceived(_udPacket, _receiveBuffer.Read());
                                break;
                        }
                    }
                    return;
                }
                finally
                {
                    this._discoverySemaphore.Release();
                }
            }
        }
    }

    /// <summary>
    /// Sends the packet and waits for its response.
    /// </summary>
    /// <param name="packet"></param>
    public void PerformOutputPacket(OutputUniqueBranchPacket packet)
    {
        if (packet != null)
        {
            // The packet, the delay and the mode are set before sending, so Run treats the next
            // signal as this packet's reply. A packet already pending is replaced, which ends its
            // retries.
            this._udPacket = packet;
            this._currentDiscoveryModeDelay = packet.ExpiringTime;
            this._currentDiscoveryMode = DiscoveryMode.Wait;
            RdmControllerDevice.SendRdmCommandAsync(packet.Request);
        }
    }

    private void WriteToDischargeQueueAndRaiseEvent(TorverexRdmRequest request, TorverexRdmResponse result)
    {
        // Results produced after Dispose are dropped.
        if (!this._isDisposed)
        {
            Context.WriteToDischargeQueueAndRaiseEvent(request, result);
        }
    }

    /// <summary>
    /// Returns the next sequence number (1 to 255, then 0).
    /// </summary>
    /// <returns></returns>
    private byte CheckSequenceOfNewPacket()
    {
        if(this._seq < Byte.MaxValue)
        {
            this._seq++;
            return this._seq;
        }
        else
        {
            this._seq = 0;
            return this._seq;
        }
    }

    /// <summary>
    /// Returns debug information.
    /// </summary>
    ///<returns></returns>
    private static string DebugInformation(OutputUniqueBranchPacket outputUniquePacket)
    {
        var debugInformation = string.Empty;
        // Returns an empty string when the packet, its port device or the controller is missing.
        if (outputUniquePacket?.PortDevice?.RdmControllerDevice != null)
        {
            var uniqueId = new RdmUniqueId(outputUniquePacket.Request.RequestStruct.DestinationUid);
            // The SubDevice value is byte-reversed on little-endian hosts before it is logged.
            var responseType =  Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Base.Utils.ByteOrderExtension.ReverseBytes(outputUniquePacket.Request.RequestStruct.SubDevice) : outputUniquePacket.Request.RequestStruct.SubDevice;

            // The port is shown one-based, so PortId 0 appears as "-1" after the controller Guid.
            debugInformation = $"[{outputUniquePacket.PortDevice.RdmControllerDevice.Guid}-{outputUniquePacket.PortDevice.PortId + 1}] ";

            // The target uid, the sub-device and the message id are added only for addressed
            // requests, not for the broadcast or empty uid.
            if (uniqueId != RdmUniqueId.Broadcast && uniqueId != RdmUniqueId.Empty)
            {
                debugInformation += $"[{uniqueId},{responseType},{outputUniquePacket.Request.RequestStruct.MessageId}] ";
            }

            debugInformation += $"";
        }
        return debugInformation;
    }
    
    private void CheckDataReceived(OutputUniqueBranchPacket outputUniquePacket, IDatagram receivedPacket)
    {
        // When a datagram arrives and there is no pending request, it is dropped and the state
        // goes back to Wait; the loop then waits for the next signal.
        if ((outputUniquePacket == null) || (outputUniquePacket.Request == null) || receivedPacket == null || receivedPacket.Data == null)
        {
            this._currentDiscoveryMode = DiscoveryMode.Wait;
            return;
        }
        var request = outputUniquePacket.Request;
        TorverexRdmResponse result = null;
        var debugInformation = DebugInformation(outputUniquePacket);
        // Every unique branch reply yields a result: Unique when it parses, Garbage when it has
        // bytes, Zero when it is empty. A received datagram therefore never sends these requests
        // into Timeout.
        if (request.RequestStruct.ParameterId == RdmParameterId.DiscoveryUniqueBranch)
        {
            // A packet id mismatch is only logged; the datagram is still sorted.
            if (receivedPacket.PacketId != request.PacketId)
            {
                _log.Debug($"{debugInformation} PacketId is different {receivedPacket.PacketId}({request.PacketId})");
            }
            
            // Response of discovery command.
            if (RdmResponseParser.TryParseUniqueResponse(receivedPacket.Data, out UniqueResponseDatagram uniqueResponse))
            {
                result = new TorverexRdmResponse(uniqueResponse, new byte[0], receivedPacket.Port, receivedPacket.PacketLength, MessageStructType.Unique, receivedPacket.PacketId);
            }
            else if (receivedPacket.PacketLength > 0)
            {
                result = new TorverexRdmResponse(new GarbageDatagram(receivedPacket.Data), new byte[0], receivedPacket.Port, receivedPacket.PacketLength, MessageStructType.Garbage, receivedPacket.PacketId);
            }
            else
            {
                result = new TorverexRdmResponse(new ZeroDatagram(receivedPacket.Data), new byte[0], receivedPacket.Port, receivedPacket.PacketLength, MessageStructType.Zero, receivedPacket.PacketId);
            }
        }
        else if (outputUniquePacket.IsUnicastPacket)
        {
            // Only Discovery Unmute is available for unicast access.
            if (outputUniquePacket.ParameterId != RdmParameterId.DiscoveryUnmute)
            {
                _log.Error(debugInformation + " packet was received for " + request.RequestStruct.ParameterId.ToFriendlyString() + " which is unicast access.");
            }
            // Any datagram that answers a unicast request is passed on as Zero, with its received
            // data and length, whatever it contains.
            result = new TorverexRdmResponse(new ZeroDatagram(receivedPacket.Data), new byte[0], receivedPacket.Port, receivedPacket.PacketLength, MessageStructType.Zero, receivedPacket.PacketId);
        }
        else if (receivedPacket.PacketLength >= 26)
        {
            // A reply of at least 26 bytes must start with 0xCC, pass IntegrityCheck and parse,
            // and it must then carry the request's message id; if any step fails, result stays
            // null.
            if (receivedPacket.Data[0] == 0xCC)
            {
                if (IntegrityCheck.IsVerified(receivedPacket.Data, (int)receivedPacket.PacketLength))
                {
                    TorverexRdmResponse response = RdmResponseParser.Parse(receivedPacket.Data, (int)receivedPacket.PacketLength, receivedPacket.Port, receivedPacket.PacketId);
                    if (response != null)
                    {
                        // The message id check drops replies meant for another request. Such a
                        // reply goes to Timeout, which resends if retries remain.
                        if (outputUniquePacket.Request.RequestStruct.MessageId == ((IDiscoveryMessageStruct)response.MessageStruct).MessageId)
                        {
                            result = response;
                        }
                        else
                        {
                            _log.Debug($"{debugInformation} Response packet id is different(it's actual data might have been explored from the other device's RESPONSE RECV queue and vice versa.\r\n PacketId:{response.PacketId}, Request PacketId:{outputUniquePacket.Request.PacketId}, Expected transaction number:{request.RequestStruct.TransactionNumber} Expected parameter:{request.RequestStruct.ParameterId.ToFriendlyString()}");
                        }
                    }
                }
                else
                {
                    _log.Debug($"{debugInformation} Inconsistent data in response for {request.RequestStruct.ParameterId.ToFriendlyString()}) request.");
                }
            }
            else
            {
                _log.Debug($"{debugInformation} Unknown Start Code({receivedPacket.Data[0].ToString()}) received for request {request.RequestStruct.ParameterId.ToFriendlyString()}.");
            }
        }
        else if ((request.RequestStruct.ParameterId != RdmParameterId.DiscoveryUnmute) && (receivedPacket.PacketLength != 0))
        {
            // Short non-empty replies to anything but unmute are only logged, and empty or unmute
            // replies pass silently; both leave result null.
            _log.Debug($"{debugInformation} unexpected packet({receivedPacket.PacketLength}) received for request {request.RequestStruct.ParameterId.ToFriendlyString()}.");
        }

        if (result != null)
        {
            // Capture is set before dispatch, just as in Timeout, so a packet sent from inside the
            // dispatch keeps its Wait.
            this._currentDiscoveryMode = DiscoveryMode.Capture;
            try
            {
                WriteToDischargeQueueAndRaiseEvent(request, result);
            }
            catch (ThreadAbortException)
            {
                // A thread has aborted
            }
            catch (Exception e)
            {
                // Dispatch errors are logged and not rethrown, so the Run loop keeps going.
                _log.Error(debugInformation + " while dispatching response.", e);
            }
        }
        else
        {
            // With no result, Timeout decides between a resend and a Zero response.
            this._currentDiscoveryMode = DiscoveryMode.Timeout;
        }
    }
}

/// <summary>
/// PriorityTable.
/// </summary>
internal static class PriorityTable
{
    /// <summary>
    /// Maps each parameter priority to the scheduler round it runs in; the static constructor fills
    /// it once.
    /// </summary>
    private static readonly Dictionary<RdmParameterPriority, RdmSchedulerPriority> _priorityScheduler;

    static PriorityTable()
    {
        _priorityScheduler = new Dictionary<RdmParameterPriority, RdmSchedulerPriority>();
        Add(RdmParameterPriority.Foreground, RdmSchedulerPriority.EveryRound);
        Add(RdmParameterPriority.Mixed, RdmSchedulerPriority.SecondRound);
        Add(RdmParameterPriority.Background, RdmSchedulerPriority.FifthRound);
    }

    /// <summary>
    /// GetPriority.
    /// </summary>
    /// <param name="element">element.</param>
    /// <returns>RdmParameterPriority.</returns>
    public static RdmParameterPriority GetPriority(RdmElement element)
    {
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }
        // The element's own priority is the default, and a design-time setting for this element
        // replaces it when the parent device has one.
        var priority = element.Priority;
        // Parent must be set. A parent id that does not map to a fixture identifier skips the
        // design-time lookup.
        var deviceId = element.Parent.Id.ToFixtureIdentifier();
        if (deviceId != null)
        {
            var designDevice = 
                element.RdmModelManager.DesignTimeModel.GetDesignTimeDevice(deviceId.Value);
            // The settings are keyed by the element's Identifier.
            if (designDevice != null &&
                designDevice.ReadOnlyPrioritySettings.TryGetValue(element.Identifier,
                    out RdmDesignTimePrioritySetting myPriority))
            {
                priority = myPriority.Priority;
            }
        }
        return priority;
    }
    
    /// <summary>
    /// ToSchedulerPriority.
    /// </summary>
    /// <param name="priority">priority.</param>
    /// <returns>RdmSchedulerPriority.</returns>
    public static RdmSchedulerPriority? ToSchedulerPriority(this RdmParameterPriority priority)
    {
        if (_priorityScheduler.TryGetValue(priority, out RdmSchedulerPriority rst))
        {
            return rst;
        }
        // A priority with no mapping gives null rather than a default round.
        return null;
    }
    
    private static void Add(RdmParameterPriority priority, RdmSchedulerPriority rst)
    {
        // Dictionary.Add throws on a repeated key, so each priority can be registered only once.
        _priorityScheduler.Add(priority, rst);
    }
}
}
