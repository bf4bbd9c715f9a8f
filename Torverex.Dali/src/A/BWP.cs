/*
 * Scans one DALI line as a state machine. F reads the options and fires Start, and U builds the
 * transition table, in which each state's check method picks a trigger and each transition's
 * action sends the next bus sequence. A normal scan sends a start sequence and then a broadcast
 * per protocol, then walks short addresses 0 to 63. For each address it queries presence, device
 * info and, for input devices, the type, and registers each found device through
 * LineEngine.Devices. With scanAllProtocols set, the DaliStandard pass is followed by a DaliInput
 * pass, while fast scan takes its addresses from FastScanDevicesDictionary instead. The fields
 * protocolType, shortAddress and broadcastPending carry the cursor between check methods and
 * actions.
 */
namespace A
{
    using System.Linq;
    using log4net;
    using DaliAddressType = Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType;
    using DaliDeviceState = Torverex.Dali.Engine.DaliDeviceState;
    using DaliDeviceType = Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType;
    using DaliLineEngineEventArgs = Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs;
    using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

    internal sealed class BWP : NH
    {
      private static readonly ILog Logger = LogManager.GetLogger(DaliLogRepositories.Ensure(CRP.P(4019)), CRP.P(4026));
      /// <summary>
      /// lo, K, W and S are the keys F looks up in its parameter map; J and lp are the two protocol
      /// values it tests for.
      /// </summary>
      public static string lo = CRP.P(10781);
      public static string K = CRP.P(10850);
      public static string W = CRP.P(10885);
      public static string S = CRP.P(9596);
      /// <summary>
      /// Holds the same CRP.P lookup that F uses as the protocol value when key S is missing.
      /// </summary>
      public static string V = CRP.P(7365);
      public static string J = CRP.P(7372);
      public static string lp = CRP.P(7389);

      /// <summary>
      /// Protocol of the current pass. The actions switch on it to choose between the DaliStandard
      /// and DaliInput sequence classes, and do nothing for any other value.
      /// </summary>
      private DaliProtocolType protocolType;
      private bool scanAllProtocols;
      /// <summary>
      /// Address cursor, 0 to 63 while addresses are queried; 64 means the pass is over, and
      /// CheckBroadcastResult jumps straight to 64 to skip a whole pass.
      /// </summary>
      private byte shortAddress;
      /// <summary>
      /// Value read by the device info query; set to 0 when a collision is ignored, so that device
      /// is registered with 0.
      /// </summary>
      private uint deviceInfo;
      /// <summary>
      /// Type code for DaliInput devices, mapped by TAP.L; ResetScan sets -1 and only
      /// CheckDeviceType writes other values.
      /// </summary>
      private int deviceTypeCode;
      private bool initializeNewDevices;
      private bool useFastScan;
      /// <summary>
      /// When true, the next non-fast CheckNextAddress sends the broadcast pair before any single
      /// address; set by OnReset and on a protocol change, cleared by OnStartProtocolScan.
      /// </summary>
      private bool broadcastPending;
      private bool resolveCollisions;
      /// <summary>
      /// Result of the most recent add; CheckDeviceAdded initializes a device only when this equals
      /// PCP.IWP.W.
      /// </summary>
      private PCP.IWP lastAddResult;
      /// <summary>
      /// Latched true by CheckBroadcastDone, cleared only by F and the constructor, and handed to
      /// LineEngine.set_M when the scan finishes.
      /// </summary>
      private bool devicesResponded;
      /// <summary>
      /// Set by OnResolveCollision and cleared by OnStart, so it shows whether a collision
      /// resolution was sent since the last start.
      /// </summary>
      internal bool mb;

      /// <summary>
      /// Triggers returned by the check methods. Each is cast to int for UH, and the pairs built in
      /// U decide which trigger leads anywhere from which state.
      /// </summary>
      internal enum ScanTrigger
      {
        Finished,
        Started,
        QueryAddress,
        DevicePresent,
        DeviceInfoRead,
        DeviceTypeRead,
        NoResponse,
        Collision,
        CollisionResolved,
        Start,
        ScanComplete,
        NextAddress,
        InitializeDevice,
        ProtocolChanged,
        BroadcastChecked,
        BroadcastDone,
        CollisionIgnored,
      }

    /// <summary>
    /// Reads the options, fires Start and calls base.J. With null parameters the options from the
    /// last call or the constructor are kept; a present key whose value is not of the cast type
    /// throws InvalidCastException.
    /// </summary>
    public override void F(NH.MH parameters)
    {
      if (parameters is not null)
      {
        resolveCollisions = parameters.ContainsKey(lo) ? ((bool)(parameters[lo])) : false;
        initializeNewDevices = parameters.ContainsKey(K) ? ((bool)(parameters[K])) : false;
        useFastScan = parameters.ContainsKey(W) ? ((bool)(parameters[W])) : false;
        // Example: with S absent the default lookup is used, and unless it equals J or lp the else
        // branch scans both protocols, starting with DaliStandard.
        var protocolSetting = parameters.ContainsKey(S) ? ((string)(parameters[S])) : CRP.P(7365);
        if (protocolSetting == J)
        {
          scanAllProtocols = false;
          protocolType = DaliProtocolType.DaliStandard;
        }
        else if (protocolSetting == lp)
        {
          scanAllProtocols = false;
          protocolType = DaliProtocolType.DaliInput;
        }
        else
        {
          scanAllProtocols = true;
          protocolType = DaliProtocolType.DaliStandard;
        }
      }

      // Reset before the trigger so a value latched by a previous scan does not reach set_M at the
      // end of this one.
      devicesResponded = false;
      base.S(this, new UH((int)ScanTrigger.Start, null));
      base.J();
    }

    /// <summary>
    /// Builds the states and the transition table and returns the idle state. Each transition is
    /// source state, trigger, action run on the move, and target state. Most actions send a
    /// sequence and store it on the target's QH, so the target's check method can read the reply.
    /// </summary>
    protected override CH U()
    {
      CH idleState = new CH(CRP.P(6763), new AH(CheckIdle));
      CH nextAddressState = new CH(CRP.P(9801), new AH(CheckNextAddress));
      CH presenceState = new CH(CRP.P(9838), new AH(CheckDevicePresent));
      CH deviceInfoState = new CH(CRP.P(9879), new AH(CheckDeviceInfo));
      CH collisionState = new CH(CRP.P(9928), new AH(CheckCollisionResolved));
      CH deviceTypeState = new CH(CRP.P(7912), new AH(CheckDeviceType));
      CH startState = new CH(CRP.P(7457), new AH(CheckStarted));
      CH finishState = new CH(CRP.P(7504), new AH(CheckFinished));
      CH addedState = new CH(CRP.P(9979), new AH(CheckDeviceAdded));
      CH initializeState = new CH(CRP.P(10002), new AH(CheckInitializeDone));
      CH broadcastState = new CH(CRP.P(10039), new AH(CheckBroadcastResult));
      CH broadcastDoneState = new CH(CRP.P(10102), new AH(CheckBroadcastDone));

      // States whose check reads a sent sequence get a QH; the idle, next-address and added states
      // get none, and their checks use only fields.
      presenceState.ActionStateCondition = new NH.QH(CRP.P(9838), presenceState, this, 80L);
      deviceInfoState.ActionStateCondition = new NH.QH(CRP.P(9879), deviceInfoState, this, 80L);
      collisionState.ActionStateCondition = new NH.QH(CRP.P(9928), collisionState, this, 80L);
      deviceTypeState.ActionStateCondition = new NH.QH(CRP.P(7912), deviceTypeState, this, 80L);
      startState.ActionStateCondition = new NH.QH(CRP.P(7457), startState, this, 80L);
      finishState.ActionStateCondition = new NH.QH(CRP.P(7504), finishState, this, 80L);
      broadcastState.ActionStateCondition = new NH.QH(CRP.P(10039), broadcastState, this, 80L);
      broadcastDoneState.ActionStateCondition = new NH.QH(CRP.P(10102), broadcastDoneState, this, 80L);
      // The initialize state gets an RH rather than a QH, so OnInitializeDevice sends its sequence
      // without storing it on a condition.
      initializeState.ActionStateCondition = new RH(CRP.P(10002), initializeState, 300L);
      IdleState = idleState;

      OH finished = new OH(OnFinished);
      OH reset = new OH(OnReset);
      OH queryAddress = new OH(OnQueryAddress);
      OH addTypedDevice = new OH(OnAddTypedDevice);
      OH queryDeviceInfo = new OH(OnQueryDeviceInfo);
      OH skipAddress = new OH(OnSkipAddress);
      OH resolveCollision = new OH(OnResolveCollision);
      OH collisionResolved = new OH(OnCollisionResolved);
      OH queryDeviceType = new OH(OnQueryDeviceType);
      OH start = new OH(OnStart);
      OH scanComplete = new OH(OnScanComplete);
      OH nextAddress = new OH(OnNextAddress);
      OH initializeDevice = new OH(OnInitializeDevice);
      OH startProtocolScan = new OH(OnStartProtocolScan);
      OH queryBroadcast = new OH(OnQueryBroadcast);
      OH broadcastDone = new OH(OnBroadcastDone);
      OH addOnlineDevice = new OH(OnAddOnlineDevice);

      // Cleared first so that a second call to U rebuilds the table instead of adding duplicate
      // transitions.
      Transitions.Clear();
      Transitions.P(new XH(idleState, new UH((int)ScanTrigger.Start, null), start, startState));
      // Every per-address path ends back in nextAddressState, whose check chooses between the next
      // query, a protocol broadcast and completion.
      Transitions.P(new XH(nextAddressState, new UH((int)ScanTrigger.QueryAddress, null), queryAddress, presenceState));
      Transitions.P(new XH(nextAddressState, new UH((int)ScanTrigger.ScanComplete, null), scanComplete, finishState));
      Transitions.P(new XH(nextAddressState, new UH((int)ScanTrigger.ProtocolChanged, null), startProtocolScan, broadcastState));
      // Start fired while the machine is in nextAddressState goes to the start state, so the line
      // is reset and the scan begins again with cleared address counters.
      Transitions.P(new XH(nextAddressState, new UH((int)ScanTrigger.Start, null), start, startState));
      Transitions.P(new XH(broadcastState, new UH((int)ScanTrigger.BroadcastChecked, null), queryBroadcast, broadcastDoneState));
      Transitions.P(new XH(broadcastDoneState, new UH((int)ScanTrigger.BroadcastDone, null), broadcastDone, nextAddressState));
      Transitions.P(new XH(presenceState, new UH((int)ScanTrigger.DevicePresent, null), queryDeviceInfo, deviceInfoState));
      Transitions.P(new XH(presenceState, new UH((int)ScanTrigger.NoResponse, null), skipAddress, nextAddressState));
      Transitions.P(new XH(collisionState, new UH((int)ScanTrigger.CollisionResolved, null), collisionResolved, nextAddressState));
      Transitions.P(new XH(deviceInfoState, new UH((int)ScanTrigger.DeviceInfoRead, null), queryDeviceType, deviceTypeState));
      // With collisions found and resolveCollisions off, the address is still registered, as a
      // generic online device.
      Transitions.P(new XH(deviceInfoState, new UH((int)ScanTrigger.CollisionIgnored, null), addOnlineDevice, addedState));
      Transitions.P(new XH(deviceInfoState, new UH((int)ScanTrigger.NoResponse, null), skipAddress, nextAddressState));
      Transitions.P(new XH(deviceInfoState, new UH((int)ScanTrigger.Collision, null), resolveCollision, collisionState));
      Transitions.P(new XH(deviceTypeState, new UH((int)ScanTrigger.DeviceTypeRead, null), addTypedDevice, addedState));
      Transitions.P(new XH(deviceTypeState, new UH((int)ScanTrigger.NoResponse, null), skipAddress, nextAddressState));
      Transitions.P(new XH(startState, new UH((int)ScanTrigger.Started, null), reset, nextAddressState));
      Transitions.P(new XH(finishState, new UH((int)ScanTrigger.Finished, null), finished, idleState));
      Transitions.P(new XH(addedState, new UH((int)ScanTrigger.InitializeDevice, null), initializeDevice, initializeState));
      Transitions.P(new XH(addedState, new UH((int)ScanTrigger.NextAddress, null), nextAddress, nextAddressState));
      Transitions.P(new XH(initializeState, new UH((int)ScanTrigger.NextAddress, null), nextAddress, nextAddressState));
      return idleState;
    }

    public BWP(VWP owner)
        : base(CRP.P(10742), owner)
    {
      protocolType = DaliProtocolType.DaliStandard;
      scanAllProtocols = false;
      deviceInfo = 0;
      shortAddress = 0;
      deviceTypeCode = -1;
      initializeNewDevices = false;
      useFastScan = false;
      resolveCollisions = false;
      broadcastPending = false;
      devicesResponded = false;
      // Starts at PCP.IWP.P, which is not the W result that enables initialization.
      lastAddResult = PCP.IWP.P;
      mb = false;
    }

    /// <summary>
    /// Runs after CheckBroadcastResult, even when that check jumped to address 64. It sends a
    /// second broadcast (FPP or GKP), whose reply CheckBroadcastDone uses to latch
    /// devicesResponded.
    /// </summary>
    private void OnQueryBroadcast(object sender, XH transition, UH trigger)
    {
      // The target state must carry a QH from U; any other condition is reported as a
      // NullReferenceException, and the same check guards the other sending actions.
      if (transition.FinalState.ActionStateCondition is not NH.QH condition)
      {
        throw new System.NullReferenceException(CRP.P(8133));
      }

      switch (protocolType)
      {
        case DaliProtocolType.DaliStandard:
          condition.Sequence = new FPP(null, this.LineEngine.get_F(), DaliAddressType.Broadcast, 255);
          this.L(condition.Sequence);
          return;
        case DaliProtocolType.DaliInput:
          condition.Sequence = new GKP(null, this.LineEngine.get_F(), DaliAddressType.Broadcast, 255);
          this.L(condition.Sequence);
          return;
      }
    }

    private UH CheckBroadcastDone(object sender, WH args)
    {
      NBP sequence = null;
      if (this.ActiveState.ActionStateCondition is NH.QH condition)
      {
        sequence = condition.Sequence;
      }

      // A reply without errors, or one with collisions, counts as a response; BroadcastDone is
      // returned either way, so the scan goes on regardless.
      if (sequence is not null && (!sequence.HasErrors || sequence.HasCollisions))
      {
        devicesResponded = true;
      }

      return new UH((int)ScanTrigger.BroadcastDone, null);
    }

    /// <summary>
    /// Used when a collision is ignored: the address is registered with the generic type of its
    /// family and no device info, since neither was read.
    /// </summary>
    private void OnAddOnlineDevice(object sender, XH transition, UH trigger)
    {
      // Cleared because no info was read for this address before the collision.
      deviceInfo = 0;
      DaliDeviceType deviceType = default(DaliDeviceType);
      switch (protocolType)
      {
        case DaliProtocolType.DaliStandard:
          deviceType = DaliDeviceType.ControlGear;
          break;
        case DaliProtocolType.DaliInput:
          deviceType = DaliDeviceType.ControlDevice;
          break;
      }

      this.AddDevice(DaliDeviceState.Online, deviceType, true);
    }

    /// <summary>
    /// Builds the record for the current protocol from shortAddress and deviceInfo, hands it to
    /// Devices.S and keeps the result for CheckDeviceAdded. For a protocol other than the two
    /// handled, nothing is added and lastAddResult keeps its old value.
    /// </summary>
    private void AddDevice(DaliDeviceState state, DaliDeviceType deviceType, bool isGenericType)
    {
      switch (protocolType)
      {
        case DaliProtocolType.DaliStandard:
          lastAddResult = this.LineEngine.Devices.S(new GWP(shortAddress, deviceInfo, this.LineEngine.Id, state, isGenericType, false, deviceType));
          return;
        case DaliProtocolType.DaliInput:
          lastAddResult = this.LineEngine.Devices.S(new KCP(shortAddress, deviceInfo, this.LineEngine.Id, state, isGenericType, false, deviceType));
          return;
      }
    }

    /// <summary>
    /// Empty; the decision for this step is made in CheckBroadcastDone.
    /// </summary>
    private static void OnBroadcastDone(object sender, XH transition, UH trigger)
    { }

    private void OnStartProtocolScan(object sender, XH transition, UH trigger)
    {
      // Cleared first so the return to nextAddressState after the broadcast goes on to address
      // queries instead of looping back here.
      broadcastPending = false;
      if (transition.FinalState.ActionStateCondition is not NH.QH condition)
      {
        throw new System.NullReferenceException(CRP.P(8133));
      }

      switch (protocolType)
      {
        case DaliProtocolType.DaliStandard:
          // Same sequence classes as the per-address presence query in OnQueryAddress, addressed
          // to broadcast instead.
          condition.Sequence = new XPP(null, this.LineEngine.get_F(), DaliAddressType.Broadcast, 255);
          this.L(condition.Sequence);
          return;
        case DaliProtocolType.DaliInput:
          condition.Sequence = new HKP(null, this.LineEngine.get_F(), DaliAddressType.Broadcast, 255);
          this.L(condition.Sequence);
          return;
      }
    }

    private UH CheckBroadcastResult(object sender, WH args)
    {
      NBP sequence = null;
      if (this.ActiveState.ActionStateCondition is NH.QH condition)
      {
        sequence = condition.Sequence;
      }

      // On errors, every address 0 to 63 is marked in Devices the same way OnSkipAddress marks
      // one. shortAddress then jumps to 64, so the next CheckNextAddress ends this protocol's pass
      // without single queries.
      if (sequence is not null && sequence.HasErrors)
      {
        for (byte address = 0; address < 64; address++)
        {
          this.LineEngine.Devices.S(protocolType, address, true);
        }

        shortAddress = 64;
      }

      return new UH((int)ScanTrigger.BroadcastChecked, null);
    }

    /// <summary>
    /// Returns the cursor to address 0 and clears the per-device values. Devices.S acts on the
    /// current protocolType, so callers must set the protocol before calling this.
    /// </summary>
    private void ResetScan()
    {
      shortAddress = 0;
      deviceInfo = 0;
      deviceTypeCode = -1;
      this.LineEngine.Devices.S(protocolType, false);
    }

    /// <summary>
    /// Called once on each path that leaves an address: a skip, a resolved collision, or the
    /// next-address step after an add.
    /// </summary>
    private void AdvanceAddress()
    {
      shortAddress++;
    }

    private static UH CheckIdle(object sender, WH args)
    { return null; }

    private UH CheckFinished(object sender, WH args)
    {
      // Hands the latched response flag to the line engine, then returns to idle.
      this.LineEngine.set_M(devicesResponded);
      return new UH((int)ScanTrigger.Finished, null);
    }

    /// <summary>
    /// Returns Started at once without reading the reply to the start sequence.
    /// </summary>
    private static UH CheckStarted(object sender, WH args)
    { return new UH((int)ScanTrigger.Started, null); }

    /// <summary>
    /// For DaliStandard no type query was sent, so DeviceTypeRead is returned at once and
    /// deviceTypeCode is not written. For DaliInput the code is stored only from a reply with
    /// neither errors nor collisions; otherwise NoResponse skips the address.
    /// </summary>
    private UH CheckDeviceType(object sender, WH args)
    {
      if (args.State.ActionStateCondition is not NH.QH condition)
      {
        throw new System.NullReferenceException(CRP.P(8133));
      }

      switch (protocolType)
      {
        case DaliProtocolType.DaliStandard:
          return new UH((int)ScanTrigger.DeviceTypeRead, null);
        case DaliProtocolType.DaliInput:
          if (!condition.Sequence.HasErrors && !condition.Sequence.HasCollisions)
          {
            deviceTypeCode = condition.Sequence.get_W();
            return new UH((int)ScanTrigger.DeviceTypeRead, null);
          }

          break;
      }

      return new UH((int)ScanTrigger.NoResponse, null);
    }

    private UH CheckDevicePresent(object sender, WH args)
    {
      NBP sequence = null;
      if (this.ActiveState.ActionStateCondition is NH.QH condition)
      {
        sequence = condition.Sequence;
      }

      // Collisions are not checked here; any reply without errors counts as present, and
      // collisions are examined after the info query in CheckDeviceInfo.
      if (sequence is not null && !sequence.HasErrors)
      {
        return new UH((int)ScanTrigger.DevicePresent, null);
      }

      return new UH((int)ScanTrigger.NoResponse, null);
    }

    /// <summary>
    /// Decides what follows each address. A true base.P ends the scan at once, whatever the cursor.
    /// Fast scan takes the next address from the dictionary. Otherwise a pending broadcast runs
    /// first, addresses below 64 are queried, and at 64 the pass either moves on to DaliInput or
    /// ends.
    /// </summary>
    private UH CheckNextAddress(object sender, WH args)
    {
      if (base.P)
      {
        return new UH((int)ScanTrigger.ScanComplete, null);
      }

      bool found = false;
      // Example with two entries: one call takes the first key, sets protocolType and shortAddress
      // from it and removes it, the next takes the other, and the third finds the dictionary empty
      // and returns ScanComplete. No broadcast is sent in this mode, although OnReset set
      // broadcastPending.
      if (useFastScan)
      {
        if (this.LineEngine.Devices.FastScanDevicesDictionary.Any())
        {
          var key = this.LineEngine.Devices.FastScanDevicesDictionary.Keys.First();
          if (this.LineEngine.Devices.FastScanDevicesDictionary.TryGetValue(key, out var address))
          {
            protocolType = address.ProtocolType;
            shortAddress = address.ShortAddress;
            this.LineEngine.Devices.FastScanDevicesDictionary.Remove(key);
            found = true;
          }
        }
      }
      else
      {
        // Non-fast mode empties the dictionary on every call, so it holds nothing after such a
        // scan.
        this.LineEngine.Devices.FastScanDevicesDictionary.Clear();
        if (broadcastPending)
        {
          return new UH((int)ScanTrigger.ProtocolChanged, null);
        }

        if (protocolType == DaliProtocolType.DaliStandard)
        {
          // Logged at address 0, which is reached after the broadcast because a pending broadcast
          // returned above, and again when the cursor is at 64 or above.
          if (shortAddress == 0)
          {
            Logger.Info(CRP.P(10163) + this.LineEngine.DisplayName + CRP.P(5327));
          }
          else
          if (shortAddress >= 64)
          {
            Logger.Info(CRP.P(10252) + this.LineEngine.DisplayName + CRP.P(5327));
          }
        }

        if (shortAddress < 64)
        {
          return new UH((int)ScanTrigger.QueryAddress, null);
        }

        // Called once the current protocol's cursor reaches 64, before any protocol change.
        this.LineEngine.Devices.aah(protocolType);
        // Moves from control gear to control devices only when all protocols are scanned.
        // ResetScan runs after the change, so the reset is applied to the protocol about to be
        // scanned.
        if (scanAllProtocols && protocolType < DaliProtocolType.DaliInput)
        {
          protocolType++;
          this.ResetScan();
          broadcastPending = true;
          found = true;
        }

        // The address-0 message fires right after the switch above, before the DaliInput
        // broadcast; the 64 message fires when the input pass ends.
        if (protocolType == DaliProtocolType.DaliInput)
        {
          if (shortAddress == 0)
          {
            Logger.Info(CRP.P(10337) + this.LineEngine.DisplayName + CRP.P(5327));
          }
          else
          if (shortAddress >= 64)
          {
            Logger.Info(CRP.P(10422) + this.LineEngine.DisplayName + CRP.P(5327));
          }
        }

        // At this point broadcastPending can only have been set by the protocol switch above,
        // since an earlier pending broadcast returned at the top.
        if (broadcastPending)
        {
          return new UH((int)ScanTrigger.ProtocolChanged, null);
        }
      }

      // In non-fast mode found is true only together with broadcastPending, which returned above,
      // so this gives ScanComplete there; the QueryAddress below is reached only from fast scan.
      if (!found)
      {
        return new UH((int)ScanTrigger.ScanComplete, null);
      }

      return new UH((int)ScanTrigger.QueryAddress, null);
    }

    /// <summary>
    /// Returns at once; the sequence sent by OnResolveCollision is not inspected.
    /// </summary>
    private static UH CheckCollisionResolved(object sender, WH args)
    { return new UH((int)ScanTrigger.CollisionResolved, null); }

    /// <summary>
    /// Collisions are checked before errors, so a reply with both is treated as a collision.
    /// Example: a collision at address 12 with resolveCollisions off gives CollisionIgnored, and
    /// address 12 is registered as a generic device with info 0.
    /// </summary>
    private UH CheckDeviceInfo(object sender, WH args)
    {
      NBP sequence = null;
      if (this.ActiveState.ActionStateCondition is NH.QH condition)
      {
        sequence = condition.Sequence;
      }

      if (sequence is not null)
      {
        if (sequence.HasCollisions)
        {
          // Stays empty in the logged message for a protocol other than the two cases.
          string protocolName = string.Empty;
          switch (protocolType)
          {
            case DaliProtocolType.DaliStandard:
              protocolName = CRP.P(10503);
              break;
            case DaliProtocolType.DaliInput:
              protocolName = CRP.P(10518);
              break;
          }

          Logger.Error(CRP.P(10529) + protocolName + CRP.P(10588) + shortAddress.ToString() + CRP.P(8434) + this.LineEngine.DisplayName + CRP.P(10621));
          if (resolveCollisions)
          {
            return new UH((int)ScanTrigger.Collision, null);
          }
          else
          {
            return new UH((int)ScanTrigger.CollisionIgnored, null);
          }
        }

        if (!sequence.HasErrors)
        {
          deviceInfo = sequence.get_W();
          return new UH((int)ScanTrigger.DeviceInfoRead, null);
        }
      }

      return new UH((int)ScanTrigger.NoResponse, null);
    }

    private UH CheckDeviceAdded(object sender, WH args)
    {
      // Initialization runs only when the add returned PCP.IWP.W and the initialize option is on;
      // otherwise the cursor just advances.
      if (lastAddResult != PCP.IWP.W || !initializeNewDevices)
      {
        return new UH((int)ScanTrigger.NextAddress, null);
      }

      return new UH((int)ScanTrigger.InitializeDevice, null);
    }

    /// <summary>
    /// Returns NextAddress at once; the reply to the initialize sequence is not read.
    /// </summary>
    private static UH CheckInitializeDone(object sender, WH args)
    { return new UH((int)ScanTrigger.NextAddress, null); }

    /// <summary>
    /// Marks the address with true in Devices, as a skip does, and sends a sequence naming both the
    /// single address and broadcast. OnCollisionResolved then marks the same address false and
    /// advances.
    /// </summary>
    private void OnResolveCollision(object sender, XH transition, UH trigger)
    {
      if (transition.FinalState.ActionStateCondition is not NH.QH condition)
      {
        throw new System.NullReferenceException(CRP.P(8133));
      }

      mb = true;
      switch (protocolType)
      {
        case DaliProtocolType.DaliStandard:
          this.LineEngine.Devices.S(DaliProtocolType.DaliStandard, shortAddress, true);
          condition.Sequence = new GPP(null, this.LineEngine.get_F(), DaliAddressType.Single, shortAddress, DaliAddressType.Broadcast, 255);
          this.L(condition.Sequence);
          return;
        case DaliProtocolType.DaliInput:
          this.LineEngine.Devices.S(DaliProtocolType.DaliInput, shortAddress, true);
          condition.Sequence = new MKP(null, this.LineEngine.get_F(), DaliAddressType.Single, shortAddress, DaliAddressType.Broadcast, 255);
          this.L(condition.Sequence);
          return;
      }
    }

    /// <summary>
    /// Used when presence, info or type gets no usable reply: marks the address with true in
    /// Devices, then advances.
    /// </summary>
    private void OnSkipAddress(object sender, XH transition, UH trigger)
    {
      this.LineEngine.Devices.S(protocolType, shortAddress, true);
      this.AdvanceAddress();
    }

    private void OnCollisionResolved(object sender, XH transition, UH trigger)
    {
      // Unlike a skip, the address is marked false before advancing.
      this.LineEngine.Devices.S(protocolType, shortAddress, false);
      this.AdvanceAddress();
    }

    /// <summary>
    /// Maps the stored code to a device type. When the map gives the default value nothing is
    /// added, and CheckDeviceAdded sees the previous lastAddResult.
    /// </summary>
    private void OnAddTypedDevice(object sender, XH transition, UH trigger)
    {
      var deviceType = TAP.L(protocolType, deviceTypeCode);
      if (deviceType != default(DaliDeviceType))
      {
        this.AddDevice(DaliDeviceState.Online, deviceType, false);
      }
    }

    /// <summary>
    /// Sends the info query to the current address; CheckDeviceInfo stores get_W from its reply as
    /// deviceInfo.
    /// </summary>
    private void OnQueryDeviceInfo(object sender, XH transition, UH trigger)
    {
      if (transition.FinalState.ActionStateCondition is not NH.QH condition)
      {
        throw new System.NullReferenceException(CRP.P(8133));
      }

      switch (protocolType)
      {
        case DaliProtocolType.DaliStandard:
          condition.Sequence = new IPP(null, this.LineEngine.get_F(), shortAddress);
          this.L(condition.Sequence);
          return;
        case DaliProtocolType.DaliInput:
          condition.Sequence = new EKP(null, this.LineEngine.get_F(), shortAddress);
          this.L(condition.Sequence);
          return;
      }
    }

    /// <summary>
    /// Reports progress with shortAddress and the fixed values 0 and 64, then sends the
    /// single-address presence query whose reply CheckDevicePresent reads.
    /// </summary>
    private void OnQueryAddress(object sender, XH transition, UH trigger)
    {
      if (transition.FinalState.ActionStateCondition is not NH.QH condition)
      {
        throw new System.NullReferenceException(CRP.P(8133));
      }

      switch (protocolType)
      {
        case DaliProtocolType.DaliStandard:
          this.LineEngine.S(DaliLineEngineEventArgs.DaliLineEngineEventType.ControlGearScanProgress, new DaliLineEngineEventArgs.DaliLineProgress(shortAddress, 0, 64));
          condition.Sequence = new XPP(null, this.LineEngine.get_F(), DaliAddressType.Single, shortAddress);
          this.L(condition.Sequence);
          break;
        case DaliProtocolType.DaliInput:
          this.LineEngine.S(DaliLineEngineEventArgs.DaliLineEngineEventType.ControlDeviceScanProgress, new DaliLineEngineEventArgs.DaliLineProgress(shortAddress, 0, 64));
          condition.Sequence = new HKP(null, this.LineEngine.get_F(), DaliAddressType.Single, shortAddress);
          this.L(condition.Sequence);
          return;
      }
    }

    private void OnReset(object sender, XH transition, UH trigger)
    {
      this.ResetScan();
      // Set after the reset so the first CheckNextAddress of a non-fast scan sends the protocol
      // broadcast before address 0.
      broadcastPending = true;
    }

    private static void OnFinished(object sender, XH transition, UH trigger)
    { }

    /// <summary>
    /// Sends a closing TKP sequence; CheckFinished does not read its reply.
    /// </summary>
    private void OnScanComplete(object sender, XH transition, UH trigger)
    {
      if (transition.FinalState.ActionStateCondition is not NH.QH condition)
      {
        throw new System.NullReferenceException(CRP.P(8133));
      }

      condition.Sequence = new TKP(null, this.LineEngine.get_F());
      this.L(condition.Sequence);
    }

    private void OnStart(object sender, XH transition, UH trigger)
    {
      // Cleared before the condition check, so mb is reset even when that check throws.
      mb = false;
      if (transition.FinalState.ActionStateCondition is not NH.QH condition)
      {
        throw new System.NullReferenceException(CRP.P(8133));
      }

      condition.Sequence = new LKP(null, this.LineEngine.get_F());

      this.L(condition.Sequence);
    }

    /// <summary>
    /// Only DaliInput sends a type query; for DaliStandard nothing is sent, and CheckDeviceType
    /// does not read the condition's sequence.
    /// </summary>
    private void OnQueryDeviceType(object sender, XH transition, UH trigger)
    {
      if (transition.FinalState.ActionStateCondition is not NH.QH condition)
      {
        throw new System.NullReferenceException(CRP.P(8133));
      }

      var protocol = protocolType;
      switch (protocol)
      {
        case DaliProtocolType.DaliInput:
          condition.Sequence = new NKP(null, this.LineEngine.get_F(), DaliAddressType.Single, shortAddress);
          this.L(condition.Sequence);
          return;
      }
    }

    private void OnNextAddress(object sender, XH transition, UH trigger)
    {
      this.AdvanceAddress();
    }

    /// <summary>
    /// Runs only when CheckDeviceAdded chose InitializeDevice; DaliStandard gets UPP and DaliInput
    /// gets VAP, both sent to the current address.
    /// </summary>
    private void OnInitializeDevice(object sender, XH transition, UH trigger)
    {
      switch (protocolType)
      {
        case DaliProtocolType.DaliStandard:
          this.L(new UPP(null, this.LineEngine.get_F(), DaliAddressType.Single, shortAddress));
          return;
        case DaliProtocolType.DaliInput:
          this.L(new VAP(null, this.LineEngine.get_F(), DaliAddressType.Single, shortAddress));
          return;
      }
    }
  }
}
