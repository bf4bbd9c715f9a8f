/*
 * Scans a line address by address to build its device list, run as a state machine whose states
 * and transitions T sets up. M reads the scan options and sends HBA.D, which resets the line and
 * enters the scan state. Each state's Evaluate method returns the next trigger, and each
 * transition action stores on the target's condition the sequence that the target then evaluates.
 * For each protocol, a broadcast query and check run first, then short addresses 0 to 63 go one at
 * a time through query, collision check, identification and optional configuration. The shared
 * fields carry protocol, address and flags between actions and evaluations.
 */
using System;
using System.Linq;
using Torverex.Dali;
using static Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using log4net;

namespace A
{
    /// <summary>
    /// State machine that initializes a DALI line by scanning its short addresses.
    /// </summary>
    internal sealed class ABA : JW
    {
        #region Variables

        private static readonly ILog Log = LogManager.GetLogger(DaliLogRepositories.Ensure(XIA.H(4019)), XIA.H(4026));

        #region Inner vars
        /// <summary>
        /// Protocol being scanned; M sets the start value, EvaluateScan advances it when scanning
        /// all protocols, and in fast scan each queued device overwrites it.
        /// </summary>
        private DaliProtocolType protocol;
        /// <summary>
        /// When true, EvaluateScan moves on to the next protocol once the current one reaches
        /// address 64.
        /// </summary>
        private bool scanAllProtocols;
        /// <summary>
        /// Address under test, counting up from 0; the value 64 marks the current protocol's range
        /// as done, either after address 63 or when EvaluateBroadcastQuery skips the range.
        /// </summary>
        private byte shortAddress;
        private uint physicalAddress;
        /// <summary>
        /// Set from the identify sequence for SyrovioInput devices and mapped to a device type in
        /// AddIdentifiedDevice; -1 after each reset.
        /// </summary>
        private int deviceTypeId;
        private bool configureDevices;
        /// <summary>
        /// When true, EvaluateScan takes addresses from FastScanDevicesDictionary instead of
        /// counting through 0 to 63.
        /// </summary>
        private bool fastScan;
        /// <summary>
        /// Set when a protocol's scan begins so that EvaluateScan routes to the broadcast query
        /// first; QueryBroadcast clears it.
        /// </summary>
        private bool broadcastCheckPending;
        /// <summary>
        /// Chooses between resolving a collision at an address (HBA.Q) and recording it as a
        /// colliding device (HBA.S).
        /// </summary>
        private bool resolveCollisions;
        /// <summary>
        /// Result of the last device add; EvaluateDeviceFound allows configuration only for
        /// ECA.HCA.I.
        /// </summary>
        private ECA.HCA addResult;
        /// <summary>
        /// Set by any answered broadcast check and reset only in M, so it stays true across
        /// protocols until finish copies it to LineEngine.D.
        /// </summary>
        private bool broadcastAnswered;
        #endregion Inner vars

        public static string mc = XIA.H(10784);
        public static string E = XIA.H(10853);
        public static string I = XIA.H(10888);
        public static string K = XIA.H(9599);
        /// <summary>
        /// Protocol choice values: U selects DaliStandard only, md selects SyrovioInput only, and
        /// any other string scans all protocols. F uses the same XIA.H argument that M falls back
        /// on when K is absent.
        /// </summary>
        public static string F = XIA.H(7368);
        public static string U = XIA.H(7375);
        public static string md = XIA.H(7392);
        /// <summary>
        /// Set by ResolveCollision and cleared by ResetLine, so it shows whether a collision was
        /// resolved since the last line reset.
        /// </summary>
        internal bool mp;
        #endregion Variables

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ABA"/> class.
        /// </summary>
        /// <param name="lineEngine">The line engine that runs this state machine</param>
        public ABA(YBA lineEngine) : base(XIA.H(10745), lineEngine)
        {
            // Defaults give a DaliStandard-only scan with no collision resolution, configuration
            // or fast scan; M overrides them when it gets parameters.
            protocol = DaliProtocolType.DaliStandard;

            scanAllProtocols = false;
            physicalAddress = 0u;
            shortAddress = 0;
            deviceTypeId = -1;
            configureDevices = false;
            fastScan = false;
            resolveCollisions = false;
            broadcastCheckPending = false;
            broadcastAnswered = false;
            addResult = ECA.HCA.H;
            mp = false;
        }
        #endregion Constructor

        #region Methods

        public override void M(ZW parameters)
        {
            // With null parameters, the options from the previous run stay in place.
            if (parameters != null)
            {
                // Each flag is false when its key is absent; a present value must be a boxed bool
                // or the cast throws.
                resolveCollisions = (bool)(parameters.ContainsKey(mc) ? parameters[mc] : false);
                configureDevices = (bool)(parameters.ContainsKey(E) ? parameters[E] : false);
                fastScan = (bool)(parameters.ContainsKey(I) ? parameters[I] : false);
                // A missing protocol key falls back to the string F is built from; the value must
                // be a string or the cast throws.
                var f = (string)(parameters.ContainsKey(K) ? parameters[K] : XIA.H(7368));
                if (f == U)
                {
                    scanAllProtocols = false;
                    protocol = DaliProtocolType.DaliStandard;
                }
                else if (f == md)
                {
                    scanAllProtocols = false;
                    protocol = DaliProtocolType.SyrovioInput;
                }
                else
                {
                    scanAllProtocols = true;
                    protocol = DaliProtocolType.DaliStandard;
                }
            }
            //Start
            broadcastAnswered = false;
            // From idle or scan, HBA.D runs ResetLine and enters the reset state.
            base.K(this, new QW((int)HBA.D, null));
            base.U();
        }

        /// <summary>
        /// Builds the state graph and returns idle as the start state. Each LW condition holds the
        /// sequence that the transition action into that state assigns and the state's Evaluate
        /// method reads. Scan, idle and deviceFound have no condition.
        /// </summary>
        protected override KW T()
        {
            #region States declaration

            KW idle = new KW(XIA.H(6766), new IW(EvaluateIdle));
            KW scan = new KW(XIA.H(9804), new IW(EvaluateScan));
            KW queryAddress = new KW(XIA.H(9841), new IW(EvaluateAddressQuery));
            KW collisionCheck = new KW(XIA.H(9882), new IW(EvaluateCollisionCheck));
            KW collisionResolve = new KW(XIA.H(9931), new IW(EvaluateCollisionResolve));
            KW identify = new KW(XIA.H(7915), new IW(EvaluateIdentify));
            KW reset = new KW(XIA.H(7460), new IW(EvaluateReset));
            KW finish = new KW(XIA.H(7507), new IW(EvaluateFinish));
            KW deviceFound = new KW(XIA.H(9982), new IW(EvaluateDeviceFound));
            KW configure = new KW(XIA.H(10005), new IW(EvaluateConfigure));
            KW broadcastQuery = new KW(XIA.H(10042), new IW(EvaluateBroadcastQuery));
            KW broadcastCheck = new KW(XIA.H(10105), new IW(EvaluateBroadcastCheck));

            #endregion States declaration

            #region State's action && condition

            queryAddress.ActionStateCondition = new LW(XIA.H(9841), queryAddress, this, 80L);
            collisionCheck.ActionStateCondition = new LW(XIA.H(9882), collisionCheck, this, 80L);
            collisionResolve.ActionStateCondition = new LW(XIA.H(9931), collisionResolve, this, 80L);
            identify.ActionStateCondition = new LW(XIA.H(7915), identify, this, 80L);
            reset.ActionStateCondition = new LW(XIA.H(7460), reset, this, 80L);
            finish.ActionStateCondition = new LW(XIA.H(7507), finish, this, 80L);
            broadcastQuery.ActionStateCondition = new LW(XIA.H(10042), broadcastQuery, this, 80L);
            broadcastCheck.ActionStateCondition = new LW(XIA.H(10105), broadcastCheck, this, 80L);

            // Configure gets an FW with 300 instead of an LW, so ConfigureDevice hands its
            // sequence to O directly rather than storing it on the condition.
            configure.ActionStateCondition = new FW(XIA.H(10005), configure, 300L);

            #region State Properties

            IdleState = idle;

            #endregion State Properties

            #endregion State's action && condition

            #region States tree transitions

            // Empties the transition table before it is rebuilt below.
            Transitions.Clear();

            // Each DW pairs a source state and trigger with the action run on the transition and
            // the target state.
            Transitions.H(new DW(idle, new QW((int)HBA.D, null), new MW(ResetLine), reset));

            Transitions.H(new DW(scan, new QW((int)HBA.I, null), new MW(QueryAddress), queryAddress));
            Transitions.H(new DW(scan, new QW((int)HBA.W, null), new MW(FinishScan), finish));
            // Broadcast path taken when a protocol's scan begins: query, then check, then back to
            // scan.
            Transitions.H(new DW(scan, new QW((int)HBA.J, null), new MW(QueryBroadcast), broadcastQuery));
            // This start trigger leads to the reset state, so a restart while scanning resets the
            // line and begins the scan again with cleared address counters.
            Transitions.H(new DW(scan, new QW((int)HBA.D, null), new MW(ResetLine), reset));

            Transitions.H(new DW(broadcastQuery, new QW((int)HBA.O, null), new MW(CheckBroadcast), broadcastCheck));
            Transitions.H(new DW(broadcastCheck, new QW((int)HBA.V, null), new MW(OnBroadcastChecked), scan));

            // A successful address query leads to the collision check; a failure passes the
            // address to RemoveAddress and moves on.
            Transitions.H(new DW(queryAddress, new QW((int)HBA.K, null), new MW(DetectCollision), collisionCheck));
            Transitions.H(new DW(queryAddress, new QW((int)HBA.T, null), new MW(RemoveAddress), scan));

            Transitions.H(new DW(collisionResolve, new QW((int)HBA.M, null), new MW(RemoveResolvedAddress), scan));

            // From the collision check, F identifies the device, S adds it as colliding, T drops
            // the address and Q resolves the collision.
            Transitions.H(new DW(collisionCheck, new QW((int)HBA.F, null), new MW(IdentifyDevice), identify));
            Transitions.H(new DW(collisionCheck, new QW((int)HBA.S, null), new MW(AddCollidingDevice), deviceFound));
            Transitions.H(new DW(collisionCheck, new QW((int)HBA.T, null), new MW(RemoveAddress), scan));
            Transitions.H(new DW(collisionCheck, new QW((int)HBA.Q, null), new MW(ResolveCollision), collisionResolve));

            Transitions.H(new DW(identify, new QW((int)HBA.U, null), new MW(AddIdentifiedDevice), deviceFound));
            Transitions.H(new DW(identify, new QW((int)HBA.T, null), new MW(RemoveAddress), scan));

            // Reset always evaluates to HBA.E, so the line reset is followed by BeginScanning and
            // the scan state.
            Transitions.H(new DW(reset, new QW((int)HBA.E, null), new MW(BeginScanning), scan));
            Transitions.H(new DW(finish, new QW((int)HBA.H, null), new MW(OnFinished), idle));

            // Every path out of deviceFound and configure runs NextAddress, so a found address is
            // advanced once.
            Transitions.H(new DW(deviceFound, new QW((int)HBA.P, null), new MW(ConfigureDevice), configure));
            Transitions.H(new DW(deviceFound, new QW((int)HBA.L, null), new MW(NextAddress), scan));
            Transitions.H(new DW(configure, new QW((int)HBA.L, null), new MW(NextAddress), scan));

            #endregion States tree transitions

            return idle;
        }

        /// <summary>
        /// Action into broadcastCheck: stores a DHA or RAA broadcast sequence for the current
        /// protocol on the target's condition and hands it to O for EvaluateBroadcastCheck to read.
        /// </summary>
        private void CheckBroadcast(object sender, DW transition, QW trigger)
        {
            LW condition = (LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                // Thrown when the target state has no LW condition.
                throw new NullReferenceException(XIA.H(8136));
            }
            switch (protocol)
            {
                case DaliProtocolType.DaliStandard:
                    {
                        condition.Sequence = new DHA(null, LineEngine.M, DaliAddressType.Broadcast, byte.MaxValue);
                        O(condition.Sequence);
                        return;
                    }
                case DaliProtocolType.SyrovioInput:
                    {
                        condition.Sequence = new RAA(null, LineEngine.M, DaliAddressType.Broadcast, byte.MaxValue);
                        O(condition.Sequence);
                        return;
                    }
            }
        }

        /// <summary>
        /// Counts the broadcast as answered when the sequence has no errors or has collisions, so a
        /// collided reply still counts. Always returns HBA.V, back to scan.
        /// </summary>
        private QW EvaluateBroadcastCheck(object sender, XW context)
        {
            PN sequence = null;
            LW condition = (LW)ActiveState.ActionStateCondition;
            if (condition != null)
            {
                sequence = condition.Sequence;
            }
            if (sequence != null)
            {
                if (!sequence.HasErrors || sequence.HasCollisions)
                {
                    broadcastAnswered = true;
                }
            }
            return new QW((int)HBA.V, null);
        }

        /// <summary>
        /// Records the current address as a colliding device, typed StdBallast for DaliStandard or
        /// OsmInput for SyrovioInput.
        /// </summary>
        private void AddCollidingDevice(object sender, DW transition, QW trigger)
        {
            DaliDeviceType deviceType = DaliDeviceType.None;
            switch (protocol)
            {
                case DaliProtocolType.DaliStandard:
                    {
                        deviceType = DaliDeviceType.StdBallast;
                        break;
                    }
                case DaliProtocolType.SyrovioInput:
                    {
                        deviceType = DaliDeviceType.OsmInput;
                        break;
                    }
            }
            AddDevice(DaliDeviceState.Online, deviceType, true);
        }

        /// <summary>
        /// Builds an RBA or BCA record from shortAddress, physicalAddress and the line's Id and
        /// passes it to LineEngine.Devices.K; the result decides in EvaluateDeviceFound whether
        /// configuration follows.
        /// </summary>
        private void AddDevice(DaliDeviceState state, DaliDeviceType deviceType, bool hasCollision)
        {
            switch (protocol)
            {
                case DaliProtocolType.DaliStandard:
                    {
                        addResult = LineEngine.Devices.K(new RBA(shortAddress, physicalAddress, LineEngine.Id, state, hasCollision, false, deviceType));
                        break;
                    }
                case DaliProtocolType.SyrovioInput:
                    {
                        addResult = LineEngine.Devices.K(new BCA(shortAddress, physicalAddress, LineEngine.Id, state, hasCollision, false, deviceType));
                        break;
                    }
            }
        }

        /// <summary>
        /// Nothing to do on the way back to scan; EvaluateScan resumes from the current counters.
        /// </summary>
        private static void OnBroadcastChecked(object sender, DW transition, QW trigger)
        {
        }

        /// <summary>
        /// Clears the pending flag first so that the next EvaluateScan goes on to addresses instead
        /// of repeating the broadcast, then stores and hands to O a broadcast query for the current
        /// protocol.
        /// </summary>
        private void QueryBroadcast(object sender, DW transition, QW trigger)
        {
            broadcastCheckPending = false;
            LW condition = (LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new NullReferenceException(XIA.H(8136));
            }
            switch (protocol)
            {
                case DaliProtocolType.DaliStandard:
                    {
                        condition.Sequence = new MHA(null, LineEngine.M, DaliAddressType.Broadcast, byte.MaxValue);
                        O(condition.Sequence);
                        return;
                    }
                case DaliProtocolType.SyrovioInput:
                    {
                        condition.Sequence = new LAA(null, LineEngine.M, DaliAddressType.Broadcast, byte.MaxValue);
                        O(condition.Sequence);
                        return;
                    }
            }
        }

        /// <summary>
        /// When the broadcast query has errors, every address 0 to 63 is passed to
        /// LineEngine.Devices.K with true and shortAddress jumps to 64, so the next EvaluateScan
        /// treats the range as done without querying each address. Returns HBA.O either way, so the
        /// broadcast check still runs.
        /// </summary>
        private QW EvaluateBroadcastQuery(object sender, XW context)
        {
            PN sequence = null;
            LW condition = (LW)ActiveState.ActionStateCondition;
            if (condition != null)
            {
                sequence = condition.Sequence;
            }
            if (sequence != null)
            {
                if (sequence.HasErrors)
                {
                    for (byte address = 0; address < 64; address++)
                    {
                        LineEngine.Devices.K(protocol, address, true);
                    }
                    shortAddress = 64;
                }
            }
            return new QW((int)HBA.O, null);
        }

        /// <summary>
        /// Returns the counters to their start values and passes the protocol with false to
        /// LineEngine.Devices.K; callers set broadcastCheckPending themselves.
        /// </summary>
        private void ResetScan()
        {
            shortAddress = 0;
            physicalAddress = 0u;
            deviceTypeId = -1;
            //Remove all devices from this line in the Engine devices
            LineEngine.Devices.K(protocol, false);
        }

        /// <summary>
        /// RemoveAddress, RemoveResolvedAddress and NextAddress all advance the address through
        /// this method.
        /// </summary>
        private void IncrementAddress()
        {
            shortAddress++;
        }

        /// <summary>
        /// Returns no trigger; T gives idle only one exit, on HBA.D, which M sends.
        /// </summary>
        private static QW EvaluateIdle(object sender, XW context)
        {
            return null;
        }

        /// <summary>
        /// Publishes whether any broadcast check was answered in this run, then returns HBA.H back
        /// to idle.
        /// </summary>
        private QW EvaluateFinish(object sender, XW context)
        {
            LineEngine.D = broadcastAnswered;
            return new QW((int)HBA.H, null);
        }

        private static QW EvaluateReset(object sender, XW context)
        {
            return new QW((int)HBA.E, null);
        }

        private QW EvaluateIdentify(object sender, XW context)
        {
            LW condition = (LW)context.State.ActionStateCondition;
            if (condition == null)
            {
                throw new NullReferenceException(XIA.H(8136));
            }
            switch (protocol)
            {
                case DaliProtocolType.DaliStandard:
                    {
                        return new QW((int)HBA.U, null);
                    }
                case DaliProtocolType.SyrovioInput:
                    {
                        if (!condition.Sequence.HasErrors && !condition.Sequence.HasCollisions)
                        {
                            deviceTypeId = condition.Sequence.I;
                            return new QW((int)HBA.U, null);
                        }
                        break;
                    }
            }
            return new QW((int)HBA.T, null);
        }

        /// <summary>
        /// A query without errors moves on to the collision check; an error or a missing sequence
        /// drops the address through RemoveAddress.
        /// </summary>
        private QW EvaluateAddressQuery(object sender, XW context)
        {
            PN sequence = null;
            LW condition = (LW)ActiveState.ActionStateCondition;
            if (condition != null)
            {
                sequence = condition.Sequence;
            }
            if (sequence != null)
            {
                if (!sequence.HasErrors)
                {
                    return new QW((int)HBA.K, null);
                }
            }
            return new QW((int)HBA.T, null);
        }

        /// <summary>
        /// Decides what the scan does next. base.H ends the scan at once. In fast scan the next
        /// queued device sets protocol and shortAddress and is queried, and an empty queue
        /// finishes. Otherwise the queue is cleared, a pending broadcast goes first, and addresses
        /// below 64 are queried in turn. At 64 the range is closed with aav and, when scanning all
        /// protocols, the next protocol is reset and started with its broadcast; otherwise the scan
        /// finishes.
        /// </summary>
        private QW EvaluateScan(object sender, XW context)
        {
            // Wait term and restart conditions
            if (base.H)
            {
                return new QW((int)HBA.W, null);
            }
            var scanNext = false;
            if (fastScan)
            {
                if (LineEngine.Devices.FastScanDevicesDictionary.Any())
                {
                    // Each visit takes one entry and removes it, so each queued device is queried
                    // once and the scan finishes when the dictionary is empty.
                    var key = LineEngine.Devices.FastScanDevicesDictionary.Keys.First();
                    DaliDeviceAddress device;
                    if (LineEngine.Devices.FastScanDevicesDictionary.TryGetValue(key, out device))
                    {
                        protocol = device.ProtocolType;
                        shortAddress = device.ShortAddress;
                        LineEngine.Devices.FastScanDevicesDictionary.Remove(key);
                        scanNext = true;
                    }
                }
            }
            else
            {
                // Queued fast-scan entries are discarded when fast scan is off.
                LineEngine.Devices.FastScanDevicesDictionary.Clear();
                if (broadcastCheckPending)
                {
                    return new QW((int)HBA.J, null);
                }
                if (protocol == DaliProtocolType.DaliStandard)
                {
                    // Progress is logged at the start (0) and at the end (64 or more) of the
                    // DaliStandard range.
                    if (shortAddress == 0)
                    {
                        Log.Info(XIA.H(10166) + LineEngine.DisplayName + XIA.H(5330));
                    }
                    else if (shortAddress >= 64)
                    {
                        Log.Info(XIA.H(10255) + LineEngine.DisplayName + XIA.H(5330));
                    }
                }
                // Continue the scanning?
                if (shortAddress < 64)
                {
                    return new QW((int)HBA.I, null);
                }
                // Reached only at 64 or more, once every address of this protocol has been
                // handled.
                LineEngine.Devices.aav(protocol);
                // Change protocol?
                if (scanAllProtocols && (int)protocol < (int)DaliProtocolType.SyrovioInput)
                {
                    // ResetScan runs while protocol still names the finished protocol, and the
                    // increment then moves to the next protocol value. The pending flag sends the
                    // new protocol through the broadcast query first.
                    ResetScan();
                    protocol = (DaliProtocolType)((int)protocol + 1);
                    broadcastCheckPending = true;
                    scanNext = true;
                }
                // Runs after a possible protocol switch, so right after moving to SyrovioInput
                // shortAddress is 0 and the start message is logged.
                if (protocol == DaliProtocolType.SyrovioInput)
                {
                    if (shortAddress == 0)
                    {
                        Log.Info(XIA.H(10340) + LineEngine.DisplayName + XIA.H(5330));
                    }
                    else if (shortAddress >= 64)
                    {
                        Log.Info(XIA.H(10425) + LineEngine.DisplayName + XIA.H(5330));
                    }
                }
                // True here only when the protocol just changed, since a flag already pending
                // would have returned earlier.
                if (broadcastCheckPending)
                {
                    return new QW((int)HBA.J, null);
                }
            }
            // The non-fast path reaches this only without a protocol change and finishes; fast
            // scan finishes when no queued device was taken.
            if (!scanNext)
            {
                return new QW((int)HBA.W, null);
            }
            return new QW((int)HBA.I, null);
        }

        private static QW EvaluateCollisionResolve(object sender, XW context)
        {
            return new QW((int)HBA.M, null);
        }

        private QW EvaluateCollisionCheck(object sender, XW context)
        {
            PN sequence = null;
            LW condition = (LW)ActiveState.ActionStateCondition;
            if (condition != null)
            {
                sequence = condition.Sequence;
            }
            if (sequence != null)
            {
                if (sequence.HasCollisions)
                {
                    var deviceKind = String.Empty;
                    switch (protocol)
                    {
                        case DaliProtocolType.DaliStandard:
                            {
                                deviceKind = XIA.H(10506);
                                break;
                            }
                        case DaliProtocolType.SyrovioInput:
                            {
                                deviceKind = XIA.H(10521);
                                break;
                            }
                    }
                    Log.Error(XIA.H(10532) + deviceKind + XIA.H(10591) + shortAddress + XIA.H(8437) + LineEngine.DisplayName + XIA.H(10624));

                    if (resolveCollisions)
                    {
                        return new QW((int)HBA.Q, null);
                    }
                    return new QW((int)HBA.S, null);
                }
                if (!sequence.HasErrors)
                {
                    physicalAddress = sequence.I;
                    return new QW((int)HBA.F, null);
                }
            }
            return new QW((int)HBA.T, null);
        }

        /// <summary>
        /// Configuration runs only when the add returned ECA.HCA.I and configureDevices is set;
        /// every other case advances to the next address.
        /// </summary>
        private QW EvaluateDeviceFound(object sender, XW context)
        {
            if (addResult != ECA.HCA.I || !configureDevices)
            {
                return new QW((int)HBA.L, null);
            }
            return new QW((int)HBA.P, null);
        }

        private static QW EvaluateConfigure(object sender, XW context)
        {
            return new QW((int)HBA.L, null);
        }

        /// <summary>
        /// Sets mp and passes the address with true to LineEngine.Devices.K. Then it stores an RHA
        /// or WAA sequence, aimed at this short address and at broadcast, on the collisionResolve
        /// condition and hands it to O. The machine returns through RemoveResolvedAddress, which
        /// passes the same address with false and advances.
        /// </summary>
        private void ResolveCollision(object sender, DW transition, QW trigger)
        {
            LW condition = (LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new NullReferenceException(XIA.H(8136));
            }
            mp = true;
            switch (protocol)
            {
                case DaliProtocolType.DaliStandard:
                    {
                        LineEngine.Devices.K(DaliProtocolType.DaliStandard, shortAddress, true);
                        condition.Sequence = new RHA(null, LineEngine.M, DaliAddressType.Single, shortAddress, DaliAddressType.Broadcast, byte.MaxValue);
                        O(condition.Sequence);
                        break;
                    }
                case DaliProtocolType.SyrovioInput:
                    {
                        LineEngine.Devices.K(DaliProtocolType.SyrovioInput, shortAddress, true);
                        condition.Sequence = new WAA(null, LineEngine.M, DaliAddressType.Single, shortAddress, DaliAddressType.Broadcast, byte.MaxValue);
                        O(condition.Sequence);
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs whenever an address query, collision check or identify fails: passes the address
        /// with true to LineEngine.Devices.K and moves on to the next address.
        /// </summary>
        private void RemoveAddress(object sender, DW transition, QW trigger)
        {
            LineEngine.Devices.K(protocol, shortAddress, true);
            IncrementAddress();
        }

        private void RemoveResolvedAddress(object sender, DW transition, QW trigger)
        {
            LineEngine.Devices.K(protocol, shortAddress, false);
            IncrementAddress();
        }

        /// <summary>
        /// VEA.O maps the protocol and deviceTypeId to a device type; for None, no device is added.
        /// </summary>
        private void AddIdentifiedDevice(object sender, DW transition, QW trigger)
        {
            var type = VEA.O(protocol, deviceTypeId);
            if (type != DaliDeviceType.None)
            {
                AddDevice(DaliDeviceState.Online, type, false);
            }
        }

        private void DetectCollision(object sender, DW transition, QW trigger)
        {
            LW condition = (LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new NullReferenceException(XIA.H(8136));
            }
            switch (protocol)
            {
                case DaliProtocolType.DaliStandard:
                    {
                        condition.Sequence = new HAA(null, LineEngine.M, shortAddress);
                        O(condition.Sequence);
                        break;
                    }
                case DaliProtocolType.SyrovioInput:
                    {
                        condition.Sequence = new JAA(null, LineEngine.M, shortAddress);
                        O(condition.Sequence);
                        break;
                    }
            }
        }

        /// <summary>
        /// Reports progress as the address within a 0 to 64 range, so address 32 is halfway. Then
        /// stores a single-address query for the current protocol on the queryAddress condition.
        /// </summary>
        private void QueryAddress(object sender, DW transition, QW trigger)
        {
            LW condition = (LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new NullReferenceException(XIA.H(8136));
            }
            switch (protocol)
            {
                case DaliProtocolType.DaliStandard:
                    {
                        LineEngine.K(DaliLineEngineEventType.ScanningBallasts, new DaliLineProgress(shortAddress, 0d, 64d));
                        condition.Sequence = new MHA(null, LineEngine.M, DaliAddressType.Single, shortAddress);
                        O(condition.Sequence);
                        break;
                    }
                case DaliProtocolType.SyrovioInput:
                    {
                        LineEngine.K(DaliLineEngineEventType.ScanningInputs, new DaliLineProgress(shortAddress, 0d, 64d));
                        condition.Sequence = new LAA(null, LineEngine.M, DaliAddressType.Single, shortAddress);
                        O(condition.Sequence);
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs on each entry to scan from reset. It clears the counters and sets the broadcast
        /// flag so each scan begins with the broadcast query.
        /// </summary>
        private void BeginScanning(object sender, DW transition, QW trigger)
        {
            ResetScan();
            broadcastCheckPending = true;
        }

        private static void OnFinished(object sender, DW transition, QW trigger)
        {
            // This is the end of the init engine
        }

        private void FinishScan(object sender, DW transition, QW trigger)
        {
            LW condition = (LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new NullReferenceException(XIA.H(8136));
            }
            condition.Sequence = new VAA(null, LineEngine.M);
            O(condition.Sequence);
        }

        /// <summary>
        /// Clears mp for the new run and hands an OAA sequence to O; every run begins here, whether
        /// started from idle or during a scan.
        /// </summary>
        private void ResetLine(object sender, DW transition, QW trigger)
        {
            mp = false;
            LW condition = (LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new NullReferenceException(XIA.H(8136));
            }
            condition.Sequence = new OAA(null, LineEngine.M);
            O(condition.Sequence);
        }

        /// <summary>
        /// Only SyrovioInput gets an identify sequence (PAA); for DaliStandard nothing is sent and
        /// EvaluateIdentify accepts the device directly.
        /// </summary>
        private void IdentifyDevice(object sender, DW transition, QW trigger)
        {
            LW condition = (LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new NullReferenceException(XIA.H(8136));
            }
            switch (protocol)
            {
                case DaliProtocolType.DaliStandard:
                    {
                        break;
                    }

                case DaliProtocolType.SyrovioInput:
                    {
                        condition.Sequence = new PAA(null, LineEngine.M, DaliAddressType.Single, shortAddress);
                        O(condition.Sequence);
                        break;
                    }
            }
        }

        private void NextAddress(object sender, DW transition, QW trigger)
        {
            IncrementAddress();
        }

        /// <summary>
        /// Hands a THA or YEA for the found address to O without storing it, since configure's
        /// condition is an FW.
        /// </summary>
        private void ConfigureDevice(object sender, DW transition, QW trigger)
        {
            switch (protocol)
            {
                case DaliProtocolType.DaliStandard:
                    {
                        O(new THA(null, LineEngine.M, DaliAddressType.Single, shortAddress));
                        break;
                    }
                case DaliProtocolType.SyrovioInput:
                    {
                        O(new YEA(null, LineEngine.M, DaliAddressType.Single, shortAddress));
                        break;
                    }
            }
        }

        /// <summary>
        /// Trigger codes wrapped in QW: Evaluate methods return them and T matches transitions on
        /// them. H takes finish back to idle and D starts or restarts a run.
        /// </summary>
        internal enum HBA
        {
            H = 0,
            E = 1,
            I = 2,
            K = 3,
            F = 4,
            U = 5,
            T = 6,
            Q = 7,
            M = 8,
            D = 9,
            W = 10,
            L = 11,
            P = 12,
            J = 13,
            O = 14,
            V = 15,
            S = 16
        }
        #endregion Methods
    }
}
