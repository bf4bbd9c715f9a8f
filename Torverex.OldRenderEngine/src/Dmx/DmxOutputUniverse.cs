using System;
using System.Collections.Generic;
using System.Linq;
using A;

namespace Torverex.OldRenderEngine.Dmx
{
  /// <summary>
  /// A universe whose edits go through its render module. Merge data is cached and rebuilt only
  /// after an invalidation.
  /// </summary>
  public sealed class DmxOutputUniverse
  {
    #region Fields

    private volatile int _length;
    private volatile bool _dirty;
    private volatile DmxRenderPart[] _mergeData;
    public Guid Id;
    private readonly IDmxRenderer _renderModule;
    private readonly List<RID> _rendererData = new(4);

    #endregion
    #region Constructor

    internal DmxOutputUniverse(IDmxRenderer renderModule, int length, Guid id)
    {
      _renderModule = renderModule;
      _length = length;
      Id = id;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets / sets the size of this universe in byte.
    /// </summary>
    public int Length
    {
      get => _length;
      // The setter does not write _length directly: the render module decides, and SetLength
      // applies the change.
      set => RenderModule.SetUniverseLength(this, value);
    }

    /// <summary>
    /// Gets the render module that owns this universe.
    /// </summary>
    public IDmxRenderer RenderModule => _renderModule;

    #endregion

    #region Methods

    /// <summary>
    /// Maps one or more channels onto a DMX address.
    /// </summary>
    /// <param name="channels">The channels to map.</param>
    /// <param name="dmxBaseAddresses">The base DMX address of the channels' function (or instance).</param>
    /// <param name="dmxChannelOffsets">The DMX address' offset inside the function.</param>
    /// <param name="renderer">The renderer this universe is mapped to.</param>
    public void MapChannels(int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets, IDmxDataRenderer renderer)
    {
      RenderModule.MapChannels(this, channels, dmxBaseAddresses, dmxChannelOffsets, renderer);
    }

    /// <summary>
    /// Unmaps one or more channels from their DMX addresses.
    /// </summary>
    /// <param name="channels">The channels to unmap</param>
    /// <param name="dmxBaseAddresses">The base DMX address of the channels' function (or instance).</param>
    /// <param name="dmxChannelOffsets">The DMX address' offset inside the function.</param>
    /// <param name="renderer">The renderer this universe is mapped to.</param>
    public void UnMapChannels(int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets, IDmxDataRenderer renderer)
    {
      RenderModule.UnMapChannels(this, channels, dmxBaseAddresses, dmxChannelOffsets, renderer);
    }

    /// <summary>
    /// Unmaps all channels of the specified render data.
    /// </summary>
    /// <param name="renderer">The renderer to unmap all channels.</param>
    public void UnMapAllChannels(IDmxDataRenderer renderer)
    {
      RenderModule.UnMapAllChannels(this, renderer);
    }
    #endregion

    #region Internal

    internal void AddChannelMapping(int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets, IDmxDataRenderer renderer)
    {
      GetRendererData(renderer).Add(channels, dmxBaseAddresses, dmxChannelOffsets);
      Invalidate();
    }

    internal void RemoveChannelMapping(int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets, IDmxDataRenderer renderer)
    {
      GetRendererData(renderer).Remove(channels, dmxBaseAddresses, dmxChannelOffsets);
      Invalidate();
    }

    internal void RemoveAllChannelMappings(IDmxDataRenderer renderer)
    {
      // Invalidates only when the renderer actually had mappings to remove.
      if (GetRendererData(renderer).RemoveAll())
      {
        Invalidate();
      }
    }

    /// <summary>
    /// Every renderer's data is refreshed after a length change, because it depends on the universe
    /// size.
    /// </summary>
    internal void SetLength(int length)
    {
      if (_length != length)
      {
        _length = length;
        foreach (RID item in _rendererData)
        {
          item.MarkForRebuild();
        }
        Invalidate();
      }
    }

    internal DmxRenderPart[] GetMergeData()
    {
      if (_dirty)
      {
        int count = _rendererData.Count;
        var list = new List<DmxRenderPart>(count);
        for (int i = 0; i < count; i++)
        {
          DmxRenderPart item = _rendererData[i].GetRenderPart();
          if (item != null)
          {
            list.Add(item);
          }
        }
        // An empty result is stored as null, not as an empty array, so callers must check for
        // null.
        _mergeData = ((list.Count > 0) ? Enumerable.ToArray(list) : null);
        // _dirty is cleared after _mergeData is written, so a concurrent Invalidate made during
        // the rebuild may be lost.
        _dirty = false;
      }
      return _mergeData;
    }
    #endregion

    #region Private

    private RID GetRendererData(IDmxDataRenderer renderer)
    {
      foreach (RID item2 in _rendererData)
      {
        if (item2.Renderer == renderer)
        {
          return item2;
        }
      }
      // Renderer data is created on first use and kept after it becomes empty; it is matched by
      // reference.
      RID item = new(this, renderer);
      _rendererData.Add(item);
      return item;
    }

    private void Invalidate()
    {
      _mergeData = null;
      _dirty = true;
    }
    #endregion
  }
}
