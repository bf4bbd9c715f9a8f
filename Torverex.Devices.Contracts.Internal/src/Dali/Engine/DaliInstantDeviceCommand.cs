namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
  /// <summary> Command that is sent instantly to a dali device. </summary>
  public class DaliInstantDeviceCommand
  {
    /// <summary>
    /// The Base values act on the engine or device state, the Std values on DALI device commands,
    /// and the StdDt8 values on colour commands.
    /// </summary>
    public enum InstantCommandType
    {
      None,
      BaseIdentify,
      BaseToggleOnOff,

      BaseSetAllDevicesStateOffline,
      BaseMarkAllDeviceForRefreshState,

      StdSetArcValue,
      StdSetFadeTime,
      StdSetFadeRate,
      StdSetMinLevel,
      StdSetMaxLevel,
      StdSetPowerOnLevel,
      StdSetSystemFailureLevel,
      StdSetDimmingCurve,
      StdOn,
      StdOff,
      StdUp,
      StdDown,
      StdStepUp,
      StdStepDown,
      StdStepDownAndOff,
      StdOnAndStepUp,
      StdRecallMaxLevel,
      StdRecallMinLevel,
      StdGoToLastActiveLevel,
      StdGoToScene,
      StdSetMemberOfGroups,

      StdDt8SetColorTemperature,
      StdDt8SetMinColorTemperature,
      StdDt8SetMaxColorTemperature,
      StdDt8SetColorHsl,

      /// <summary>
      /// Direct arc power of a DT8 gear; ExtraData bit 1: ACTIVATE the colour first, any bit set:
      /// ENABLE DEVICE TYPE 8 before the level.
      /// </summary>
      StdDt8SetArcValue,
      /// <summary>
      /// Switches the device notifications of a device on the line on (value 1) or off (0).
      /// </summary>
      NotificationsEnabled
    }

    public readonly Interfaces.Dali.DaliProtocolType ProtocolType;
    public readonly DaliAddressType AddressType;
    public readonly byte Address;
    public readonly InstantCommandType CommandType;
    /// <summary>
    /// A single 32-bit value that the ValueAs properties read as bytes or as a short, depending on
    /// what the command needs.
    /// </summary>
    readonly uint m_Value;
    public readonly int ExtraData;

    public DaliInstantDeviceCommand(Interfaces.Dali.DaliProtocolType protocolType, DaliAddressType addressType, byte address,
      InstantCommandType commandType, uint value, int extraData = 0)
    {
      ProtocolType = protocolType;
      AddressType = addressType;
      Address = address;
      CommandType = commandType;
      m_Value = value;
      ExtraData = extraData;
    }

    public byte ValueAsByte0
    {
      // Byte 0 is the least significant byte. Example: value 0x11223344 gives 0x44 here and 0x11
      // from ValueAsByte3.
      get { return (byte)((ValueAsUint >> 0) & 0xFF); }
    }

    public byte ValueAsByte1
    {
      get { return (byte)((ValueAsUint >> 8) & 0xFF); }
    }

    public byte ValueAsByte2
    {
      get { return (byte)((ValueAsUint >> 16) & 0xFF); }
    }

    public byte ValueAsByte3
    {
      get { return (byte)((ValueAsUint >> 24) & 0xFF); }
    }

    public short ValueAsShort
    {
      // Keeps only the low 16 bits. A low word of 0x8000 or higher comes out negative, so 0xFFFF
      // reads as -1.
      get { return (short)((ValueAsUint >> 0) & 0xFFFF); }
    }

    public uint ValueAsUint
    {
      get { return m_Value; }
    }
  }
}
