using System;

namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
  /// <summary>
  /// Dali devices event arguments.
  /// </summary>
  public class DaliDevicesEventArgs : EventArgs
  {
    /// <summary>
    /// EventType.
    /// </summary>
    public enum DevicesEventType
    {
      /// <summary>None.</summary>
      None,
      /// <summary>Add.</summary>
      Add,
      /// <summary>Remove.</summary>
      Remove,
      /// <summary>Clear.</summary>
      Clear,
      /// <summary>Found.</summary>
      Found,
      /// <summary>Lost.</summary>
      Lost,
      /// <summary>DeviceTypesDoesNotMatchWithConfig.</summary>
      DeviceTypesDoesNotMatchWithConfig,
      /// <summary>CollisionDetectedChanged.</summary>
      CollisionDetectedChanged,
      /// <summary>IsWaitForUpdateChanged.</summary>
      IsWaitForUpdateChanged,

      /// <summary>
      /// A configured device got its short address on the line.
      /// </summary>
      ShortAddressSet,

      /// <summary>
      /// A configured device lost its short address on the line.
      /// </summary>
      ShortAddressDelete,
    }

    /// <summary>DataMembers.</summary>
    private readonly Guid m_LineEngineId;
    /// <summary>DataMembers.</summary>
    private readonly Guid m_DeviceId;
    /// <summary>DataMembers.</summary>
    private readonly DevicesEventType m_EventType;
    /// <summary>DataMembers.</summary>
    private readonly Interfaces.Dali.DaliProtocolType m_ProtocolType;
    /// <summary>DataMembers.</summary>
    private readonly byte m_ShortAddress;
    /// <summary>DataMembers.</summary>
    private readonly byte m_InstanceNo;
    /// <summary>DataMembers.</summary>
    private readonly byte m_LineNo;
    /// <summary>DataMembers.</summary>
    private readonly DaliDeviceType m_DeviceType;
    /// <summary>DataMembers.</summary>
    private readonly bool m_IsCollisionDetected;

    /// <summary>Constructor.</summary>
    /// <param name="eventType">EventType.</param>
    /// <param name="lineEngineId">LineEngineId.</param>
    /// <param name="deviceId">DeviceId.</param>
    /// <param name="lineNo">LineNo.</param>
    /// <param name="protocolType">ProtocolType.</param>
    /// <param name="shortAddress">ShortAddress.</param>
    /// <param name="deviceType">DeviceType.</param>
    /// <param name="isCollisionDetected">IsCollisionDetected.</param>
    /// <param name="instanceNo">InstanceNo, default value is 255.</param>
    public DaliDevicesEventArgs(DevicesEventType eventType, Guid lineEngineId, Guid deviceId, byte lineNo,
      Interfaces.Dali.DaliProtocolType protocolType, byte shortAddress, DaliDeviceType deviceType, bool isCollisionDetected, byte instanceNo = 255)
    {
      // The instance number defaults to 255 when the caller gives none, so the lowest byte of
      // DeviceAddressKey is then 255.
      m_EventType = eventType;
      m_LineEngineId = lineEngineId;
      m_DeviceId = deviceId;
      m_LineNo = lineNo;
      m_ProtocolType = protocolType;
      m_ShortAddress = shortAddress;
      m_InstanceNo = instanceNo;
      m_DeviceType = deviceType;
      m_IsCollisionDetected = isCollisionDetected;
    }

    /// <summary>LineEngineId.</summary>
    public Guid LineEngineId
    {
      get { return m_LineEngineId; }
    }

    /// <summary>DeviceId.</summary>
    public Guid DeviceId
    {
      get { return m_DeviceId; }
    }

    /// <summary>EventType.</summary>
    public DevicesEventType EventType
    {
      get { return m_EventType; }
    }

    /// <summary>ProtocolType.</summary>
    public Interfaces.Dali.DaliProtocolType ProtocolType
    {
      get { return m_ProtocolType; }
    }

    /// <summary>ShortAddress.</summary>
    public byte ShortAddress
    {
      get { return m_ShortAddress; }
    }

    /// <summary>InstanceNo.</summary>
    public byte InstanceNo
    {
      get { return m_InstanceNo; }
    }

    /// <summary>LineNo.</summary>
    public byte LineNo
    {
      get { return m_LineNo; }
    }

    /// <summary>DeviceType.</summary>
    public DaliDeviceType DeviceType
    {
      get { return m_DeviceType; }
    }

    /// <summary>IsCollisionDetected.</summary>
    public bool IsCollisionDetected
    {
      get { return m_IsCollisionDetected; }
    }

    /// <summary> Unique 32 bit key built from the protocol type (8bit), the short address and the channel number. </summary>
    public static uint ToDeviceAddressKey(Interfaces.Dali.DaliProtocolType protocolType, byte shortAddress, byte channelNo)
    {
      // Layout is protocol type in bits 16-23, short address in bits 8-15 and channel in bits 0-7;
      // bits 24-31 stay zero. Example: protocol 2, address 5, channel 3 gives 0x00020503. Only the
      // low 8 bits of the protocol type survive the byte cast, so two protocol values that differ
      // only above bit 7 would share a key.
      return ((uint)(byte)protocolType << 16) | ((uint)shortAddress << 8) | channelNo;
    }

    /// <summary>
    /// Key of this device built from ProtocolType, ShortAddress and InstanceNo, with InstanceNo
    /// used as the channel number.
    /// </summary>
    public uint DeviceAddressKey
    {
      get 
      {
        // Events raised without an instance number get channel 255 here, so they do not share a
        // key with channel 0 of the same address.
        return ToDeviceAddressKey(ProtocolType, ShortAddress, InstanceNo);
      }
    }
  }
}
