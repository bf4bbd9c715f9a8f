/*
 * Base for live video source interfaces: it holds the remote video source and gives each instance
 * a default device configuration whose read-only "LiveName" property is filled from the remote
 * device's name.
 */
using System;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Interfaces;
using Torverex.Devices.DeviceManagement;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.VideoInput.DeviceManagement
{
    internal abstract class LiveVideoSourceInterface<TIdentifierType> : LiveInterface<TIdentifierType>, ILiveVideoSourceInterface<TIdentifierType>
    {
        public sealed override IDeviceConfiguration DeviceConfiguration { get; protected set; }

        public IRemoteVideoSourceDevice RemoteVideoSourceDevice { get; set; }

        /// <summary>
        /// Reported as available unconditionally; reachability is left to each subclass's IsOnline.
        /// </summary>
        public override bool IsAvailable => true;

        protected LiveVideoSourceInterface(IDevicesManager owner, LiveDeviceType deviceType, IRemoteVideoSourceDevice remoteDevice)
            : base(owner, deviceType)
        {
            if (remoteDevice == null)
            {
                throw new ArgumentNullException(nameof(remoteDevice));
            }

            RemoteVideoSourceDevice = remoteDevice;

            StringPropertyDescriptor nameDescriptor = new StringPropertyDescriptor("LiveName", PropertyAccess.ReadOnly, false, "The name of the device.", null, null);

            DeviceConfiguration = new DefaultDeviceConfiguration(this, nameDescriptor);
            // The name is copied once here, and nothing in this class updates it afterwards.
            DeviceConfiguration.SetPropertyValue<string>(DeviceConfiguration.NameProperty, remoteDevice.Name);
        }

        public override bool IsDeviceNotificationEnabled { get; set; }
    }
}
