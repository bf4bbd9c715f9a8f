/*
 * Runs one RDM port as a small state machine inside Process, which loops through Send,
 * WaitResponse, Retry and ProcessResponse until the port is disabled, cancelled or a discovery
 * round is signalled complete. In Send it runs any queued delegate and lets the engine take its
 * next step; a request sent through SendRequest becomes the pending job and sets the reply
 * timeout. Replies arrive on another path through RdmMessageReceived, which stores them in a
 * double buffer and sets an event that WaitResponse waits on. Valid replies, and synthesized
 * timeout replies once retries run out, go to the state context. A one-slot semaphore keeps a
 * single loop running at a time, and Dispose waits on it before freeing shared resources.
 */
using Autofac;
using Torverex.Base.Utils;
using Torverex.Contracts;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Dispatcher;
using Torverex.Devices.Rdm.Structs;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Torverex.Devices.Rdm.Logic
{
    internal sealed class RdmPortDevice : IDisposable, IRdmDispatcherTask
    {
        private readonly ILog _log = LogManager.GetLogger("Log", "RDM Port");

        /// <summary>
        /// Wraps from 255 back to 0 in NextTransactionNumber, so it never overflows.
        /// </summary>
        private byte _rdmPortTransactionNumber;
        private RdmPortState _portState;
        /// <summary>
        /// Holds the pending job's ExpiringTime in milliseconds and is reset to 0 on each Send
        /// step; WaitResponse never waits less than 10 ms.
        /// </summary>
        private int _responseTimeout;
        /// <summary>
        /// Null means no request is in flight; Retry then just returns to Send instead of resending
        /// or reporting a timeout.
        /// </summary>
        private RdmJob _pendingJob;
        /// <summary>
        /// Holds only the latest action, since ExecuteDelegate overwrites an action that has not
        /// run yet.
        /// </summary>
        private Action _pendingAction;
        private readonly object _pendingActionLock = new object();

        /// <summary>
        /// Has one slot: a CurrentCount of 0 means a Process loop holds it, which
        /// IsCurrentlyProcessed reports and Dispose waits on.
        /// </summary>
        private readonly SemaphoreSlim _dispatcherTaskSemaphore = new SemaphoreSlim(1, 1);
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Filled by RdmMessageReceived and read by the loop only after Swap, so the receiving
        /// thread and the loop use separate buffers.
        /// </summary>
        private readonly DoubleBuffer<IDatagram> _receivedDataBuffer = new DoubleBuffer<IDatagram>();
        private readonly ManualResetEvent _receivedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Cleared when each Process call starts and set through SignalDiscoveryRoundCompleted,
        /// which ends the loop at its next condition check.
        /// </summary>
        private bool _discoveryRoundCompleted;

        private bool _disposed;


        /// <summary>
        /// Throws ArgumentException when controllerDevice is null, but accepts a null context. The
        /// engine receives this instance, so it can call back into SendRequest and the other
        /// members.
        /// </summary>
        public RdmPortDevice(Torverex.Devices.Rdm.StateMachine.RdmStateContext context, RdmControllerDevice controllerDevice, byte portId, uint deviceId)
        {
            if (controllerDevice == null)
            {
                throw new ArgumentException("Can not initialize RdmPortDevice without RdmControllerDevice", nameof(RdmControllerDevice));
            }

            UniqueId = new RdmUniqueId(17722, deviceId);

            Context             = context;
            RdmControllerDevice = controllerDevice;
            PortId              = portId;
            Engine              = new RdmEngine(this);
        }

        /// <summary>
        /// Runs once: it disables the port, cancels the loop's token and sets the event so a loop
        /// blocked in WaitResponse wakes up. The semaphore Wait then blocks until that loop has
        /// left and released it.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                Disable();
                _cts.Cancel();
                // Wakes a running loop and waits until it has released the semaphore, so nothing
                // below is disposed under it.
                _receivedEvent.Set();
                _dispatcherTaskSemaphore.Wait();

                Engine.Dispose();
                _receivedEvent.Dispose();
                _dispatcherTaskSemaphore.Dispose();
                _cts.Dispose();

                // After this, HandleRdmResponse drops responses because _disposed is already true.
                RdmControllerDevice = null;
            }
        }

        public bool                   IsEnabled    { get; private set; }

        public event EventHandler<bool> IsEnabledChanged;

        public RdmUniqueId           UniqueId     { get; }
        public Torverex.Devices.Rdm.StateMachine.RdmStateContext Context { get; }
        public RdmControllerDevice   RdmControllerDevice { get; private set; }
        public byte                  PortId       { get; }
        /// <summary>
        /// Each read advances the counter and returns the value it had before. For example, a
        /// counter of 5 becomes 6 and 5 is returned; at 255 the counter wraps to 0 and (byte)(0 -
        /// 1) still returns 255.
        /// </summary>
        public byte                  TransactionNumber => (byte)(NextTransactionNumber() - 1);

        public RdmEngine Engine { get; }

        /// <summary>
        /// Null is ignored. The action runs on the loop thread at the next Send step, inside the
        /// same lock.
        /// </summary>
        public void ExecuteDelegate(Action action)
        {
            if (action != null)
            {
                lock (_pendingActionLock)
                {
                    _pendingAction = action;
                }
            }
        }

        public void SignalDiscoveryRoundCompleted() => _discoveryRoundCompleted = true;

        /// <summary>
        /// Resets the event before enabling so a signal left from before does not count as a reply.
        /// The change event fires only on an actual transition.
        /// </summary>
        public void Enable()
        {
            if (!IsEnabled)
            {
                _receivedEvent.Reset();

                IsEnabled = true;
                Engine.Enable();

                IsEnabledChanged?.Invoke(this, true);
            }
        }

        /// <summary>
        /// Clearing IsEnabled makes a running loop exit at its next condition check.
        /// </summary>
        public void Disable()
        {
            if (IsEnabled)
            {
                IsEnabled = false;
                _receivedEvent.Reset();

                Engine.Disable();

                IsEnabledChanged?.Invoke(this, false);
            }
        }

        /// <summary>
        /// Null is ignored. Setting the event ends a WaitResponse wait early.
        /// </summary>
        public void RdmMessageReceived(IDatagram e)
        {
            if (e != null)
            {
                _receivedDataBuffer.Write(e);
                _receivedEvent.Set();
            }
        }

        public bool IsCurrentlyProcessed => IsEnabled && _dispatcherTaskSemaphore.CurrentCount == 0;

        /// <summary>
        /// The linked token stops the loop on either Dispose or the caller's token. If another loop
        /// holds the semaphore for more than 10 ms, this call returns without doing anything.
        /// </summary>
        public void Process(CancellationToken cancellationToken)
        {
            using (var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, cancellationToken))
            {
                if (_dispatcherTaskSemaphore.Wait(10, combinedCts.Token))
                {
                    try
                    {
                        _portState = RdmPortState.Send;

                        _discoveryRoundCompleted = false;

                        while (IsEnabled && !combinedCts.IsCancellationRequested && !_discoveryRoundCompleted)
                        {
                            switch (_portState)
                            {
                                case RdmPortState.Send:
                                {
                                    // Reset before sending, so that only signals that arrive after
                                    // this step can end the following wait.
                                    _receivedEvent.Reset();

                                    lock (_pendingActionLock)
                                    {
                                        // Runs while holding the lock, so an ExecuteDelegate call
                                        // from another thread waits until the action has finished.
                                        _pendingAction?.Invoke();
                                        _pendingAction = null;
                                    }
                                    // Cleared before ProcessNextStep, so a SendRequest made during
                                    // that step keeps its own job and timeout. If no request is
                                    // sent, WaitResponse times out after 10 ms and Retry returns
                                    // to Send, which gives a 10 ms polling cycle.
                                    _responseTimeout = 0;
                                    _pendingJob      = null;
                                    Engine.ProcessNextStep();
                                    _portState = RdmPortState.WaitResponse;
                                }

                                // Cancellation during this delay throws out of Process. The
                                // finally block still releases the semaphore.
                                Task.Delay(10, combinedCts.Token).Wait(combinedCts.Token);
                                break;

                                case RdmPortState.WaitResponse:
                                {
                                    // Ends only on the event or the timeout, because the token is
                                    // not observed here. Dispose therefore sets the event to wake
                                    // this wait.
                                    if (_receivedEvent.WaitOne(Math.Max(10, _responseTimeout)))
                                    {
                                        _portState = RdmPortState.ProcessResponse;
                                    }
                                    else
                                    {
                                        _portState = RdmPortState.Retry;
                                    }
                                }
                                break;

                                case RdmPortState.Retry:
                                {
                                    if (_pendingJob != null)
                                    {
                                        // Retries and give-ups for these two discovery parameters
                                        // are not logged.
                                        bool isDiscoveryJob = (_pendingJob.ParameterId ==
                                                               RdmParameterId.DiscoveryUniqueBranch) ||
                                                              (_pendingJob.ParameterId ==
                                                               RdmParameterId.DiscoveryUnmute);

                                        // Counts the retry about to be made. With RetryMax 3, a
                                        // RetryCounter of 3 gives retry 1/3 and 1 gives 3/3. At
                                        // give-up the counter is 0, so the value is 4 and the log
                                        // reports 3 retries.
                                        int  retryCount = _pendingJob.RetryMax - _pendingJob.RetryCounter + 1;
                                        string portDesc = GetControllerPortDescFromRdmJob(_pendingJob);

                                        _receivedEvent.Reset();

                                        // SendRequest resends the same job and moves the state
                                        // back to WaitResponse with the job's timeout.
                                        if (_pendingJob.RetryEnabled && _pendingJob.RetryCounter > 0)
                                        {
                                            if (!isDiscoveryJob)
                                            {
                                                _log.Debug(GetControllerPortDescFromRdmJob(_pendingJob) +
                                                           $"Didn't receive a response for request '{_pendingJob.Request.RequestStruct.ParameterId.ToFriendlyString()}' " +
                                                           $"within {_pendingJob.ExpiringTime} ms. Retry {retryCount}/{_pendingJob.RetryMax}");
                                            }

                                            _pendingJob.RetryCounter--;

                                            SendRequest(_pendingJob);
                                        }
                                        else
                                        {
                                            if (!isDiscoveryJob)
                                            {
                                                _log.Warn($"{portDesc} Giving up after {retryCount - 1} retries for {_pendingJob.Request.RequestStruct.ParameterId.ToFriendlyString()}.");
                                            }

                                            // The state is set first, so the loop continues with
                                            // Send after the context handles the timeout.
                                            // Exceptions thrown by the context here are not caught
                                            // and leave Process.
                                            _portState = RdmPortState.Send;
                                            HandleRdmResponse(_pendingJob.Request,
                                                              new RdmResponse(new RdmTimeoutMessage(new byte[0]),
                                                                              new byte[0], 
                                                                              _pendingJob.Request.DestinationPort, 
                                                                              0, 
                                                                              RdmResponseKind.Timeout, 
                                                                              _pendingJob.Request.PacketId));
                                        }
                                    }
                                    else
                                    {
                                        _portState = RdmPortState.Send;
                                    }
                                }
                                break;

                                case RdmPortState.ProcessResponse:
                                {
                                    _receivedEvent.Reset();
                                    // Swap makes the received data readable, while messages
                                    // arriving from now on go to the other buffer.
                                    _receivedDataBuffer.Swap();
                                    ProcessResponse(_pendingJob, _receivedDataBuffer.Read());
                                }
                                break;
                            }
                        }
                    }
                    finally
                    {
                        _dispatcherTaskSemaphore.Release();
                    }
                }
            }
        }

        /// <summary>
        /// Null is ignored. The job and timeout are stored before the request goes to the
        /// controller, so the wait that follows uses this job's ExpiringTime.
        /// </summary>
        public void SendRequest(RdmJob job)
        {
            if (job != null)
            {
                _pendingJob      = job;
                _responseTimeout = job.ExpiringTime;
                _portState       = RdmPortState.WaitResponse;
                RdmControllerDevice.SendRdmRequest(job.Request);
            }
        }

        /// <summary>
        /// Drops responses after Dispose, since the context may already be torn down.
        /// </summary>
        private void HandleRdmResponse(RdmRequest request, RdmResponse response)
        {
            if (!_disposed)
            {
                Context.HandleRdmResponse(request, response);
            }
        }

        private byte NextTransactionNumber()
        {
            if (_rdmPortTransactionNumber < byte.MaxValue)
            {
                _rdmPortTransactionNumber += 1;
                return _rdmPortTransactionNumber;
            }

            _rdmPortTransactionNumber = 0;
            return _rdmPortTransactionNumber;
        }

        /// <summary>
        /// Returns an empty string when the job, its port device or its controller is null.
        /// Otherwise the result ends with ": ", so callers can append text directly.
        /// </summary>
        private static string GetControllerPortDescFromRdmJob(RdmJob job)
        {
            string portDesc = "";

            if (job?.PortDevice?.RdmControllerDevice != null)
            {
                RdmUniqueId deviceId        = new RdmUniqueId(job.Request.RequestStruct.Destination);
                // The sub-device index is kept in the request in big-endian order and is swapped
                // on little-endian hosts before display.
                ushort      subDeviceIndex  = RdmEndian.IsLittleEndian ? job.Request.RequestStruct.SubDeviceIndex.ReverseBytes() : job.Request.RequestStruct.SubDeviceIndex;

                // Shows the port number 1-based, so PortId 0 prints as "Port 1".
                portDesc = $"{{{job.PortDevice.RdmControllerDevice.Guid}}}, Port {job.PortDevice.PortId + 1}";

                // Device details are left out for broadcast and empty UIDs.
                if (deviceId != RdmUniqueId.Broadcast && deviceId != RdmUniqueId.Empty)
                {
                    portDesc += $", Device {deviceId}:{subDeviceIndex} TransactionNumber: {job.Request.RequestStruct.TransactionNumber}";
                }
                portDesc += ": ";
            }

            return portDesc;
        }

        /// <summary>
        /// Sets the next state: Send when a response was built and handed to the context, and Retry
        /// when nothing usable arrived. A missing job, request or data also leads to Retry.
        /// </summary>
        private void ProcessResponse(RdmJob currentJob,
                                     IDatagram data)
        {
            if (currentJob?.Request == null || data == null || data.Data == null)
            {
                _portState = RdmPortState.Retry;
                return;
            }

            var         request = currentJob.Request;
            RdmResponse response        = null;
            string      portDescription = GetControllerPortDescFromRdmJob(currentJob);

            if (request.RequestStruct.ParameterId == RdmParameterId.DiscoveryUniqueBranch)
            {
                // A mismatch is only logged. The data is still decoded and reported.
                if (data.PacketId != request.PacketId)
                {
                    _log.Debug($"{portDescription}Response PacketId {data.PacketId} does not match Request Packet Id {request.PacketId}");
                }

                // If decoding fails, any received bytes are reported as a collision, and an empty
                // packet is reported as a timeout.
                if (RdmResponseHelper.DecodeDiscoveryResponse(data.Data, out var discoveryMessage))
                {
                    response = new RdmResponse(discoveryMessage, new byte[0], data.Port, data.PacketLength, RdmResponseKind.Discovery, data.PacketId);
                }
                else if (data.PacketLength > 0)
                {
                    response = new RdmResponse(new RdmCollisionMessage(data.Data), new byte[0], data.Port, data.PacketLength, RdmResponseKind.Collision, data.PacketId);
                }
                else
                {
                    response = new RdmResponse(new RdmTimeoutMessage(data.Data), new byte[0], data.Port, data.PacketLength, RdmResponseKind.Timeout, data.PacketId);
                }
            }
            else if (currentJob.IsBroadcast)
            {
                if (currentJob.ParameterId != RdmParameterId.DiscoveryUnmute)
                {
                    _log.Error(portDescription +
                                    $"Received unexpected response to '{request.RequestStruct.ParameterId.ToFriendlyString()}' broadcast (reporting as timeout).");
                }

                response = new RdmResponse(new RdmTimeoutMessage(data.Data), new byte[0], data.Port, data.PacketLength, RdmResponseKind.Timeout, data.PacketId);
            }
            else
            {
                // A reply is accepted only if it has at least 26 bytes, the RDM start code, a
                // valid checksum, parses correctly and carries the request's transaction number.
                // Each failed check leaves response null.
                if (data.PacketLength >= 26)
                {
                    if (data.Data[0] == RdmDefinitions.RdmStartcode)
                    {
                        if (RdmChecksumHelper.IsRdmResponseValid(data.Data, data.PacketLength))
                        {
                            RdmResponse receivedResponse = RdmResponseHelper.GetRdmResponseFromResponse(data.Data, data.PacketLength, data.Port,
                                                                                                        data.PacketId);
                            if (receivedResponse != null)
                            {
                                // A reply with a different transaction number is dropped, so the
                                // port retries or times out as if nothing had arrived.
                                if (currentJob.Request.RequestStruct.TransactionNumber == ((RdmMessage)receivedResponse.MessageStruct).TransactionNumber)
                                {
                                    response = receivedResponse;
                                }
                                else
                                {
                                    _log.Debug($"{portDescription}Received unexpected transaction Id {receivedResponse.PacketId} (expected {currentJob.Request.PacketId}) in response to {request.RequestStruct.CommandClass} {request.RequestStruct.ParameterId.ToFriendlyString()}.");
                                }
                            }
                        }
                        else
                        {
                            _log.Debug(portDescription + $"Invalid checksum in response to '{request.RequestStruct.ParameterId.ToFriendlyString()}'");
                        }
                    }
                    else
                    {
                        _log.Debug($"{portDescription}Invalid start code 0x{data.Data[0]:X} in response to '{request.RequestStruct.ParameterId.ToFriendlyString()}'");
                    }
                }
                else if (request.RequestStruct.ParameterId != RdmParameterId.DiscoveryUnmute && data.PacketLength != 0)
                {
                    _log.Debug($"{portDescription}Invalid length ({data.PacketLength} bytes) in response to '{request.RequestStruct.ParameterId.ToFriendlyString()}', expected minimum is 26 bytes.");
                }
            }

            if (response != null)
            {
                // Set before the context runs, so a SendRequest made while it handles the response
                // overrides this with WaitResponse.
                _portState = RdmPortState.Send;

                try
                {
                    HandleRdmResponse(request, response);
                }
                catch (ThreadAbortException)
                { }
                catch (Exception e)
                {
                    _log.Error(portDescription + $"Exception caught in RDM state machine.", e);
                }
            }
            else
            {
                // Retry then either resends the job or, when no retries are left, reports a
                // timeout.
                _portState = RdmPortState.Retry;
            }
        }
    }
}
