/*
 * Wraps a remote ENet1 device, identified by its MAC address, as a live device for the devices
 * manager. It reports no web interface, file upload or firmware update, and it forwards mute
 * changes to the device. While a device is attached, its configuration change event is watched,
 * and a name change is passed on as a value-changed event carrying the old and new names.
 */
using System;
using System.Net.NetworkInformation;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Description;
using Torverex.Devices.ENet.Management;

namespace A
{
    using Torverex.Devices.ENet.Protocol;

    internal sealed class DPY : Torverex.Devices.Interfaces.Protocols.ENet.Management.LiveENetInterface<PhysicalAddress>
    {
        private string previousName;

        public DPY(IDevicesManager devicesManager, IRemoteENet1Device device)
          : base(devicesManager, device, LiveDeviceType.FeaturedDevice)
        {
            // A device is required. Identifier is fixed to its MAC, which RepresentsInternal and
            // AssignSystemDevice use from then on.
            if (device == null)
                throw new ArgumentNullException(LFD.K(30311));
            this.Identifier = device.Mac;
            // Starting from an empty name means the first configuration change that sees a
            // non-empty Name raises the event.
            this.previousName = "";
            this.DY(device);
        }

        public override bool IsAvailable
        {
            get
            {
                // Only a concrete RemoteENet1Device counts, and it must be both available and
                // usable over IP.
                return this.Device is RemoteENet1Device && (this.Device.Available && this.Device.CanUseIp);
            }
        }

        public override bool HasWebInterface
        {
            get
            {
                return false;
            }
        }

        public override bool SupportsFileUpload()
        {
            return false;
        }

        public override bool IsFirmwareUpdateAvailable(out bool isCriticalUpdate, out IVersionNo newerVersion)
        {
            isCriticalUpdate = false;
            newerVersion = VersionNo.Empty;
            return false;
        }

        public override bool UpdateFirmware(object token, bool retryOnError, bool ignorePreviousVersion)
        {
            return false;
        }

        /// <summary>
        /// Writes the MAC into the system device's Ethernet bus interface; when FindSoleInterface
        /// returns null, nothing is written.
        /// </summary>
        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            ((IAttributedElement)systemDevice.FindSoleInterface(EthernetBusInterface.Type))?.SetAttributeValue(EthernetBusInterface.AttributeMac, this.Identifier);
        }

        public override void RemoveSystemDevice()
        {
        }

        protected override ENetFileTransfer F(object token, string fileName, string targetName, ENetRunlevel runlevel, bool restart, byte[] data, int length)
        {
            return null;
        }

        protected override string N()
        {
            return null;
        }

        /// <summary>
        /// Moves the configuration subscription: the old device's handler is removed before the
        /// base swap and the new one's added after. Passing the current device does nothing, and
        /// passing null leaves no subscription.
        /// </summary>
        public void DY(IRemoteENet1Device device)
        {
            if (device == this.Device)
                return;
            if (this.Device is IRemoteENet1Device)
                ((IRemoteENetDevice)this.Device).DeviceConfiguration.Changed -= this.OnDeviceConfigurationChanged;
            base.DY(device);
            if (device == null)
                return;
            ((IRemoteENetDevice)device).DeviceConfiguration.Changed += this.OnDeviceConfigurationChanged;
        }

        public override bool RepresentsInternal(IRemoteENetDevice device)
        {
            return this.Identifier.Equals(device.Mac);
        }

        protected override void K(bool muted)
        {
            base.K(muted);
            this.Device.IsMuted = muted;
        }

        private void OnDeviceConfigurationChanged(object sender, EventArgs e)
        {
            // Compares with InvariantCulture. The event is raised before previousName is updated,
            // so the field still holds the old name while handlers run.
            if (string.Compare(this.previousName, this.Name, StringComparison.InvariantCulture) == 0)
                return;
            ((DJD)this).MY(new Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<string>(this.previousName, this.Name));
            this.previousName = this.Name;
        }
    }
}
