using System;
using System.Collections.Generic;
using Torverex.Base;

namespace Torverex.OldRenderEngine.Dmx
{
  /// <summary>
  /// Describes one output universe on a bus: its length, plus a lazily created set of channel
  /// mappings for each mapping type.
  /// </summary>
  public sealed class DmxOutputUniverseSpec
  {
    #region Constructor
    internal DmxOutputUniverseSpec(DmxOutputUniverseSpecs manager, int length, Guid id)
    {
      _manager = manager;
      _length = length;
      Id = id;
    }
    #endregion

    #region Fields

    private int _length;
    public Guid Id;
    private readonly DmxOutputUniverseSpecs _manager;
    private readonly Dictionary<DmxChannelMappingType, DmxChannelMappings> _channelMappings = new();

    #endregion

    #region Properties

    /// <summary>
    /// Gets the owning <see cref="DmxOutputUniverseSpecs"/> manager object.
    /// </summary>
    public DmxOutputUniverseSpecs Manager => _manager;

    /// <summary>
    /// Gets / sets the DMX length for this universe spec.
    /// </summary>
    public int Length
    {
      get => _length;
      // The change is bracketed by the manager's Lock/Unlock calls, like the other edits, so observers see
      // one update.
      set {
        Manager.Lock();
        _length = value;
        Manager.Unlock();
      }
    }

    /// <summary>
    /// Gets the channel mappings of this universe spec.
    /// </summary>
    public DmxChannelMappings GetChannelMappings(DmxChannelMappingType channelMappingType)
    {
      // Even a read is bracketed, because the first request creates and stores a new mappings set.
      Manager.Lock();
      if (!_channelMappings.TryGetValue(channelMappingType, out var value))
      {
        value = new DmxChannelMappings(this, channelMappingType);
        _channelMappings[channelMappingType] = value;
      }
      Manager.Unlock();
      return value;
    }
    #endregion
  }
}
