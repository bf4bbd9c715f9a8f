using System;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Contracts.Internal.DeviceManagement
{
    /// <summary>
    /// Pairs a configured system device with the live device currently matched to it.
    /// </summary>
    public interface IManagedDevice : IComparable<IManagedDevice>
    {
        ISystemDeviceType DeviceType { get; }

        ISystemDevice SystemDevice { get; }

        /// <summary>
        /// Gets the ID of the system device represented.
        /// <note>Mitigates the problem that a reference on the system-device would flood the system-device's memory even when such a device gets deleted.</note>
        /// </summary>
        Guid SystemDeviceID { get; }

        /// <summary>
        /// Can change over time, as LiveDeviceChanged reports.
        /// </summary>
        ILiveDevice LiveDevice { get; }

        bool IsDeviceNotificationEnabled { get; set; }

        string LiveName { get; set; }

        string DisplayName { get; set; }

        bool IsOnline { get; }

        bool IsAvailable { get; }

        bool IsShowElement { get; }

        event EventHandler<ValueChangedEventArgs<ILiveDevice>> LiveDeviceChanged;

        event EventHandler IsAvailableChanged;

        event EventHandler IsOnlineChanged;

        event EventHandler<ValueChangedEventArgs<string>> DisplayNameChanged;

        event EventHandler<ValueChangedEventArgs<string>> LiveNameChanged;

        event EventHandler DeviceNotificationOccurred;

        event EventHandler<ValueChangedEventArgs<ISystemDevice>> SystemDeviceChanged;

        /// <summary>
        /// desiredSystemDeviceId is the Guid the caller asks for.
        /// </summary>
        void AddToShow(Guid desiredSystemDeviceId);

        void RemoveFromShow();

        /// <summary>
        /// Redeclared with new, so implementations must supply this member for the interface
        /// itself.
        /// </summary>
        new int CompareTo(IManagedDevice other);
    }

    /// <summary>
    /// A managed device that is an interface and can set up its topology in advance.
    /// </summary>
    public interface IManagedInterface : IManagedDevice, IComparable<IManagedDevice>
    {
        /// <summary>
        /// Sympholight and lce applications are currently not open while loading a project for editing.
        /// In turn no projects can be opened for editing when the application is running.
        /// Therefore the connection between sympl/lce endpoints and their controllers will be generated from the project file.
        /// This avoids discrepancies between the project file and the actual topology.
        /// Cast to the appropriate interface type to use.
        /// </summary>
        void PreconfigureTopology();
    }
}
