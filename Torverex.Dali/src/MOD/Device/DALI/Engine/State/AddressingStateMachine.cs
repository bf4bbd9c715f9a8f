/*
 * Runs the DALI random-address search that gives devices on one line their short addresses, as a
 * table of states and events built in F. V reads the options and raises Start. The machine then
 * reads device counts, initialises the line and bisects the 24-bit search range
 * searchLow..searchHigh with compare queries until a single device is isolated. That device gets a
 * short address, which is read back; its type is queried and handed to LineEngine.Devices, and the
 * device is withdrawn so the bisection can restart for the next one. Transition handlers store the
 * sequence they send on the destination state's UH.BH condition, and that state's handler reads
 * its outcome to choose the next event, so each pair must stay matched. When the search runs dry
 * the machine terminates, may switch from the normal protocol to FUN or PHI when detection is on,
 * and finishes back in idle.
 */
using Torverex.Base.Utils;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using System;

namespace MOD.Device.DALI.Engine.State
{
  internal sealed class AddressingStateMachine : UH
  {
    /// <summary>
    /// Used only for Info and Error messages about addressing runs.
    /// </summary>
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(QBY.K(4942), QBY.K(4949));
    /// <summary>
    /// Option keys that V looks up in its argument: ki selects the protocol, D enables the retry
    /// after an empty search, M gives the address type, S the single address and O enables the
    /// in-use check before programming. They are public static and not readonly, so assigning one
    /// changes the key every instance looks up.
    /// </summary>
    public static string ki = QBY.K(11763);
    public static string D = QBY.K(11788);
    public static string M = QBY.K(11813);
    public static string S = QBY.K(11846);
    public static string O = QBY.K(11893);
    /// <summary>
    /// searchAddress is the value most recently sent as the search address, and nextSearchAddress
    /// is the one SendSearchAddress sends next. After ResetSearch both are 16777215 (0xFFFFFF, the
    /// top of the 24-bit range).
    /// </summary>
    private uint searchAddress;
    private uint nextSearchAddress;
    /// <summary>
    /// Bisection bounds: an Answered compare pulls searchHigh down to searchAddress, and a
    /// NotAnswered one lifts searchLow just above it. A device is isolated when an answered
    /// searchAddress equals searchLow.
    /// </summary>
    private uint searchHigh;
    private uint searchLow;
    /// <summary>
    /// A HighResolutionCounter time in microseconds after which OnSearching raises Timeout instead
    /// of Compare; StartAddressing and Reinitialise both set it 13 minutes ahead.
    /// </summary>
    private long reinitialiseDeadline;
    /// <summary>
    /// Candidate short address for the isolated device, taken from Devices.O in OnAnswered or
    /// NextAddress; OnAnswered treats 255 as nothing left to assign.
    /// </summary>
    private byte shortAddress;
    /// <summary>
    /// Argument passed to Devices.O. Only StartAddressing resets it and only NextAddress advances
    /// it, so it keeps its value across withdrawals and search restarts.
    /// </summary>
    private byte addressIndex;
    /// <summary>
    /// Number of program sequences sent for the current device. OnAnswered zeroes it, and
    /// OnVerifying stops reprogramming once it reaches 2.
    /// </summary>
    private uint programAttempts;
    /// <summary>
    /// retrySearch allows one full restart after an empty search. OnNotAnswered clears it when that
    /// restart is used, and OnAnswered and StartAddressing set it back from retrySearchEnabled.
    /// </summary>
    private bool retrySearch;
    private bool retrySearchEnabled;
    /// <summary>
    /// Search address of the last device withdrawn after failed verification. uint.MaxValue means
    /// none, which no sent search address (at most 0xFFFFFF) can equal. Only the constructor sets
    /// that value, so it carries over between runs and protocol switches.
    /// </summary>
    private uint lastFailedSearchAddress;
    /// <summary>
    /// Full search restarts made for the current device after verification failed; OnVerifying
    /// allows at most one.
    /// </summary>
    private int verifyRetries;
    /// <summary>
    /// Scope of the run, set by V: broadcast uses address 255, single uses the given address and
    /// device uses 0. StartAddressing and Reinitialise pass both values to their sequences.
    /// </summary>
    private DaliAddressType addressType;
    private byte address;
    /// <summary>
    /// True until the first search after ResetSearch has gone out, so that send carries no previous
    /// address.
    /// </summary>
    private bool firstSearch;
    /// <summary>
    /// Every bus sequence in this class is chosen by protocol. OnCheckingDevices and OnTerminating
    /// may change it when detectProtocol is set.
    /// </summary>
    private DaliProtocolType protocol;
    private bool detectProtocol;
    /// <summary>
    /// Filled by CountDevices at the start of a run and not refreshed when OnTerminating switches
    /// protocol, so a second pass is decided by the counts read at the start.
    /// </summary>
    private int normalDeviceCount;
    private int funDeviceCount;
    private int phiDeviceCount;
    /// <summary>
    /// When true, OnAnswered sends the machine through checkingAddress to query the candidate short
    /// address before programming it.
    /// </summary>
    private bool checkAddressInUse;

    /// <summary>
    /// These defaults remain in force when V gets a null argument: normal protocol without
    /// detection, broadcast address 255, retry enabled and no in-use check.
    /// </summary>
    internal AddressingStateMachine(MI e)
      : base(QBY.K(11710), e)
    {
      this.reinitialiseDeadline = 0L;
      this.shortAddress = (byte) 0;
      this.addressIndex = (byte) 0;
      this.programAttempts = 0U;
      this.lastFailedSearchAddress = uint.MaxValue;
      this.protocol = DaliProtocolType.DALI_NORMAL;
      this.detectProtocol = false;
      this.addressType = DaliAddressType.Broadcast;
      this.address = byte.MaxValue;
      this.firstSearch = true;
      this.retrySearchEnabled = true;
      this.retrySearch = this.retrySearchEnabled;
    }

    /// <summary>
    /// Values returned by the state handlers and matched against the current state in the
    /// transition table built in F; the numeric value is what JH carries.
    /// </summary>
    internal enum SearchEvent
    {
      Done,
      Cancel,
      Start,
      Finished,
      Reinitialised,
      BeginAddressing,
      SearchNext,
      Compare,
      Answered,
      NotAnswered,
      Verify,
      ProgramAddress,
      Error,
      Timeout,
      Withdraw,
      QueryType,
      AddressInUse,
      CheckAddress,
      Terminate,
    }

    /// <summary>
    /// Applies the run options and starts the machine. A null argument keeps whatever settings the
    /// previous call or the constructor left. The casts unbox, so D and O must hold boxed bools and
    /// S a boxed byte; a boxed int under S would throw InvalidCastException.
    /// </summary>
    public override void V(UH.VH e)
    {
      if (e != null)
      {
        // A missing protocol key falls back to QBY.K(8812). Any value matching none of the three
        // protocol strings turns detection on, starting from the normal protocol.
        string str = (string) (e.ContainsKey(AddressingStateMachine.ki) ? e[AddressingStateMachine.ki] : (object) QBY.K(8812));
        if (str == QBY.K(8819))
        {
          this.detectProtocol = false;
          this.protocol = DaliProtocolType.DALI_NORMAL;
        }
        else if (str == QBY.K(8836))
        {
          this.detectProtocol = false;
          this.protocol = DaliProtocolType.DALI_FUN;
        }
        else if (str == QBY.K(8857))
        {
          this.detectProtocol = false;
          this.protocol = DaliProtocolType.DALI_PHI;
        }
        else
        {
          this.detectProtocol = true;
          this.protocol = DaliProtocolType.DALI_NORMAL;
        }
        // A missing D key leaves the retry enabled, and a missing O key leaves the in-use check
        // off.
        this.retrySearchEnabled = !e.ContainsKey(AddressingStateMachine.D) ? true : (bool) e[AddressingStateMachine.D];
        this.checkAddressInUse = e.ContainsKey(AddressingStateMachine.O) && (bool) e[AddressingStateMachine.O];
        this.addressType = e.ContainsKey(AddressingStateMachine.M) ? (DaliAddressType) e[AddressingStateMachine.M] : DaliAddressType.Broadcast;
        // An address type other than the three handled below keeps this 0.
        this.address = (byte) 0;
        switch (this.addressType)
        {
          case DaliAddressType.Broadcast:
            this.address = byte.MaxValue;
            break;
          case DaliAddressType.Single:
            // A single-address run with no S key ends up with 255.
            this.address = (byte) (e.ContainsKey(AddressingStateMachine.S) ? e[AddressingStateMachine.S] : (object) byte.MaxValue);
            break;
          case DaliAddressType.Device:
            this.address = (byte) 0;
            break;
        }
      }
      // The options are all set before this Start event, so the CountDevices and OnCheckingDevices
      // steps that the idle entry leads to see the new protocol and detection settings.
      base.S((object) this, new JH((int) SearchEvent.Start, null));
      this.J();
    }

    /// <summary>
    /// Maps a protocol and a type reply to a device type. Normal always gives DALI and PHI always
    /// gives DALI_PHI, whatever N is. FUN maps N of 1, 2 or 3 to D1, D2 or D3, and any other N (for
    /// example 0 or 4) to Undefined, which OnTypeQueried does not record.
    /// </summary>
    public static DaliDeviceType L(DaliProtocolType e, int N)
    {
      DaliDeviceType daliDeviceType = DaliDeviceType.Undefined;
      switch (e)
      {
        case DaliProtocolType.DALI_NORMAL:
          daliDeviceType = DaliDeviceType.DALI;
          break;
        case DaliProtocolType.DALI_FUN:
          switch (N)
          {
            case 1:
              daliDeviceType = DaliDeviceType.DALI_D1;
              break;
            case 2:
              daliDeviceType = DaliDeviceType.DALI_D2;
              break;
            case 3:
              daliDeviceType = DaliDeviceType.DALI_D3;
              break;
          }
          break;
        case DaliProtocolType.DALI_PHI:
          daliDeviceType = DaliDeviceType.DALI_PHI;
          break;
      }
      return daliDeviceType;
    }

    /// <summary>
    /// Builds the states, their conditions and the transition table, and returns idle as the
    /// starting state. Each FH entry reads as source state, event, handler run on the way, target
    /// state. The table is cleared first so that calling F again does not duplicate entries.
    /// </summary>
    protected override YH F()
    {
      YH idle = new YH(QBY.K(8167), new EventConverter(AddressingStateMachine.OnIdle));
      YH checkingDevices = new YH(QBY.K(8876), new EventConverter(this.OnCheckingDevices));
      YH initialising = new YH(QBY.K(8923), new EventConverter(AddressingStateMachine.OnInitialising));
      YH finishing = new YH(QBY.K(8970), new EventConverter(AddressingStateMachine.OnFinishing));
      YH startDelay = new YH(QBY.K(9015), new EventConverter(AddressingStateMachine.OnStartDelay));
      YH searching = new YH(QBY.K(9060), new EventConverter(this.OnSearching));
      YH reinitialising = new YH(QBY.K(9093), new EventConverter(AddressingStateMachine.OnReinitialising));
      YH comparing = new YH(QBY.K(9142), new EventConverter(AddressingStateMachine.OnCompared));
      YH answered = new YH(QBY.K(9183), new EventConverter(this.OnAnswered));
      YH notAnswered = new YH(QBY.K(9224), new EventConverter(this.OnNotAnswered));
      YH programming = new YH(QBY.K(9269), new EventConverter(AddressingStateMachine.OnProgramming));
      YH verifying = new YH(QBY.K(9310), new EventConverter(this.OnVerifying));
      YH withdrawing = new YH(QBY.K(9373), new EventConverter(this.OnWithdrawing));
      YH queryingType = new YH(QBY.K(9402), new EventConverter(this.OnTypeQueried));
      YH checkingAddress = new YH(QBY.K(9445), new EventConverter(this.OnAddressChecked));
      YH terminating = new YH(QBY.K(9506), new EventConverter(this.OnTerminating));
      // States whose handlers read a reply get UH.BH conditions, which hold the sequence;
      // startDelay and reinitialising get DH conditions instead. The handlers cast
      // ActionStateCondition back to UH.BH, so giving one of those states another condition type
      // makes the cast throw.
      startDelay.ActionStateCondition = new DH(startDelay, 100L);
      reinitialising.ActionStateCondition = new DH(reinitialising, 100L);
      comparing.ActionStateCondition = new UH.BH(comparing, this, 60L);
      verifying.ActionStateCondition = new UH.BH(verifying, this, 50L);
      initialising.ActionStateCondition = new UH.BH(initialising, this, 50L);
      finishing.ActionStateCondition = new UH.BH(finishing, this, 50L);
      queryingType.ActionStateCondition = new UH.BH(queryingType, this, 50L);
      checkingAddress.ActionStateCondition = new UH.BH(checkingAddress, this, 50L);
      this.IdleState = idle;
      TransitionHandler noAction = new TransitionHandler(AddressingStateMachine.NoAction);
      TransitionHandler countDevices = new TransitionHandler(this.CountDevices);
      TransitionHandler startInitialise = new TransitionHandler(this.StartInitialise);
      TransitionHandler startFinish = new TransitionHandler(this.StartFinish);
      TransitionHandler startAddressing = new TransitionHandler(this.StartAddressing);
      TransitionHandler sendSearchAddress = new TransitionHandler(this.SendSearchAddress);
      TransitionHandler startCompare = new TransitionHandler(this.StartCompare);
      TransitionHandler lowerUpperBound = new TransitionHandler(this.LowerUpperBound);
      TransitionHandler raiseLowerBound = new TransitionHandler(this.RaiseLowerBound);
      TransitionHandler programAddress = new TransitionHandler(this.ProgramShortAddress);
      TransitionHandler startVerify = new TransitionHandler(this.StartVerify);
      TransitionHandler reinitialise = new TransitionHandler(this.Reinitialise);
      TransitionHandler withdraw = new TransitionHandler(this.Withdraw);
      TransitionHandler startTypeQuery = new TransitionHandler(this.StartTypeQuery);
      TransitionHandler terminate = new TransitionHandler(this.Terminate);
      TransitionHandler afterReinitialise = new TransitionHandler(AddressingStateMachine.AfterReinitialise);
      TransitionHandler startAddressCheck = new TransitionHandler(this.StartAddressCheck);
      TransitionHandler nextAddress = new TransitionHandler(this.NextAddress);
      this.Transitions.Clear();
      // Start is used twice. From idle it reads the counts and enters checkingDevices, and a Start
      // returned there initialises the line; Done returns to idle without sending anything.
      this.Transitions.K(new FH(idle, new JH((int) SearchEvent.Start, null), countDevices, checkingDevices));
      this.Transitions.K(new FH(checkingDevices, new JH((int) SearchEvent.Start, null), startInitialise, initialising));
      this.Transitions.K(new FH(checkingDevices, new JH((int) SearchEvent.Done, null), noAction, idle));
      // Main loop: startDelay, then searching, then comparing, then answered or notAnswered, and
      // back to searching with SearchNext until a device is isolated or the search ends.
      this.Transitions.K(new FH(initialising, new JH((int) SearchEvent.BeginAddressing, null), startAddressing, startDelay));
      this.Transitions.K(new FH(finishing, new JH((int) SearchEvent.Done, null), noAction, idle));
      this.Transitions.K(new FH(startDelay, new JH((int) SearchEvent.SearchNext, null), sendSearchAddress, searching));
      this.Transitions.K(new FH(searching, new JH((int) SearchEvent.Timeout, null), reinitialise, reinitialising));
      this.Transitions.K(new FH(searching, new JH((int) SearchEvent.Compare, null), startCompare, comparing));
      this.Transitions.K(new FH(reinitialising, new JH((int) SearchEvent.Reinitialised, null), afterReinitialise, searching));
      this.Transitions.K(new FH(comparing, new JH((int) SearchEvent.Answered, null), lowerUpperBound, answered));
      this.Transitions.K(new FH(comparing, new JH((int) SearchEvent.NotAnswered, null), raiseLowerBound, notAnswered));
      this.Transitions.K(new FH(answered, new JH((int) SearchEvent.SearchNext, null), sendSearchAddress, searching));
      // From answered an isolated device is programmed directly, or first checked for an address
      // in use. From answered or notAnswered a stop goes to terminating.
      this.Transitions.K(new FH(answered, new JH((int) SearchEvent.Terminate, null), terminate, terminating));
      this.Transitions.K(new FH(answered, new JH((int) SearchEvent.ProgramAddress, null), programAddress, programming));
      this.Transitions.K(new FH(answered, new JH((int) SearchEvent.CheckAddress, null), startAddressCheck, checkingAddress));
      this.Transitions.K(new FH(notAnswered, new JH((int) SearchEvent.SearchNext, null), sendSearchAddress, searching));
      this.Transitions.K(new FH(notAnswered, new JH((int) SearchEvent.Terminate, null), terminate, terminating));
      // Verification can repeat the program step, restart the whole search, go on to the type
      // query, withdraw the device or stop. The type query always ends in withdrawing, which leads
      // back into searching.
      this.Transitions.K(new FH(programming, new JH((int) SearchEvent.Verify, null), startVerify, verifying));
      this.Transitions.K(new FH(verifying, new JH((int) SearchEvent.QueryType, null), startTypeQuery, queryingType));
      this.Transitions.K(new FH(verifying, new JH((int) SearchEvent.SearchNext, null), sendSearchAddress, searching));
      this.Transitions.K(new FH(verifying, new JH((int) SearchEvent.ProgramAddress, null), programAddress, programming));
      this.Transitions.K(new FH(verifying, new JH((int) SearchEvent.Withdraw, null), withdraw, withdrawing));
      this.Transitions.K(new FH(verifying, new JH((int) SearchEvent.Terminate, null), terminate, terminating));
      this.Transitions.K(new FH(withdrawing, new JH((int) SearchEvent.SearchNext, null), sendSearchAddress, searching));
      this.Transitions.K(new FH(queryingType, new JH((int) SearchEvent.Withdraw, null), withdraw, withdrawing));
      // AddressInUse loops checkingAddress onto itself, and NextAddress picks and queries the next
      // candidate on each turn.
      this.Transitions.K(new FH(checkingAddress, new JH((int) SearchEvent.AddressInUse, null), nextAddress, checkingAddress));
      this.Transitions.K(new FH(checkingAddress, new JH((int) SearchEvent.ProgramAddress, null), programAddress, programming));
      this.Transitions.K(new FH(checkingAddress, new JH((int) SearchEvent.Terminate, null), terminate, terminating));
      // Terminating either finishes or, after OnTerminating has switched protocol, starts a new
      // addressing pass through startDelay.
      this.Transitions.K(new FH(terminating, new JH((int) SearchEvent.Finished, null), startFinish, finishing));
      this.Transitions.K(new FH(terminating, new JH((int) SearchEvent.BeginAddressing, null), startAddressing, startDelay));
      return idle;
    }

    /// <summary>
    /// Queries the candidate short address when checkingAddress is entered; the sequence lands on
    /// that state's condition for OnAddressChecked.
    /// </summary>
    private void StartAddressCheck(object sender, FH transition, JH e)
    {
      UH.BH actionState = (UH.BH) transition.FinalState.ActionStateCondition;
      if (actionState == null)
        throw new NullReferenceException(QBY.K(9525));
      this.QueryShortAddress(actionState);
    }

    /// <summary>
    /// Moves to the next candidate before querying it. The candidate may come back as 255, which
    /// OnAddressChecked then stops on through its 64 bound.
    /// </summary>
    private void NextAddress(object sender, FH transition, JH e)
    {
      UH.BH actionState = (UH.BH) transition.FinalState.ActionStateCondition;
      if (actionState == null)
        throw new NullReferenceException(QBY.K(9525));
      ++this.addressIndex;
      this.shortAddress = this.LineEngine.Devices.O(this.protocol, this.addressIndex);
      this.QueryShortAddress(actionState);
    }

    /// <summary>
    /// Decides whether the candidate short address is free. A query with errors counts as free, so
    /// the address is programmed. A collision means more than one device replied at that address; a
    /// clearing sequence is sent to it with the Device type and 255 before it is programmed anyway.
    /// A clean reply, or no sequence at all, means in use. For example, if candidate 5 replies
    /// cleanly, NextAddress advances addressIndex and queries the next value from Devices.O.
    /// </summary>
    private JH OnAddressChecked(object sender, KH state)
    {
      if (base.K)
        return new JH((int) SearchEvent.Terminate, null);
      // DALI short addresses run 0 to 63, so any candidate of 64 or more, including 255, ends
      // addressing.
      if (this.shortAddress >= 64)
        return new JH((int) SearchEvent.Terminate, null);
      UH.BH actionState = (UH.BH) state.State.ActionStateCondition;
      if (actionState == null)
        throw new NullReferenceException(QBY.K(9525));
      if (actionState.Sequence != null)
      {
        if (actionState.Sequence.HasErrors)
          return new JH((int) SearchEvent.ProgramAddress, null);
        if (actionState.Sequence.HasCollisions)
        {
          switch (this.protocol)
          {
            case DaliProtocolType.DALI_NORMAL:
              this.L(new VQ(null, this.LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress, DaliAddressType.Device, 255));
              break;
            case DaliProtocolType.DALI_FUN:
              this.L(new RL(null, this.LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress, DaliAddressType.Device, 255));
              break;
            case DaliProtocolType.DALI_PHI:
              this.L(new BP(null, this.LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress, DaliAddressType.Device, 255));
              break;
          }
          return new JH((int) SearchEvent.ProgramAddress, null);
        }
      }
      return new JH((int) SearchEvent.AddressInUse, null);
    }

    /// <summary>
    /// Runs on the idle-to-checkingDevices transition, so the three counts are in place before
    /// OnCheckingDevices reads them.
    /// </summary>
    private void CountDevices(object sender, FH e, JH N)
    {
      this.normalDeviceCount = 0;
      this.funDeviceCount = 0;
      this.phiDeviceCount = 0;
      this.LineEngine.Devices.S(out this.normalDeviceCount, out this.funDeviceCount, out this.phiDeviceCount);
    }

    /// <summary>
    /// Goes on with Start only when the selected protocol has devices counted. With detection on
    /// and no normal devices, a DALI line input tries FUN and a DALI_PHI input tries PHI. For
    /// example, with normal 0 and FUN 3 on a DALI input, protocol becomes FUN. If nothing applies,
    /// Done returns to idle without any bus traffic.
    /// </summary>
    private JH OnCheckingDevices(object sender, KH state)
    {
      switch (this.protocol)
      {
        case DaliProtocolType.DALI_NORMAL:
          if (this.normalDeviceCount > 0)
            return new JH((int) SearchEvent.Start, null);
          if (this.detectProtocol)
          {
            switch (this.LineEngine.LineInputType)
            {
              case DaliLineInputType.DALI:
                if (this.funDeviceCount > 0)
                {
                  this.protocol = DaliProtocolType.DALI_FUN;
                  return new JH((int) SearchEvent.Start, null);
                }
                break;
              case DaliLineInputType.DALI_PHI:
                if (this.phiDeviceCount > 0)
                {
                  this.protocol = DaliProtocolType.DALI_PHI;
                  return new JH((int) SearchEvent.Start, null);
                }
                break;
            }
          }
          break;
        case DaliProtocolType.DALI_FUN:
          if (this.funDeviceCount > 0)
            return new JH((int) SearchEvent.Start, null);
          break;
        case DaliProtocolType.DALI_PHI:
          if (this.phiDeviceCount > 0)
            return new JH((int) SearchEvent.Start, null);
          break;
      }
      return new JH((int) SearchEvent.Done, null);
    }

    /// <summary>
    /// Stores the query on the given condition so OnAddressChecked can read its result. A protocol
    /// outside the three leaves K.Sequence as it was.
    /// </summary>
    private void QueryShortAddress(UH.BH K)
    {
      switch (this.protocol)
      {
        case DaliProtocolType.DALI_NORMAL:
          K.Sequence = new ZQ(null, this.LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress);
          this.L(K.Sequence);
          break;
        case DaliProtocolType.DALI_FUN:
          K.Sequence = new NL(null, this.LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress);
          this.L(K.Sequence);
          break;
        case DaliProtocolType.DALI_PHI:
          K.Sequence = new JP(null, this.LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress);
          this.L(K.Sequence);
          break;
      }
    }

    /// <summary>
    /// Opens the full 24-bit range again and re-arms the first-search form. addressIndex,
    /// programAttempts, verifyRetries and retrySearch are left for the callers to manage.
    /// </summary>
    private void ResetSearch()
    {
      this.searchLow = 0U;
      this.searchHigh = 16777215U;
      this.searchAddress = 16777215U;
      this.nextSearchAddress = 16777215U;
      this.shortAddress = (byte) 0;
      this.firstSearch = true;
    }

    /// <summary>
    /// Rounds down and stays within searchLow..searchHigh while low is not above high. For example,
    /// 0..0xFFFFFF gives 0x7FFFFF, and 0x800000..0xFFFFFF gives 0xBFFFFF. If low has passed high,
    /// the uint subtraction wraps: low 0x1000000 and high 0xFFFFFF give 0x80FFFFFF, which
    /// OnNotAnswered rejects through its 16777215 bound.
    /// </summary>
    private uint MiddleAddress()
    {
      return this.searchLow + (this.searchHigh - this.searchLow) / 2U;
    }

    /// <summary>
    /// Used on the transitions into idle, which need no bus traffic.
    /// </summary>
    private static void NoAction(object sender, FH e, JH N)
    {
    }

    /// <summary>
    /// Sends the type query when queryingType is entered, for OnTypeQueried to read. For PHI it
    /// sends JP, the same sequence type QueryShortAddress uses.
    /// </summary>
    private void StartTypeQuery(object sender, FH e, JH N)
    {
      UH.BH actionState = (UH.BH) e.FinalState.ActionStateCondition;
      if (actionState == null)
        throw new NullReferenceException(QBY.K(9525));
      switch (this.protocol)
      {
        case DaliProtocolType.DALI_NORMAL:
          actionState.Sequence = new RQ(null, this.LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress);
          this.L(actionState.Sequence);
          break;
        case DaliProtocolType.DALI_FUN:
          actionState.Sequence = new BL(null, this.LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress);
          this.L(actionState.Sequence);
          break;
        case DaliProtocolType.DALI_PHI:
          actionState.Sequence = new JP(null, this.LineEngine.NextSequenceTransactionId, DaliAddressType.Single, this.shortAddress);
          this.L(actionState.Sequence);
          break;
      }
    }

    /// <summary>
    /// Sends the protocol's read-back sequence, which takes no address, on entry to verifying;
    /// OnVerifying compares its result with shortAddress.
    /// </summary>
    private void StartVerify(object sender, FH e, JH N)
    {
      UH.BH actionState = (UH.BH) e.FinalState.ActionStateCondition;
      if (actionState == null)
        throw new NullReferenceException(QBY.K(9525));
      switch (this.protocol)
      {
        case DaliProtocolType.DALI_NORMAL:
          actionState.Sequence = new HQ(null, this.LineEngine.NextSequenceTransactionId);
          this.L(actionState.Sequence);
          break;
        case DaliProtocolType.DALI_FUN:
          actionState.Sequence = new AL(null, this.LineEngine.NextSequenceTransactionId);
          this.L(actionState.Sequence);
          break;
        case DaliProtocolType.DALI_PHI:
          actionState.Sequence = new LP(null, this.LineEngine.NextSequenceTransactionId);
          this.L(actionState.Sequence);
          break;
      }
    }

    /// <summary>
    /// Nothing is resent here. Once the deadline has been renewed, OnSearching goes straight to
    /// Compare at the current searchAddress.
    /// </summary>
    private static void AfterReinitialise(object sender, FH e, JH N)
    {
    }

    /// <summary>
    /// Like StartInitialise, this chooses by LineInputType, not protocol. Any other input type
    /// sends nothing and leaves the condition's Sequence as it was, and OnFinishing returns Done
    /// either way.
    /// </summary>
    private void StartFinish(object sender, FH e, JH N)
    {
      UH.BH actionState = (UH.BH) e.FinalState.ActionStateCondition;
      if (actionState == null)
        throw new NullReferenceException(QBY.K(9525));
      switch (this.LineEngine.LineInputType)
      {
        case DaliLineInputType.DALI:
          actionState.Sequence = new UL(null, this.LineEngine.NextSequenceTransactionId);
          this.L(actionState.Sequence);
          break;
        case DaliLineInputType.DALI_PHI:
          actionState.Sequence = new ZP(null, this.LineEngine.NextSequenceTransactionId);
          this.L(actionState.Sequence);
          break;
      }
    }

    /// <summary>
    /// Runs on the checkingDevices-to-initialising transition; OnInitialising then returns
    /// BeginAddressing without checking the result.
    /// </summary>
    private void StartInitialise(object sender, FH e, JH N)
    {
      UH.BH actionState = (UH.BH) e.FinalState.ActionStateCondition;
      if (actionState == null)
        throw new NullReferenceException(QBY.K(9525));
      switch (this.LineEngine.LineInputType)
      {
        case DaliLineInputType.DALI:
          actionState.Sequence = new CL(null, this.LineEngine.NextSequenceTransactionId);
          this.L(actionState.Sequence);
          break;
        case DaliLineInputType.DALI_PHI:
          actionState.Sequence = new OP(null, this.LineEngine.NextSequenceTransactionId);
          this.L(actionState.Sequence);
          break;
      }
    }

    /// <summary>
    /// Every path into terminating runs this, including a stop through base.K, an exhausted search
    /// and a repeated verification failure.
    /// </summary>
    private void Terminate(object sender, FH e, JH N)
    {
      switch (this.protocol)
      {
        case DaliProtocolType.DALI_NORMAL:
          this.L(new BQ(null, this.LineEngine.NextSequenceTransactionId));
          AddressingStateMachine.Log.Info((object) QBY.K(9554));
          break;
        case DaliProtocolType.DALI_FUN:
          this.L(new TL(null, this.LineEngine.NextSequenceTransactionId));
          AddressingStateMachine.Log.Info((object) QBY.K(9605));
          break;
        case DaliProtocolType.DALI_PHI:
          this.L(new XP(null, this.LineEngine.NextSequenceTransactionId));
          AddressingStateMachine.Log.Info((object) QBY.K(9664));
          break;
      }
    }

    /// <summary>
    /// Reports progress before sending the withdraw sequence. The event carries Devices.S(protocol)
    /// with 0.0 and 64.0; normal uses the DaliAddressingProgress event type, while FUN and PHI use
    /// DeviceAddressingProgress.
    /// </summary>
    private void Withdraw(object sender, FH e, JH N)
    {
      switch (this.protocol)
      {
        case DaliProtocolType.DALI_NORMAL:
          this.LineEngine.M(DaliLineEngineEventArgs.DaliLineEngineEventType.DaliAddressingProgress, new DaliLineEngineEventArgs.DaliLineProgress(this.LineEngine.Devices.S(this.protocol), 0.0, 64.0));
          this.L(new LQ(null, this.LineEngine.NextSequenceTransactionId));
          break;
        case DaliProtocolType.DALI_FUN:
          this.LineEngine.M(DaliLineEngineEventArgs.DaliLineEngineEventType.DeviceAddressingProgress, new DaliLineEngineEventArgs.DaliLineProgress(this.LineEngine.Devices.S(this.protocol), 0.0, 64.0));
          this.L(new WL(null, this.LineEngine.NextSequenceTransactionId));
          break;
        case DaliProtocolType.DALI_PHI:
          this.LineEngine.M(DaliLineEngineEventArgs.DaliLineEngineEventType.DeviceAddressingProgress, new DaliLineEngineEventArgs.DaliLineProgress(this.LineEngine.Devices.S(this.protocol), 0.0, 64.0));
          this.L(new PP(null, this.LineEngine.NextSequenceTransactionId));
          break;
      }
    }

    /// <summary>
    /// Resends the scoped sequence with the current addressType and address. FUN and PHI also
    /// resend the same sequence StartInitialise uses for their line input (CL or OP). The deadline
    /// then moves 13 minutes past now.
    /// </summary>
    private void Reinitialise(object sender, FH e, JH N)
    {
      switch (this.protocol)
      {
        case DaliProtocolType.DALI_NORMAL:
          this.L(new EQ(null, this.LineEngine.NextSequenceTransactionId, this.addressType, this.address));
          break;
        case DaliProtocolType.DALI_FUN:
          this.L(new HL(null, this.LineEngine.NextSequenceTransactionId, this.addressType, this.address));
          this.L(new CL(null, this.LineEngine.NextSequenceTransactionId));
          break;
        case DaliProtocolType.DALI_PHI:
          this.L(new TP(null, this.LineEngine.NextSequenceTransactionId, this.addressType, this.address));
          this.L(new OP(null, this.LineEngine.NextSequenceTransactionId));
          break;
      }
      this.reinitialiseDeadline = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 13L);
    }

    /// <summary>
    /// Reached from answered, from verifying for a repeat, and from checkingAddress. The counter
    /// goes up on each send and only OnAnswered zeroes it, so repeats from verifying count toward
    /// the limit of 2.
    /// </summary>
    private void ProgramShortAddress(object sender, FH e, JH N)
    {
      switch (this.protocol)
      {
        case DaliProtocolType.DALI_NORMAL:
          this.L(new QQ(null, this.LineEngine.NextSequenceTransactionId, this.shortAddress));
          break;
        case DaliProtocolType.DALI_FUN:
          this.L(new PL(null, this.LineEngine.NextSequenceTransactionId, this.shortAddress));
          break;
        case DaliProtocolType.DALI_PHI:
          this.L(new QP(null, this.LineEngine.NextSequenceTransactionId, this.shortAddress));
          break;
      }
      ++this.programAttempts;
    }

    /// <summary>
    /// A silent compare moves the lower bound just above the address tried. For example, with
    /// 0..0xFFFFFF and 0x7FFFFF unanswered, searchLow becomes 0x800000 and the next address
    /// 0xBFFFFF.
    /// </summary>
    private void RaiseLowerBound(object sender, FH e, JH N)
    {
      this.searchLow = this.searchAddress + 1U;
      this.nextSearchAddress = this.MiddleAddress();
    }

    /// <summary>
    /// When searchAddress already equals searchLow, the range is a single value. nextSearchAddress
    /// is left equal to searchAddress, so OnAnswered sees the match and takes the device. For
    /// example, with 0x123456..0x123457 the middle is 0x123456; if it answers, searchHigh becomes
    /// 0x123456 and the device is isolated.
    /// </summary>
    private void LowerUpperBound(object sender, FH e, JH N)
    {
      this.searchHigh = this.searchAddress;
      if (this.searchAddress == this.searchLow)
        return;
      this.nextSearchAddress = this.MiddleAddress();
    }

    /// <summary>
    /// The compare sequence is stored on comparing so that OnCompared can judge it.
    /// </summary>
    private void StartCompare(object sender, FH e, JH N)
    {
      UH.BH actionState = (UH.BH) e.FinalState.ActionStateCondition;
      if (actionState == null)
        throw new NullReferenceException(QBY.K(9525));
      switch (this.protocol)
      {
        case DaliProtocolType.DALI_NORMAL:
          actionState.Sequence = new UQ(null, this.LineEngine.NextSequenceTransactionId);
          this.L(actionState.Sequence);
          break;
        case DaliProtocolType.DALI_FUN:
          actionState.Sequence = new LL(null, this.LineEngine.NextSequenceTransactionId);
          this.L(actionState.Sequence);
          break;
        case DaliProtocolType.DALI_PHI:
          actionState.Sequence = new HP(null, this.LineEngine.NextSequenceTransactionId);
          this.L(actionState.Sequence);
          break;
      }
    }

    /// <summary>
    /// The first send after ResetSearch carries only the new address. Later sends also pass
    /// searchAddress, which still holds the previous value because it is overwritten only after the
    /// switch. RaiseLowerBound and LowerUpperBound then work from the address just sent.
    /// </summary>
    private void SendSearchAddress(object sender, FH e, JH N)
    {
      switch (this.protocol)
      {
        case DaliProtocolType.DALI_NORMAL:
          if (this.firstSearch)
          {
            this.firstSearch = false;
            this.L(new PQ((LH) null, this.LineEngine.NextSequenceTransactionId, this.nextSearchAddress));
            break;
          }
          this.L(new PQ((LH) null, this.LineEngine.NextSequenceTransactionId, this.nextSearchAddress, this.searchAddress));
          break;
        case DaliProtocolType.DALI_FUN:
          if (this.firstSearch)
          {
            this.firstSearch = false;
            this.L(new QL((LH) null, this.LineEngine.NextSequenceTransactionId, this.nextSearchAddress));
            break;
          }
          this.L(new QL((LH) null, this.LineEngine.NextSequenceTransactionId, this.nextSearchAddress, this.searchAddress));
          break;
        case DaliProtocolType.DALI_PHI:
          if (this.firstSearch)
          {
            this.firstSearch = false;
            this.L(new UP((LH) null, this.LineEngine.NextSequenceTransactionId, this.nextSearchAddress));
            break;
          }
          this.L(new UP((LH) null, this.LineEngine.NextSequenceTransactionId, this.nextSearchAddress, this.searchAddress));
          break;
      }
      this.searchAddress = this.nextSearchAddress;
    }

    /// <summary>
    /// Entered from initialising and, after a protocol switch, from terminating. It resets the
    /// per-run counters and the search, updates Devices for the address type, sends one BX
    /// composite sequence and starts the deadline.
    /// </summary>
    private void StartAddressing(object sender, FH e, JH N)
    {
      this.retrySearch = this.retrySearchEnabled;
      this.verifyRetries = 0;
      this.addressIndex = (byte) 0;
      this.ResetSearch();
      // A broadcast run makes no Devices call.
      switch (this.addressType)
      {
        case DaliAddressType.Single:
          this.LineEngine.Devices.S(this.protocol, this.address, true);
          break;
        case DaliAddressType.Device:
          this.LineEngine.Devices.S(this.protocol, false);
          this.LineEngine.Devices.adq(this.protocol);
          break;
      }
      switch (this.protocol)
      {
        case DaliProtocolType.DALI_NORMAL:
          BX normalSequence = new BX(null, this.LineEngine.NextSequenceTransactionId, null);
          switch (this.addressType)
          {
            case DaliAddressType.Device:
              AddressingStateMachine.Log.Info((object) (QBY.K(9721) + this.LineEngine.DisplayName + QBY.K(6247)));
              normalSequence.M(new XSY(255));
              normalSequence.M(new PZY(DaliAddressType.Device, 255));
              break;
            case DaliAddressType.Single:
              AddressingStateMachine.Log.Info((object) (QBY.K(9814) + this.address.ToString() + QBY.K(9895) + this.LineEngine.DisplayName + QBY.K(6247)));
              normalSequence.M(new XSY(255));
              normalSequence.M(new PZY(DaliAddressType.Single, this.address));
              break;
            case DaliAddressType.Broadcast:
              AddressingStateMachine.Log.Info((object) (QBY.K(9916) + this.LineEngine.DisplayName + QBY.K(6247)));
              break;
          }
          // These three parts follow the scope-specific parts for every address type and carry
          // addressType and address.
          normalSequence.M(new YJY());
          normalSequence.M(new GSY(this.addressType, this.address));
          normalSequence.M(new OZY());
          this.L(normalSequence);
          break;
        case DaliProtocolType.DALI_FUN:
          BX funSequence = new BX(null, this.LineEngine.NextSequenceTransactionId, null);
          switch (this.addressType)
          {
            case DaliAddressType.Device:
              AddressingStateMachine.Log.Info((object) (QBY.K(10025) + this.LineEngine.DisplayName + QBY.K(6247)));
              funSequence.M(new KNY(255));
              funSequence.M(new YBY(DaliAddressType.Device, 255));
              break;
            case DaliAddressType.Single:
              AddressingStateMachine.Log.Info((object) (QBY.K(10126) + this.address.ToString() + QBY.K(9895) + this.LineEngine.DisplayName + QBY.K(6247)));
              funSequence.M(new KNY(255));
              funSequence.M(new YBY(DaliAddressType.Single, this.address));
              break;
            case DaliAddressType.Broadcast:
              AddressingStateMachine.Log.Info((object) (QBY.K(10215) + this.LineEngine.DisplayName + QBY.K(6247)));
              break;
          }
          funSequence.M(new DBY());
          funSequence.M(new RNY(this.addressType, this.address));
          funSequence.M(new HVY());
          this.L(funSequence);
          break;
        case DaliProtocolType.DALI_PHI:
          BX phiSequence = new BX(null, this.LineEngine.NextSequenceTransactionId, null);
          switch (this.addressType)
          {
            case DaliAddressType.Device:
              AddressingStateMachine.Log.Info((object) (QBY.K(10332) + this.LineEngine.DisplayName + QBY.K(6247)));
              phiSequence.M(new SKY(255));
              phiSequence.M(new KMY(DaliAddressType.Device, 255));
              break;
            case DaliAddressType.Single:
              AddressingStateMachine.Log.Info((object) (QBY.K(10431) + this.address.ToString() + QBY.K(9895) + this.LineEngine.DisplayName + QBY.K(6247)));
              phiSequence.M(new SKY(255));
              phiSequence.M(new KMY(DaliAddressType.Single, this.address));
              break;
            case DaliAddressType.Broadcast:
              AddressingStateMachine.Log.Info((object) (QBY.K(10518) + this.LineEngine.DisplayName + QBY.K(6247)));
              break;
          }
          phiSequence.M(new MMY());
          phiSequence.M(new CKY(this.addressType, this.address));
          phiSequence.M(new JDY());
          this.L(phiSequence);
          break;
      }
      // The deadline starts when addressing begins, and OnSearching checks it before every
      // compare.
      this.reinitialiseDeadline = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 13L);
    }

    /// <summary>
    /// Returns no event, so idle stays put until something else raises one.
    /// </summary>
    private static JH OnIdle(object sender, KH K)
    {
      return (JH) null;
    }

    private static JH OnFinishing(object sender, KH K)
    {
      return new JH((int) SearchEvent.Done, null);
    }

    private static JH OnInitialising(object sender, KH K)
    {
      return new JH((int) SearchEvent.BeginAddressing, null);
    }

    /// <summary>
    /// Answered needs a sequence without errors and either a nonzero Sequence.M or collisions.
    /// Several devices replying at once still counts as an answer for the bisection. Errors, no
    /// sequence or a zero with no collision give NotAnswered.
    /// </summary>
    private static JH OnCompared(object sender, KH K)
    {
      UH.BH actionState = (UH.BH) K.State.ActionStateCondition;
      if (actionState == null)
        throw new NullReferenceException(QBY.K(9525));
      if (actionState.Sequence != null && (actionState.Sequence.M != 0 || actionState.Sequence.HasCollisions) && !actionState.Sequence.HasErrors)
        return new JH((int) SearchEvent.Answered, null);
      return new JH((int) SearchEvent.NotAnswered, null);
    }

    private static JH OnStartDelay(object sender, KH K)
    {
      return new JH((int) SearchEvent.SearchNext, null);
    }

    /// <summary>
    /// After a stop through base.K it always finishes. Otherwise a run with detection that is still
    /// on the normal protocol may switch once to FUN (DALI input) or PHI (DALI_PHI input) if the
    /// start-of-run counts show devices. Since the switch only happens from normal, there is at
    /// most one extra pass.
    /// </summary>
    private JH OnTerminating(object sender, KH K)
    {
      if (base.K)
        return new JH((int) SearchEvent.Finished, null);
      if (this.detectProtocol && this.protocol == DaliProtocolType.DALI_NORMAL)
      {
        switch (this.LineEngine.LineInputType)
        {
          case DaliLineInputType.DALI:
            if (this.funDeviceCount > 0)
            {
              this.protocol = DaliProtocolType.DALI_FUN;
              return new JH((int) SearchEvent.BeginAddressing, null);
            }
            break;
          case DaliLineInputType.DALI_PHI:
            if (this.phiDeviceCount > 0)
            {
              this.protocol = DaliProtocolType.DALI_PHI;
              return new JH((int) SearchEvent.BeginAddressing, null);
            }
            break;
        }
      }
      return new JH((int) SearchEvent.Finished, null);
    }

    /// <summary>
    /// Restarts the bisection over the full range for the next device; addressIndex and
    /// lastFailedSearchAddress are kept.
    /// </summary>
    private JH OnWithdrawing(object sender, KH K)
    {
      this.ResetSearch();
      return new JH((int) SearchEvent.SearchNext, null);
    }

    /// <summary>
    /// This runs after a short address was programmed. A read-back short address equal to the one
    /// programmed goes on to the type query. Otherwise, if two program attempts have failed, the
    /// whole search is restarted once (verifyRetries). If it fails again, the device is withdrawn
    /// and its search address is remembered. If the same search address fails on a later pass,
    /// addressing ends instead of looping.
    /// </summary>
    private JH OnVerifying(object sender, KH K)
    {
      UH.BH actionState = (UH.BH) K.State.ActionStateCondition;
      if (actionState == null)
        throw new NullReferenceException(QBY.K(9525));
      // A match moves on to the type query, which always ends in a withdraw.
      if (this.ReadBackMatches(actionState))
        return new JH((int) SearchEvent.QueryType, null);
      // The first program sends 1, so a first mismatch reprograms and makes 2. A second mismatch
      // then restarts the search once. After the device is found again, OnAnswered zeroes the
      // counter, and two more mismatches lead to the withdraw-or-terminate branch below.
      if (this.programAttempts >= 2U)
      {
        if (this.verifyRetries < 1)
        {
          ++this.verifyRetries;
          this.ResetSearch();
          return new JH((int) SearchEvent.SearchNext, null);
        }
        // Zeroed before either outcome so the next device gets its own restart.
        this.verifyRetries = 0;
        if (this.lastFailedSearchAddress != uint.MaxValue && this.lastFailedSearchAddress == this.searchAddress)
        {
          switch (this.protocol)
          {
            case DaliProtocolType.DALI_NORMAL:
              AddressingStateMachine.Log.Error((object) (QBY.K(10633) + this.searchAddress.ToString(QBY.K(10853)).PadLeft(6, '0') + QBY.K(10858) + this.shortAddress.ToString()));
              break;
            case DaliProtocolType.DALI_FUN:
              AddressingStateMachine.Log.Error((object) (QBY.K(10899) + this.searchAddress.ToString(QBY.K(10853)).PadLeft(6, '0') + QBY.K(10858) + this.shortAddress.ToString()));
              break;
            case DaliProtocolType.DALI_PHI:
              AddressingStateMachine.Log.Error((object) (QBY.K(11123) + this.searchAddress.ToString(QBY.K(10853)).PadLeft(6, '0') + QBY.K(10858) + this.shortAddress.ToString()));
              break;
          }
          return new JH((int) SearchEvent.Terminate, null);
        }
        switch (this.protocol)
        {
          case DaliProtocolType.DALI_NORMAL:
            AddressingStateMachine.Log.Error((object) (QBY.K(11345) + this.searchAddress.ToString(QBY.K(10853)).PadLeft(6, '0') + QBY.K(10858) + this.shortAddress.ToString()));
            break;
          case DaliProtocolType.DALI_FUN:
            AddressingStateMachine.Log.Error((object) (QBY.K(11462) + this.searchAddress.ToString(QBY.K(10853)).PadLeft(6, '0') + QBY.K(10858) + this.shortAddress.ToString()));
            break;
          case DaliProtocolType.DALI_PHI:
            AddressingStateMachine.Log.Error((object) (QBY.K(11587) + this.searchAddress.ToString(QBY.K(10853)).PadLeft(6, '0') + QBY.K(10858) + this.shortAddress.ToString()));
            break;
        }
        // Remembered so that if the same search address fails on a later pass, the branch above
        // ends the run.
        this.lastFailedSearchAddress = this.searchAddress;
        return new JH((int) SearchEvent.Withdraw, null);
      }
      return new JH((int) SearchEvent.ProgramAddress, null);
    }

    /// <summary>
    /// No sequence, a sequence with errors or a protocol outside the three all give false, and
    /// OnVerifying then falls through to its retry handling.
    /// </summary>
    private bool ReadBackMatches(UH.BH K)
    {
      if (K.Sequence == null || K.Sequence.HasErrors)
        return false;
      byte N = 0;
      switch (this.protocol)
      {
        case DaliProtocolType.DALI_NORMAL:
        case DaliProtocolType.DALI_FUN:
          // For the normal and FUN variants the reply is a coded byte that DaliCommandBase.K must turn into a
          // short address before the comparison. A reply of 0 is treated as no answer. For the
          // PHI variant the raw reply byte is compared directly.
          return K.Sequence.M > 0 && DaliCommandBase.K(K.Sequence.M, ref N, false) && N == this.shortAddress;
        case DaliProtocolType.DALI_PHI:
          return K.Sequence.M == this.shortAddress;
      }
      return false;
    }

    /// <summary>
    /// The programming state has no condition, so verification always follows right after the
    /// program sequence.
    /// </summary>
    private static JH OnProgramming(object sender, KH K)
    {
      return new JH((int) SearchEvent.Verify, null);
    }

    /// <summary>
    /// Continues while the next address lies in searchLow..16777215. When nothing answers even at
    /// 0xFFFFFF, searchLow becomes 0x1000000 and the next address wraps to 0x80FFFFFF, which fails
    /// the bound. The search then restarts once if retrySearch is still set, and otherwise
    /// terminates.
    /// </summary>
    private JH OnNotAnswered(object sender, KH K)
    {
      if (base.K)
        return new JH((int) SearchEvent.Terminate, null);
      if (this.nextSearchAddress >= this.searchLow && this.nextSearchAddress <= 16777215U)
        return new JH((int) SearchEvent.SearchNext, null);
      if (this.retrySearch)
      {
        this.retrySearch = false;
        this.ResetSearch();
        return new JH((int) SearchEvent.SearchNext, null);
      }
      return new JH((int) SearchEvent.Terminate, null);
    }

    /// <summary>
    /// Each answer re-arms the single empty-search retry. Until searchAddress has come down to
    /// searchLow, the bisection continues. An isolated device takes the next candidate, and 255
    /// there ends the run.
    /// </summary>
    private JH OnAnswered(object sender, KH K)
    {
      if (base.K)
        return new JH((int) SearchEvent.Terminate, null);
      this.retrySearch = this.retrySearchEnabled;
      if (this.searchAddress != this.searchLow)
        return new JH((int) SearchEvent.SearchNext, null);
      this.shortAddress = this.LineEngine.Devices.O(this.protocol, this.addressIndex);
      if (this.shortAddress == byte.MaxValue)
        return new JH((int) SearchEvent.Terminate, null);
      this.programAttempts = 0U;
      if (this.checkAddressInUse)
        return new JH((int) SearchEvent.CheckAddress, null);
      return new JH((int) SearchEvent.ProgramAddress, null);
    }

    private static JH OnReinitialising(object sender, KH K)
    {
      return new JH((int) SearchEvent.Reinitialised, null);
    }

    /// <summary>
    /// The comparison is strict, so the Timeout comes only once the counter has passed
    /// reinitialiseDeadline.
    /// </summary>
    private JH OnSearching(object sender, KH K)
    {
      if (this.reinitialiseDeadline < HighResolutionCounter.Microseconds)
        return new JH((int) SearchEvent.Timeout, null);
      return new JH((int) SearchEvent.Compare, null);
    }

    /// <summary>
    /// Records the device only when the reply had no collisions and its type maps to something
    /// other than Undefined. For FUN and PHI it must also have no errors. The record carries
    /// shortAddress, the searchAddress it was found at, the line id and Online, and PHI adds an
    /// empty byte array. The device is withdrawn whether or not it was recorded.
    /// </summary>
    private JH OnTypeQueried(object sender, KH K)
    {
      UH.BH actionState = (UH.BH) K.State.ActionStateCondition;
      if (actionState == null)
        throw new NullReferenceException(QBY.K(9525));
      if (actionState.Sequence != null && !actionState.Sequence.HasCollisions)
      {
        switch (this.protocol)
        {
          case DaliProtocolType.DALI_NORMAL:
            byte normalValue = actionState.Sequence.M;
            DaliDeviceType daliDeviceType1 = AddressingStateMachine.L(this.protocol, (int) normalValue);
            if (daliDeviceType1 != DaliDeviceType.Undefined)
              this.LineEngine.Devices.S((QI) new EI(this.shortAddress, this.searchAddress, this.LineEngine.Id, DaliDeviceState.Online, false, false, daliDeviceType1));
            break;
          case DaliProtocolType.DALI_FUN:
            if (!actionState.Sequence.HasErrors)
            {
              byte funValue = actionState.Sequence.M;
              DaliDeviceType daliDeviceType2 = AddressingStateMachine.L(this.protocol, (int) funValue);
              if (daliDeviceType2 != DaliDeviceType.Undefined)
                this.LineEngine.Devices.S((QI) new II(this.shortAddress, this.searchAddress, this.LineEngine.Id, DaliDeviceState.Online, false, false, daliDeviceType2));
            }
            break;
          case DaliProtocolType.DALI_PHI:
            if (!actionState.Sequence.HasErrors)
            {
              byte phiValue = actionState.Sequence.M;
              DaliDeviceType daliDeviceType3 = AddressingStateMachine.L(this.protocol, (int) phiValue);
              if (daliDeviceType3 != DaliDeviceType.Undefined)
                this.LineEngine.Devices.S((QI) new WI(this.shortAddress, this.searchAddress, this.LineEngine.Id, DaliDeviceState.Online, false, false, daliDeviceType3, new byte[0]));
            }
            break;
        }
      }
      return new JH((int) SearchEvent.Withdraw, null);
    }
  }
}
