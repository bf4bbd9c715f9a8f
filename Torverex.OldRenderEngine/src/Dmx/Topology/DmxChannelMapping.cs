/*
 * Stores a name and a read-only view of DMX channel mapping descriptors, reusing the caller's
 * collection where possible.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace Torverex.OldRenderEngine.Dmx.Topology
{
  /// <summary>
  /// Named value mapping that holds the DMX channel mapping descriptors.
  /// </summary>
  public sealed class DmxChannelMapping : ValueDataAddressMapping
  {
    private readonly ReadOnlyCollection<DmxChannelMappingDescriptor> _descriptors;
    private readonly string _key;

    public DmxChannelMapping(string name, IEnumerable<DmxChannelMappingDescriptor> channelDescs)
    {
      // A ReadOnlyCollection is kept as it is, and a List is wrapped without copying, so later
      // changes to that list show through. Any other sequence is copied once into a new list. A
      // null argument throws from the List constructor.
      ReadOnlyCollection<DmxChannelMappingDescriptor> readOnlyCollection = channelDescs as ReadOnlyCollection<DmxChannelMappingDescriptor>;
      if (readOnlyCollection == null)
        readOnlyCollection = (channelDescs as List<DmxChannelMappingDescriptor> ?? new List<DmxChannelMappingDescriptor>(channelDescs)).AsReadOnly();
      _descriptors = readOnlyCollection;
      _key = name;
    }

    public string Name
    {
      get { return _key; }
    }

    /// <summary>
    /// Gets the channel mapping descriptors of this mapping.
    /// </summary>
    public ReadOnlyCollection<DmxChannelMappingDescriptor> Channels
    {
      get { return _descriptors; }
    }
  }
}
