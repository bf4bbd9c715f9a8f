/*
 * Defines the configuration contracts: elements that carry typed attributes, devices and device
 * types built on them, and a system model. The model registers device and bus types, creates and
 * deletes devices and busses, and raises change events. Attribute values are read and written
 * through descriptors, and the descriptor's generic type fixes the value type. Range descriptors
 * yield range accessors whose values must be comparable. BeginUpdate and EndUpdate, each tagged
 * with an UpdateCallerType, bracket batches of model changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Configuration
{
    public interface IAttributedElement
    {
        IAttributedElementType Type { get; }

        ReadOnlyCollection<AttributeAccessorBase> Attributes { get; }

        string Name { get; set; }

        AttributeDescriptor<string> NameAttributeDescriptor { get; }

        Guid ID { get; }

        SystemModel Model { get; }

        /// <summary>
        /// This looks up an attribute by string identifier, whereas the GetAttribute overloads take
        /// a descriptor object.
        /// </summary>
        AttributeAccessorBase FindAttribute(string identifier);

        AttributeAccessorBase GetAttribute(AttributeDescriptorBase descriptor);

        /// <summary>
        /// The constraint limits range accessors to value types that implement
        /// IComparable&lt;T&gt;, such as int or double.
        /// </summary>
        RangeAttributeAccessor<TValueType> GetAttribute<TValueType>(RangeAttributeDescriptor<TValueType> descriptor) where TValueType : IComparable<TValueType>;

        AttributeAccessor<TValueType> GetAttribute<TValueType>(AttributeDescriptor<TValueType> descriptor);

        TValueType GetAttributeValue<TValueType>(AttributeDescriptor<TValueType> descriptor);

        TValueType GetAttributeValueOrDefault<TValueType>(AttributeDescriptor<TValueType> descriptor);

        /// <summary>
        /// A caller that must tell an absent value from a default one can use this method, which
        /// reports success as a bool and returns the value through the out parameter.
        /// </summary>
        bool TryGetAttributeValue<TValueType>(AttributeDescriptor<TValueType> descriptor, out TValueType attributeValue);

        void SetAttributeValue<TValueType>(AttributeDescriptor<TValueType> descriptor, TValueType value);

        void ResetAttributeValue(AttributeDescriptorBase descriptor);
    }

    public interface IAttributedElementType
    {
        string Name { get; }

        ReadOnlyCollection<AttributeDescriptorBase> Attributes { get; }

        /// <summary>
        /// Here the name descriptor is typed as StringAttributeDescriptor, while IAttributedElement
        /// exposes it as AttributeDescriptor&lt;string&gt;.
        /// </summary>
        StringAttributeDescriptor NameAttributeDescriptor { get; }
    }

    public interface ISystemDevice : IAttributedElement
    {
        /// <summary>
        /// The new modifier hides the base Type property with the narrower ISystemDeviceType. Code
        /// holding an IAttributedElement reference still sees an IAttributedElementType.
        /// </summary>
        new ISystemDeviceType Type { get; }

        ReadOnlyCollection<BusInterface> BusInterfaces { get; }

        BusInterface FindSoleInterface(BusInterfaceType interfaceType);

        ReadOnlyCollection<BusInterface> GetInterfaces(BusInterfaceType interfaceType);

        List<DeviceFunction> FindElements(DeviceFunctionClass type);

        BusInterface FindBusInterface(string name);
    }

    public interface ISystemDeviceType : IAttributedElementType
    {
        string Manufacturer { get; }

        string ManufacturerDisplayName { get; }

        string DisplayName { get; }

        string IconIdentifier { get; }

        bool IsLegacy { get; }

        ReadOnlyCollection<BusInterfaceDescriptor> BusInterfaces { get; }

        ReadOnlyCollection<DeviceFunctionClass> ConnectedFunctionClasses { get; }

        LayoutDescriptor LayoutDescriptor { get; set; }

        /// <summary>
        /// Every parameter after name defaults to null, so a call can pass only the type and the
        /// name.
        /// </summary>
        BusInterfaceDescriptor CreateBusInterface(BusInterfaceType type, string name, DeviceFunctionClass[] connectedFunctionClasses = null, IEnumerable<AttributeDescriptorBase> attributes = null, string description = null);
    }

    public interface ISystemModel
    {
        ReadOnlyCollection<ISystemDevice> Devices { get; }

        ReadOnlyCollection<Bus> Busses { get; }

        ReadOnlyCollection<ISystemDeviceType> DeviceTypes { get; }

        ReadOnlyCollection<ISystemDeviceType> ControllerDeviceTypes { get; }

        ReadOnlyCollection<ISystemDeviceType> FixtureDeviceTypes { get; }

        ReadOnlyCollection<ISystemDeviceType> EndpointDeviceTypes { get; }

        ReadOnlyCollection<BusType> BusTypes { get; }

        bool BussesLocked { get; set; }

        bool ContainsCustomFixtures { get; }

        event EventHandler<AttributeEventArgs> AttributeChanging;

        event EventHandler<AttributeEventArgs> AttributeChanged;

        event EventHandler<BusEventArgs> BusCreated;

        event EventHandler<BusEventArgs> BusDeleted;

        event EventHandler Cleared;

        event EventHandler<LoadedTopologyObserverEvent> Loaded;

        event EventHandler<SystemDeviceEventArgs> DevicesCreated;

        event EventHandler<SystemDeviceEventArgs> DeviceDeleted;

        event EventHandler<BusRoleEventArgs> DeviceConnected;

        event EventHandler<BusRoleEventArgs> DeviceDisconnected;

        void RegisterControllerDeviceType(ISystemDeviceType type);

        void RegisterFixtureDeviceType(ISystemDeviceType type);

        void UnregisterAllFixtureDeviceTypes();

        void RegisterEndpointDeviceType(ISystemDeviceType type);

        void RegisterBusType(BusType type, char? separator = null);

        ISystemDeviceType FindDeviceType(string manufacturer, string name);

        ISystemDeviceType FindControllerDeviceType(string manufacturer, string name);

        ISystemDeviceType FindEndpointDeviceType(string manufacturer, string name);

        Torverex.Base.Data.UniqueNameComponent FindUniqueNameComponent(ISystemDeviceType type);

        Torverex.Base.Data.UniqueNameComponent FindUniqueNameComponent(BusType type);

        IEnumerable<Bus> GetBussesByBusType(BusType type);

        ISystemDevice Create(ISystemDeviceType type, Guid id);

        ISystemDevice[] Create(ISystemDeviceType type, IList<Guid> ids);

        /// <summary>
        /// The list and count overloads return arrays, so one call can create several devices.
        /// </summary>
        ISystemDevice[] Create(ISystemDeviceType type, int count);

        Bus Create(BusType type);

        void SortBusses();

        /// <summary>
        /// When omitted, index is -1 and name is null.
        /// </summary>
        Bus Create(BusType type, Guid id, int index = -1, string name = null);

        void Delete(ISystemDevice device);

        void Delete(ISystemDevice[] devices);

        void Delete(params Guid[] ids);

        /// <summary>
        /// Delete(Bus) and DeleteBus(Guid) return a bool, unlike the device Delete overloads, which
        /// return nothing.
        /// </summary>
        bool Delete(Bus bus);

        bool DeleteBus(Guid busId);

        ISystemDevice GetDevice(Guid id);

        IList<ISystemDevice> GetDevices(IList<Guid> ids);

        Bus GetBus(Guid id);

        Dictionary<ISystemDevice, ISystemDevice> GetReplacedDevices(IList<ISystemDevice> oldDevices);

        /// <summary>
        /// Pair each call with EndUpdate using the same caller type.
        /// </summary>
        void BeginUpdate(UpdateCallerType callerType);

        void EndUpdate(UpdateCallerType callerType);

        string GetUniqueBusName(BusType type, string prefix, int startIndex);

        /// <summary>
        /// This method returns two results through out parameters. When omitted,
        /// universeAmountRequired is 1 and allowedGuids is null.
        /// </summary>
        void GetUniqueOrFreeBusName(string prefix, int minIndex, BusRoleDescriptor busRoleDescriptor, out string startName, out Guid[] universeGuids, int universeAmountRequired = 1, HashSet<Guid> allowedGuids = null);

        string[] SetDeviceNames(ISystemDeviceType deviceType, ISystemDevice[] newDevices);

        void UpdateTypeCounterDictionary();

        Bus GetLastAvailableBus(BusType type, string prefix);
    }

    /// <summary>
    /// None is 0, so it is the value of an unset field.
    /// </summary>
    public enum UpdateCallerType
    {
        None,
        ProjectLoader,
        AutoAddressCommand,
        AddDaliDeviceCommand
    }
}
