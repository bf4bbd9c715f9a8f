/*
 * Keeps a DmxOutputUniverseSpecs collection in step with the DMX busses of a system model. A full
 * load creates one universe spec per DMX bus. It then maps the functions of every slave device on
 * that bus, across four channel mapping types, at the device start address plus each function's
 * offset. After that, model events apply incremental changes: bus creation and deletion add or
 * drop a spec, device connection maps or unmaps one device, and a start-address change unmaps the
 * device. _universeSpecsByBus ties each bus to its spec for these updates, and full loads and
 * clears are bracketed by the specs' Lock and Unlock calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Base;
using Torverex.Base.Data;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Dmx.Topology;

namespace Torverex.OldRenderEngine.Dmx
{
  public sealed class DmxOutputUniversesObserver : ShowTopologyObserver
  {
    #region Fields

    private readonly DmxOutputUniverseSpecs _universeSpecs;
    private readonly ISettingsContainer _settingsContainer;
    private bool _isLoading;
    /// <summary>
    /// Filled by CreateUniverse and emptied by ClearUniverses; every incremental update looks up
    /// its spec here by bus.
    /// </summary>
    private readonly Dictionary<IBus, DmxOutputUniverseSpec> _universeSpecsByBus = new();

    #endregion

    #region Constructor

    /// <summary>
    /// Creates a new <see cref="DmxOutputUniversesObserver"/> instance for the specified system model.
    /// </summary>
    /// <param name="settingsContainer">The settings container to read defaults from.</param>
    /// <param name="model">The system model to observe.</param>
    /// <param name="universeSpecs">The <see cref="DmxOutputUniverseSpecs"/> to map the specifications to.</param>
    public DmxOutputUniversesObserver(ISettingsContainer settingsContainer, ISystemModel model, DmxOutputUniverseSpecs universeSpecs)
    : base(model)
    {
      _universeSpecs = universeSpecs;
      _settingsContainer = settingsContainer;
      // Runs after both fields are assigned, since the load uses them to build the initial specs.
      LoadFromModel(UpdateCallerType.TopologyConfigurationUpdate);
    }

    #endregion

    #region Methods

    public DmxOutputUniverseSpec GetUniverseSpec(IBus bus)
    {
      if (bus != null && _universeSpecsByBus.TryGetValue(bus, out var value))
      {
        return value;
      }

      return null;
    }

    protected override void Clear()
    {
      // The Lock/Unlock pair brackets the batch of changes, so listeners see the clear as a single update.
      _universeSpecs.Lock();
      ClearUniverses();
      _universeSpecs.Unlock();
    }

    #endregion

    #region Implementation

    protected override void LoadFromModel(UpdateCallerType callerType)
    {
      _isLoading = true;
      ReadOnlyCollection<IBus> busses = base.Model.Busses;
      for (int i = 0; i < busses.Count; i++)
      {
        IBus bus = busses[i];
        if (bus.Type != DmxBus.Type) continue;
        bool valueOrDefault = bus.GetAttributeValueOrDefault(DmxBus.AttributeIsEpix);
        // First pass over the busses: a plain DMX bus is capped at 512 channels, and one with the
        // Epix attribute set is capped at int.MaxValue. Only the attribute's maximum changes, not
        // its value.
        bus.GetAttribute(DmxBus.AttributeChannels).MaxValue = (!valueOrDefault ? 512 : int.MaxValue);
      }

      _universeSpecs.Lock();
      // Existing specs are dropped first, so the rebuild starts empty and a bus gone from the
      // model keeps no spec.
      ClearUniverses();
      foreach (IBus bus2 in base.Model.Busses)
      {
        if (bus2.Type != DmxBus.Type) continue;

        IEnumerable<IBusInterface> devices = bus2.GetRole(DmxBus.SlaveRole).Devices;
        DmxOutputUniverseSpec fid = CreateUniverse(bus2);
        // All four mapping types are filled from the same device list; each function lands only in
        // the type whose function type matches its descriptor.
        Populate(fid.GetChannelMappings(DmxChannelMappingType.MultiChannel), devices);
        Populate(fid.GetChannelMappings(DmxChannelMappingType.Intensity8), devices);
        Populate(fid.GetChannelMappings(DmxChannelMappingType.RgbwChannel), devices);
        Populate(fid.GetChannelMappings(DmxChannelMappingType.SingleChannel), devices);
      }

      _universeSpecs.Unlock();
      _isLoading = false;
    }

    protected override void OnAttributeChanging(IAttributeAccessorBase attribute)
    {
      if (attribute.Owner.Type == DmxSlaveBusInterface.Type && attribute.Descriptor == DmxSlaveBusInterface.AttributeStartAddress)
      {
        if (attribute.Owner is IBusInterface busInterface)
        {
          // All mappings of the device are removed from the spec of the bus it is connected to.
          RemoveInterface(busInterface, busInterface.BusConnection);
        }
      }
    }

    protected override void OnBusCreated(IBus bus)
    {
      if (bus.Type == DmxBus.Type)
      {
        // The default is 512 channels unless the settings container overrides it. The channel
        // attribute is set before the universe is created, so the universe gets that length.
        _settingsContainer.TryGetValue("dmx.universe.channels", out int b, 512);
        bus.SetAttributeValue(DmxBus.AttributeChannels, b);
        CreateUniverse(bus);
      }
    }

    protected override void OnBusDeleted(IBus bus)
    {
      if (bus.Type == DmxBus.Type)
      {
        // A bus with no tracked spec is ignored by DeleteUniverse.
        DeleteUniverse(bus);
      }
    }

    protected override void OnDeviceConnected(IBusRole role, IBusInterface busInterface)
    {
      if (busInterface.Type == DmxSlaveBusInterface.Type)
      {
        AddInterface(busInterface);
      }
    }

    protected override void OnDeviceDisconnected(IBusRole role, IBusInterface busInterface)
    {
      if (busInterface.Type == DmxSlaveBusInterface.Type)
      {
        RemoveInterface(busInterface, role);
      }
    }

    private DmxOutputUniverseSpec CreateUniverse(IBus bus)
    {
      // The length comes from the bus channels attribute and the spec id is the bus ID; calling
      // this again for a bus replaces its map entry with the new spec.
      int DmxLength = bus.GetAttributeValue(DmxBus.AttributeChannels);
      DmxOutputUniverseSpec fid = _universeSpecs.CreateUniverse(DmxLength, bus.ID);
      _universeSpecsByBus[bus] = fid;
      return fid;
    }

    private bool DeleteUniverse(IBus bus)
    {
      if (_universeSpecsByBus.TryGetValue(bus, out DmxOutputUniverseSpec fid))
      {
        _universeSpecs.DeleteUniverse(fid);
        return _universeSpecsByBus.Remove(bus);
      }
      return false;
    }

    /// <summary>
    /// Used by a full load to map one mapping type's functions for many devices. Each matching
    /// function is mapped at start address plus function offset, with its channel offsets relative
    /// to that base. For example, start address 10, function offset 3 and channel offsets [0, 1, 2]
    /// map the function at 13 with offsets [0, 1, 2]. The casts expect DMX address and
    /// channel-mapping descriptors and throw InvalidCastException otherwise.
    /// </summary>
    private static void Populate(DmxChannelMappings cm, IEnumerable<IBusInterface> busInterfaces)
    {
      DeviceFunctionType deviceFunctionType = cm.MappingType.FunctionType;
      foreach (IBusInterface busInterface in busInterfaces)
      {
        int num = busInterface.GetAttributeValue(DmxSlaveBusInterface.AttributeStartAddress);
        foreach (IDeviceFunction function in busInterface.Functions)
        {
          if (function.Descriptor.Type == deviceFunctionType)
          {
            int num2 = (int)((DmxFunctionAddressDescriptor)function.Descriptor.AddressDescriptor).Offset;
            var array = new int[((DmxChannelMapping)function.Descriptor.ValueDataAddressMapping).Channels.Count];
            for (int i = 0; i < array.Length; i++)
            {
              array[i] = ((DmxChannelMapping)function.Descriptor.ValueDataAddressMapping).Channels[i].Offset;
            }
            cm.MapFunction(function, num + num2, array);
          }
        }
      }
    }

    private void AddInterface(IBusInterface busInterface)
    {
      IBusRole busRole = busInterface.BusConnection;
      if (busRole != null)
      {
        // A device with no bus connection is skipped, but the indexer throws KeyNotFoundException
        // when its bus has no spec.
        DmxOutputUniverseSpec fid = _universeSpecsByBus[busRole.Bus];
        Populate(busInterface, fid.GetChannelMappings(DmxChannelMappingType.MultiChannel));
        Populate(busInterface, fid.GetChannelMappings(DmxChannelMappingType.Intensity8));
        Populate(busInterface, fid.GetChannelMappings(DmxChannelMappingType.RgbwChannel));
        Populate(busInterface, fid.GetChannelMappings(DmxChannelMappingType.SingleChannel));
      }
    }

    /// <summary>
    /// Per-device counterpart of the list overload, used on connect; it reads the start address
    /// once and maps matching functions the same way.
    /// </summary>
    private static void Populate(IBusInterface busInterface, DmxChannelMappings cm)
    {
      IDeviceFunctionType functionType = cm.MappingType.FunctionType;
      int attributeValue = busInterface.GetAttributeValue(DmxSlaveBusInterface.AttributeStartAddress);
      foreach (IDeviceFunction function in busInterface.Functions)
      {
        if (function.Descriptor.Type == functionType)
        {
          int num = (int)((DmxFunctionAddressDescriptor)function.Descriptor.AddressDescriptor).Offset;
          var array = new int[((DmxChannelMapping)function.Descriptor.ValueDataAddressMapping).Channels.Count];
          for (int i = 0; i < array.Length; i++)
          {
            array[i] = ((DmxChannelMapping)function.Descriptor.ValueDataAddressMapping).Channels[i].Offset;
          }
          cm.MapFunction(function, attributeValue + num, array);
        }
      }
    }

    private void RemoveInterface(IBusInterface busInterface, IBusRole busRole)
    {
      DmxOutputUniverseSpec value;
      // Unlike AddInterface, this tolerates a missing role or spec and then does nothing. The role
      // comes from the caller, not from busInterface.BusConnection.
      if (busRole != null && _universeSpecsByBus.TryGetValue(busRole.Bus, out value))
      {
        UnPopulate(busInterface, value.GetChannelMappings(DmxChannelMappingType.MultiChannel));
        UnPopulate(busInterface, value.GetChannelMappings(DmxChannelMappingType.Intensity8));
        UnPopulate(busInterface, value.GetChannelMappings(DmxChannelMappingType.RgbwChannel));
        UnPopulate(busInterface, value.GetChannelMappings(DmxChannelMappingType.SingleChannel));
      }
    }

    private static void UnPopulate(IBusInterface busInterface, DmxChannelMappings cm)
    {
      IDeviceFunctionType deviceFunctionType = cm.MappingType.FunctionType;
      foreach (IDeviceFunction function in busInterface.Functions)
      {
        // Unmapping is keyed by the function alone, so no address is needed.
        if (function.Type == deviceFunctionType)
        {
          cm.UnMapFunction(function);
        }
      }
    }

    private void ClearUniverses()
    {
      // The bus map and the specs collection are emptied together, so no bus keeps pointing at a
      // deleted spec.
      _universeSpecsByBus.Clear();
      _universeSpecs.Clear();
    }

    #endregion
  }
}
