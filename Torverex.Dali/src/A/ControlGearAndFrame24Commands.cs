/*
 * Defines sealed command classes whose constructors each fix the bytes of one frame on
 * DaliCommandBase; the classes declare no fields and do nothing beyond those constructors. There
 * are two frame shapes. The 16-bit commands, under protocol type DaliStandard, write Destination
 * and then Opcode. The 24-bit commands, under SyrovioInput, write Address, Instance and Opcode.
 * Where the caller picks a target, the address type and address go through the inherited
 * GetDaliAddress, and a carried value either passes through DaliInpCommand or goes straight into
 * Opcode, depending on the class. Apart from these bytes, the classes differ only in the base
 * constructor arguments: explicit mode, a flag, priority, a number and width.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
  /// <summary>
  /// The query-style commands in this block (this class through QueryRgbwafControlCommand) pass
  /// protocol type DaliStandard with width 16 and DaliCommandBase.ExplicitModeType.Destination. The temporary-set, step and store commands below
  /// pass DaliCommandBase.ExplicitModeType.None instead, so the two groups differ in that argument only.
  /// </summary>
  internal sealed class QueryColourTypeFeaturesCommand : DaliCommandBase
  {
    /// <summary>
    /// This constructor does no range check on address and hands it straight to GetDaliAddress. The
    /// same holds for every other addressed constructor here; only VerifyShortAddressCommand below
    /// tests its input.
    /// </summary>
    public QueryColourTypeFeaturesCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      // The addressing byte is built by GetDaliAddress from the caller's address type and address; the
      // command-specific byte follows in Opcode. Each command in this group differs only in that Opcode
      // value and in the arguments given to the base.
      this.Destination = this.GetDaliAddress(addressType, address, true);
      // Among the 16-bit commands that address gear through GetDaliAddress, no two share an
      // Opcode. When two frames go to the same Destination, this byte alone tells them apart, so a
      // new command in this group needs an Opcode not already used here.
      this.Opcode = 249;
    }
  }

  internal sealed class QueryColourValueCommand : DaliCommandBase
  {
    /// <summary>
    /// The base arguments and addressing match QueryColourTypeFeaturesCommand; only the Opcode
    /// differs, 250 instead of 249.
    /// </summary>
    public QueryColourValueCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 250;
    }
  }

  internal sealed class QueryExtendedVersionNumberCommand : DaliCommandBase
  {
    /// <summary>
    /// The 255 here is a fixed Opcode set by the class, not a caller value. It is unrelated to the
    /// byte.MaxValue that the 24-bit commands write to Instance, a different field in a differently
    /// sized frame.
    /// </summary>
    public QueryExtendedVersionNumberCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 255;
    }
  }

  /// <summary>
  /// Its Opcode 247 differs from the 243 of StoreGearFeaturesStatusCommand. That class shares the
  /// name stem but passes ExplicitModeType.None and true as its base arguments.
  /// </summary>
  internal sealed class QueryGearFeaturesStatusCommand : DaliCommandBase
  {
    public QueryGearFeaturesStatusCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 247;
    }
  }

  internal sealed class QueryRgbwafControlCommand : DaliCommandBase
  {
    /// <summary>
    /// This is the last of the Destination-mode colour queries; the classes that follow pass
    /// ExplicitModeType.None.
    /// </summary>
    public QueryRgbwafControlCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 251;
    }
  }

  /// <summary>
  /// From here on, set and step commands swap DaliCommandBase.ExplicitModeType.Destination for DaliCommandBase.ExplicitModeType.None but keep priority 5, width 16 and
  /// false for the third argument.
  /// </summary>
  internal sealed class SetTemporaryColourTemperatureCommand : DaliCommandBase
  {
    /// <summary>
    /// The constructor takes no value parameter, so the frame it builds holds only the addressing
    /// byte and the fixed Opcode 231.
    /// </summary>
    public SetTemporaryColourTemperatureCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 231;
    }
  }

  internal sealed class SetTemporaryPrimaryDimLevelCommand : DaliCommandBase
  {
    /// <summary>
    /// The PrimaryDimLevel (234), RgbDimLevel (235), WafDimLevel (236) and RgbwafControl (237)
    /// classes use consecutive Opcodes with identical base arguments. A one-digit slip therefore
    /// yields another valid command rather than an error.
    /// </summary>
    public SetTemporaryPrimaryDimLevelCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 234;
    }
  }

  internal sealed class SetTemporaryRgbDimLevelCommand : DaliCommandBase
  {
    public SetTemporaryRgbDimLevelCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 235;
    }
  }

  internal sealed class SetTemporaryRgbwafControlCommand : DaliCommandBase
  {
    public SetTemporaryRgbwafControlCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 237;
    }
  }

  internal sealed class SetTemporaryWafDimLevelCommand : DaliCommandBase
  {
    public SetTemporaryWafDimLevelCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 236;
    }
  }

  internal sealed class SetTemporaryXCoordinateCommand : DaliCommandBase
  {
    /// <summary>
    /// The X (224) and Y (225) temporary-coordinate classes differ only in Opcode. The X and Y step
    /// classes further down use 227 to 230.
    /// </summary>
    public SetTemporaryXCoordinateCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 224;
    }
  }

  internal sealed class SetTemporaryYCoordinateCommand : DaliCommandBase
  {
    public SetTemporaryYCoordinateCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 225;
    }
  }

  internal sealed class StartAutoCalibrationCommand : DaliCommandBase
  {
    /// <summary>
    /// From this class through StoreXyCoordinatePrimaryCommand, the third base argument is true
    /// while the mode stays None. The step commands after them go back to false.
    /// </summary>
    public StartAutoCalibrationCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 246;
    }
  }

  internal sealed class StoreColourTemperatureLimitCommand : DaliCommandBase
  {
    /// <summary>
    /// Every base argument matches StartAutoCalibrationCommand and the other store classes, so
    /// Opcode 242 is the only thing that sets this one apart.
    /// </summary>
    public StoreColourTemperatureLimitCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 242;
    }
  }

  internal sealed class StoreGearFeaturesStatusCommand : DaliCommandBase
  {
    public StoreGearFeaturesStatusCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 243;
    }
  }

  internal sealed class StoreTyPrimaryCommand : DaliCommandBase
  {
    /// <summary>
    /// StoreTyPrimaryCommand (240) and StoreXyCoordinatePrimaryCommand (241) take no index or
    /// value, so each frame carries just the address and the Opcode.
    /// </summary>
    public StoreTyPrimaryCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 240;
    }
  }

  internal sealed class StoreXyCoordinatePrimaryCommand : DaliCommandBase
  {
    public StoreXyCoordinatePrimaryCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 241;
    }
  }

  internal sealed class XCoordinateStepDownCommand : DaliCommandBase
  {
    /// <summary>
    /// The four step classes pass the same base arguments as the temporary-set classes and differ
    /// from each other only in Opcode: 227 and 228 for X, 229 and 230 for Y.
    /// </summary>
    public XCoordinateStepDownCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 228;
    }
  }

  internal sealed class XCoordinateStepUpCommand : DaliCommandBase
  {
    public XCoordinateStepUpCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 227;
    }
  }

  internal sealed class YCoordinateStepDownCommand : DaliCommandBase
  {
    public YCoordinateStepDownCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 230;
    }
  }

  internal sealed class YCoordinateStepUpCommand : DaliCommandBase
  {
    public YCoordinateStepUpCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 229;
    }
  }

  internal sealed class UpCommand : DaliCommandBase
  {
    /// <summary>
    /// Priority2 is the only base argument that differs from the step classes just above, which
    /// pass Priority5. This class also has the lowest fixed Opcode, 1, among the addressed 16-bit
    /// commands.
    /// </summary>
    public UpCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 1;
    }
  }

  internal sealed class VerifyShortAddressCommand : DaliCommandBase
  {
    /// <summary>
    /// Unlike the classes above, this one takes a bare short address rather than an address type
    /// and address, and it builds its own bytes without GetDaliAddress.
    /// </summary>
    public VerifyShortAddressCommand(byte shortAddress)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Source, false, CommandPriority.Priority2, 0, 16)
    {
      // Destination is a fixed byte, so the caller's address has to travel in Opcode instead.
      this.Destination = 185;
      // The low six bits of shortAddress are shifted left one place and bit 0 is set. For example,
      // 5 gives 5 & 63 = 5, shifted to 10, OR 1 gives 11. The largest input, 63, gives 127, so the
      // int result of the shift always fits back into a byte.
      this.Opcode = (byte) ((byte)(shortAddress & 63) << 1 | 1);
      // For inputs 0 to 63 the constructor returns and leaves IsValid as the base set it; 64 to
      // 255 mark the command invalid. Opcode is written before this test, so 64 still produces
      // Opcode 1 from the masked bits. IsValid, not the frame bytes, is what shows the input was
      // out of range.
      if (shortAddress < 64)
        return;
      this.IsValid = false;
    }
  }

  internal sealed class WithdrawCommand : DaliCommandBase
  {
    /// <summary>
    /// There are no parameters and both bytes are fixed, so every instance builds the same frame.
    /// Its Opcode 0 matches PingCommand's; the two are told apart only by the Destination byte (171
    /// against 173) and by their priority and fifth base argument.
    /// </summary>
    public WithdrawCommand()
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 16)
    {
      this.Destination = 171;
      this.Opcode = 0;
    }
  }

  internal sealed class WriteMemoryLocationCommand : DaliCommandBase
  {
    /// <summary>
    /// The caller's data byte goes straight into Opcode without passing through GetDaliAddress or DaliInpCommand.
    /// </summary>
    public WriteMemoryLocationCommand(byte data)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority2, 0, 16)
    {
      // Destination is fixed at 199 and the data byte fills Opcode, so this command names no gear
      // by address.
      this.Destination = 199;
      this.Opcode = data;
      // Five classes in this file set IsUsingDtr: this one, QueryLightSourceTypeCommand,
      // ResetMemoryBankCommand, SavePersistentVariablesCommand and
      // WriteMemoryLocationNoReplyCommand. No 24-bit command sets it.
      this.IsUsingDtr = true;
    }
  }

  internal sealed class GoToLastActiveLevelCommand : DaliCommandBase
  {
    /// <summary>
    /// From this class through WriteMemoryLocationNoReplyCommand, every 16-bit command passes 1 as
    /// the fifth base argument. Every command before it, and every 24-bit command, passes 0.
    /// </summary>
    public GoToLastActiveLevelCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 1, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 10;
    }
  }

  internal sealed class IdentifyDeviceCommand : DaliCommandBase
  {
    /// <summary>
    /// Priority 4 with true in the third argument. This differs from GoToLastActiveLevelCommand
    /// just above only in that flag and the Opcode value.
    /// </summary>
    public IdentifyDeviceCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority4, 1, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 37;
    }
  }

  internal sealed class PingCommand : DaliCommandBase
  {
    /// <summary>
    /// Priority 3 with DaliCommandBase.ExplicitModeType.None, as no device replies to a ping, and no address: both bytes are fixed, so
    /// every instance builds the same frame.
    /// </summary>
    public PingCommand()
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority3, 1, 16)
    {
      this.Destination = 173;
      this.Opcode = 0;
    }
  }

  internal sealed class QueryControlGearFailureCommand : DaliCommandBase
  {
    /// <summary>
    /// This second query group keeps the Destination mode and Priority5 of the colour queries and
    /// differs from them only in the fifth base argument, 1 instead of 0.
    /// </summary>
    public QueryControlGearFailureCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 1, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 170;
    }
  }

  internal sealed class QueryExtendedFadeTimeCommand : DaliCommandBase
  {
    public QueryExtendedFadeTimeCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 1, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 168;
    }
  }

  internal sealed class QueryLightSourceTypeCommand : DaliCommandBase
  {
    public QueryLightSourceTypeCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 1, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 159;
      // This is the only query in the file that sets IsUsingDtr; the other Destination-mode
      // queries leave it as the base sets it.
      this.IsUsingDtr = true;
    }
  }

  internal sealed class QueryManufacturerSpecificModeCommand : DaliCommandBase
  {
    public QueryManufacturerSpecificModeCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 1, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 166;
    }
  }

  internal sealed class QueryNextDeviceTypeCommand : DaliCommandBase
  {
    /// <summary>
    /// Opcodes 166, 167 and 168 belong to three neighbouring query classes with identical base
    /// arguments. The Opcode is the only place where a mix-up between them would show.
    /// </summary>
    public QueryNextDeviceTypeCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 1, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 167;
    }
  }

  internal sealed class QueryOperatingModeCommand : DaliCommandBase
  {
    public QueryOperatingModeCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 1, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      // Frame24Opcode158Command also writes 158 to Opcode, but in a 24-bit SyrovioInput frame with
      // Instance 192, so the two classes build different frames.
      this.Opcode = 158;
    }
  }

  internal sealed class ResetMemoryBankCommand : DaliCommandBase
  {
    /// <summary>
    /// ResetMemoryBankCommand, SetExtendedFadeTimeCommand and SetOperatingModeCommand pass
    /// identical base arguments (None, true, Priority2, 1, 16). Of the three, only this one also
    /// sets IsUsingDtr.
    /// </summary>
    public ResetMemoryBankCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 1, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 36;
      this.IsUsingDtr = true;
    }
  }

  internal sealed class SavePersistentVariablesCommand : DaliCommandBase
  {
    /// <summary>
    /// This class matches ResetMemoryBankCommand except for Priority4 and Opcode 34; both set
    /// IsUsingDtr.
    /// </summary>
    public SavePersistentVariablesCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority4, 1, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 34;
      this.IsUsingDtr = true;
    }
  }

  internal sealed class SetExtendedFadeTimeCommand : DaliCommandBase
  {
    public SetExtendedFadeTimeCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 1, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 48;
    }
  }

  internal sealed class SetOperatingModeCommand : DaliCommandBase
  {
    /// <summary>
    /// No mode value is taken, so the frame holds only the address and Opcode 35.
    /// </summary>
    public SetOperatingModeCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 1, 16)
    {
      this.Destination = this.GetDaliAddress(addressType, address, true);
      this.Opcode = 35;
    }
  }

  internal sealed class WriteMemoryLocationNoReplyCommand : DaliCommandBase
  {
    /// <summary>
    /// This differs from WriteMemoryLocationCommand only in the fifth base argument, the fixed
    /// first byte and ExplicitModeType.None, as no reply comes. The data byte is still passed
    /// through unchanged.
    /// </summary>
    public WriteMemoryLocationNoReplyCommand(byte data)
      : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 1, 16)
    {
      // Destination here is 201, against 199 in WriteMemoryLocationCommand, and the caller can
      // choose neither.
      this.Destination = 201;
      this.Opcode = data;
      this.IsUsingDtr = true;
    }
  }

  internal sealed class Frame24Value207Command : DaliCommandBase
  {
    /// <summary>
    /// The 24-bit commands pass protocol type SyrovioInput and width 24, and write through Address, Instance and
    /// Opcode instead of Destination and Opcode alone. Mixing the two setter sets with the wrong width would
    /// build the wrong frame.
    /// </summary>
    public Frame24Value207Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 24)
    {
      // The 24-bit frame takes its addressing byte in Address. None of the 24-bit constructors in
      // this file writes Destination.
      this.Address = this.GetDaliAddress(addressType, address, true);
      // The Value classes are told apart by Instance. Their bytes lie between 193 and 209, none
      // repeats, and none equals the 192 used by the Opcode classes.
      this.Instance = 207;
      // The value passes through DaliInpCommand before reaching Opcode. The Frame24SetDtr commands below write
      // their value to Opcode unchanged, so the two kinds are not interchangeable.
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24Value206Command : DaliCommandBase
  {
    /// <summary>
    /// The base arguments match Frame24Value207Command; only Instance differs, 206 against 207.
    /// </summary>
    public Frame24Value206Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 24)
    {
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 206;
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24CompareCommand : DaliCommandBase
  {
    /// <summary>
    /// The compare command takes no arguments: Address gets a fixed byte, Instance gets byte.MaxValue
    /// and Opcode gets zero.
    /// </summary>
    public Frame24CompareCommand()
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority2, 0, 24)
    {
      // This is the only parameterless 24-bit command that passes Destination mode;
      // Frame24PhysicalSelectionCommand, also parameterless, passes None.
      this.Address = 169;
      this.Instance = byte.MaxValue;
      this.Opcode = 0;
    }
  }

  internal sealed class Frame24Opcode33Command : DaliCommandBase
  {
    /// <summary>
    /// The Opcode commands share 192 in Instance and differ only in the fixed byte given to Opcode. The
    /// name of each class matches that byte.
    /// </summary>
    public Frame24Opcode33Command(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 24)
    {
      // Every 24-bit class that takes an address type calls GetDaliAddress into Address, except
      // Frame24InitialiseCommand, which puts DaliAddr's result into Opcode.
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 192;
      this.Opcode = 33;
    }
  }

  internal sealed class Frame24Value209Command : DaliCommandBase
  {
    /// <summary>
    /// Value209 and Value208 pass true as the third base argument, where Value207 and Value206 pass
    /// false. Mode, priority and width are the same for all four.
    /// </summary>
    public Frame24Value209Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 24)
    {
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 209;
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24Opcode40Command : DaliCommandBase
  {
    /// <summary>
    /// The base arguments and Instance match Frame24Opcode33Command. The Opcode classes 33, 39, 40
    /// and 129 all share None, true and Priority2.
    /// </summary>
    public Frame24Opcode40Command(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 24)
    {
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 192;
      this.Opcode = 40;
    }
  }

  internal sealed class Frame24SetDtr0Command : DaliCommandBase
  {
    /// <summary>
    /// The DTR-setting commands differ only in the byte passed to Address. The caller's value reaches
    /// Opcode without passing through DaliInpCommand.
    /// </summary>
    public Frame24SetDtr0Command(byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 24)
    {
      // Each 24-bit class with a fixed Address byte pairs it with Instance byte.MaxValue, and each
      // class that gets Address from GetDaliAddress uses 192 or a Value byte instead. A new class
      // should follow whichever pattern matches how it addresses.
      this.Address = 163;
      this.Instance = byte.MaxValue;
      this.Opcode = value;
    }
  }

  internal sealed class Frame24SetDtr1Command : DaliCommandBase
  {
    public Frame24SetDtr1Command(byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 24)
    {
      // Address 195 sets this class apart from its siblings at 163 and 197. The value is not
      // transformed, so every byte from 0 to 255 reaches Opcode as given.
      this.Address = 195;
      this.Instance = byte.MaxValue;
      this.Opcode = value;
    }
  }

  internal sealed class Frame24SetDtr2Command : DaliCommandBase
  {
    public Frame24SetDtr2Command(byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 24)
    {
      // The three SetDtr Address bytes are written as literals and nothing in the code derives one
      // from another, so each must be kept exactly as it stands.
      this.Address = 197;
      this.Instance = byte.MaxValue;
      this.Opcode = value;
    }
  }

  internal sealed class Frame24Value208Command : DaliCommandBase
  {
    /// <summary>
    /// Same base arguments as Frame24Value209Command; the Instance bytes 208 and 209 are the only
    /// difference.
    /// </summary>
    public Frame24Value208Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 24)
    {
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 208;
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24Opcode39Command : DaliCommandBase
  {
    public Frame24Opcode39Command(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 24)
    {
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 192;
      this.Opcode = 39;
    }
  }

  internal sealed class Frame24Opcode129Command : DaliCommandBase
  {
    /// <summary>
    /// The base arguments and Instance match Frame24Opcode39Command; only the fixed Opcode, 129
    /// against 39, differs.
    /// </summary>
    public Frame24Opcode129Command(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 24)
    {
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 192;
      this.Opcode = 129;
    }
  }

  internal sealed class Frame24Opcode12Command : DaliCommandBase
  {
    /// <summary>
    /// Priority 4 and false for the third argument, unlike the Address commands above, which pass
    /// priority 2 and true.
    /// </summary>
    public Frame24Opcode12Command(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 0, 24)
    {
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 192;
      this.Opcode = 12;
    }
  }

  internal sealed class Frame24Opcode13Command : DaliCommandBase
  {
    /// <summary>
    /// Frame24Opcode12Command and Frame24Opcode13Command share all base arguments, so Opcode 12
    /// against 13 is their only difference.
    /// </summary>
    public Frame24Opcode13Command(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority4, 0, 24)
    {
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 192;
      this.Opcode = 13;
    }
  }

  /// <summary>
  /// Priority3 is passed only by this class and PingCommand.
  /// </summary>
  internal sealed class Frame24InitialiseCommand : DaliCommandBase
  {
    /// <summary>
    /// This is the only command here that calls DaliAddr. Its result goes to
    /// Opcode, not Address, because Address already holds the fixed first byte.
    /// </summary>
    public Frame24InitialiseCommand(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority3, 0, 24)
    {
      this.Address = 165;
      this.Instance = byte.MaxValue;
      // Frame24ProgramShortAddressCommand forces DaliAddressType.Single, but this class keeps the
      // caller's address type and passes both values on to DaliAddr.
      this.Opcode = this.DaliAddr(addressType, address);
    }
  }

  internal sealed class Frame24PhysicalSelectionCommand : DaliCommandBase
  {
    /// <summary>
    /// The class is parameterless with ExplicitModeType.None, so, as with PingCommand, every
    /// instance builds one fixed frame: Address 189, Instance byte.MaxValue and Opcode 0.
    /// </summary>
    public Frame24PhysicalSelectionCommand()
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 24)
    {
      this.Address = 189;
      this.Instance = byte.MaxValue;
      this.Opcode = 0;
    }
  }

  internal sealed class Frame24ProgramShortAddressCommand : DaliCommandBase
  {
    /// <summary>
    /// The address type is always Short here, whatever the caller intends. The short address is the
    /// only input, and it goes through GetDaliAddress into Opcode.
    /// </summary>
    public Frame24ProgramShortAddressCommand(byte shortAddress)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority2, 0, 24)
    {
      this.Address = 183;
      this.Instance = byte.MaxValue;
      // Every GetDaliAddress call in this file passes true as the third argument; this one
      // additionally fixes the address type to DaliAddressType.Single.
      this.Opcode = this.GetDaliAddress(DaliAddressType.Single, shortAddress, true);
    }
  }

  internal sealed class Frame24Value203Command : DaliCommandBase
  {
    /// <summary>
    /// The value-carrying queries use DaliCommandBase.ExplicitModeType.Destination with priority 5. They differ only in the fixed byte
    /// given to Instance.
    /// </summary>
    public Frame24Value203Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      // These value queries take the same path as Frame24Value207Command: GetDaliAddress fills
      // Address and DaliInpCommand fills Opcode. They differ from it only in Destination mode,
      // Priority5 and their Instance byte.
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 203;
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24Value201Command : DaliCommandBase
  {
    public Frame24Value201Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      // Same base arguments and path as Frame24Value203Command; only Instance 201 differs.
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 201;
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24Value198Command : DaliCommandBase
  {
    public Frame24Value198Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 198;
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24Value196Command : DaliCommandBase
  {
    public Frame24Value196Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      // Instance 196 sets this class apart; the address and value follow the same path as the
      // other value queries.
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 196;
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24Value205Command : DaliCommandBase
  {
    public Frame24Value205Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 205;
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24Value193Command : DaliCommandBase
  {
    public Frame24Value193Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      // Instance 193 is the lowest of the Value bytes and sits just above the 192 shared by the
      // Opcode classes, so an off-by-one here would turn a value query into an Opcode-style frame
      // layout.
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 193;
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24Value194Command : DaliCommandBase
  {
    public Frame24Value194Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 194;
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24Value199Command : DaliCommandBase
  {
    /// <summary>
    /// Opcode is called twice, and the second call, with 1, is the last one made in this
    /// constructor.
    /// </summary>
    public Frame24Value199Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      // Address and Instance are filled as in the other value queries, with Instance 199.
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 199;
      this.Opcode = this.DaliInpCommand(value);
      this.Opcode = 1;
    }
  }

  internal sealed class Frame24Value200Command : DaliCommandBase
  {
    /// <summary>
    /// As in Frame24Value199Command, the last Opcode call here writes 1 after the value from DaliInpCommand.
    /// </summary>
    public Frame24Value200Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 200;
      this.Opcode = this.DaliInpCommand(value);
      this.Opcode = 1;
    }
  }

  internal sealed class Frame24Value204Command : DaliCommandBase
  {
    public Frame24Value204Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      // Same path and base arguments as the other value queries; only Instance 204 differs.
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 204;
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24Opcode154Command : DaliCommandBase
  {
    public Frame24Opcode154Command(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      // Frame24Opcode154Command and Frame24Opcode158Command are the only Instance-192 classes in
      // Destination mode; the other Opcode classes pass None.
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 192;
      this.Opcode = 154;
    }
  }

  internal sealed class Frame24Value202Command : DaliCommandBase
  {
    public Frame24Value202Command(DaliAddressType addressType, byte address, byte value)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      // This is the last of the value queries, and no other class in this file uses its Instance
      // byte 202.
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 202;
      this.Opcode = this.DaliInpCommand(value);
    }
  }

  internal sealed class Frame24Opcode158Command : DaliCommandBase
  {
    /// <summary>
    /// After the fixed 158, Opcode is called again with 1, so the last call made is the one with 1.
    /// </summary>
    public Frame24Opcode158Command(DaliAddressType addressType, byte address)
      : base(DaliProtocolType.SyrovioInput, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
    {
      // Addressing and base arguments match Frame24Opcode154Command; only the Opcode writes that
      // follow differ.
      this.Address = this.GetDaliAddress(addressType, address, true);
      this.Instance = 192;
      this.Opcode = 158;
      this.Opcode = 1;
    }
  }
}
