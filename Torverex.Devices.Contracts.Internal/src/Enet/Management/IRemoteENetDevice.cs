using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Torverex.Devices.Contracts.Internal.Enet.Management
{
    /// <summary>
    /// Server side representation of remote ENet device.
    /// Implements async communications and ENet management functions.
    /// </summary>
    public interface IRemoteENetDevice
    {
        /// <summary>
        /// Assume the device gets lost from network, allows possible recovery of hold resources.
        /// Remote device is not purposefully informed which can cause stall of remote device.
        /// Use only when remote device is not online in any matter (e.g. in server shutdown).
        /// </summary>
        void Dispose();

        /// <summary>
        /// Disposes without the graceful path that Dispose documents.
        /// </summary>
        void ForceDispose();

        /// <summary>
        /// If IsConnected returns false, there are currently no enabled connections to this device.
        /// </summary>
        bool Available { get; }

        /// <summary>
        /// True if device still could be connected via ENet
        /// </summary>
        bool CanUseIp { get; }

        /// <summary>
        /// IP address network address of remote device if available
        /// </summary>
        IPAddress IpAddress { get; }

        /// <summary>
        /// MAC address of remote device if available
        /// </summary>
        PhysicalAddress Mac { get; }

        /// <summary>
        /// Helper interface to discuss upcoming shutdown of Ethernet subsystems
        /// </summary>
        ILocalENet2Device DiscoveryDevice { get; }

        /// <summary>
        /// ENet device type fo remote device
        /// </summary>
        ENetDeviceType DeviceType { get; }

        /// <summary>
        /// Name of the remote device as it is given in the hello packet.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// True if a communication link is established with the remote device.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Setting this property will make sure that a connection is tried to establish
        /// even if a timeout happened before. Resetting it will try only once.
        /// </summary>
        bool KeepConnected { get; set; }

        /// <summary>
        /// Mute the device temporarily without disabling the connection.
        /// </summary>
        bool IsMuted { get; set; }

        /// <summary>
        /// True if disconnection was recently detected.
        /// </summary>
        bool ConnectionUnreliable { get; }

        /// <summary>
        /// Key for device to identify it in device configuration.
        /// </summary>
        IDeviceConfiguration DeviceConfiguration { get; }
        
        /// <summary>
        /// Event raised after successful connect or disconnect the device (only raised after device availability is verified).
        /// </summary>
        event EventHandler<ValueChangedEventArgs<bool>> IsConnectedChanged;

        /// <summary>
        /// Event raised when a notification button has been pressed at the remote device.
        /// </summary>
        event EventHandler NotificationButtonPressed;

        /// <summary>
        /// Enable remote device to display a notification.
        /// This typically has the remote device display a blinking logo until an action occurs.
        /// </summary>
        void SetEnableDeviceNotification(bool enable);

        /// <summary>
        /// Let the device perform a hardware reset. This is only available in bootloader mode.
        /// All network connections to this device will be lost once this command is issued.
        /// <returns>false if the device refused to interpret the request.</returns>
        /// </summary>
        bool ResetDevice();

        /// <summary>
        /// Switch the remote device to Application or Bootloader runlevel.
        /// <returns>false if the device refused to fulfill the request.</returns>
        /// </summary>
        bool SetRunlevel(ENetRunlevel runlevel);

        /// <summary>
        /// Shortens the remaining lifetime of this device entry, which moves its timeout closer.
        /// </summary>
        void DecreaseLifetime();
    }
}
