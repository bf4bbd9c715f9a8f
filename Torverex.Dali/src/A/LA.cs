/*
 * Runs a device scan on one line as a state machine driven by numbered JH events. V reads the scan
 * options and posts event 9. A broadcast presence step, an unaddressed-device query and, for some
 * protocols, an invalid-input query run first. After that, each short address from 0 to 63 is
 * queried in turn. A device that answers has its search address read, its device type checked, and
 * is added to LineEngine.Devices, with a follow-up sequence after some adds. Handlers on each
 * transition build the bus sequences and store them in the target state's BH condition. The
 * state's evaluator later reads that same object back through ActiveState, so the two must stay
 * paired.
 */
using System;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Utility;
using log4net;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Dali;

namespace A
{
    /// <summary>
    /// Scanner for one line, derived from UH. It shares state through instance fields across the
    /// handlers and evaluators below, so a single instance runs one scan at a time. The constructor
    /// passes a fixed name string and the MI argument to the base.
    /// </summary>
    internal sealed class LA : UH
    {
        internal enum QA
        {
            K,
            D,
            M,
            S,
            O,
            J,
            F,
            N,
            V,
            E,
            U,
            T,
            H,
            Q,
            L,
            P,
            I,
            W
        }

        /// <summary>
        /// Logger used for progress messages and collision errors during the scan.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(DaliLogRepositories.Ensure(QBY.K(4942)), QBY.K(4949));
        /// <summary>
        /// Option keys and values read by V. lj, D, M and S are dictionary keys. J, lk, N and ll
        /// are values compared against the S option. O holds the same QBY index (8812) that V uses
        /// as the default for S.
        /// </summary>
        public static string lj = QBY.K(13049);
        public static string D = QBY.K(13118);
        public static string M = QBY.K(13153);
        public static string S = QBY.K(11763);
        public static string O = QBY.K(8812);
        public static string J = QBY.K(8819);
        public static string lk = QBY.K(8836);
        public static string N = QBY.K(8857);
        public static string ll = QBY.K(13174);
        /// <summary>
        /// Protocol being scanned. V sets it, fast scan can overwrite it per device, and
        /// SelectNextAddress can switch it when moving to the next protocol.
        /// </summary>
        private DaliProtocolType protocolType = DaliProtocolType.DaliStandard;
        /// <summary>
        /// True only when the S option matches none of J, lk, N or ll, including the default case.
        /// It lets SelectNextAddress start another pass after address 64.
        /// </summary>
        private bool scanAllProtocols = false;
        /// <summary>
        /// Current short address. It runs from 0 to 64, where 64 means the per-address loop for the
        /// current protocol is done. It is a byte, but it never goes past 64 because
        /// SelectNextAddress stops advancing there.
        /// </summary>
        private byte shortAddress = 0;
        /// <summary>
        /// Search address read back from the current device in EvaluateSearchAddress and passed
        /// into the device record built by AddDevice.
        /// </summary>
        private uint searchAddress = 0;
        /// <summary>
        /// Device type answer for the current address. ResetScan sets it to -1 so that stale data
        /// is not carried from a previous pass.
        /// </summary>
        private int queriedDeviceType = -1;
        /// <summary>
        /// When true and the last add returned AI.LI.M, CheckFollowUp sends a follow-up sequence to
        /// the device before moving on.
        /// </summary>
        private bool runFollowUp = false;
        /// <summary>
        /// Fast scan visits only the addresses queued in FastScanDevicesDictionary, instead of
        /// sweeping 0 to 63.
        /// </summary>
        private bool useFastScan = false;
        /// <summary>
        /// Set by RestartScan and by a protocol switch. It makes the next SelectNextAddress route
        /// to the presence query and not to an address query. StartPresenceQuery clears it.
        /// </summary>
        private bool presenceQueryPending = false;
        /// <summary>
        /// Chooses between resolving a collision (event 7) and recording the colliding device as is
        /// (event 17).
        /// </summary>
        private bool resolveCollisions = false;
        /// <summary>
        /// Result of the most recent LineEngine.Devices.S add. It is only updated inside AddDevice,
        /// so when AddQueriedDevice skips an Unknown type, CheckFollowUp sees the value left by the
        /// previous add.
        /// </summary>
        private AI.LI addressStatus = AI.LI.K;
        /// <summary>
        /// Latched true when any unaddressed-device query gets a reply. Finish copies it to
        /// LineEngine.UnaddressedDevicesPresent.
        /// </summary>
        private bool unaddressedFound = false;
        /// <summary>
        /// Set false by StartScan and true by ResolveCollision. It therefore tells whether the
        /// current scan issued any collision resolution.
        /// </summary>
        internal bool lx = false;


        public LA(MI e) : 
            base(QBY.K(13010), e)
        {
        }

        /// <summary>
        /// Starts a scan. When e is null, the option fields keep whatever values they already hold
        /// from an earlier run. Otherwise each missing key falls back to false, or to the default
        /// string for S. The method then clears the per-scan result flags, posts event 9 and calls
        /// base.J. Event 9 drives Idle through StartScan.
        /// </summary>
        public override void V(UH.VH e)
        {
            if (e != null)
            {
                // Each value is unboxed with a direct cast, so a present key must hold a bool. Any
                // other type throws InvalidCastException.
                this.resolveCollisions = (bool)(e.ContainsKey(lj) ? e[lj] : (object)false);
                this.runFollowUp = (bool)(e.ContainsKey(D) ? e[D] : (object)false);
                this.useFastScan = (bool)(e.ContainsKey(M) ? e[M] : (object)false);
                // The default is the same QBY index as O. With S absent, string1 equals none of J,
                // lk, N or ll, so the else branch sets scanAllProtocols true.
                string string1 = (string)(e.ContainsKey(S) ? e[S] : (object)QBY.K(8812));
                if (string1 == J)
                {
                    this.scanAllProtocols = false;
                    this.protocolType = DaliProtocolType.DaliStandard;
                }
                else if (string1 == lk)
                {
                    this.scanAllProtocols = false;
                    this.protocolType = DaliProtocolType.DaliStandard;
                }
                else if (string1 == N)
                {
                    this.scanAllProtocols = false;
                    this.protocolType = DaliProtocolType.DaliStandard;
                }
                else if (string1 == ll)
                {
                    this.scanAllProtocols = false;
                    switch (LineEngine.LineInputType)
                    {
                        case DaliLineInputType.Dalli:
                            this.protocolType = DaliProtocolType.DaliStandard;
                            break;
                        case DaliLineInputType.DaliDT6:
                            this.protocolType = DaliProtocolType.DaliStandard;
                            break;
                        default:
                            this.protocolType = DaliProtocolType.DaliStandard;
                            break;
                    }
                }
                else
                {
                    // Only this branch enables the multi-protocol pass that SelectNextAddress
                    // performs after address 64.
                    this.scanAllProtocols = true;
                    this.protocolType = DaliProtocolType.DaliStandard;
                }
            }

            // These results are cleared before every scan because the evaluators only ever set
            // them to true.
            LineEngine.HasInvalidInputDevices = false;
            this.unaddressedFound = false;
            // Event 9 is handled only from Idle (StartScan) and from the select state, so the
            // machine must be idle or selecting when V runs.
            base.S((object)this, new JH(9, null));
            base.J();
        }

        /// <summary>
        /// Builds the thirteen states and their transitions and returns Idle as the initial state.
        /// States that wait on a bus sequence get a BH condition. The start handlers fill in that
        /// condition, and the matching evaluator reads it back. The third BH argument is 80L for
        /// single-address and presence steps, and 200L for the two broadcast queries that follow.
        /// The CheckFollowUp state and the select state have no condition.
        /// </summary>
        protected override YH F()
        {
            YH stateClosed1 = new YH(QBY.K(8167), new EventConverter(LA.Idle));
            YH stateClosed2 = new YH(QBY.K(11968), new EventConverter(this.SelectNextAddress));
            YH stateClosed3 = new YH(QBY.K(12005), new EventConverter(this.EvaluateQuery));
            YH stateClosed4 = new YH(QBY.K(12046), new EventConverter(this.EvaluateSearchAddress));
            YH stateClosed5 = new YH(QBY.K(12095), new EventConverter(LA.CollisionResolved));
            YH stateClosed6 = new YH(QBY.K(9402), new EventConverter(this.EvaluateDeviceType));
            YH stateClosed7 = new YH(QBY.K(8923), new EventConverter(LA.CollisionHandled));
            YH stateClosed8 = new YH(QBY.K(8970), new EventConverter(this.Finish));
            YH stateClosed9 = new YH(QBY.K(12146), new EventConverter(this.CheckFollowUp));
            YH stateClosed10 = new YH(QBY.K(12169), new EventConverter(LA.FollowUpDone));
            YH stateClosed11 = new YH(QBY.K(12206), new EventConverter(this.EvaluatePresenceQuery));
            YH stateClosed12 = new YH(QBY.K(12269), new EventConverter(this.EvaluateUnaddressedQuery));
            YH stateClosed13 = new YH(QBY.K(12330), new EventConverter(this.EvaluateInvalidInputQuery));
            
            stateClosed3.ActionStateCondition = new BH(stateClosed3, this, 80L);
            stateClosed4.ActionStateCondition = new BH(stateClosed4, this, 80L);
            stateClosed5.ActionStateCondition = new BH(stateClosed5, this, 80L);
            stateClosed6.ActionStateCondition = new BH(stateClosed6, this, 80L);
            stateClosed7.ActionStateCondition = new BH(stateClosed7, this, 80L);
            stateClosed8.ActionStateCondition = new BH(stateClosed8, this, 80L);
            stateClosed11.ActionStateCondition = new BH(stateClosed11, this, 80L);
            stateClosed12.ActionStateCondition = new BH(stateClosed12, this, 200L);
            // The follow-up wait uses DH, which holds no sequence. FollowUpDone therefore only
            // returns event 11, whatever the device replied.
            stateClosed10.ActionStateCondition = new DH(stateClosed10, 300L);
            stateClosed13.ActionStateCondition = new BH(stateClosed13, this, 200L);
            
            // Finish returns event 0 to reach this state, and Idle returns null, so the machine
            // rests here until the next V.
            this.IdleState = stateClosed1;
            
            TransitionHandler transitionClosed1 = new TransitionHandler(LA.OnScanFinished);
            TransitionHandler transitionClosed2 = new TransitionHandler(this.RestartScan);
            TransitionHandler transitionClosed3 = new TransitionHandler(this.QueryShortAddress);
            TransitionHandler transitionClosed4 = new TransitionHandler(this.AddQueriedDevice);
            TransitionHandler transitionClosed5 = new TransitionHandler(this.ReadSearchAddress);
            TransitionHandler transitionClosed6 = new TransitionHandler(this.SkipAddress);
            TransitionHandler transitionClosed7 = new TransitionHandler(this.ResolveCollision);
            TransitionHandler transitionClosed8 = new TransitionHandler(this.SkipResolvedAddress);
            TransitionHandler transitionClosed9 = new TransitionHandler(this.QueryDeviceType);
            TransitionHandler transitionClosed10 = new TransitionHandler(this.StartScan);
            TransitionHandler transitionClosed11 = new TransitionHandler(this.StartFinalization);
            TransitionHandler transitionClosed12 = new TransitionHandler(this.AdvanceAddress);
            TransitionHandler transitionClosed13 = new TransitionHandler(this.StartFollowUp);
            TransitionHandler transitionClosed14 = new TransitionHandler(this.StartPresenceQuery);
            TransitionHandler transitionClosed15 = new TransitionHandler(this.StartUnaddressedQuery);
            TransitionHandler transitionClosed16 = new TransitionHandler(this.StartInvalidInputQuery);
            TransitionHandler transitionClosed17 = new TransitionHandler(LA.OnIdle);
            TransitionHandler transitionClosed18 = new TransitionHandler(this.AddCollidingDevice);
            
            // Table cleared first so that a repeated F call does not add duplicate transitions.
            this.Transitions.Clear();
            // Start path: StartScan sends MP, then the CollisionHandled state always emits 1, and
            // RestartScan resets counters and sets presenceQueryPending. The select state then
            // asks for the presence query (13).
            this.Transitions.K(new FH(stateClosed1, new JH(9), transitionClosed10, stateClosed7));
            this.Transitions.K(new FH(stateClosed2, new JH(2), transitionClosed3, stateClosed3));
            this.Transitions.K(new FH(stateClosed2, new JH(10), transitionClosed11, stateClosed8));
            this.Transitions.K(new FH(stateClosed2, new JH(13), transitionClosed14, stateClosed11));
            // Event 9 in the select state goes to the presence-query state after a fresh
            // StartScan.
            this.Transitions.K(new FH(stateClosed2, new JH(9), transitionClosed10, stateClosed11));
            this.Transitions.K(new FH(stateClosed11, new JH(14), transitionClosed15, stateClosed12));
            // Broadcast phase order is presence (11), then unaddressed (12), then optionally
            // invalid-input (13), then back to select. OnIdle does nothing on the return edges.
            this.Transitions.K(new FH(stateClosed12, new JH(16), transitionClosed17, stateClosed2));
            this.Transitions.K(new FH(stateClosed12, new JH(15), transitionClosed16, stateClosed13));
            this.Transitions.K(new FH(stateClosed13, new JH(16), transitionClosed17, stateClosed2));
            this.Transitions.K(new FH(stateClosed3, new JH(3), transitionClosed5, stateClosed4));
            this.Transitions.K(new FH(stateClosed3, new JH(6), transitionClosed6, stateClosed2));
            this.Transitions.K(new FH(stateClosed5, new JH(8), transitionClosed8, stateClosed2));
            this.Transitions.K(new FH(stateClosed4, new JH(4), transitionClosed9, stateClosed6));
            this.Transitions.K(new FH(stateClosed4, new JH(17), transitionClosed18, stateClosed9));
            this.Transitions.K(new FH(stateClosed4, new JH(6), transitionClosed6, stateClosed2));
            this.Transitions.K(new FH(stateClosed4, new JH(7), transitionClosed7, stateClosed5));
            this.Transitions.K(new FH(stateClosed6, new JH(5), transitionClosed4, stateClosed9));
            this.Transitions.K(new FH(stateClosed6, new JH(6), transitionClosed6, stateClosed2));
            // Per-address path: query (3), then search address (4), then device type (6) or
            // collision (5 or 9), then follow-up check (9), then AdvanceAddress. Every failure
            // edge (event 6) goes through SkipAddress, so the address still advances.
            this.Transitions.K(new FH(stateClosed7, new JH(1), transitionClosed2, stateClosed2));
            this.Transitions.K(new FH(stateClosed8, new JH(0), transitionClosed1, stateClosed1));
            this.Transitions.K(new FH(stateClosed9, new JH(12), transitionClosed13, stateClosed10));
            this.Transitions.K(new FH(stateClosed9, new JH(11), transitionClosed12, stateClosed2));
            this.Transitions.K(new FH(stateClosed10, new JH(11), transitionClosed12, stateClosed2));
            
            return stateClosed1;
        }

        /// <summary>
        /// Sends a broadcast sequence only when the line input type matches the protocol case. When
        /// no case matches, bh.Sequence is left as it was. If the target state has no condition,
        /// throws NullReferenceException.
        /// </summary>
        private void StartInvalidInputQuery(object e, FH fh2, JH jh2)
        {
            BH bh = (BH)fh2.FinalState.ActionStateCondition ?? throw new NullReferenceException(QBY.K(9525));
            switch (this.protocolType)
            {
                case DaliProtocolType.DaliStandard:
                {
                    if (LineEngine.LineInputType != DaliLineInputType.Dalli)
                        break;
                    bh.Sequence = new BX(null, LineEngine.NextSequenceTransactionId, null);
                    bh.Sequence.M(new YDY(DaliAddressType.Broadcast, byte.MaxValue));
                    this.L(bh.Sequence);
                    break;
                }
                case DaliProtocolType.DaliStandard:
                {
                    if (LineEngine.LineInputType != DaliLineInputType.DaliDT6)
                        break;
                    bh.Sequence = new NL(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast, byte.MaxValue);
                    this.L(bh.Sequence);
                    break;
                }
            }
        }

        /// <summary>
        /// Any reply, even one garbled by a collision, counts as presence. In that case it flags
        /// LineEngine.HasInvalidInputDevices. It always returns 16 to go back to selection.
        /// </summary>
        private JH EvaluateInvalidInputQuery(object e, KH kh)
        {
            BX _bX = null;
            BH actionStateCondition = (BH)this.ActiveState.ActionStateCondition;
            if (actionStateCondition != null)
                _bX = actionStateCondition.Sequence;
            if (_bX != null && (!_bX.HasErrors || _bX.HasCollisions))
                LineEngine.HasInvalidInputDevices = true;
            return new JH(16);
        }

        /// <summary>
        /// Broadcasts the unaddressed-device query for the current protocol into the target state's
        /// BH. The evaluator then inspects it after the 200L condition completes.
        /// </summary>
        private void StartUnaddressedQuery(object e, FH fh2, JH jh2)
        {
            BH bh = (BH)fh2.FinalState.ActionStateCondition ?? throw new NullReferenceException(QBY.K(9525));
            switch (this.protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    bh.Sequence = new JQ(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast, byte.MaxValue);
                    this.L(bh.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    bh.Sequence = new VL(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast, byte.MaxValue);
                    this.L(bh.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    bh.Sequence = new FP(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast, byte.MaxValue);
                    this.L(bh.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Reads the sequence from the active state's condition, the same BH object filled by
        /// StartUnaddressedQuery.
        /// </summary>
        private JH EvaluateUnaddressedQuery(object e, KH kh)
        {
            BX _bX = null;
            BH actionStateCondition = (BH)this.ActiveState.ActionStateCondition;
            if (actionStateCondition != null)
                _bX = actionStateCondition.Sequence;
            // Counts a reply as found if it had no errors, or if it collided. A collision still
            // means at least one device answered.
            if (_bX != null && (!_bX.HasErrors || _bX.HasCollisions))
                this.unaddressedFound = true;

            // Event 15 continues to the invalid-input query for the listed protocols. Event 16
            // returns directly to address selection.
            return this.protocolType == DaliProtocolType.DaliStandard || this.protocolType == DaliProtocolType.DaliStandard ? new JH(15) : new JH(16);
        }

        /// <summary>
        /// Used when a collision was seen and resolveCollisions is off. It records the device at
        /// the current short and search address, with a type chosen from the protocol alone,
        /// because no type query was made.
        /// </summary>
        private void AddCollidingDevice(object e, FH fh2, JH jh2)
        {
            DaliDeviceType deviceType = DaliDeviceType.Unknown;
            switch (this.protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    deviceType = DaliDeviceType.Dali;
                    break;
                case DaliProtocolType.DaliStandard:
                    deviceType = DaliDeviceType.DaliBallast;
                    break;
                case DaliProtocolType.DaliStandard:
                    deviceType = DaliDeviceType.DaliLedDriver;
                    break;
            }
            this.AddDevice(Torverex.Dali.Engine.DaliDeviceState.Online, deviceType);
        }

        /// <summary>
        /// Builds the protocol-specific device record from the current shortAddress, searchAddress
        /// and line id. It passes the by flag through, which is true for colliding devices and
        /// false for queried ones. It then stores the result of the add in addressStatus for
        /// CheckFollowUp.
        /// </summary>
        private void AddDevice(Torverex.Dali.Engine.DaliDeviceState e, DaliDeviceType @as, bool by = true)
        {
            switch (this.protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    addressStatus = LineEngine.Devices.S(new EI(shortAddress, searchAddress, LineEngine.Id, e, by, false, @as));
                    break;
                case DaliProtocolType.DaliStandard:
                    addressStatus = LineEngine.Devices.S(new II(shortAddress, searchAddress, LineEngine.Id, e, by, false, @as));
                    break;
                case DaliProtocolType.DaliStandard:
                    addressStatus = LineEngine.Devices.S(new WI(shortAddress, searchAddress, LineEngine.Id, e, by, false, @as, new byte[0]));
                    break;
            }
        }

        /// <summary>
        /// Transition action for the return edges from the broadcast queries. It needs no work.
        /// </summary>
        private static void OnIdle(object e, FH fh2, JH jh2)
        {
        }

        /// <summary>
        /// Clears presenceQueryPending before sending, so SelectNextAddress does not loop back into
        /// the presence query. It then broadcasts the presence sequence for the protocol.
        /// </summary>
        private void StartPresenceQuery(object e, FH fh2, JH jh2)
        {
            this.presenceQueryPending = false;
            BH bh = (BH)fh2.FinalState.ActionStateCondition ?? throw new NullReferenceException(QBY.K(9525));
            switch (this.protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    bh.Sequence = new ZQ(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast, byte.MaxValue);
                    this.L(bh.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    bh.Sequence = new NL(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast, byte.MaxValue);
                    this.L(bh.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    bh.Sequence = new BX(null, LineEngine.NextSequenceTransactionId, null);
                    bh.Sequence.M(new YDY(DaliAddressType.Broadcast, byte.MaxValue));
                    this.L(bh.Sequence);
                    break;
            }
        }

        /// <summary>
        /// An error on the broadcast presence sequence is taken as an empty line. Devices.S is
        /// called with true for each address 0 to 63. shortAddress is set to 64, so the next
        /// SelectNextAddress goes straight to end-of-protocol handling and does no single-address
        /// queries. It always returns 14.
        /// </summary>
        private JH EvaluatePresenceQuery(object e, KH kh)
        {
            BX _bX = null;
            BH actionStateCondition = (BH)this.ActiveState.ActionStateCondition;
            if (actionStateCondition != null)
                _bX = actionStateCondition.Sequence;
            if (_bX != null && _bX.HasErrors)
            {
                for (byte id = 0; id < 64; ++id)
                    LineEngine.Devices.S(this.protocolType, id, true);
                this.shortAddress = (byte)64;
            }
            return new JH(14);
        }

        /// <summary>
        /// Resets the per-pass counters and calls Devices.S with false for the current protocol. It
        /// must run after any protocol switch, so that the reset applies to the new protocol.
        /// </summary>
        private void ResetScan()
        {
            this.shortAddress = (byte)0;
            this.searchAddress = 0U;
            this.queriedDeviceType = -1;
            LineEngine.Devices.S(this.protocolType, false);
        }

        /// <summary>
        /// Advances to the next short address. SelectNextAddress treats 64 as the end of the sweep.
        /// </summary>
        private void NextAddress() => ++this.shortAddress;

        /// <summary>
        /// Idle emits no event, so the machine stays idle.
        /// </summary>
        private static JH Idle(object e, KH kh) => null;

        /// <summary>
        /// Publishes the latched unaddressed flag to the line and emits 0 to return to Idle.
        /// </summary>
        private JH Finish(object e, KH kh)
        {
            LineEngine.UnaddressedDevicesPresent = this.unaddressedFound;
            return new JH(0);
        }

        /// <summary>
        /// Always emits 1, so the scan proceeds to RestartScan once the start sequence's condition
        /// completes.
        /// </summary>
        private static JH CollisionHandled(object e, KH kh) => new JH(1);

        /// <summary>
        /// Only one protocol case reads the queried device type, and only from a clean reply (no
        /// errors, no collisions). The other listed cases accept the device without a type answer.
        /// Any protocol outside the cases, or a bad reply, yields 6 and skips the address.
        /// </summary>
        private JH EvaluateDeviceType(object e, KH kh)
        {
            BH stateCondition = (BH)kh.State.ActionStateCondition ?? throw new NullReferenceException(QBY.K(9525));
            switch (this.protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    return new JH(5);
                case DaliProtocolType.DaliStandard:
                    if (stateCondition.Sequence != null && !stateCondition.Sequence.HasErrors &&
                        !stateCondition.Sequence.HasCollisions)
                    {
                        // The reply value becomes queriedDeviceType, which AddQueriedDevice maps
                        // through TA.L.
                        this.queriedDeviceType = stateCondition.Sequence.M;
                        return new JH(5);
                    }
                    break;
                case DaliProtocolType.DaliStandard:
                    return new JH(5);
            }
            return new JH(6);
        }

        /// <summary>
        /// A null sequence or any error means no device answered at this address, so the address is
        /// skipped (6). Otherwise the next step reads the search address (3).
        /// </summary>
        private JH EvaluateQuery(object e, KH kh)
        {
            BX _bX = null;
            BH actionStateCondition = (BH)this.ActiveState.ActionStateCondition;
            if (actionStateCondition != null)
                _bX = actionStateCondition.Sequence;
            return _bX == null || _bX.HasErrors ? new JH(6) : new JH(3);
        }

        /// <summary>
        /// Decides the next step. If base.K is set, it finalizes (10). Fast scan pops queued
        /// addresses until the queue is empty. Otherwise it handles a pending presence query,
        /// queries the next address below 64, or closes out the protocol at 64. It may then start
        /// another protocol pass. It returns 2 when there is an address to query and 10 when the
        /// scan is done.
        /// </summary>
        private JH SelectNextAddress(object e, KH kh)
        {
            // Checked first, so base.K ends the scan from any point in the address loop.
            if (base.K)
                return new JH(10);
            bool by = false;
            if (this.useFastScan)
            {
                // Takes the first key, copies its protocol and short address into the fields, and
                // removes the entry. Each queued device is visited once, and the value written by
                // AdvanceAddress is overwritten on the next pass.
                if (LineEngine.Devices.FastScanDevicesDictionary.Any<System.Collections.Generic.KeyValuePair<int,Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliDeviceAddress>>())
                {
                    int key = LineEngine.Devices.FastScanDevicesDictionary.Keys.First<int>();
                    if (LineEngine.Devices.FastScanDevicesDictionary.TryGetValue(key, out var _daliDeviceAddress))
                    {
                        this.protocolType = _daliDeviceAddress.ProtocolType;
                        this.shortAddress = _daliDeviceAddress.ShortAddress;
                        LineEngine.Devices.FastScanDevicesDictionary.Remove(key);
                        by = true;
                    }
                }
            }
            else
            {
                // A full sweep makes any queued fast-scan entries irrelevant, so they are
                // discarded.
                LineEngine.Devices.FastScanDevicesDictionary.Clear();
                if (this.presenceQueryPending)
                    return new JH(13);
                
                if (this.protocolType == DaliProtocolType.DaliStandard)
                {
                    if (this.shortAddress == (byte)0)
                        LA.Log.Info(QBY.K(12393) + LineEngine.DisplayName + QBY.K(12482));
                    else if (this.shortAddress >= (byte)64)
                        LA.Log.Info(QBY.K(12487) + LineEngine.DisplayName + QBY.K(6247));
                }

                // Example: after address 63 is handled, NextAddress makes 64. The check fails and
                // execution falls through to end-of-protocol handling.
                if (this.shortAddress < (byte)64)
                    return new JH(2);
                // Called once per protocol when its sweep reaches 64.
                LineEngine.Devices.adq(this.protocolType);
                // When scanning all protocols, this picks the next protocol from the line input
                // type and resets the counters to address 0. It sets presenceQueryPending, so the
                // new pass starts with its own broadcast phase (13).
                if (this.scanAllProtocols && this.protocolType == DaliProtocolType.DaliStandard)
                {
                    switch (LineEngine.LineInputType)
                    {
                        case DaliLineInputType.Dalli:
                            this.protocolType = DaliProtocolType.DaliStandard;
                            break;
                        case DaliLineInputType.DaliDT6:
                            this.protocolType = DaliProtocolType.DaliStandard;
                            break;
                    }
                    this.ResetScan();
                    this.presenceQueryPending = true;
                    by = true;
                }
                if (this.protocolType == DaliProtocolType.DaliStandard || this.protocolType == DaliProtocolType.DaliStandard)
                {
                    if (this.shortAddress == (byte)0)
                    {
                        ILog lA = LA.Log;
                        string str = QBY.K(12572);
                        string displayName = LineEngine.DisplayName;
                        string ostr = QBY.K(12482);
                        DaliLineInputType lineInputType = LineEngine.LineInputType;
                        string constOString = lineInputType.ToString();
                        string text = str + displayName + ostr + constOString;
                        lA.Info(text);
                    }
                    else if (this.shortAddress >= (byte)64)
                    {
                        ILog lA = LA.Log;
                        string str = QBY.K(12657);
                        string displayName = LineEngine.DisplayName;
                        string ostr = QBY.K(12482);
                        DaliLineInputType lineInputType = LineEngine.LineInputType;
                        string constOString = lineInputType.ToString();
                        string text = str + displayName + ostr + constOString;
                        lA.Info(text);
                    }
                }
                // Reached after a protocol switch, so the next step is the presence query of the
                // new pass, not an address query.
                if (this.presenceQueryPending)
                    return new JH(13);
            }
            // Fast scan with a dequeued entry returns 2. An empty queue, or a finished sweep with
            // no further protocol, returns 10 and finalizes.
            return !by ? new JH(10) : new JH(2);
        }

        private static JH CollisionResolved(object e, KH kh) => new JH(8);

        /// <summary>
        /// Classifies the search-address reply. A collision logs an error naming the protocol and
        /// address, then either resolves it (7) or records the device (17). A clean reply stores
        /// searchAddress and goes on to the type query (4). Anything else skips (6).
        /// </summary>
        private JH EvaluateSearchAddress(object e, KH kh)
        {
            BX _bX = null;
            if (this.ActiveState.ActionStateCondition is BH actionStateCondition)
                _bX = actionStateCondition.Sequence;
            if (_bX != null)
            {
                if (_bX.HasCollisions)
                {
                    string str = string.Empty;
                    switch (this.protocolType)
                    {
                        case DaliProtocolType.DaliStandard:
                            str = QBY.K(12738);
                            break;
                        case DaliProtocolType.DaliStandard:
                            str = QBY.K(12753);
                            break;
                        case DaliProtocolType.DaliStandard:
                            str = QBY.K(12776);
                            break;
                    }
                    LA.Log.Error(QBY.K(12797) + str + QBY.K(12856) + this.shortAddress.ToConstrainedString() +
                               QBY.K(9895) + LineEngine.DisplayName + QBY.K(12889));
                    // Collision is checked before errors, so a collided reply is never treated as
                    // a plain failure.
                    return this.resolveCollisions ? new JH(7) : new JH(17);
                }

                if (!_bX.HasErrors)
                {
                    // The stored value is used by AddDevice when the device is recorded after the
                    // type check.
                    this.searchAddress = _bX.M;
                    return new JH(4);
                }
            }
            return new JH(6);
        }

        /// <summary>
        /// Follow-up runs only when the last add returned AI.LI.M and runFollowUp is set. Otherwise
        /// it advances immediately (11).
        /// </summary>
        private JH CheckFollowUp(object e, KH kh) => this.addressStatus != AI.LI.M || !this.runFollowUp ? new JH(11) : new JH(12);

        private static JH FollowUpDone(object e, KH kh) => new JH(11);

        /// <summary>
        /// Sets lx, calls Devices.S with true for the current address, and sends a sequence that
        /// targets the single current address together with a broadcast target. CollisionResolved
        /// then emits 8, and SkipResolvedAddress moves on.
        /// </summary>
        private void ResolveCollision(object e, FH fh2, JH jh2)
        {
            BH bh = (BH)fh2.FinalState.ActionStateCondition ?? throw new NullReferenceException(QBY.K(9525));
            this.lx = true;
            switch (this.protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    LineEngine.Devices.S(DaliProtocolType.DaliStandard, this.shortAddress, true);
                    bh.Sequence = new VQ(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress, DaliAddressType.Broadcast, byte.MaxValue);
                    this.L(bh.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    LineEngine.Devices.S(DaliProtocolType.DaliStandard, this.shortAddress, true);
                    bh.Sequence = new RL(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress, DaliAddressType.Broadcast, byte.MaxValue);
                    this.L(bh.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    LineEngine.Devices.S(DaliProtocolType.DaliStandard, this.shortAddress, true);
                    bh.Sequence = new BP(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress, DaliAddressType.Broadcast, byte.MaxValue);
                    this.L(bh.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Failure path for events 6. It calls Devices.S with just the protocol and address, then
        /// advances, so a silent address never stalls the loop.
        /// </summary>
        private void SkipAddress(object e, FH fh2, JH jh2)
        {
            LineEngine.Devices.S(this.protocolType, this.shortAddress);
            this.NextAddress();
        }

        /// <summary>
        /// Runs after a collision resolution. It calls Devices.S with false for the address and
        /// advances without adding a device.
        /// </summary>
        private void SkipResolvedAddress(object e, FH fh2, JH jh2)
        {
            LineEngine.Devices.S(this.protocolType, this.shortAddress, false);
            this.NextAddress();
        }

        /// <summary>
        /// Maps the queried type through TA.L for the protocol. An Unknown result adds nothing, but
        /// the machine still continues to CheckFollowUp.
        /// </summary>
        private void AddQueriedDevice(object e, FH fh2, JH jh2)
        {
            DaliDeviceType deviceType = TA.L(this.protocolType, this.queriedDeviceType);
            if (deviceType == DaliDeviceType.Unknown)
                return;
            this.AddDevice(Torverex.Dali.Engine.DaliDeviceState.Online, deviceType, false);
        }

        /// <summary>
        /// Sends the protocol's search-address read for the current short address into the target
        /// state's BH condition.
        /// </summary>
        private void ReadSearchAddress(object e, FH fh2, JH jh2)
        {
            BH bh = (BH)fh2.FinalState.ActionStateCondition ?? throw new NullReferenceException(QBY.K(9525));
            switch (this.protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    bh.Sequence = new XQ(null, LineEngine.NextSequenceTransactionId, this.shortAddress);
                    this.L(bh.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    bh.Sequence = new EL(null, LineEngine.NextSequenceTransactionId, this.shortAddress);
                    this.L(bh.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    bh.Sequence = new VP(null, LineEngine.NextSequenceTransactionId, this.shortAddress);
                    this.L(bh.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Raises a progress event with the current address in a 0 to 64 range before querying it.
        /// Address 16, for example, reports 16 of 64. Two of the cases use the Progress2 event
        /// type. It then sends a single-address query.
        /// </summary>
        private void QueryShortAddress(object e, FH fh2, JH jh2)
        {
            BH bh = (BH)fh2.FinalState.ActionStateCondition ?? throw new NullReferenceException(QBY.K(9525));
            switch (this.protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    LineEngine.M(DaliLineEngineEventArgs.DaliLineEngineEventType.Progress, new DaliLineEngineEventArgs.DaliLineProgress(this.shortAddress, 0.0, 64.0));
                    bh.Sequence = new ZQ(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress);
                    this.L(bh.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    LineEngine.M(DaliLineEngineEventArgs.DaliLineEngineEventType.Progress2, new DaliLineEngineEventArgs.DaliLineProgress(this.shortAddress, 0.0, 64.0));
                    bh.Sequence = new NL(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress);
                    this.L(bh.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    LineEngine.M(DaliLineEngineEventArgs.DaliLineEngineEventType.Progress2, new DaliLineEngineEventArgs.DaliLineProgress(this.shortAddress, 0.0, 64.0));
                    bh.Sequence = new BX(null, LineEngine.NextSequenceTransactionId, null)
                        .M(new YDY(DaliAddressType.Single, this.shortAddress));
                    this.L(bh.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Starts each pass from address 0 and forces the broadcast presence phase before any
        /// address queries.
        /// </summary>
        private void RestartScan(object e, FH fh2, JH jh2)
        {
            this.ResetScan();
            this.presenceQueryPending = true;
        }

        /// <summary>
        /// Transition action into Idle. It needs no work, because Finish already published the
        /// results.
        /// </summary>
        private static void OnScanFinished(object e, FH fh2, JH jh2)
        {
        }

        /// <summary>
        /// Sends the closing SP sequence. Finish runs only after its condition completes.
        /// </summary>
        private void StartFinalization(object e, FH fh2, JH jh2)
        {
            BH bh = (BH)fh2.FinalState.ActionStateCondition ?? throw new NullReferenceException(QBY.K(9525));
            bh.Sequence = new SP(null, LineEngine.NextSequenceTransactionId);
            this.L(bh.Sequence);
        }

        /// <summary>
        /// Clears lx for the new scan, then sends MP. The CollisionHandled state waits on it before
        /// RestartScan.
        /// </summary>
        private void StartScan(object e, FH fh2, JH jh2)
        {
            this.lx = false;
            BH bh = (BH)fh2.FinalState.ActionStateCondition ?? throw new NullReferenceException(QBY.K(9525));
            bh.Sequence = new MP(null, LineEngine.NextSequenceTransactionId);
            this.L(bh.Sequence);
        }

        /// <summary>
        /// Only one protocol case sends a type query. For the others the condition is left without
        /// a new sequence, and EvaluateDeviceType does not read it for those protocols.
        /// </summary>
        private void QueryDeviceType(object e, FH fh2, JH jh2)
        {
            BH bh = (BH)fh2.FinalState.ActionStateCondition ?? throw new NullReferenceException(QBY.K(9525));
            switch (this.protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    bh.Sequence = new BL(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress);
                    this.L(bh.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Shared by both exits of the follow-up check, so every handled address advances exactly
        /// once.
        /// </summary>
        private void AdvanceAddress(object e, FH fh2, JH jh2) => this.NextAddress();

        /// <summary>
        /// Sends the protocol's follow-up sequence to the current address. It is not stored in a BH
        /// condition, because the target state waits on a DH condition instead.
        /// </summary>
        private void StartFollowUp(object e, FH fh2, JH jh2)
        {
            switch (this.protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    this.L(new SQ(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress));
                    break;
                case DaliProtocolType.DaliStandard:
                    this.L(new YP(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress));
                    break;
                case DaliProtocolType.DaliStandard:
                    this.L(new EP(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress));
                    break;
            }
        }
    }
}
