/*
 * Stores per-universe data keyed by universe id. Each dictionary access takes _syncRoot, and
 * storing an item replaces any earlier item with the same id.
 */
using System;
using System.Collections.Generic;
using A;

namespace Torverex.OldRenderEngine.Dmx
{
  internal sealed class DmxOutputMappingData : IDisposable
  {
    #region Fields
    private readonly Dictionary<Guid, BID> _dataByUniverse;
    private readonly object _syncRoot = new();
    #endregion

    #region Constructor

    public DmxOutputMappingData()
    {
      _dataByUniverse = new();
    }

    #endregion

    #region Implementation of IDisposable

    public void Dispose()
    {
    }

    #endregion
    #region Internal

    internal int Count
    {
      get
      {
        if (_dataByUniverse != null)
        {
          lock (_syncRoot)
          {
            return _dataByUniverse.Count;
          }
        }

        return 0;
      }
    }

    internal void Set(BID data)
    {
      // Null is ignored rather than stored.
      if (data == null)
      {
        return;
      }
      lock (_syncRoot)
      {
        // Last write wins: an item whose UniverseId is already present replaces the stored one.
        _dataByUniverse[data.UniverseId] = data;
      }
    }

    internal bool TryGet(Guid universeId, out BID data)
    {
      lock (_syncRoot)
      {
        return _dataByUniverse.TryGetValue(universeId, out data);
      }
    }

    internal void Remove(Guid universeId)
    {
      lock (_syncRoot)
      {
        // Removing an id that is not present does nothing.
        _dataByUniverse.Remove(universeId);
      }
    }
    #endregion
  }
}
