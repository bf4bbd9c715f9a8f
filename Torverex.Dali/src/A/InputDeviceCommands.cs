/*
 * Builds fixed command objects for the DaliInput protocol. Each one is a sealed subclass of
 * DaliCommandBase whose constructor does all the work, and none has other members. Every
 * constructor passes DaliProtocolType.DaliInput, an ExplicitModeType, a flag, a CommandPriority
 * and the constants 0 and 24 to the base, then fills fields in one of two shapes. In the first
 * shape, M, D and K come from constants or raw caller bytes. In the second, GetDaliAddress
 * resolves the target into F, K builds N from either a device selector with 0 or an instance
 * number, and V gets a constant. InitialiseCommand's masking is the only range handling; every
 * other caller byte is stored unchanged.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
  /// <summary>
  /// Takes no arguments, so every instance carries identical values. Like most first-shape commands
  /// it uses M 193; it is set apart by D 3 and Destination mode.
  /// </summary>
  internal sealed class CompareCommand : DaliCommandBase
  {
    public CompareCommand()
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 3;
      K = 0;
    }
  }

  /// <summary>
  /// One of three first-shape commands whose M is not 193 (197 here, 199 and 201 in the
  /// two-register setters). Each of the three puts one caller byte in D and another in K. Here
  /// offset goes to D and value to K, with no range check on either.
  /// </summary>
  internal sealed class DirectWriteMemoryCommand : DaliCommandBase
  {
    public DirectWriteMemoryCommand(byte offset, byte value)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      M = 197;
      D = offset;
      K = value;
    }
  }

  /// <summary>
  /// SetDtr0Command, SetDtr1Command and SetDtr2Command differ only in D: 48, 49 and 50. All three
  /// copy the caller byte into K unchanged and run at Priority3 with mode None.
  /// </summary>
  internal sealed class SetDtr0Command : DaliCommandBase
  {
    public SetDtr0Command(byte value)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority3, 0, 24)
    {
      M = 193;
      D = 48;
      K = value;
    }
  }

  internal sealed class SetDtr1Dtr0Command : DaliCommandBase
  {
    /// <summary>
    /// Parameters arrive as dtr0, dtr1 but are stored in the opposite order: dtr1 goes to D and
    /// dtr0 to K. For example, new SetDtr1Dtr0Command(5, 9) yields D 9 and K 5, so swapping
    /// arguments at a call site silently swaps the fields.
    /// </summary>
    public SetDtr1Dtr0Command(byte dtr0, byte dtr1)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority3, 0, 24)
    {
      M = 199;
      D = dtr1;
      K = dtr0;
    }
  }

  internal sealed class SetDtr1Command : DaliCommandBase
  {
    public SetDtr1Command(byte value)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority3, 0, 24)
    {
      M = 193;
      D = 49;
      K = value;
    }
  }

  internal sealed class SetDtr2Dtr1Command : DaliCommandBase
  {
    /// <summary>
    /// Same reversal as SetDtr1Dtr0Command: dtr2 lands in D and dtr1 in K. A call with (1, 2) gives
    /// D 2 and K 1, under M 201.
    /// </summary>
    public SetDtr2Dtr1Command(byte dtr1, byte dtr2)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority3, 0, 24)
    {
      M = 201;
      D = dtr2;
      K = dtr1;
    }
  }

  internal sealed class SetDtr2Command : DaliCommandBase
  {
    public SetDtr2Command(byte value)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority3, 0, 24)
    {
      M = 193;
      D = 50;
      K = value;
    }
  }

  internal sealed class EnableWriteMemoryCommand : DaliCommandBase
  {
    /// <summary>
    /// First of the second-shape commands. The last GetDaliAddress argument is false here, as in
    /// every call in this code. Because no instance argument is taken, N is built with
    /// DaliInpInstanceAddressType.Device and a fixed 0. The third base argument is true, and every
    /// command that passes true also passes ExplicitModeType.None.
    /// </summary>
    public EnableWriteMemoryCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 21;
    }
  }

  internal sealed class IdentifyDeviceCommand : DaliCommandBase
  {
    /// <summary>
    /// With QueryDeviceCapabilitiesCommand, one of only two device-level commands at Priority5; all
    /// other device-level commands use Priority4 or Priority3. Its V is 0.
    /// </summary>
    public IdentifyDeviceCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 0;
    }
  }

  internal sealed class InitialiseCommand : DaliCommandBase
  {
    /// <summary>
    /// K here is derived from the address type rather than copied from a caller byte as in other
    /// first-shape commands. The base flag is true, as for RandomiseCommand, which sits next to it
    /// with D 2 instead of 1.
    /// </summary>
    public InitialiseCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 1;
      // Maps the target to K. Unaddressed gives 127 and Broadcast gives 255. Single keeps only the
      // low six bits of address, and any other enum value falls to the default of 128. Each branch
      // returns right after assigning, so exactly one value is written.
      switch (addressType)
      {
        case DaliAddressType.Unaddressed:
          K = 127;
          return;
        case DaliAddressType.Single:
          // Masking with 63 bounds K to 0–63, so an address above that range wraps instead of
          // reaching higher values. For example, 70 (binary 1000110) becomes 6, 64 becomes 0, and
          // 63 stays 63.
          K = (byte)(address & 63);
          return;
        case DaliAddressType.Broadcast:
          K = 255;
          return;
        default:
          // Covers every DaliAddressType value not listed above. 128 lies outside the 0–63 range
          // that Single can produce and differs from both 127 and 255, so the four outcomes never
          // collide.
          K = 128;
          return;
      }
    }
  }

  internal sealed class ProgramShortAddressCommand : DaliCommandBase
  {
    /// <summary>
    /// shortAddress is copied into K unmasked, so a value above 63 is sent as given, unlike the
    /// masked Single case in InitialiseCommand. VerifyShortAddressCommand uses the same layout but
    /// with D 9 and Destination mode.
    /// </summary>
    public ProgramShortAddressCommand(byte shortAddress)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 8;
      K = shortAddress;
    }
  }

  internal sealed class QueryDeviceCapabilitiesCommand : DaliCommandBase
  {
    /// <summary>
    /// Device-level query with V 70, the highest V among device-level commands. Paired with
    /// IdentifyDeviceCommand as the only device-level commands at Priority5.
    /// </summary>
    public QueryDeviceCapabilitiesCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 70;
    }
  }

  internal sealed class QueryDeviceStatusCommand : DaliCommandBase
  {
    /// <summary>
    /// Device-level status query with V 48, at Priority4 and in Destination mode.
    /// QueryInstanceStatusCommand uses V 131.
    /// </summary>
    public QueryDeviceStatusCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 48;
    }
  }

  internal sealed class QueryEventFilter0To7Command : DaliCommandBase
  {
    /// <summary>
    /// The three event-filter queries use adjacent V values: 144 here, 145 for 8To15 and 146 for
    /// 16To23. Only this 0To7 query uses Destination mode; the other two pass
    /// ExplicitModeType.Source.
    /// </summary>
    public QueryEventFilter0To7Command(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      // Instance-level commands hand the caller's instance byte to K together with
      // DaliInpInstanceAddressType.InstanceNumber. The byte is not range-checked in this code.
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 144;
    }
  }

  internal sealed class QueryEventFilter16To23Command : DaliCommandBase
  {
    public QueryEventFilter16To23Command(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Source, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 146;
    }
  }

  internal sealed class QueryEventFilter8To15Command : DaliCommandBase
  {
    public QueryEventFilter8To15Command(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Source, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 145;
    }
  }

  internal sealed class QueryEventPriorityCommand : DaliCommandBase
  {
    /// <summary>
    /// Reads with V 132; the matching SetEventPriorityCommand uses V 97, with mode None and the
    /// flag set.
    /// </summary>
    public QueryEventPriorityCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 132;
    }
  }

  internal sealed class QueryEventSchemeCommand : DaliCommandBase
  {
    /// <summary>
    /// Reads with V 139; SetEventSchemeCommand writes with V 103.
    /// </summary>
    public QueryEventSchemeCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 139;
    }
  }

  internal sealed class QueryFeatureTypeCommand : DaliCommandBase
  {
    /// <summary>
    /// Instance query with V 142, between the input-value latch (141) and the event-filter range
    /// (144–146).
    /// </summary>
    public QueryFeatureTypeCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 142;
    }
  }

  internal sealed class QueryInputValueCommand : DaliCommandBase
  {
    /// <summary>
    /// Reads with V 140 in Destination mode at Priority5. QueryInputValueLatchCommand is the
    /// Source-mode, Priority4 variant with V 141.
    /// </summary>
    public QueryInputValueCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 140;
    }
  }

  internal sealed class QueryInputValueLatchCommand : DaliCommandBase
  {
    /// <summary>
    /// This is the only command in this file at CommandPriority.Priority4 and the only one that sets
    /// yp.
    /// </summary>
    public QueryInputValueLatchCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Source, false, CommandPriority.Priority4, 0, 24)
    {
      yp = true;
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      // Besides setting yp, this differs from QueryInputValueCommand only in V (141 versus 140),
      // Source mode and priority.
      V = 141;
    }
  }

  internal sealed class QueryInstanceGroup1Command : DaliCommandBase
  {
    /// <summary>
    /// Group queries use V 137 here and 138 for group 2, next to the primary group query at 136.
    /// The setters sit at 101, 102 and 100 respectively.
    /// </summary>
    public QueryInstanceGroup1Command(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 137;
    }
  }

  internal sealed class QueryInstanceGroup2Command : DaliCommandBase
  {
    public QueryInstanceGroup2Command(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 138;
    }
  }

  internal sealed class QueryInstanceStatusCommand : DaliCommandBase
  {
    /// <summary>
    /// Instance status uses V 131; QueryDeviceStatusCommand covers the device level with V 48.
    /// </summary>
    public QueryInstanceStatusCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 131;
    }
  }

  internal sealed class QueryInstanceTypeCommand : DaliCommandBase
  {
    /// <summary>
    /// The other instance queries run at Priority5, but this one runs at Priority4. Its V of 128 is
    /// the lowest among the Query classes that take an instance.
    /// </summary>
    public QueryInstanceTypeCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 128;
    }
  }

  internal sealed class QueryMissingShortAddressCommand : DaliCommandBase
  {
    /// <summary>
    /// Device-level query with V 51, in the 48–60 block used by the device-level queries.
    /// </summary>
    public QueryMissingShortAddressCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 51;
    }
  }

  internal sealed class QueryNumberOfInstancesCommand : DaliCommandBase
  {
    /// <summary>
    /// Device-level query with V 53, next to QueryVersionNumberCommand's 52.
    /// </summary>
    public QueryNumberOfInstancesCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 53;
    }
  }

  internal sealed class QueryPrimaryInstanceGroupCommand : DaliCommandBase
  {
    public QueryPrimaryInstanceGroupCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 136;
    }
  }

  internal sealed class QueryRandomAddressHCommand : DaliCommandBase
  {
    /// <summary>
    /// QueryRandomAddressH, M and L use V 57, 58 and 59. The classes appear in the order H, L, M,
    /// which does not follow V order: L is 59, not 58.
    /// </summary>
    public QueryRandomAddressHCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 57;
    }
  }

  internal sealed class QueryRandomAddressLCommand : DaliCommandBase
  {
    public QueryRandomAddressLCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 59;
    }
  }

  internal sealed class QueryRandomAddressMCommand : DaliCommandBase
  {
    public QueryRandomAddressMCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 58;
    }
  }

  internal sealed class QueryResolutionCommand : DaliCommandBase
  {
    /// <summary>
    /// Instance query with V 129, directly after QueryInstanceTypeCommand's 128.
    /// </summary>
    public QueryResolutionCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 129;
    }
  }

  internal sealed class QueryShortAddressCommand : DaliCommandBase
  {
    /// <summary>
    /// Takes no target or value: D is fixed at 10 and K at 0, in Destination mode.
    /// </summary>
    public QueryShortAddressCommand()
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 10;
      K = 0;
    }
  }

  internal sealed class QueryVersionNumberCommand : DaliCommandBase
  {
    public QueryVersionNumberCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 52;
    }
  }

  internal sealed class RandomiseCommand : DaliCommandBase
  {
    /// <summary>
    /// Fixed-shape command with the base flag set, though it takes no address argument. D is 2 and
    /// K is always 0.
    /// </summary>
    public RandomiseCommand()
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 2;
      K = 0;
    }
  }

  internal sealed class ReadMemoryLocationCommand : DaliCommandBase
  {
    /// <summary>
    /// The only second-shape command at Priority3, the same level as the DTR setters. Its V is 60.
    /// </summary>
    public ReadMemoryLocationCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority3, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 60;
    }
  }

  internal sealed class ResetCommand : DaliCommandBase
  {
    /// <summary>
    /// Device-level command with V 16, mode None and the flag set, like the other device-level
    /// commands that change device state.
    /// </summary>
    public ResetCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 16;
    }
  }

  internal sealed class SearchAddrHCommand : DaliCommandBase
  {
    /// <summary>
    /// SearchAddrH, M and L carry D 5, 6 and 7, each copying the caller byte into K unchanged.
    /// Unlike the random-address queries, their numbering follows H, M, L.
    /// </summary>
    public SearchAddrHCommand(byte value)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 5;
      K = value;
    }
  }

  internal sealed class SearchAddrLCommand : DaliCommandBase
  {
    public SearchAddrLCommand(byte value)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 7;
      K = value;
    }
  }

  internal sealed class SearchAddrMCommand : DaliCommandBase
  {
    public SearchAddrMCommand(byte value)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 6;
      K = value;
    }
  }

  internal sealed class SendTestframeCommand : DaliCommandBase
  {
    /// <summary>
    /// D is 51, directly after SetDtr2Command's 50. The caller byte goes into K as given.
    /// </summary>
    public SendTestframeCommand(byte value)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 51;
      K = value;
    }
  }

  internal sealed class SetEventFilterCommand : DaliCommandBase
  {
    /// <summary>
    /// All instance setters (event filter, priority, scheme, primary group, group 1 and group 2)
    /// use mode None, the flag set and Priority5. Their V values run from 97 to 104: priority 97,
    /// primary group 100, group 1 101, group 2 102, scheme 103 and filter 104. None of them takes a
    /// value argument.
    /// </summary>
    public SetEventFilterCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 104;
    }
  }

  internal sealed class SetEventPriorityCommand : DaliCommandBase
  {
    public SetEventPriorityCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 97;
    }
  }

  internal sealed class SetEventSchemeCommand : DaliCommandBase
  {
    public SetEventSchemeCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 103;
    }
  }

  internal sealed class SetInstanceGroup1Command : DaliCommandBase
  {
    public SetInstanceGroup1Command(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 101;
    }
  }

  internal sealed class SetInstanceGroup2Command : DaliCommandBase
  {
    public SetInstanceGroup2Command(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 102;
    }
  }

  internal sealed class SetPrimaryInstanceGroupCommand : DaliCommandBase
  {
    public SetPrimaryInstanceGroupCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 100;
    }
  }

  internal sealed class SetShortAddressCommand : DaliCommandBase
  {
    /// <summary>
    /// Device-level setter with V 20, mode None and the flag set. Unlike
    /// ProgramShortAddressCommand, it takes no short-address argument; only addressType and address
    /// reach the fields.
    /// </summary>
    public SetShortAddressCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 20;
    }
  }

  internal sealed class StartQuiescentModeCommand : DaliCommandBase
  {
    /// <summary>
    /// StartQuiescentModeCommand and StopQuiescentModeCommand are identical except for V: 29 here
    /// and 30 for stop.
    /// </summary>
    public StartQuiescentModeCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 29;
    }
  }

  internal sealed class StopQuiescentModeCommand : DaliCommandBase
  {
    public StopQuiescentModeCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.Device, 0);
      V = 30;
    }
  }

  internal sealed class TerminateCommand : DaliCommandBase
  {
    /// <summary>
    /// Every instance is the same: D 0 and K 0, in mode None at Priority4.
    /// </summary>
    public TerminateCommand()
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 0;
      K = 0;
    }
  }

  internal sealed class VerifyShortAddressCommand : DaliCommandBase
  {
    /// <summary>
    /// Shares the ProgramShortAddressCommand layout (raw shortAddress in K) but uses D 9 and
    /// Destination mode instead of D 8 and None.
    /// </summary>
    public VerifyShortAddressCommand(byte shortAddress)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 9;
      K = shortAddress;
    }
  }

  internal sealed class WithdrawCommand : DaliCommandBase
  {
    /// <summary>
    /// No arguments: D 4 and K 0, in mode None.
    /// </summary>
    public WithdrawCommand()
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 4;
      K = 0;
    }
  }

  internal sealed class WriteMemoryLocationCommand : DaliCommandBase
  {
    /// <summary>
    /// The only differences from WriteMemoryLocationNoReplyCommand are D 32 versus 33 and
    /// Destination mode versus None. The value byte goes into K unchanged in both.
    /// </summary>
    public WriteMemoryLocationCommand(byte value)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 32;
      K = value;
    }
  }

  internal sealed class WriteMemoryLocationNoReplyCommand : DaliCommandBase
  {
    /// <summary>
    /// Same value handling as WriteMemoryLocationCommand, but with D 33 and ExplicitModeType.None.
    /// </summary>
    public WriteMemoryLocationNoReplyCommand(byte value)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 0, 24)
    {
      M = 193;
      D = 33;
      K = value;
    }
  }

  internal sealed class InstanceSpecificCommand : DaliCommandBase
  {
    /// <summary>
    /// Instance-level command with V 12, in Destination mode at Priority5. It is the only
    /// instance-level command with V below 97.
    /// </summary>
    public InstanceSpecificCommand(DaliAddressType addressType, byte address, byte instance)
      : base(DaliProtocolType.DaliInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      F = GetDaliAddress(addressType, address, false);
      N = K(DaliInpInstanceAddressType.InstanceNumber, instance);
      V = 12;
    }
  }
}
