using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Content;
using Torverex.Devices.Contracts.Internal.Rendering;

namespace Torverex.OldRenderEngine.Dmx.Topology
{
  internal sealed class ByteDeviceFunctionDescriptor : DeviceFunctionChannelDescriptor
  {
    public ChannelType ChannelType { get; }

    private ByteDeviceFunctionDescriptor(ChannelType channelType)
    {
      ChannelType = channelType;
    }

    //--cache starts
    private static readonly Dictionary<ChannelType, ByteDeviceFunctionDescriptor> _descsByType = new Dictionary<ChannelType, ByteDeviceFunctionDescriptor>();

    /// <summary>
    /// Creates (or returns an existing) descriptor object for the given rendering channels of the IDeviceFunction.
    /// </summary>
    /// <param name="channelType">Channel type like Intensity, Red, Spot.</param>
    /// <returns>Reference to a descriptor (always the same object for the same channel type)</returns>
    public static ByteDeviceFunctionDescriptor GetDescriptionByChannelType(ChannelType channelType)
    {
      ByteDeviceFunctionDescriptor desc;
      // Same channel type always yields the same instance, so descriptors can be compared by
      // reference.
      if (!_descsByType.TryGetValue(channelType, out desc))
      {
        desc = new ByteDeviceFunctionDescriptor(channelType);
        _descsByType.Add(channelType, desc);
      }
      return desc;
    }
    //--cache ends
  }
}
