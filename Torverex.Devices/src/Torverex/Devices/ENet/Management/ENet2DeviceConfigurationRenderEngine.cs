/*
 * Presents a render-engine device-info message as a read-only configuration whose only property is
 * the engine instance ID. The constructor registers that property and fills it, and Update
 * replaces the value from a newer message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.TypeDefinitions;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    public sealed class ENet2DeviceConfigurationRenderEngine: DeviceConfiguration
    {
        public static readonly PropertyDescriptor<IEngineInstanceId> InstanceIdProperty =
            new PropertyDescriptor<IEngineInstanceId>(
                "InstanceId", PropertyAccess.Ro, false, "Instance ID", EngineInstanceId.Empty);

        /// <summary>
        /// No name property is passed to the base. The null check guards Update, which reads
        /// deviceInfo.EngineInstanceId without checking for null.
        /// </summary>
        public ENet2DeviceConfigurationRenderEngine(ENetDeviceInfoSympholightRenderEngine deviceInfo)
            : base(null)
        {
            if (deviceInfo == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }

            RegisterProperty(InstanceIdProperty);

            Update(deviceInfo);
        }

        public void Update(ENetDeviceInfoSympholightRenderEngine deviceInfo)
        {
            SetPropertyValueInternal(InstanceIdProperty, deviceInfo.EngineInstanceId);
        }

        public override void StartSaveConfiguration()
        {
        }
    }
}
