using System;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.OldRenderEngine.Dmx
{
  /// <summary>
  /// Describes a change to a DMX mapping. Setters are internal, so only this assembly fills in the
  /// fields.
  /// </summary>
  public sealed class DmxMappingEventArgs : EventArgs
  {
    #region Fields

    private DmxMappingEventKind _kind;
    private DmxOutputUniverseSpec _universe;
    /// <summary>
    /// This is stored as given; the shown code does not check its range.
    /// </summary>
    private int _dmxStartChannel;
    private IDeviceFunction _function;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the mapping event kind.
    /// </summary>
    public DmxMappingEventKind Kind
    {
      get => _kind;
      internal set => _kind = value;
    }

    /// <summary>
    /// Gets the associated universe specification for this event.
    /// </summary>
    public DmxOutputUniverseSpec Universe
    {
      get => _universe;
      internal set => _universe = value;
    }

    /// <summary>
    /// Gets the DMX start channel.
    /// </summary>
    public int DmxStartChannel
    {
      get => _dmxStartChannel;
      internal set => _dmxStartChannel = value;
    }

    /// <summary>
    /// Gets the mapped device function.
    /// </summary>
    public IDeviceFunction Function
    {
      get => _function;
      internal set => _function = value;
    }

    #endregion
  }
}
