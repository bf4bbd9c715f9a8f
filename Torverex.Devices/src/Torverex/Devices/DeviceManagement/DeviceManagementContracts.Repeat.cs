/*
 * Declares how live, discovered devices relate to configured system devices. A live device reports
 * availability, online state and name changes, and can be assigned a system device. A managed
 * device pairs a device type and system device with a live device, and can be added to or removed
 * from the show. The devices manager holds interfaces and endpoint devices, raises list-change
 * events, finds managed devices by live or system device, and accepts device handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.DeviceManagement
{
    public interface IConnectionBasedLiveInterface
    {
        bool IsConnected { get; }

        event EventHandler<Torverex.Base.Utils.ValueChangedEventArgs<bool>> IsConnectedChanged;
    }

    public interface IDevicesManager
    {
        int InterfacesCount { get; }

        int EndpointDevicesCount { get; }

        bool IsMuted { get; }

        /// <summary>
        /// Unlike most events here, this one passes the muted flag directly as a plain bool
        /// argument.
        /// </summary>
        event EventHandler<bool> IsMutedChanged;

        event EventHandler<Torverex.Base.Utils.ListChangedEventArgs<IManagedDevice>> InterfacesChanged;

        event EventHandler<Torverex.Base.Utils.ListChangedEventArgs<IManagedDevice>> EndpointDevicesChanged;

        /// <summary>
        /// The payload is a collection, so one event can report several system devices.
        /// </summary>
        event EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<ICollection<Torverex.Devices.Configuration.ISystemDevice>>> SystemDevicesAdded;

        event EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<ICollection<Torverex.Devices.Configuration.ISystemDevice>>> SystemDevicesRemoved;

        IManagedDevice GetManagedDevice(Torverex.Devices.Configuration.ISystemDevice systemDevice);

        Torverex.Devices.Configuration.AttributeAccessorBase GetAddressAttributeForSystemDevice(Torverex.Devices.Configuration.ISystemDevice systemDevice);

        /// <summary>
        /// The result is typed as object, so callers must cast it to the address type they expect.
        /// The bool reports whether a value was produced.
        /// </summary>
        bool GetEmptyAddress(Torverex.Devices.Configuration.ISystemDevice systemDevice, out object emptyAddress);

        IManagedInterface[] GetInterfaces();

        IManagedDevice[] GetEndpointDevices();

        IManagedDevice[] GetAllDevicesInShow();

        IManagedDevice GetManagedAvailableEndpointDevice(LiveDevice liveDevice);

        IManagedDevice GetManagedEndpointDevice(LiveDevice liveDevice);

        IManagedDevice GetConnectedController(IManagedDevice attachedEndpointDevice);

        IManagedInterface GetManagedInterface(LiveDevice liveDevice);

        bool MatchLiveDeviceToSystemDevice(IManagedDevice managedDevice, Torverex.Devices.Configuration.ISystemDevice systemDevice);

        void RegisterDeviceHandler(Torverex.Devices.DeviceManagement.Handlers.IDeviceHandler handler);

        /// <summary>
        /// This method and ConnectToShow take the concrete ManagedDevice rather than
        /// IManagedDevice, so callers need an instance of that class.
        /// </summary>
        void RemoveFromShow(ManagedDevice device);

        void ConnectToShow(ManagedDevice device, Guid desiredId);

        void SetMuted(bool mute);

        void AddLiveDevice(LiveDevice liveDevice, Torverex.Devices.Configuration.ISystemDeviceType type);

        void RemoveLiveDevice(LiveDevice liveDevice);
    }

    public interface ILiveDevice
    {
        bool DoUpdateSystemDeviceNameOnLiveDeviceNameChanged { get; set; }

        string Name { get; }

        bool IsOnline { get; }

        bool IsAvailable { get; }

        bool IsDeviceNotificationEnabled { get; set; }

        LiveDeviceType DeviceType { get; }

        Torverex.Contracts.Internal.Devices.IDeviceConfiguration DeviceConfiguration { get; }

        IDevicesManager Owner { get; }

        ReadOnlyCollection<LiveBusInterface> BusInterfaces { get; }

        event EventHandler IsAvailableChanged;

        event EventHandler IsOnlineChanged;

        event EventHandler<Torverex.Base.Utils.ValueChangedEventArgs<string>> DeviceNameChanged;

        event EventHandler DeviceNotificationOccurred;

        LiveBusInterface FindSoleInterface(Torverex.Devices.Configuration.BusInterfaceType interfaceType);

        ReadOnlyCollection<LiveBusInterface> GetInterfaces(Torverex.Devices.Configuration.BusInterfaceType interfaceType);

        /// <summary>
        /// Pairs with RemoveSystemDevice, which takes no argument.
        /// </summary>
        void AssignSystemDevice(Torverex.Devices.Configuration.ISystemDevice systemDevice);

        void RemoveSystemDevice();

        string GetIdentifierString();

        void NotifyAboutFirmwareUpdates();

        void ResetBusInterfaces();
    }

    /// <summary>
    /// CompareTo is redeclared with new, but one public CompareTo method in an implementing class
    /// satisfies both this member and the IComparable&lt;IManagedDevice&gt; member.
    /// </summary>
    public interface IManagedDevice : IComparable<IManagedDevice>
    {
        Torverex.Devices.Configuration.ISystemDeviceType DeviceType { get; }

        Torverex.Devices.Configuration.ISystemDevice SystemDevice { get; }

        Guid SystemDeviceID { get; }

        ILiveDevice LiveDevice { get; }

        bool IsDeviceNotificationEnabled { get; set; }

        string LiveName { get; set; }

        string DisplayName { get; set; }

        bool IsOnline { get; }

        bool IsAvailable { get; }

        bool IsShowElement { get; }

        event EventHandler<Torverex.Base.Utils.ValueChangedEventArgs<ILiveDevice>> LiveDeviceChanged;

        event EventHandler IsAvailableChanged;

        event EventHandler IsOnlineChanged;

        event EventHandler<Torverex.Base.Utils.ValueChangedEventArgs<string>> DisplayNameChanged;

        event EventHandler<Torverex.Base.Utils.ValueChangedEventArgs<string>> LiveNameChanged;

        event EventHandler DeviceNotificationOccurred;

        event EventHandler<Torverex.Base.Utils.ValueChangedEventArgs<Torverex.Devices.Configuration.ISystemDevice>> SystemDeviceChanged;

        /// <summary>
        /// AddToShow takes the Guid the system device should get, while RemoveFromShow takes
        /// nothing.
        /// </summary>
        void AddToShow(Guid desiredSystemDeviceId);

        void RemoveFromShow();

        new int CompareTo(IManagedDevice other);
    }

    /// <summary>
    /// This interface restates IComparable&lt;IManagedDevice&gt;, which IManagedDevice already
    /// brings, and adds only PreconfigureTopology.
    /// </summary>
    public interface IManagedInterface : IManagedDevice, IComparable<IManagedDevice>
    {
        void PreconfigureTopology();
    }

    /// <summary>
    /// The members are numbered from 0 in order, so ENet1 is 0 and the default, and
    /// SympholightRenderEngine is 14. Inserting a member in the middle shifts the values of all
    /// later members.
    /// </summary>
    public enum LiveDeviceType
    {
        ENet1,
        ENet2Legacy,
        ENet2Sympl,
        Sympholight,
        Lce,
        SerialPort,
        UdpConnection,
        ModbusConnection,
        EBusEndpoint,
        DaliDevice,
        RdmEndpoint,
        Lightify,
        SymplTraceController,
        SymplTraceSensor,
        SympholightRenderEngine
    }
}
