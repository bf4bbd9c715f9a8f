using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Contracts.Internal.Configuration
{
  /// <summary>
  /// The interface implemented by the system model.
  /// </summary>
  public interface ISystemModel
  {
    /// <summary>
    /// Specifies whether changes happened to the model during the last load operation.
    /// </summary>
    bool ModifiedDuringLoad
    {
      // Set during a load operation and read back after it finishes.
      get;
      set;
    }

    /// <summary>
    /// All the devices defined in the model.
    /// </summary>
    ReadOnlyCollection<ISystemDevice> Devices { get; }

    /// <summary>
    /// All the busses defined in the model.
    /// </summary>
    ReadOnlyCollection<IBus> Busses { get; }

    /// <summary>
    /// Returns all registered device types.
    /// </summary>
    ReadOnlyCollection<ISystemDeviceType> DeviceTypes { get; }

    /// <summary>
    /// Returns all registered controller device types.
    /// </summary>
    ReadOnlyCollection<ISystemDeviceType> ControllerDeviceTypes { get; }

    /// <summary>
    /// Returns all registered fixer device types.
    /// </summary>
    ReadOnlyCollection<ISystemDeviceType> FixtureDeviceTypes { get; }
      
    /// <summary>
    /// Returns all registered endpoint device types.
    /// </summary>
    ReadOnlyCollection<ISystemDeviceType> EndpointDeviceTypes { get; }

    /// <summary>
    /// Returns all registered bus types.
    /// </summary>
    ReadOnlyCollection<IBusType> BusTypes { get; }

    /// <summary>
    /// Returns the fixer device type being called (name) and belonging to the (manufacturer).
    /// 
    /// The spec states that the Manufacturer must be unique for fixer device types.
    /// </summary>
    /// <param name="manufacturer">Manufacturer of the device type.</param>
    /// <param name="name">Name of the device type.</param>
    /// <returns>The device type.</returns>
    ISystemDeviceType FindFixtureDeviceType(string manufacturer, string name);

    /// <summary>
    /// Gets whether any change happened requiring the model to be saved.
    /// </summary>
    bool IsDirty { get; set; }

    /// <summary>
    /// Gets or sets whether the Busses cannot be modified. This is used as a safeguard when loading
    /// ShowTopologies and all of its Busses, in order to assure that no arbitrary Busses are created.
    /// </summary>
    bool BussesLocked { get; set; }

    /// <summary>
    /// Flag indicating whether the ShowTopology contains manually customized fixtures which are 
    /// incompatible with the current configuration.
    /// </summary>
    bool ContainsCustomFixtures
    {
      // Read-only here; the model decides the value.
      get;
    }

    /// <summary>
    /// Event sent out when the IsDirty changes
    /// </summary>
    event EventHandler IsDirtyChanged;

    /// <summary>
    /// Event raised when a attribute is changing.
    /// </summary>
    event EventHandler<EventArgs.AttributeEventArgs> AttributeChanging;

    /// <summary>
    /// Event raised when a attribute has changed.
    /// </summary>
    event EventHandler<EventArgs.AttributeEventArgs> AttributeChanged;

    /// <summary>
    /// Event raised when a new bus has been created.
    /// </summary>
    event EventHandler<EventArgs.BusEventArgs> BusCreated;

    /// <summary>
    /// Event raised when a bus is deleted.
    /// </summary>
    event EventHandler<EventArgs.BusEventArgs> BusDeleted;

    /// <summary>
    /// Event raised when the model is cleared from all devices and busses.
    /// </summary>
    event EventHandler Cleared;

    /// <summary>
    /// Event raised when a new topology has been loaded.
    /// </summary>
    event EventHandler<EventArgs.LoadedTopologyObserverEventArgs> Loaded;

    /// <summary>
    /// Event raised when some devices are created.
    /// </summary>
    event EventHandler<EventArgs.SystemDeviceEventArgs> DevicesCreated;

    /// <summary>
    /// Event raised when a device is deleted.
    /// </summary>
    event EventHandler<EventArgs.SystemDeviceEventArgs> DeviceDeleted;

    /// <summary>
    /// Event raised when a device has been connected to a bus.
    /// </summary>
    event EventHandler<EventArgs.BusRoleEventArgs> DeviceConnected;

    /// <summary>
    /// Event raised when a device has been disconnected from a bus.
    /// </summary>
    event EventHandler<EventArgs.BusRoleEventArgs> DeviceDisconnected;

    /// <summary>
    /// Resets the model.
    /// </summary>
    void Reset();

    /// <summary>
    /// Registers a controller device type.
    /// </summary>
    /// <param name="type">Controller device type.</param>
    void RegisterControllerDeviceType(ISystemDeviceType type);

    /// <summary>
    /// Registers a fixture device type.
    /// </summary>
    /// <param name="type">Fixture device type.</param>
    void RegisterFixtureDeviceType(ISystemDeviceType type);

    /// <summary>
    /// Unregisters all fixture device types.
    /// </summary>
    void UnregisterAllFixtureDeviceTypes();

    /// <summary>
    /// Registers a endpoint device type.
    /// </summary>
    /// <param name="type">Endpoint device type.</param>
    void RegisterEndpointDeviceType(ISystemDeviceType type);

    /// <summary>
    /// Registers a bus type.
    /// </summary>
    /// <param name="type">Bus type.</param>
    /// <param name="separator">Seperator character.</param>
    void RegisterBusType(IBusType type, Char? separator = null);

    /// <summary>
    /// Finds a device type.
    /// </summary>
    /// <param name="manufacturer">Device manufacturer.</param>
    /// <param name="name">Device name.</param>
    /// <returns>Returns (ISystemDeviceType) the result.</returns>
    /// <exception cref="Exceptions.TypeVersionMismatchException">Type version miss match.</exception>
    ISystemDeviceType FindDeviceType(string manufacturer, string name);

    /// <summary>
    /// Finds a controller device type.
    /// </summary>
    /// <param name="manufacturer">Device manufacturer.</param>
    /// <param name="name">Device name.</param>
    /// <returns>Returns (ISystemDeviceType) the result.</returns>
    /// <exception cref="Exceptions.TypeVersionMismatchException">Type version miss match.</exception>
    ISystemDeviceType FindControllerDeviceType(string manufacturer, string name);

    /// <summary>
    /// Finds an endpoint device type. 
    /// </summary>
    /// <param name="manufacturer">Device manufacturer.</param>
    /// <param name="name">Device name.</param>
    /// <returns>Returns (ISystemDeviceType) the result.</returns>
    /// <exception cref="Exceptions.TypeVersionMismatchException">Type version miss match.</exception>
    ISystemDeviceType FindEndpointDeviceType(string manufacturer, string name);

    /// <summary>
    /// Finds the requested UniqueNameComponent.
    /// </summary>
    /// <param name="type">Device type to find.</param>
    /// <returns>Returns (IUniqueNameComponent) the result.</returns>
    Torverex.Contracts.Internal.IUniqueNameComponent FindUniqueNameComponent(ISystemDeviceType type);

    /// <summary>
    /// Finds the requested UniqueNameComponent.
    /// </summary>
    /// <param name="type">Device type to find.</param>
    /// <returns>Returns (IUniqueNameComponent) the result.</returns>
    Torverex.Contracts.Internal.IUniqueNameComponent FindUniqueNameComponent(IBusType type);

    /// <summary>
    /// Gets all busses of a specific type.
    /// </summary>
    /// <param name="type">Bus type.</param>
    /// <returns>Returns (IEnumerable&lt;IBus&gt;) the result.</returns>
    IEnumerable<IBus> GetBussesByBusType(IBusType type);

    /// <summary>
    /// Creast a new device.
    /// </summary>
    /// <param name="type">Device type.</param>
    /// <param name="id">Device id.</param>
    /// <returns>Returns (ISystemDevice) the result.</returns>
    ISystemDevice Create(ISystemDeviceType type, Guid id);

    /// <summary>
    /// Creates devices of a given type with supplied ids.
    /// </summary>
    /// <param name="type">Type of devices to create.</param>
    /// <param name="ids">List of ids corresponding to number of requested devices.</param>
    /// <returns>Returns New device instances.</returns>
    ISystemDevice[] Create(ISystemDeviceType type, IList<Guid> ids);

    /// <summary>
    /// Creates devices of a given type with supplied ids.
    /// </summary>
    /// <param name="type">Type of devices to create.</param>
    /// <param name="ids">List of ids corresponding to number of requested devices.</param>
    /// <param name="names">Array of names to be assigned to the new system devices.</param>
    /// <param name="deviceAttributeValues">Device attribute values</param>
    /// <returns>Returns New device instances.</returns>
    ISystemDevice[] Create(ISystemDeviceType type, IList<Guid> ids, string[] names, 
      List<List<Tuple<Descriptors.IAttributeDescriptorBase, object>>> deviceAttributeValues = null);

    /// <summary>
    /// Creates a number of devices of a given type.
    /// </summary>
    /// <param name="type">Type of devices to create.</param>
    /// <param name="count">Number of devices to create.</param>
    /// <returns>Returns New device instances.</returns>
    ISystemDevice[] Create(ISystemDeviceType type, int count);

    /// <summary>
    /// Creates a new bus.
    /// </summary>
    /// <param name="type">Bus type.</param>
    /// <returns>Returns (IBus) the result.</returns>
    IBus Create(IBusType type);

    /// <summary>
    /// Puts the Busses collection in order; the sort key is decided by the implementation.
    /// </summary>
    void SortBusses();

    /// <summary>
    /// Creates a new bus.
    /// 
    /// Do not call it from anywhere.
    /// All calls are translated into AddBus calls at the framework level.
    /// </summary>
    /// <param name="type">Bus type.</param>
    /// <param name="id">Bus id.</param>
    /// <param name="index">Position.</param>
    /// <param name="name">Name.</param>    
    /// <returns>Returns (IBus) the result.</returns>
    IBus Create(IBusType type, Guid id, int index = -1, string name = null);

    /// <summary>
    /// Deletes the specified device from the model.
    /// </summary>
    /// <param name="device">The device to delete.</param>
    void Delete(ISystemDevice device);

    /// <summary>
    /// Deletes the specified devices from the model.
    /// </summary>
    /// <param name="devices">The devices to delete.</param>
    void Delete(ISystemDevice[] devices);

    /// <summary>
    /// Deletes the specified device from the model.
    /// </summary>
    /// <param name="ids">The devicess to delete.</param>
    void Delete(params Guid[] ids);

    /// <summary>
    /// Deletes the specified bus from the model.
    /// </summary>
    /// <param name="bus">The bus to delete.</param>
    /// <returns>Returns (boolean) the result.</returns>
    bool Delete(IBus bus);

    /// <summary>
    /// Dispatches a notification to attribute changed.
    /// </summary>
    /// <param name="attribute">AttributeAccessorBase.</param>
    void FireAttributeChanged(Accessors.IAttributeAccessorBase attribute);

    /// <summary>
    /// Dispatches a notification to attribute changing.
    /// </summary>
    /// <param name="attribute">AttributeAccessorBase.</param>
    void FireAttributeChanging(Accessors.IAttributeAccessorBase attribute);

    /// <summary>
    /// Dispatches a notification to indicate that the indicated devices are connected (in topology advisor);
    /// this is not a connection on the bus thus the need for an extra method.
    /// </summary>
    /// <param name="busRole">BusRole.</param>
    /// <param name="busInterface">BusInterface.</param>
    void FireConnected(IBusRole busRole, IBusInterface busInterface);

    /// <summary>
    /// Deletes the specified bus.
    /// </summary>
    /// <param name="busId">The bus to delete.</param>
    /// <returns>Returns (boolean) the result.</returns>
    bool DeleteBus(Guid busId);

    /// <summary>
    /// Gets a specified device.(identified by its guid.
    /// </summary>
    /// <param name="id">The guid that should identify a system device.</param>
    /// <returns>Returns (ISystemDevice) the result.</returns>
    ISystemDevice GetDevice(Guid id);

    /// <summary>
    /// Gets the devices specified by their ids.
    /// </summary>
    /// <param name="ids">A collection of ids of system devices.</param>
    /// <returns>Returns (IList&lt;ISystemDevice&gt;) the result.</returns>
    IList<ISystemDevice> GetDevices(IList<Guid> ids);

    /// <summary>
    /// Gets a bus.
    /// </summary>
    /// <param name="id">The id assigned to the bus.</param>
    /// <returns>Returns (IBus) the result.</returns>
    IBus GetBus(Guid id);

    /// <summary>
    /// Gets a set with pairs of the type (old device, new device).
    /// </summary>
    /// <remarks>
    /// This method only evalutates the devices that are in the list oldDevices.
    /// The list does not contain duplicated entries.
    /// The value in all the pairs are distinct unique devices.
    /// 
    /// The best matching device is used:
    /// i.e. The algorithm uses the following order to get a device.
    /// 
    /// For narrowing down the list for getting an exact match:
    /// - More number of compatible uplink bus roles
    /// - If equal compatible uplink bus roles
    ///   - More number of compatible downlink bus roles
    ///   
    /// For narrowing down the list again with a best possible candidate i.e. a new device thats not an exact match:
    /// - same type name and revision same as oldDevice
    /// - same type name and revision greater than oldDevice
    /// - same type name and revision lesser than oldDevice
    /// - different type name similar composed device types if old device has composed device type
    /// - different type name non-composed device name        
    /// </remarks>
    Dictionary<ISystemDevice, ISystemDevice> GetReplacedDevices(IList<ISystemDevice> oldDevices);

    /// <summary>Notifies System Device Framework UI that the start of the refresh of UI tree.</summary>
    void BeginUpdate(Enums.UpdateCallerType callerType);

    /// <summary>Notifies System Device Framework UI that the end of the refresh of UI tree.</summary>
    void EndUpdate(Enums.UpdateCallerType callerType);

    /// <summary>
    /// Generates a unique bus name given the bus type and a prefix to check.
    /// 
    /// Only returns a name if the absolute maximum number of allowed instances of
    /// the given bus type has not been reached yet.
    /// </summary>
    /// <param name="type">The bus type to check to only count its instances.</param>
    /// <param name="prefix">The prefix to check</param>
    /// <param name="startIndex">Determines the start index of the name & number composition.</param>
    /// <returns>Unique bus name.</returns>
    String GetUniqueBusName(IBusType type, String prefix, int startIndex);

    /// <summary>
    /// Generates a new unique or free bus name given bus type, a prefix and the universes required.
    /// If no free name could be found, a unique name is generated and the required universes searched for within.</summary>
    /// <param name="prefix">The prefix to check</param>
    /// <param name="minIndex">minimum index.</param>
    /// <param name="busRoleDescriptor">The BusRoleDescriptor</param>
    /// <param name="startName">Unique bus name or free bus name.</param>
    /// <param name="universeGuids">Array containing guids of required universes.</param>
    /// <param name="universeAmountRequired">Number of universes required.</param>
    /// <param name="allowedGuids">Only use these guids to find a free bus name.</param>
    void GetUniqueOrFreeBusName(String prefix, Int32 minIndex, IBusRoleDescriptor busRoleDescriptor,
      out String startName, out Guid[] universeGuids, Int32 universeAmountRequired = 1, HashSet<Guid> allowedGuids = null);

    /// <summary>
    /// Sets the names of new devices using the device type name prefixed with a 5 character long number.
    /// </summary>
    /// <remarks>
    /// The numbering will start from the highest number of the devices in the model. E.g., if there are devices e5550Base, e5551Base, e5552Base in the model,
    /// the new device names will start from e5553Base according to the number of new devices.
    /// </remarks>
    /// <param name="deviceType">Device Type.</param>
    /// <param name="newDevices">New devices.</param>
    /// <returns>The new device names that are set.</returns>
    String[] SetDeviceNames(ISystemDeviceType deviceType, ISystemDevice[] newDevices);

    /// <summary>
    /// Updates the TypeCounterDictionary.
    /// </summary>
    void UpdateTypeCounterDictionary();

    /// <summary>
    /// Gets the last available bus with empty space to insert another bus
    /// </summary>
    /// <param name="type">Bus type.</param>
    /// <returns>Returns (IBus) the result.</returns>
    IBus GetLastAvailableBus(IBusType type, String prefix);

    /// <summary> Returns true if the device list has changed during a silent update operation.</summary>
    bool DeviceListChangedDuringSilentUpdate
    {
      get;
    }
  }

  /// <summary>
  /// Interface provided by model elements.
  /// </summary>
  public interface ISystemModelElement
  {
    /// <summary>
    /// The model, this element belongs to, or null.
    /// </summary>
    ISystemModel Model { get; }
  }
}
