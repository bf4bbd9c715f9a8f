/*
 * Builds DALI control-gear commands, one small sealed class per instruction, whose constructors
 * only fill in fields inherited from DaliCommandBase. Every constructor passes DaliStandard, an
 * explicit mode, a boolean flag, a priority and the constants 0 and 16 to the base constructor,
 * then sets Destination and Opcode. Most classes take Destination from GetDaliAddress with the
 * caller's address type and address. The search, randomise, terminate and short-address query
 * classes instead write a fixed Destination and carry either the caller's byte or 0 in Opcode.
 * Scene and group variants add a four-bit number to a base opcode and mark out-of-range input
 * through IsValid rather than throwing.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
  /// <summary>
  /// Simplest shape of an addressed query: address type and address in, fixed opcode 162 out. There
  /// is no extra argument, so this class has nothing to validate and never touches IsValid.
  /// </summary>
  internal sealed class QueryMinLevelCommand : DaliCommandBase
  {
    /// <summary>
    /// The trailing base arguments 0 and 16 are identical in every class in this file, so a new
    /// command that differs there would be the only exception.
    /// </summary>
    public QueryMinLevelCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      // Query commands in this file share a pattern: they use kind DaliCommandBase.ExplicitModeType.Destination and pass false as the
      // third base argument. Most of them also set DestType to 1. QueryMissingShortAddress sets it to 0,
      // and QueryStatus and the Led and Colour queries leave it unset.
      this.Destination = this.GetDaliAddress(addressType, address, true);
      // The addressed queries in this group use opcodes 144 to 164, 176 to 191 for scene levels
      // and 194 to 196 for the random address bytes. Check a new value against these before adding
      // another query.
      this.Opcode = 162;
      this.DestType = 1;
    }
  }

  internal sealed class QueryMissingShortAddressCommand : DaliCommandBase
  {
    /// <summary>
    /// Same constructor shape and base arguments as the other level queries. Only the opcode (150)
    /// and the DestType value differ.
    /// </summary>
    public QueryMissingShortAddressCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 150;
      // DestType is set to 0 here where the nearby queries use 1, so the reply is handled differently for
      // this query. Keep this value if the class is copied as a template.
      this.DestType = 0;
    }
  }

  /// <summary>
  /// Differs from QueryMinLevelCommand only by opcode, 154 against 162, so these two opcode bytes
  /// are the only thing that tells the two objects apart.
  /// </summary>
  internal sealed class QueryPhysicalMinimumCommand : DaliCommandBase
  {
    public QueryPhysicalMinimumCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 154;
      this.DestType = 1;
    }
  }

  /// <summary>
  /// Opcode 155 sits directly after QueryPhysicalMinimum's 154 in the same run of single-value
  /// queries.
  /// </summary>
  internal sealed class QueryPowerFailureCommand : DaliCommandBase
  {
    public QueryPowerFailureCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 155;
      this.DestType = 1;
    }
  }

  /// <summary>
  /// Opcode 163 is one above QueryMinLevel's 162 and one below QuerySystemFailureLevel's 164, so
  /// these three level queries occupy consecutive opcodes.
  /// </summary>
  internal sealed class QueryPowerOnLevelCommand : DaliCommandBase
  {
    public QueryPowerOnLevelCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 163;
      this.DestType = 1;
    }
  }

  /// <summary>
  /// The three random-address queries each read one part separately. High uses 194, Middle 195 and
  /// Low 196, so the opcode order is High, Middle, Low even though the classes appear here as High,
  /// Low, Middle.
  /// </summary>
  internal sealed class QueryRandomAddressHighCommand : DaliCommandBase
  {
    public QueryRandomAddressHighCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 194;
      this.DestType = 1;
    }
  }

  /// <summary>
  /// Opcode 196 is the highest of the three random-address queries. Do not reorder it to match the
  /// class order in this file.
  /// </summary>
  internal sealed class QueryRandomAddressLowCommand : DaliCommandBase
  {
    public QueryRandomAddressLowCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 196;
      this.DestType = 1;
    }
  }

  /// <summary>
  /// Opcode 195 sits between High (194) and Low (196).
  /// </summary>
  internal sealed class QueryRandomAddressMiddleCommand : DaliCommandBase
  {
    public QueryRandomAddressMiddleCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 195;
      this.DestType = 1;
    }
  }

  /// <summary>
  /// Opcode 149 is one below QueryMissingShortAddress's 150. Both queries pass the same base
  /// arguments, but this one sets DestType to 1.
  /// </summary>
  internal sealed class QueryResetStateCommand : DaliCommandBase
  {
    public QueryResetStateCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 149;
      this.DestType = 1;
    }
  }

  /// <summary>
  /// Reads the stored level of one scene, so the scene number is folded into the opcode instead of
  /// being carried in a separate field.
  /// </summary>
  internal sealed class QuerySceneLevelCommand : DaliCommandBase
  {
    public QuerySceneLevelCommand(DaliAddressType addressType, byte address, byte scene) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      // An out-of-range scene only clears IsValid, and construction still completes. A caller that
      // ignores IsValid therefore gets a fully built object with a masked opcode.
      if (scene >= 16)
        this.IsValid = false;
      // Masking keeps the opcode inside 176 to 191. Scene 3 gives 179, while scene 20 is flagged
      // invalid and masks to 4, which yields 180, the same opcode as scene 4.
      scene &= 15;
      this.Destination = this.GetDaliAddress(addressType, address, true);
      // The cast cannot overflow, because the largest value after masking is 176 + 15 = 191.
      this.Opcode = (byte) (176 + scene);
      this.DestType = 1;
    }
  }

  /// <summary>
  /// Takes no address at all: Destination is the constant 187 and Opcode is 0, so GetDaliAddress is
  /// never called and DestType is left unset.
  /// </summary>
  internal sealed class QueryShortAddressCommand : DaliCommandBase
  {
    /// <summary>
    /// Uses the Destination explicit mode like the addressed queries, even though Destination is a
    /// constant. It runs at Priority2 rather than Priority5.
    /// </summary>
    public QueryShortAddressCommand() : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = 187;
      this.Opcode = 0;
    }
  }

  internal sealed class QueryStatusCommand : DaliCommandBase
  {
    /// <summary>
    /// This query runs at priority2, while most of the other queries run at priority5. It also
    /// leaves DestType at its default value.
    /// </summary>
    public QueryStatusCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      // Opcode 144 is the lowest among the addressed queries in this file.
      this.Opcode = 144;
    }
  }

  internal sealed class QuerySystemFailureLevelCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcode 164 closes the consecutive run 162 to 164 of level queries.
    /// </summary>
    public QuerySystemFailureLevelCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 164;
      this.DestType = 1;
    }
  }

  internal sealed class QueryVersionNumberCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcode 151 follows QueryMissingShortAddress's 150. The class otherwise matches the other
    /// DestType-1 queries.
    /// </summary>
    public QueryVersionNumberCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 151;
      this.DestType = 1;
    }
  }

  /// <summary>
  /// Uses a fixed Destination of 167 with Opcode 0, the None explicit mode and true as the third
  /// base argument.
  /// </summary>
  internal sealed class RandomiseCommand : DaliCommandBase
  {
    public RandomiseCommand() : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = 167;
      this.Opcode = 0;
      // 100U sets a 100 ms wait after sending. No other class in this file assigns
      // AfterSentWaitTimeInMs, so all the others leave it at whatever the base holds.
      this.AfterSentWaitTimeInMs = 100U;
    }
  }

  /// <summary>
  /// Passes the Destination explicit mode as the queries do, but at Priority2, with IsUsingDtr set
  /// and DestType left unset, so it fits neither the query pattern nor the store pattern exactly.
  /// </summary>
  internal sealed class ReadMemoryLocationCommand : DaliCommandBase
  {
    public ReadMemoryLocationCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 197;
      // Of the Destination-mode classes in this file, only this one sets IsUsingDtr.
      this.IsUsingDtr = true;
    }
  }

  internal sealed class RecallMaxLevelCommand : DaliCommandBase
  {
    /// <summary>
    /// RecallMax and RecallMin are the only Priority4 commands in this file. Their opcodes 5 and 6
    /// lie between StepDown's 4 and StepDownAndOff's 7.
    /// </summary>
    public RecallMaxLevelCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 5;
    }
  }

  internal sealed class RecallMinLevelCommand : DaliCommandBase
  {
    /// <summary>
    /// Identical to RecallMaxLevelCommand except for opcode 6.
    /// </summary>
    public RecallMinLevelCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 6;
    }
  }

  internal sealed class RemoveFromGroupCommand : DaliCommandBase
  {
    /// <summary>
    /// The only Priority3 command here. It passes true as the third base argument, like the other
    /// configuration-changing commands.
    /// </summary>
    public RemoveFromGroupCommand(DaliAddressType addressType, byte address, byte group) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority3, 0, 16)
    {
      // A group above 15 clears IsValid but still produces an object. Group 17, for example, is
      // flagged invalid and masks to 1.
      if (group >= 16)
        this.IsValid = false;
      group &= 15;
      this.Destination = this.GetDaliAddress(addressType, address, true);
      // Groups map to opcodes 112 to 127. Group 0 gives 112 and group 15 gives 127, and the masked
      // group 17 from above gives 113, the same as group 1.
      this.Opcode = (byte) (112 + group);
    }
  }

  internal sealed class RemoveFromSceneCommand : DaliCommandBase
  {
    /// <summary>
    /// Scene handling follows the same check-then-mask order as the other scene commands, but here
    /// the base opcode is 80, so scenes map to 80 to 95.
    /// </summary>
    public RemoveFromSceneCommand(DaliAddressType addressType, byte address, byte scene) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 16)
    {
      if (scene >= 16)
        this.IsValid = false;
      // The check must run before the mask. Masking first would turn scene 16 into 0 and hide the
      // bad input; in this order, scene 16 is flagged and then sent as opcode 80.
      scene &= 15;
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = (byte) (80 + scene);
    }
  }

  internal sealed class ResetCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcode 32 with true as the third base argument and Priority2. The opcode is one below
    /// StoreActualLevelInDtr's 33.
    /// </summary>
    public ResetCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 32;
    }
  }

  internal sealed class SearchAddressHighCommand : DaliCommandBase
  {
    /// <summary>
    /// The caller's byte goes unchanged into Opcode with no range check, because any byte is a
    /// valid value here. A value of 18 is sent as Opcode 18, and IsValid is never touched.
    /// </summary>
    public SearchAddressHighCommand(byte value) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 16)
    {
      // Destination is the fixed 177 for the high part. Middle uses 179 and Low uses 181, so the
      // three search classes differ only in this constant.
      this.Destination = 177;
      this.Opcode = value;
    }
  }

  internal sealed class SearchAddressLowCommand : DaliCommandBase
  {
    public SearchAddressLowCommand(byte value) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 16)
    {
      // Same as SearchAddressHighCommand apart from the fixed Destination of 181.
      this.Destination = 181;
      this.Opcode = value;
    }
  }

  internal sealed class SearchAddressMiddleCommand : DaliCommandBase
  {
    public SearchAddressMiddleCommand(byte value) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 16)
    {
      // The fixed Destination of 179 lies between High's 177 and Low's 181.
      this.Destination = 179;
      this.Opcode = value;
    }
  }

  /// <summary>
  /// The StoreDtrAs classes up to StoreDtrAsSystemFailureLevel share one pattern: the None explicit
  /// mode, true as the third base argument, Priority2 and IsUsingDtr set. Their fixed opcodes are
  /// 42 to 47 and 128.
  /// </summary>
  internal sealed class StoreDtrAsFadeRateCommand : DaliCommandBase
  {
    public StoreDtrAsFadeRateCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 47;
      // IsUsingDtr is what separates this family from plain addressed commands with the same base
      // arguments, such as ResetCommand.
      this.IsUsingDtr = true;
    }
  }

  internal sealed class StoreDtrAsFadeTimeCommand : DaliCommandBase
  {
    public StoreDtrAsFadeTimeCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 46;
      this.IsUsingDtr = true;
    }
  }

  /// <summary>
  /// Opcode 42 is the lowest in the 42 to 47 run. MinLevel follows at 43 and SystemFailureLevel at
  /// 44.
  /// </summary>
  internal sealed class StoreDtrAsMaxLevelCommand : DaliCommandBase
  {
    public StoreDtrAsMaxLevelCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 42;
      this.IsUsingDtr = true;
    }
  }

  internal sealed class StoreDtrAsMinLevelCommand : DaliCommandBase
  {
    public StoreDtrAsMinLevelCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 43;
      this.IsUsingDtr = true;
    }
  }

  internal sealed class StoreDtrAsPowerOnLevelCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcode 45 lies between SystemFailureLevel's 44 and FadeTime's 46.
    /// </summary>
    public StoreDtrAsPowerOnLevelCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 45;
      this.IsUsingDtr = true;
    }
  }

  internal sealed class StoreDtrAsSceneCommand : DaliCommandBase
  {
    public StoreDtrAsSceneCommand(DaliAddressType addressType, byte address, byte scene) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 16)
    {
      // Same check-then-mask order as the other scene commands. Scene 16 is flagged invalid, masks
      // to 0 and yields opcode 64, the same as scene 0.
      if (scene >= 16)
        this.IsValid = false;
      scene &= 15;
      this.Destination = this.GetDaliAddress(addressType, address, true);
      // Scenes map to 64 to 79, just below the RemoveFromScene range of 80 to 95, so a wrong base
      // value would silently land in a different command.
      this.Opcode = (byte) (64 + scene);
      this.IsUsingDtr = true;
    }
  }

  internal sealed class StoreDtrAsShortAddressCommand : DaliCommandBase
  {
    public StoreDtrAsShortAddressCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      // Opcode 128 lies outside the 42 to 47 run used by the other single-value store commands.
      this.Opcode = 128;
      this.IsUsingDtr = true;
    }
  }

  internal sealed class StoreDtrAsSystemFailureLevelCommand : DaliCommandBase
  {
    public StoreDtrAsSystemFailureLevelCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 44;
      this.IsUsingDtr = true;
    }
  }

  internal sealed class StepDownCommand : DaliCommandBase
  {
    /// <summary>
    /// The step commands use the None explicit mode, false as the third base argument and
    /// Priority2, with opcodes 3, 4 and 7 around the recall commands' 5 and 6.
    /// </summary>
    public StepDownCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 4;
    }
  }

  internal sealed class StepDownAndOffCommand : DaliCommandBase
  {
    public StepDownAndOffCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 7;
    }
  }

  internal sealed class StepUpCommand : DaliCommandBase
  {
    public StepUpCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 3;
    }
  }

  internal sealed class StoreActualLevelInDtrCommand : DaliCommandBase
  {
    /// <summary>
    /// Passes true and sets IsUsingDtr like the StoreDtrAs family. Opcode 33 directly follows
    /// ResetCommand's 32.
    /// </summary>
    public StoreActualLevelInDtrCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 33;
      this.IsUsingDtr = true;
    }
  }

  internal sealed class TerminateCommand : DaliCommandBase
  {
    /// <summary>
    /// A fixed Destination of 161 with Opcode 0, like RandomiseCommand, but with false as the third
    /// base argument and no post-send wait.
    /// </summary>
    public TerminateCommand() : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = 161;
      this.Opcode = 0;
    }
  }

  internal sealed class LedDisableCurrentProtectorCommand : DaliCommandBase
  {
    /// <summary>
    /// The Led classes all run at Priority5 with opcodes from 224 to 255. This one, opcode 226, has
    /// the same base arguments and opcode as ColourActivateCommand, so every field set here is
    /// identical between the two.
    /// </summary>
    public LedDisableCurrentProtectorCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 226;
    }
  }

  internal sealed class LedEnableCurrentProtectorCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcode 225 is one below the disable command's 226.
    /// </summary>
    public LedEnableCurrentProtectorCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 225;
    }
  }

  internal sealed class LedQueryCurrentProtectorActiveCommand : DaliCommandBase
  {
    /// <summary>
    /// The Led and Colour queries use the Destination explicit mode like the queries above, but
    /// they never assign DestType.
    /// </summary>
    public LedQueryCurrentProtectorActiveCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 246;
    }
  }

  internal sealed class LedQueryCurrentProtectorEnabledCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcode 251 sits between ReferenceMeasurementFailed's 250 and OperatingMode's 252.
    /// </summary>
    public LedQueryCurrentProtectorEnabledCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 251;
    }
  }

  internal sealed class LedQueryDimmingCurveCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcode 238 is also used by ColourCopyReportToTemporaryCommand. That class uses the None
    /// explicit mode, so the two objects still differ in their base arguments.
    /// </summary>
    public LedQueryDimmingCurveCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 238;
    }
  }

  internal sealed class LedQueryExtendedVersionNumberCommand : DaliCommandBase
  {
    public LedQueryExtendedVersionNumberCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      // byte.MaxValue is 255, the top of the Led opcode range and the highest opcode in this file.
      this.Opcode = byte.MaxValue;
    }
  }

  internal sealed class LedQueryFailureStatusCommand : DaliCommandBase
  {
    public LedQueryFailureStatusCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 241;
    }
  }

  internal sealed class LedQueryFastFadeTimeCommand : DaliCommandBase
  {
    public LedQueryFastFadeTimeCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 253;
    }
  }

  internal sealed class LedQueryFeaturesCommand : DaliCommandBase
  {
    public LedQueryFeaturesCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 240;
    }
  }

  internal sealed class LedQueryGearTypeCommand : DaliCommandBase
  {
    public LedQueryGearTypeCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 237;
    }
  }

  internal sealed class LedQueryLoadDecreaseCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcode 244 is one below LoadIncrease's 245.
    /// </summary>
    public LedQueryLoadDecreaseCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 244;
    }
  }

  internal sealed class LedQueryLoadIncreaseCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcode 245 is shared with ColourAssignToLinkedChannelCommand, which uses the None mode and
    /// true as the third base argument instead.
    /// </summary>
    public LedQueryLoadIncreaseCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 245;
    }
  }

  internal sealed class LedQueryMinFastFadeTimeCommand : DaliCommandBase
  {
    public LedQueryMinFastFadeTimeCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 254;
    }
  }

  internal sealed class LedQueryOpenCircuitCommand : DaliCommandBase
  {
    public LedQueryOpenCircuitCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 243;
    }
  }

  internal sealed class LedQueryOperatingModeCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcode 252 is shared with ColourQueryAssignedColourCommand, and the base arguments match
    /// too, so the two objects carry the same field values.
    /// </summary>
    public LedQueryOperatingModeCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 252;
    }
  }

  internal sealed class LedQueryPossibleOperatingModesCommand : DaliCommandBase
  {
    public LedQueryPossibleOperatingModesCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 239;
    }
  }

  internal sealed class LedQueryReferenceMeasurementFailedCommand : DaliCommandBase
  {
    public LedQueryReferenceMeasurementFailedCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 250;
    }
  }

  internal sealed class LedQueryReferenceRunningCommand : DaliCommandBase
  {
    public LedQueryReferenceRunningCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 249;
    }
  }

  internal sealed class LedQueryShortCircuitCommand : DaliCommandBase
  {
    public LedQueryShortCircuitCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 242;
    }
  }

  internal sealed class LedQueryThermalOverloadCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcode 248 is shared with ColourQueryStatusCommand, again with identical base arguments.
    /// </summary>
    public LedQueryThermalOverloadCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 248;
    }
  }

  internal sealed class LedQueryThermalShutdownCommand : DaliCommandBase
  {
    public LedQueryThermalShutdownCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 247;
    }
  }

  internal sealed class LedReferenceSystemPowerCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcode 224 is the lowest Led opcode. The command uses the None explicit mode because it is
    /// not a query.
    /// </summary>
    public LedReferenceSystemPowerCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 224;
    }
  }

  internal sealed class LedSelectDimmingCurveCommand : DaliCommandBase
  {
    /// <summary>
    /// The only Led command in this file that passes true as the third base argument.
    /// </summary>
    public LedSelectDimmingCurveCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 227;
    }
  }

  internal sealed class LedStoreDtrAsFastFadeTimeCommand : DaliCommandBase
  {
    /// <summary>
    /// Built with the Led-section settings (Priority5, false as the third base argument, opcode
    /// 228) rather than the Priority2, true and IsUsingDtr settings of the StoreDtrAs classes
    /// above. Copying either pattern into a new class gives different field values.
    /// </summary>
    public LedStoreDtrAsFastFadeTimeCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 228;
    }
  }

  internal sealed class ColourActivateCommand : DaliCommandBase
  {
    /// <summary>
    /// The Colour classes reuse the same 224 to 255 opcode block as the Led classes, so several
    /// Colour and Led classes share an opcode byte.
    /// </summary>
    public ColourActivateCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 226;
    }
  }

  internal sealed class ColourAssignToLinkedChannelCommand : DaliCommandBase
  {
    /// <summary>
    /// The only Colour command here passing true as the third base argument.
    /// </summary>
    public ColourAssignToLinkedChannelCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 245;
    }
  }

  internal sealed class ColourTemperatureStepCoolerCommand : DaliCommandBase
  {
    /// <summary>
    /// StepCooler (232) and StepWarmer (233) have adjacent opcodes and otherwise identical
    /// construction.
    /// </summary>
    public ColourTemperatureStepCoolerCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 232;
    }
  }

  internal sealed class ColourTemperatureStepWarmerCommand : DaliCommandBase
  {
    public ColourTemperatureStepWarmerCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 233;
    }
  }

  internal sealed class ColourCopyReportToTemporaryCommand : DaliCommandBase
  {
    /// <summary>
    /// Uses the None mode, unlike LedQueryDimmingCurveCommand, which shares opcode 238.
    /// </summary>
    public ColourCopyReportToTemporaryCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 238;
    }
  }

  internal sealed class ColourQueryAssignedColourCommand : DaliCommandBase
  {
    /// <summary>
    /// Field values match LedQueryOperatingModeCommand exactly, both using opcode 252.
    /// </summary>
    public ColourQueryAssignedColourCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 252;
    }
  }

  internal sealed class ColourQueryStatusCommand : DaliCommandBase
  {
    /// <summary>
    /// Field values match LedQueryThermalOverloadCommand exactly, both using opcode 248.
    /// </summary>
    public ColourQueryStatusCommand(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 248;
    }
  }
}
