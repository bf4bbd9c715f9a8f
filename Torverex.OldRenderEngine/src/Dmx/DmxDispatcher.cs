/*
 * Engine module that keeps the registered DMX output interfaces with their port-to-universe
 * mappings and pushes each rendered DMX frame to them. Mapping edits only change a list under
 * _mappingLock and raise _mappingsChanged. DispatchOutput holds _dispatchLock, rebuilds an
 * immutable DmxDispatchSnapshot from that list and the current topology when either has changed,
 * and then dispatches through it. Screenshots and the Enabled switch also take _dispatchLock, so
 * neither overlaps a dispatch. Where both locks are held, _dispatchLock is taken first.
 */
using System;
using System.Collections.Generic;
using A;
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Contracts.Internal.eDMX;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;

namespace Torverex.OldRenderEngine.Dmx
{
  public sealed class DmxDispatcher : EngineModule
  {
    #region Fields

    /// <summary>
    /// Set by each edit of the interface mappings and cleared when a snapshot is rebuilt; it makes
    /// the next DispatchOutput rebuild even if the topology is unchanged.
    /// </summary>
    private bool _mappingsChanged;
    private readonly List<DispatchableDmxInterface> _interfaceMappings = new(); // interfaces and their associated universe mappings
    /// <summary>
    /// Replaced only inside DispatchOutput; it stays null until the first pass that finds both a
    /// topology and a render result.
    /// </summary>
    private DmxDispatchSnapshot _currentSnapshot;
    private DmxRendererConfiguration _lastTopology;

    private readonly object _mappingLock = new();
    private readonly object _dispatchLock = new();

    private volatile bool _enabled = true;

    private readonly List<IDmxProcessor> _processors = new(); // dmx processors

    #endregion

    #region Constructor

    public DmxDispatcher()
      : base("DmxDispatcher")
    {
    }

    #endregion
    #region Properties

    /// <summary>
    /// Enables / disables output of this <see cref="DmxDispatcher"/> instance.
    /// </summary>
    public bool Enabled
    {
      get => _enabled;
      set
      {
        // Taking _dispatchLock makes the setter wait for a running dispatch, and every later
        // DispatchOutput reads the new value.
        if (_enabled == value) return;
        lock (_dispatchLock)
        {
          _enabled = value;
        }
      }
    }

    #endregion

    #region Methods
    public void Clear()
    {
      lock (_mappingLock)
      {
        _interfaceMappings.Clear();
        // With an empty mapping list, the next rebuild produces a snapshot with no interfaces, so
        // only processors still receive frames.
        _mappingsChanged = true;
      }
    }

    public void TakeScreenshot(int index)
    {
      lock (_dispatchLock)
      {
        DmxDispatchSnapshot snapshot = _currentSnapshot;
        if (snapshot == null)
        {
          // Before the first successful rebuild no snapshot exists, and the call does nothing.
          return;
        }

        snapshot.TakeScreenshot(index);
      }
    }
    #endregion

    #region Implementation of EngineModule

    public override void Initialize() { }

    public override void Deinitialize()
    {
      Clear();
    }

    public override void UpdateStage(IStageState state) { }

    public override void RenderOutput(IStageState state) { }

    public override void DispatchOutput(long outputTime, IStageState state)
    {
      lock (_dispatchLock)
      {
        DmxRendererConfiguration topology = state.FindDetail(DmxRendererConfiguration.Key) as DmxRendererConfiguration;
        DmxRenderResult outputData = state.FindDetail(DmxRenderResult.Key) as DmxRenderResult;
        // Without both the topology and the render result in the stage state, nothing is sent and
        // the snapshot is left as it was.
        if (topology == null || outputData == null)
        {
          return;
        }

        lock (_mappingLock)
        {
          // A rebuild happens when mappings were edited or the topology differs from the one used
          // last pass; otherwise the previous snapshot is reused.
          if (_mappingsChanged || _lastTopology != topology)
          {
            _currentSnapshot = CreateSnapshot(topology);
            _lastTopology = topology;
            _mappingsChanged = false;
          }
        }

        DmxDispatchSnapshot snapshot = _currentSnapshot;
        // The rebuild above runs even while disabled, so re-enabling sends with current mappings
        // on the very next pass.
        if (snapshot == null || !_enabled)
        {
          return;
        }

        snapshot.Dispatch(outputData, outputTime);
      }
    }

    public override IStageStateDetail CreateStageStateDetail()
    {
      return null;
    }

    public override void BeginStateDetailInit() { }

    public override void InitStageStateDetail(IStageState state) { }

    public override void EndStateDetailInit() { }

    #endregion
    #region Internal

    public void RegisterDmxProcessors(IEnumerable<IDmxProcessor> processors)
    {
      foreach (IDmxProcessor item in processors)
      {
        // Duplicates are skipped. Nothing sets _mappingsChanged here, so new processors reach
        // output only when the next snapshot is built for another reason.
        if (!_processors.Contains(item))
        {
          _processors.Add(item);
        }
      }
    }

    internal DispatchableDmxInterface AddInterface(IDmxInterface dmxInterface)
    {
      DispatchableDmxInterface item = new(this, dmxInterface);
      lock (_mappingLock)
      {
        _interfaceMappings.Add(item);
        _mappingsChanged = true;
      }
      return item;
    }

    internal IEnumerable<DispatchableDmxInterface> AddInterfaces(IEnumerable<ITorverexDmxRdmInterface> interfaces)
    {
      List<DispatchableDmxInterface> list = new();
      lock (_mappingLock)
      {
        foreach (ITorverexDmxRdmInterface item2 in interfaces)
        {
          DispatchableDmxInterface item = new(this, item2);
          _interfaceMappings.Add(item);
          list.Add(item);
        }
        // An empty input adds nothing and leaves the flag as it was, so no rebuild is forced.
        _mappingsChanged |= list.Count > 0;
      }
      return list;
    }

    internal void RemoveInterface(DispatchableDmxInterface mapping)
    {
      lock (_mappingLock)
      {
        bool num = _interfaceMappings.Remove(mapping);
        // Only a mapping that was actually in the list marks a change.
        _mappingsChanged |= num;
      }
    }

    internal void RemoveInterfaces(IEnumerable<DispatchableDmxInterface> mappings)
    {
      lock (_mappingLock)
      {
        foreach (DispatchableDmxInterface item in mappings)
        {
          bool num = _interfaceMappings.Remove(item);
          _mappingsChanged |= num;
        }
      }
    }

    internal void MapUniverse(DispatchableDmxInterface mapping, int port, DmxOutputUniverse universe)
    {
      lock (_mappingLock)
      {
        // The port change happens under _mappingLock, so it cannot interleave with a snapshot
        // rebuild, which reads mapping.Universes under the same lock.
        mapping.InternalMapUniverse(port, universe);
        _mappingsChanged = true;
      }
    }

    internal void UnmapUniverse(DispatchableDmxInterface mapping, int port)
    {
      lock (_mappingLock)
      {
        mapping.InternalUnMapUniverse(port);
        _mappingsChanged = true;
      }
    }

    /// <summary>
    /// Called under _mappingLock. It copies the interfaces and processors into new arrays and turns
    /// each port's universe into its index in topology.Universes, found by linear search. A
    /// universe the topology does not contain gives -1. Example: topology [U0, U1, U2] and an
    /// interface with ports [U2, U7] give [2, -1].
    /// </summary>
    private DmxDispatchSnapshot CreateSnapshot(DmxRendererConfiguration topology)
    {
      DmxOutputUniverse[] universes = topology.Universes;
      int num2 = _interfaceMappings.Count;
      IDmxInterface[] array = new IDmxInterface[num2];
      int[][] array2 = new int[num2][];
      for (int num3 = 0; num3 < num2; num3++)
      {
        DispatchableDmxInterface mapping = _interfaceMappings[num3];
        DmxOutputUniverse[] universes2 = mapping.Universes;
        int num4 = universes2.Length;
        array2[num3] = new int[num4];
        array[num3] = mapping.Interface;
        for (int i = 0; i < num4; i++)
        {
          DmxOutputUniverse dmxOutputUniverse = universes2[i];
          array2[num3][i] = -1;
          for (int j = 0; j < universes.Length; j++)
          {
            if (universes[j] == dmxOutputUniverse)
            {
              array2[num3][i] = j;
              break;
            }
          }
        }
      }
      return new DmxDispatchSnapshot(array, _processors.ToArray(), array2);
    }
    #endregion
  }
}
