using System;

namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
  /// <summary>Base class for dali input signal event arguments.</summary>
  public abstract class DaliInputSignalEventArgs : EventArgs
  {
    /// <summary>LineEngineId.</summary>
    public readonly Guid LineEngineId;

    /// <summary>DeviceId.</summary>
    public readonly Guid DeviceId;

    /// <summary>ProtocolType.</summary>
    public readonly Interfaces.Dali.DaliProtocolType ProtocolType;

    /// <summary>ShortAddress to retrieve InputFunction in DaliCommandEngine.</summary>
    public readonly byte ShortAddress;

    /// <summary>Value</summary>
    public readonly ulong Value;

    /// <summary>Minimum</summary>
    public readonly ulong ValueMin;

    /// <summary>Maximum</summary>
    public readonly ulong ValueMax;

    /// <summary>Resolution</summary>
    public readonly byte Resolution;
    
    /// <summary>EventValue</summary>
    public readonly ushort EventValue;

    /// <summary> Protected constructor for these base class. </summary>
    protected DaliInputSignalEventArgs(Guid lineEngineId, Guid deviceId, Interfaces.Dali.DaliProtocolType protocolType, byte shortAddress, 
      ushort eventValue, ulong value, ulong valueMin, ulong valueMax, byte resolution)
    {
      // All fields are readonly, so an instance cannot change after it is raised. Nothing here
      // checks that Value lies between ValueMin and ValueMax.
      LineEngineId = lineEngineId;
      DeviceId = deviceId;
      ProtocolType = protocolType;
      ShortAddress = shortAddress;
      EventValue = eventValue;
      Value = value;
      ValueMin = valueMin;
      ValueMax = valueMax;
      Resolution = resolution;
    }
  }
}
