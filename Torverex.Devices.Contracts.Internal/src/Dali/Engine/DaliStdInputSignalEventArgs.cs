/*
 * Describes an input signal event for the standard DaliInput protocol. It fixes that protocol type
 * in the base class and passes Guid.Empty as DeviceId, so the source is identified by InstanceId
 * together with InstanceNo and InstanceType.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
  public class DaliStdInputSignalEventArgs : DaliInputSignalEventArgs
  {
    /// <summary>InstanceNo.</summary>
    public readonly byte InstanceNo;

    /// <summary>InstanceType.</summary>
    public readonly byte InstanceType;
    
    /// <summary>InstanceId to retrieve InputFunction in DaliCommandEngine.</summary>
    public readonly Guid InstanceId;

    public DaliStdInputSignalEventArgs(Guid lineEngineId, Guid instanceId, byte shortAddress, byte instanceNo, byte instanceType,
      ushort eventValue, ulong value, ulong valueMin, ulong valueMax, byte resolution)
      : base(lineEngineId, Guid.Empty, Interfaces.Dali.DaliProtocolType.DaliInput, shortAddress, eventValue, value, valueMin, valueMax, resolution)
    {
      InstanceId = instanceId;
      InstanceNo = instanceNo;
      InstanceType = instanceType;
    }
  }
}
