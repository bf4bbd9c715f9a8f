/*
 * Describes an input signal event for the SyrovioInput protocol. The constructor fixes that
 * protocol type in the base class and widens the uint value and its range to the base's ulong
 * fields. SignalType records which kind of input fired. PushValue reads Value as a push code only
 * when the input is a button.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
  /// <summary>Syrovio.</summary>
  public class DaliOsmInputSignalEventArgs : DaliInputSignalEventArgs
  {
    /// <summary>
    /// All three enums are byte-backed.
    /// </summary>
    public enum InputSignalType : byte
    {
      None,
      Button,
      MotionDetector,
      LightSensor,
    }

    public enum PushValueType : byte
    {
      None,
      ShortPush,
      LongPushStart,
      LongPushStop,
      DoublePress,
      SwitchOff,
      SwitchOn
    }

    public enum MotionValueType : byte
    {
      None,
      Motion
    }

    /// <summary>InputSignalType.</summary>
    InputSignalType m_SignalType;

    /// <summary>Constructor.</summary>
    public DaliOsmInputSignalEventArgs(InputSignalType signalType, Guid lineEngineId, Guid deviceId,
      byte shortAddress, ushort eventValue, uint value, uint valueMin, uint valueMax, byte resolution)
      : base(lineEngineId, deviceId, Interfaces.Dali.DaliProtocolType.SyrovioInput, shortAddress, eventValue, value, valueMin, valueMax, resolution)
    {
      // SignalType stays settable after construction, and changing it changes what PushValue
      // returns.
      SignalType = signalType;
    }

    /// <summary>SignalType.</summary>
    public InputSignalType SignalType
    {
      get { return m_SignalType; }
      set { m_SignalType = value; }
    }

    /// <summary>PushValue.</summary>
    public PushValueType PushValue
    {
      get
      {
        // For motion detectors, light sensors or None, PushValue returns None without looking at
        // Value.
        if(SignalType != InputSignalType.Button)
        {
          return PushValueType.None;
        }
            
        return UIntToPushValueType(Value);
      }
    }

    /// <summary>UIntToPushValueType.</summary>
    public static PushValueType UIntToPushValueType(ulong value)
    {
      PushValueType aReturn;
      // Maps the raw code to a push kind: for example, Value 4 gives LongPushStart and 9 gives
      // SwitchOff. Codes not listed, such as 0, 2, 3, 5, 6 or anything above 10, give None.
      switch (value)
      {
        case 1: aReturn = PushValueType.ShortPush; break;
        case 4: aReturn = PushValueType.LongPushStart; break;
        case 7: aReturn = PushValueType.LongPushStop; break;
        case 8: aReturn = PushValueType.DoublePress; break;
        case 9: aReturn = PushValueType.SwitchOff; break;
        case 10: aReturn = PushValueType.SwitchOn; break;
        default:
          aReturn = PushValueType.None;
          break;
      }
      return aReturn;
    }
  }
}
