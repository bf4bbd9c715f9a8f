using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
namespace A {
    using System;
    using System.Linq;
    using System.Threading;

    using Torverex.Base.Utils;

    using Torverex.Contracts.Internal.Rdm;
    using Torverex.Devices.Rdm.Enum;

    /// <summary>
    /// RDM broker handling the requests of one controller port.
    /// </summary>
    internal sealed class LFM : IDisposable {
        /// <summary>
        /// The counter used for the index.
        /// </summary>
        private byte indexCounter;

        /// <summary>
        /// The packet identifier of the current request.
        /// </summary>
        private uint currentPacketId;

        /// <summary>
        /// The current state.
        /// </summary>
        private OOM state;

        /// <summary>
        /// The time in microseconds at which the current request expires.
        /// </summary>
        private long expiringTime;

        /// <summary>
        /// The current request.
        /// </summary>
        private SFM currentRequest;

        /// <summary>
        /// The received datagram.
        /// </summary>
        private IDatagram receivedDatagram;

        /// <summary>
        /// The action invoked on timeout.
        /// </summary>
        private Action onTimeout;

        /// <summary>
        /// Whether this instance is disposed.
        /// </summary>
        private bool isDisposed = false;

        /// <summary>
        /// Whether this instance is enabled.
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// The unique identifier.
        /// </summary>
        private readonly Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId uniqueId;

        /// <summary>
        /// The context.
        /// </summary>
        private readonly LPM context;

        /// <summary>
        /// The rdm controller device.
        /// </summary>
        private VFM rdmControllerDevice;

        /// <summary>
        /// The port identifier.
        /// </summary>
        private readonly byte portId;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(CXX.E(4957), CXX.E(18835));

        /// <summary>
        /// The engine.
        /// </summary>
        private readonly CFM engine;

        /// <summary>
        /// The lock for the timeout action.
        /// </summary>
        private readonly object timeoutLock = new object();

        /// <summary>
        /// The lock for received datagrams.
        /// </summary>
        private readonly object datagramLock = new object();

        /// <summary>
        /// Signals that a matching datagram was received.
        /// </summary>
        private readonly ManualResetEvent datagramReceivedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Initializes a new instance of the <see cref="LFM" /> class.
        /// </summary>
        public LFM(LPM context, VFM rdmControllerDevice, byte portId, uint id) {
            // Construction needs a controller device, because restart, sending and logging all go
            // through it. A null device is rejected here instead of failing later inside the state
            // machine.
            if (rdmControllerDevice == null) {
                throw new ArgumentException(CXX.E(18852), nameof(rdmControllerDevice));
            }

            // The unique identifier pairs the fixed first part 0x453a with the caller's id, so two
            // brokers built with different ids get different unique identifiers.
            this.uniqueId = new Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId(0x453a, id);
            this.context = context;
            this.RdmControllerDevice = rdmControllerDevice;
            this.portId = portId;
            this.engine = new CFM(this);
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="LFM"/> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled {
            get { return this.isEnabled; }
            private set {
                this.isEnabled = value;
            }
        }

        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        /// <value>
        ///   The unique identifier.
        /// </value>
        public Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId UniqueId {
            get { return this.uniqueId; }
        }

        /// <summary>
        /// Gets the context.
        /// </summary>
        public LPM Context {
            get { return this.context; }
        }

        /// <summary>
        /// Gets the rdm controller device.
        /// </summary>
        /// <value>
        /// The rdm controller device.
        /// </value>
        public VFM RdmControllerDevice {
            get { return this.rdmControllerDevice; }

            private set {
                this.rdmControllerDevice = value;
            }
        }

        /// <summary>
        /// Gets the port identifier.
        /// </summary>
        /// <value>
        /// The port identifier.
        /// </value>
        public byte PortId {
            get { return this.portId; }
        }

        /// <summary>
        /// Gets the next index.
        /// </summary>
        /// <value>The index.</value>
        public byte Index {
            // Reading Index advances the shared counter, so two reads give two different values.
            // After 254 the counter returns 255 and the next read returns 0, so Index wraps from
            // 254 to 255 to 0.
            get { return (byte)(this.NextIndex() - 1); }
        }

        /// <summary>
        /// Gets the engine.
        /// </summary>
        /// <value>
        /// The engine.
        /// </value>
        public CFM Engine {
            get { return this.engine; }
        }

        /// <summary>
        /// Sets the on timeout.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        public void E(Action timeout) {
            // A null action is ignored and leaves any earlier timeout action in place, so passing
            // null cannot clear a pending action.
            if (timeout != null) {
                lock (this.timeoutLock) {
                    this.onTimeout = timeout;
                }
            }
        }

        /// <summary>
        /// Restarts this instance.
        /// </summary>
        public void E() {
            this.RdmControllerDevice.U(this.PortId);
        }

        /// <summary>
        /// Enables this instance.
        /// </summary>
        public void M() {
            if (!this.IsEnabled) {
                this.IsEnabled = true;
                // Any signal left over from before the broker was disabled is cleared, so the
                // first cycle after enabling does not see a stale datagram.
                this.datagramReceivedEvent.Reset();
                Engine.E();
            }
        }

        /// <summary>
        /// Disables this instance.
        /// </summary>
        public void K() {
            if (this.IsEnabled) {
                this.IsEnabled = false;
                this.datagramReceivedEvent.Reset();
                this.engine.M();
            }
        }

        /// <summary>
        /// Datagrams the received.
        /// </summary>
        /// <param name="datagram">The datagram.</param>
        public void E(IDatagram datagram) {
            if (datagram != null) {
                lock (this.datagramLock) {
                    // Logging happens only while a request is not being waited on, so the polling
                    // state does not flood the log with every reply that arrives.
                    if (this.state != OOM.M) {
                        this.log.Debug($"({this.RdmControllerDevice.Guid:D}, {this.PortId}): state: {(datagram.PacketId == this.currentPacketId ? "actual" : "old")} packetid {datagram.PacketId} == {this.state}");
                    }

                    // Only a datagram whose packet id matches the current request is kept. Late
                    // replies to earlier requests or earlier retries are dropped silently.
                    if (datagram.PacketId != this.currentPacketId) {
                        return;
                    }

                    // The datagram is stored before the event is set, and both happen under the
                    // datagram lock. The lock is shared with the handling of a received reply, so
                    // the reader never sees the signal without its datagram.
                    this.receivedDatagram = datagram;
                    this.datagramReceivedEvent.Set();
                }
            }
        }

        /// <summary>
        /// Sends the response.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        private void SendResponse(UPM request, GPM response) {
            // Once the broker is disposed, no response is passed on to the context.
            if (this.isDisposed) {
                return;
            }

            this.Context.E(request, response);
        }

        /// <summary>
        /// Handles the state and timeout.
        /// </summary>
        public void J() {
            // J is one polling step of the state machine and does nothing while the broker is
            // disabled. The caller has to invoke it again and again for requests to progress.
            if (this.IsEnabled != true) {
                return;
            }

            switch (this.state) {
                case OOM.E:
                    // This is the idle state. The pending timeout action runs once and is cleared,
                    // the reply slot and expiry are reset, and the engine is asked for more work.
                    // The engine can call E(SFM) inside K(), and that sets the state to M. If no
                    // request was issued, the state stays idle.
                    lock (this.timeoutLock) {
                        this.onTimeout?.Invoke();
                        this.onTimeout = null;
                    }

                    lock (this.datagramLock) {
                        this.datagramReceivedEvent.Reset();
                        this.receivedDatagram = null;
                    }
                    this.expiringTime = 0;
                    this.currentRequest = null;
                    Engine.K();
                    if (this.currentRequest != null) {
                        this.state = OOM.M;
                    }
                    break;
                case OOM.M:
                    // WaitOne(0) only tests the event without blocking. A received reply takes
                    // priority over an expired deadline that is checked in the same step.
                    if (this.datagramReceivedEvent.WaitOne(0)) {
                        this.state = OOM.K;
                    } else if (HighResolutionCounter.Microseconds > this.expiringTime) {
                        this.state = OOM.J;
                    }

                    break;
                case OOM.J:
                    if (this.currentRequest != null) {
                        // Timeout logging is skipped for discovery unique branch and unmute. For
                        // these requests, no answer is a normal outcome, for example an empty
                        // branch.
                        bool flag = this.currentRequest.ParameterId != Torverex.Devices.Rdm.Enum.RdmParameterId.DiscoveryUniqueBranch
                                    && (this.currentRequest.ParameterId != Torverex.Devices.Rdm.Enum.RdmParameterId.DiscoveryUnmute);
                        // num is the number of the attempt that just timed out. For example, with
                        // RetryMax 5 and RetryCounter 5 the first attempt gives num 1, and the
                        // counter reaching 1 gives num 5.
                        int num = this.currentRequest.RetryMax - this.currentRequest.RetryCounter + 1;
                        string str = GetLogPrefix(this.currentRequest);
                        this.datagramReceivedEvent.Reset();
                        if (this.currentRequest.RetryEnabled && this.currentRequest.RetryCounter > 0) {
                            if (flag) {
                                this.log.Debug(
                                    GetLogPrefix(this.currentRequest) + $"- timeout: {this.currentRequest.Request.RequestStruct.cc.ToFriendlyString()} timeout value: {(this.currentRequest.ExpiringTime * num)}ms retryCounter: {num}/{this.currentRequest.RetryMax}");
                            }

                            // The counter is decremented before the resend, so GetExpiringTime
                            // sees a larger attempt number and waits longer on each retry.
                            this.currentRequest.RetryCounter--;
                            this.E(this.currentRequest);
                        } else {
                            if (flag) {
                                this.log.Warn($"{str}- got {(num - 1)} retries and still no response on {this.currentRequest.Request.RequestStruct.cc.ToFriendlyString()}");
                            }

                            // Once the retries are used up, the caller always gets an empty
                            // response with status QOM.E, so the waiting side learns that the
                            // request finished.
                            this.SendResponse(this.currentRequest.Request, new GPM(new ZPM(new byte[] { }), new byte[] { }, this.currentRequest.Request.DestinationPort, 0, QOM.E, this.currentRequest.Request.PacketId));
                            this.state = OOM.E;
                        }
                    } else {
                        this.state = OOM.E;
                    }

                    break;
                case OOM.K:
                    lock (this.datagramLock) {
                        this.datagramReceivedEvent.Reset();
                        // This runs under the datagram lock, so no new datagram can replace
                        // receivedDatagram while it is being checked. ResponseReceived sets the
                        // next state itself, either E or J.
                        this.ResponseReceived(this.currentRequest, this.receivedDatagram);
                    }

                    break;
            }
        }

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="request">The request.</param>
        public void E(SFM request) {
            if (request == null) {
                return;
            }

            // All fields are updated before the request is sent, so a reply that arrives during
            // the send already matches currentPacketId and is not dropped.
            this.currentRequest = request;
            this.currentPacketId = request.Request.PacketId;
            this.expiringTime = GetExpiringTime(request);
            this.state = OOM.M;
            this.RdmControllerDevice.E(request.Request);
        }

        /// <summary>
        /// Gets the time in microseconds at which the request expires.
        /// </summary>
        /// <param name="request">The request.</param>
        private static long GetExpiringTime(SFM request) {
            // The wait grows in a straight line with the attempt number, using ExpiringTime
            // milliseconds times the attempt. For example, 150 ms with RetryMax 5 gives 150 ms for
            // the first attempt and 750 ms once RetryCounter reaches 1. Math.Max keeps the factor
            // at least 1 if the counter is larger than RetryMax.
            int counter = Math.Max(0, request.RetryMax - request.RetryCounter) + 1;
            return TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, (long)(request.ExpiringTime * counter));
        }

        /// <summary>
        /// Gets the next index.
        /// </summary>
        /// <returns></returns>
        private byte NextIndex() {
            // The counter counts 1 to 255 and then wraps to 0, so 0 is returned once in every 256
            // calls.
            if (this.indexCounter < Byte.MaxValue) {
                this.indexCounter++;
                return this.indexCounter;
            }

            this.indexCounter = 0;
            return this.indexCounter;
        }

        /// <summary>
        /// Gets the log prefix describing the request.
        /// </summary>
        private static string GetLogPrefix(SFM request) {
            string result = "";
            if (request?.PortDevice?.RdmControllerDevice != null) {
                Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId uniqueId = new Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId(request.Request.RequestStruct.bx);
                ushort subDeviceId = request.Request.RequestStruct.ca;
                // The port is shown counting from one. The target, subdevice and pid are added
                // only for requests sent to a single device, not for broadcast or empty
                // identifiers.
                result = $"[uniqueId: {request.PortDevice.RdmControllerDevice.Guid:D} port: {(request.PortDevice.PortId + 1)}";
                if (uniqueId != Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId.Broadcast && uniqueId != Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId.Empty) {
                    result += $" target: {uniqueId:N} subdevice: {subDeviceId} pid: {request.Request.RequestStruct.K}";
                }

                result += "] ";
            }

            return result;
        }

        /// <summary>
        /// Responses the received.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        private void ResponseReceived(SFM request, IDatagram response) {
            var Request = request.Request;
            GPM gpm = null;
            string id = GetLogPrefix(request);
            if (Request.RequestStruct.cc == Torverex.Devices.Rdm.Enum.RdmParameterId.DiscoveryUniqueBranch) {
                // A discovery branch reply is still processed when its packet id does not match.
                // It is only logged as a mismatch.
                if (response.PacketId != Request.PacketId) {
                    this.log.Debug($"{id} mismatch answer packageId: {response.PacketId} request packageId: {Request.PacketId}");
                }

                // There are three possible outcomes. A decodable discovery response gives QOM.M.
                // Other non-empty data gives QOM.K, which covers overlapping replies from several
                // devices. No data at all gives QOM.E.
                if (BFM.E(response.Data, out TGM englanderDiscovery)) {
                    gpm = new GPM(englanderDiscovery, new byte[] { }, response.Port, response.PacketLength, QOM.M, response.PacketId);
                } else if (response.PacketLength > 0) {
                    gpm = new GPM(new VGM(response.Data), new byte[] { }, response.Port, response.PacketLength, QOM.K, response.PacketId);
                } else {
                    gpm = new GPM(new ZPM(response.Data), new byte[] { }, response.Port, response.PacketLength, QOM.E, response.PacketId);
                }
            } else if (request.E) {
                if (request.ParameterId != Torverex.Devices.Rdm.Enum.RdmParameterId.DiscoveryUnmute) {
                    this.log.Error($"{id}Special answer for broadcast request on parameter id: {Request.RequestStruct.cc.ToFriendlyString()}");
                }
                gpm = new GPM(new ZPM(response.Data), new byte[] { }, response.Port, response.PacketLength, QOM.E, response.PacketId);
            } else if (response.PacketLength >= 26) {
                // Only data that starts with 0xcc is checked, and it must pass AFM.E over
                // PacketLength bytes before it is parsed.
                if (response.Data[0] == ((byte)0xcc)) {
                    if (AFM.E(response.Data, (int)response.PacketLength)) {
                        GPM rdmMessage = BFM.E(response.Data, (int)response.PacketLength, response.Port, response.PacketId);
                        if (rdmMessage != null) {
                            if (request.Request.PacketId == rdmMessage.PacketId) {
                                gpm = rdmMessage;
                            } else {
                                this.log.Debug($"{id}mismatch answer packageId: {rdmMessage.PacketId} request packageId: {request.Request.PacketId} for parameter {Request.RequestStruct.cb} ({Request.RequestStruct.cc.ToFriendlyString()})");
                            }
                        }
                    } else {
                        this.log.Debug($"{id}Invalid answer with wrong checksum on parameter {Request.RequestStruct.cc.ToFriendlyString()}");
                    }
                } else {
                    this.log.Debug($"{id}Unknown start code 0x{response.Data[0]:X2} !!! on parameter {Request.RequestStruct.cc.ToFriendlyString()}");
                }
            } else if ((Request.RequestStruct.cc != Torverex.Devices.Rdm.Enum.RdmParameterId.DiscoveryUnmute) && (response.PacketLength != 0)) {
                this.log.Debug($"{id}Wrong answer size {response.PacketLength} on requested parameter {Request.RequestStruct.cc.ToFriendlyString()}");
            }

            // Any reply that was rejected sends the broker to the timeout state. There it uses up
            // a retry, or it reports an empty response once none are left.
            if (gpm != null) {
                this.state = OOM.E;
                // The state goes back to idle before the response is delivered, and any exception
                // the context throws is logged and not passed on. Because of this, a faulty
                // consumer cannot stall the port.
                try {
                    this.SendResponse(Request, gpm);
                } catch (Exception exception) {
                    this.log.Error($"{id}Exception on SendResponse", exception);
                }
            } else {
                this.state = OOM.J;
            }
        }

        /// <summary>
        /// Releases the resources of this instance.
        /// </summary>
        public void Dispose() {
            if (!this.isDisposed) {
                this.isDisposed = true;

                // The engine is disposed before the event, because the engine may still signal or
                // poll the event while it shuts down.
                this.Engine.Dispose();
                this.datagramReceivedEvent.Dispose();
                this.RdmControllerDevice = null;
            }
        }
    }
}
