/*
 * Keeps one DMX universe per DMX bus in the system model and, on each render pass, merges
 * externally supplied channel data into the rendered DMX buffers before passing them on to
 * listeners. Callers register data with StartMergeUniverse, by universe id or by bus name, and
 * withdraw it with StopMergeUniverse. RenderOutput reads the DMX config and render result from the
 * stage state, merges, then raises DmxOutputMerged and Rendered. Bus creation, bus deletion and
 * attribute changes only mark the universe list stale. The list is rebuilt on the next read of
 * Universes, and name lookups depend on that rebuilt list.
 */
using Torverex.Contracts.Dmx;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Engine;
using Torverex.Dali.Annotations;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.OldRenderEngine.Engine.Core;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Torverex.OldRenderEngine.Dmx
{
  /// <summary>
  /// Engine module that merges externally supplied DMX channel data onto the
  /// rendered DMX universes. Each DMX bus of the system model is a universe.
  /// </summary>
  public class DmxUniverseMerger : EngineModule, IDmxUniverseMerger, IDisposable
  {
    /// <summary>
    /// Holds external channel data per universe id. StartMergeUniverse fills it, StopMergeUniverse
    /// empties it, and RenderOutput reads it during rendering.
    /// </summary>
    private readonly DmxMergeableUniverses _dmxMergeContext;
    private readonly ISystemModel _systemModel;
    /// <summary>
    /// Keyed by bus name, and the renaming in RefreshUniverseList keeps the keys unique. Only
    /// RefreshUniverseList changes it, and only under _lockable.
    /// </summary>
    private readonly Dictionary<string, IDmxUniverse> _universes = new Dictionary<string, IDmxUniverse>();
    /// <summary>
    /// Guards _universes for the Universes getter, the name lookup and the rebuild.
    /// </summary>
    private readonly object _lockable = new object();
    protected readonly ILog _logBook;

    /// <summary>
    /// True while the universe list is stale. Bus events and universe changes set it, and the end
    /// of RefreshUniverseList clears it. It starts true so the first read of Universes builds the
    /// list.
    /// </summary>
    private bool _resetQuery;
    private EventHandler<DmxRenderCompleteEventArgs> _renderComplete;
    private EventHandler<long> _dmxOutputMerged;
    private EventHandler _onDmxUniverseChange;

    public DmxUniverseMerger(ISystemModel systemModel)
      : base(EngineStrings.Get(9979))
    {
      _logBook = LogManager.GetLogger(EngineStrings.Get(113), EngineStrings.Get(2470));
      _dmxMergeContext = new DmxMergeableUniverses();
      _systemModel = systemModel;
      // Any bus that is created or deleted marks the list stale, whatever its bus type. No rebuild
      // happens at this point.
      _systemModel.BusCreated += SystemModelOnBusCreated;
      _systemModel.BusDeleted += SystemModelOnBusDeleted;
      _resetQuery = true;
    }

    public void Dispose()
    {
      _dmxMergeContext?.Dispose();
    }

    public IDmxUniverse[] Universes
    {
      get
      {
        // The list is rebuilt lazily on read. The returned array is a copy, so callers may keep
        // it. Universes in an earlier copy are disposed at the next rebuild and then stop
        // following name and channel-count changes.
        if (_resetQuery)
          RefreshUniverseList();

        lock (_lockable)
        {
          return _universes.Values.ToArray();
        }
      }
    }

    public event EventHandler<DmxRenderCompleteEventArgs> Rendered
    {
      add { _renderComplete += value; }
      remove { _renderComplete -= value; }
    }

    public event EventHandler<long> DmxOutputMerged
    {
      add { _dmxOutputMerged += value; }
      remove { _dmxOutputMerged -= value; }
    }

    public event EventHandler DmxUniverseChanged
    {
      add { _onDmxUniverseChange += value; }
      remove { _onDmxUniverseChange -= value; }
    }

    public override void Initialize()
    {
    }

    public override void Deinitialize()
    {
    }

    public override void UpdateStage(IStageState state)
    {
    }

    public override void RenderOutput(IStageState state)
    {
      // get dmx stage detail if exists
      DmxRendererConfiguration dmxStageState = state.FindDetail(DmxRendererConfiguration.Key) as DmxRendererConfiguration;

      // get dmx render buffers if exists
      DmxRenderResult renderBuffers =
        state.FindDetail(DmxRenderResult.Key) as DmxRenderResult;

      // Nothing is merged or sent unless the stage carries both the DMX config and render buffers.
      if (dmxStageState != null && 
          renderBuffers != null && 
          renderBuffers.Buffers != null)
      {
        // With no registered merge data, the buffers pass through untouched and DmxOutputMerged is
        // not raised.
        if (_dmxMergeContext.Count > 0)
        {
          // For each buffer
          for (int i = 0; i < renderBuffers.Buffers.Length; i++)
          {
            // Get the universe
            IDmxMergeableUniverse universe;
            // Buffers, UniverseIds and StartBytes are parallel arrays indexed by i. A buffer whose
            // universe has no merge data stays as rendered.
            if (_dmxMergeContext.GetUniverse(renderBuffers.UniverseIds[i], out universe))
            {
              if (universe != null)
              {
                // Both arguments are passed by ref, so the merge can replace the buffer array or
                // the start byte inside the render result itself.
                universe.MergeToDestination(ref renderBuffers.Buffers[i], ref renderBuffers.StartBytes[i]);
              }
            }
          }

          // Raised once per pass whenever any merge data exists, even if no buffer matched a
          // registered universe.
          OnDmxOutputMerged(state.OutputTime);
        }

        // Send out dmx.
        OnRenderComplete(dmxStageState, renderBuffers);
      }
    }

    public override void DispatchOutput(long outputTime, IStageState state)
    {
    }

    /// <summary>
    /// Returns null because this module adds no detail of its own and only reads details already
    /// present in the stage state.
    /// </summary>
    public override IStageStateDetail CreateStageStateDetail()
    {
      return null;
    }

    public override void BeginStateDetailInit()
    {
    }

    public override void InitStageStateDetail(IStageState state)
    {
    }

    public override void EndStateDetailInit()
    {
    }

    /// <summary>
    /// Only registers raw byte data for the universe id. The actual merge happens on the next
    /// RenderOutput pass.
    /// </summary>
    public void StartMergeUniverse(Guid universeId, byte[] dmxChannels, byte startByte)
    {
      _dmxMergeContext.SetUniverse(new DmxUniverseChannelData(
        universeId, dmxChannels, startByte));
    }

    /// <summary>
    /// A name that is missing from the last built universe list gives Guid.Empty, and the call then
    /// does nothing. The other name-based overloads behave the same way.
    /// </summary>
    public void StartMergeUniverse(string universeName, byte[] dmxChannels, byte startByte)
    {
      Guid id = GetUniverseIdByUniverseName(universeName);
      if (id != Guid.Empty)
        StartMergeUniverse(id, dmxChannels, startByte);
    }

    /// <summary>
    /// Works like the byte overload, but takes per-channel DmxMergeableChannel entries and stores
    /// them as a different channel data type.
    /// </summary>
    public void StartMergeUniverse(Guid universeId, DmxMergeableChannel[] dmxChannels, byte startByte)
    {
      _dmxMergeContext.SetUniverse(new DmxMergeableUniverseChannelData(
        universeId, dmxChannels, startByte));
    }

    public void StartMergeUniverse(string universeName, DmxMergeableChannel[] dmxChannels, byte startByte)
    {
      Guid id = GetUniverseIdByUniverseName(universeName);
      if (id != Guid.Empty)
        StartMergeUniverse(id, dmxChannels, startByte);
    }

    public void StopMergeUniverse(Guid universeId)
    {
      _dmxMergeContext.RemoveUniverse(universeId);
    }

    public void StopMergeUniverse(string universeName)
    {
      Guid id = GetUniverseIdByUniverseName(universeName);
      if (id != Guid.Empty)
        StopMergeUniverse(id);
    }

    /// <summary>
    /// Reads the list as it was last built and does not refresh it. Before the first read of
    /// Universes, every name gives Guid.Empty. After a bus is renamed, the old name still matches
    /// until the next rebuild.
    /// </summary>
    public Guid GetUniverseIdByUniverseName(string universeName)
    {
      lock (_lockable)
      {
        IDmxUniverse res;
        return _universes.TryGetValue(universeName, out res) ? res.Id : Guid.Empty;
      }
    }

    protected virtual void OnDmxUniverseChanged()
    {
      // The list is marked stale before notifying, so a handler that reads Universes gets a
      // rebuilt list.
      _resetQuery = true;
      if (_onDmxUniverseChange != null)
      {
        // Each handler runs asynchronously on the thread pool, so a slow or throwing handler does
        // not block the caller (Delegate.BeginInvoke does not run on .NET 10).
        foreach (EventHandler @delegate in _onDmxUniverseChange.GetInvocationList().Cast<EventHandler>())
        {
          // Each handler gets its own task, so handlers may run at the same time and in any order
          // relative to each other.
          Task.Run(() => @delegate(this, EventArgs.Empty));
        }
      }
    }

    private void OnRenderComplete(DmxRendererConfiguration ctx, DmxRenderResult renderBuffers)
    {
      // Copied to a local so an unsubscribe from another thread cannot null the field between the
      // check and the call.
      EventHandler<DmxRenderCompleteEventArgs> handler = _renderComplete;
      if (handler != null)
      {
        // Pairs ctx.Universes[i] with Buffers[i] by index, for example three configured universes
        // use Buffers[0] to Buffers[2]. New outer arrays are built, but the byte buffers inside
        // are shared, not copied. Unlike the other two events, this handler runs synchronously on
        // the thread that calls RenderOutput.
        DmxOutputUniverse[] universes = ctx.Universes;
        int length = universes.Length;
        DmxOutputUniverse[] puniverses = new DmxOutputUniverse[length];
        byte[][] pbuffers = new byte[length][];
        for (int i = 0; i < length; ++i)
        {
          puniverses[i] = universes[i];
          pbuffers[i] = renderBuffers.Buffers[i];
        }

        handler(this, new DmxRenderCompleteEventArgs(puniverses, pbuffers));
      }
    }

    private void SystemModelOnBusDeleted(object sender, BusEventArgs eventArgs)
    {
      _resetQuery = true;
      OnDmxUniverseChanged();
    }

    private void SystemModelOnBusCreated(object sender, BusEventArgs eventArgs)
    {
      _resetQuery = true;
      OnDmxUniverseChanged();
    }

    private void RefreshUniverseList()
    {
      // Queried before taking the lock, and only buses of the DMX bus type become universes.
      IEnumerable<IBus> buses = _systemModel.GetBussesByBusType(DmxBus.Type);
      lock (_lockable)
      {
        // Clear existing universes.
        foreach (IDmxUniverse universe in _universes.Values)
          universe.Dispose();
        _universes.Clear();

        // Create a universe for each bus.
        foreach (IBus bus in buses)
        {
          string logmsg = EngineStrings.Get(9686) + bus.Name + EngineStrings.Get(9763);
          // A duplicate bus name gets a numeric suffix, trying 1, 2 and so on until the key is
          // free. For example, if "A" and "A" plus separator plus "1" are taken, a third bus named
          // "A" becomes "A" plus separator plus "2". The bus itself is renamed, not just the
          // dictionary key.
          if (_universes.ContainsKey(bus.Name))
          {
            logmsg += EngineStrings.Get(9768);
            int id = 0;
            string newKey;
            do
            {
              id++;
              newKey = bus.Name + EngineStrings.Get(9809) + id.ToString();
            } while (_universes.ContainsKey(newKey));
            bus.Name = newKey; // Rename the bus to be unique.
            logmsg += EngineStrings.Get(9830) + newKey + EngineStrings.Get(9855);
            _universes.Add(bus.Name, new SimpleDmxUniverse(bus, this));
          }
          else
          {
            _universes.Add(bus.Name, new SimpleDmxUniverse(bus, this));
            logmsg += EngineStrings.Get(9922);
          }
          _logBook.Debug(logmsg);
        }

        _resetQuery = false;
      }
    }

    private void OnDmxOutputMerged(long outputTime)
    {
      // Copied locally as in OnRenderComplete, and each handler runs on its own pool task with
      // this pass's output time.
      EventHandler<long> handler = _dmxOutputMerged;
      if (handler != null)
      {
        foreach (EventHandler<long> @delegate in handler.GetInvocationList().Cast<EventHandler<long>>())
        {
          Task.Run(() => @delegate(this, outputTime));
        }
      }
    }

    /// <summary>
    /// Universe view of one DMX bus. The id is fixed at construction, while the name and channel
    /// count are copied from the bus and kept current through the model's AttributeChanged event
    /// until disposal.
    /// </summary>
    internal sealed class SimpleDmxUniverse : IDmxUniverse, IDisposable
    {
      private readonly IBus _bus;
      private readonly DmxUniverseMerger _merger;
      private readonly Guid _universeId;
      private string _name;
      private int _channelCount;

      public SimpleDmxUniverse(
        [NotNull] IBus bus,
        [NotNull] DmxUniverseMerger merger)
      {
        _bus = bus;
        _merger = merger;
        _universeId = bus.ID;
        _name = bus.Name;
        _channelCount = bus.GetAttributeValue<int>(DmxBus.AttributeChannels);
        // Subscribes to the model-wide event, so every attribute change in the model reaches this
        // handler and gets filtered by owner.
        _bus.Model.AttributeChanged += ModelOnAttributeChanged;
      }

      public void Dispose()
      {
        // Removes the handler so the model no longer calls into this object. RefreshUniverseList
        // does this for each old universe before clearing the list.
        _bus.Model.AttributeChanged -= ModelOnAttributeChanged;
      }

      public Guid Id
      {
        get { return _universeId; }
      }

      public string Name
      {
        get { return _name; }
        internal set { _name = value; }
      }

      public int ChannelCount
      {
        get { return _channelCount; }
        internal set { _channelCount = value; }
      }

      private void ModelOnAttributeChanged(object sender, AttributeEventArgs attributeEventArgs)
      {
        // Only changes to this universe's own bus are handled, and any other attribute is ignored.
        if (attributeEventArgs.Attribute.Owner == _bus)
        {
          if (attributeEventArgs.Attribute.Descriptor.Identifier == DmxBus.AttributeChannels.Identifier)
          {
            // This is an unboxing cast, so the attribute value must be a boxed int. Notifying the
            // merger marks its list stale and raises DmxUniverseChanged.
            ChannelCount = (int)attributeEventArgs.Attribute.GetValue();
            _merger.OnDmxUniverseChanged();
          }
          else if (attributeEventArgs.Attribute.Descriptor.Identifier ==
                   DmxBus.Type.NameAttributeDescriptor.Identifier)
          {
            // The merger's dictionary key keeps the old name until its next rebuild.
            Name = (string)attributeEventArgs.Attribute.GetValue();
            _merger.OnDmxUniverseChanged();
          }
        }
      }
    }
  }
}
