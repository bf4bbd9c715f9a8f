/*
 * Hands out one shared descriptor per ChannelType, created on first request and cached in a static
 * dictionary. Later calls for the same type return that same instance.
 */
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Rendering;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Dmx.Topology
{
  internal sealed class ChannelTypeFunctionDescriptor : DeviceFunctionChannelDescriptor
  {
    private static readonly Dictionary<ChannelType, ChannelTypeFunctionDescriptor> _descriptors =
      new Dictionary<ChannelType, ChannelTypeFunctionDescriptor>();
    private readonly ChannelType _channelType;

    /// <summary>
    /// The constructor is private, so Get is the only way to obtain an instance and the
    /// one-per-type rule holds.
    /// </summary>
    private ChannelTypeFunctionDescriptor(ChannelType channelType)
    {
      _channelType = channelType;
    }

    public ChannelType ChannelType
    {
      get { return _channelType; }
    }

    public static ChannelTypeFunctionDescriptor Get(ChannelType channelType)
    {
      ChannelTypeFunctionDescriptor descriptor;
      if (!_descriptors.TryGetValue(channelType, out descriptor))
      {
        descriptor = new ChannelTypeFunctionDescriptor(channelType);
        _descriptors.Add(channelType, descriptor);
      }

      return descriptor;
    }
  }
}
