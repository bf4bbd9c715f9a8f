using System;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Contracts.Internal.DeviceManagement
{
    public interface ILiveDevice
    {
        /// <summary>
        /// Controls whether a name change on the live device is copied to its system device.
        /// </summary>
        bool DoUpdateSystemDeviceNameOnLiveDeviceNameChanged { get; set; }

        string Name { get; }

        bool IsOnline { get; }

        bool IsAvailable { get; }

        /// <summary>
        /// Switches the notifications that DeviceNotificationOccurred reports.
        /// </summary>
        bool IsDeviceNotificationEnabled { get; set; }

        LiveDeviceType DeviceType { get; }

        IDeviceConfiguration DeviceConfiguration { get; }
        
        IDevicesManager Owner { get; }

        ReadOnlyCollection<ILiveBusInterface> BusInterfaces { get; }

        event EventHandler IsAvailableChanged;

        event EventHandler IsOnlineChanged;

        event EventHandler<ValueChangedEventArgs<string>> DeviceNameChanged;

        event EventHandler DeviceNotificationOccurred;
        
        /// <summary>
        /// Returns one interface of the given type, unlike GetInterfaces, which returns all of
        /// them.
        /// </summary>
        ILiveBusInterface FindSoleInterface(IBusInterfaceType interfaceType);
        
        ReadOnlyCollection<ILiveBusInterface> GetInterfaces(IBusInterfaceType interfaceType);

        /// <summary>
        /// Links and unlinks the system device this live device represents.
        /// </summary>
        void AssignSystemDevice(ISystemDevice systemDevice);

        void RemoveSystemDevice();

        string GetIdentifierString();

        void NotifyAboutFirmwareUpdates();

        void ResetBusInterfaces();
    }

    /// <summary>
    /// Represents a device that is actually connected by the Sympholight Lighting Designer.
    /// </summary>
    /// <typeparam name="TIdentifierType">Some type that identifies a physical device.</typeparam>
    public interface ILiveDevice<TIdentifierType> : ILiveDevice
    {
        /// <summary>
        /// The type of this is up to the implementing class, but should uniquely identify the device.
        /// </summary>
        TIdentifierType Identifier { get; }
    }
}
