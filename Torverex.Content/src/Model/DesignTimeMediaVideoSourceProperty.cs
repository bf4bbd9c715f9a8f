/*
 * Keeps a design-time video source selection in step with the system model, resetting it to null
 * when matching devices are deleted or the model is cleared. The constructor subscribes to the
 * model's DeviceDeleted and Cleared events with two overloads of one handler name. Dispose must
 * run to unsubscribe them, because the model otherwise keeps this property reachable through those
 * handlers. A deleted device clears the selection only if its type is a supported video source
 * type and its bus attribute matches the selected descriptor's Identifier.
 */
using Torverex.Base.Data.Serialization;
using Torverex.Content.Properties;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.Providers;
using Torverex.VideoInput.Contracts.SourcesManagement;
using System;

namespace Torverex.Content.Model
{
    sealed class DesignTimeMediaVideoSourceProperty : DesignTimeProperty<IVideoSourceDescriptor>
    {
        private readonly IVideoSourceInterfaceTypes p_VideoSourceInterfaceTypes;
        private readonly ISystemModel p_SystemModel;

        public DesignTimeMediaVideoSourceProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IVideoSourceDescriptor, IVideoSourceDescriptor> description, IVideoSourceInterfaceTypes videoSourceInterfaceTypes, ISystemModel systemModel)
            : base(owner, description, description.InitialValue)
        {
            if (videoSourceInterfaceTypes == null)
            {
                throw new ArgumentNullException(nameof(videoSourceInterfaceTypes));
            }

            if (systemModel == null)
            {
                throw new ArgumentNullException(nameof(systemModel));
            }

            p_VideoSourceInterfaceTypes = videoSourceInterfaceTypes;
            p_SystemModel = systemModel;

            p_SystemModel.DeviceDeleted += OnSystemModelDeviceDeleted;
            p_SystemModel.Cleared += OnSystemModelDeviceDeleted;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                p_SystemModel.DeviceDeleted -= OnSystemModelDeviceDeleted;
                p_SystemModel.Cleared -= OnSystemModelDeviceDeleted;
            }
        }

        private void OnSystemModelDeviceDeleted(object sender, System.EventArgs e)
        {
            // A cleared model resets the selection without checking any device.
            this.Value = null;
        }

        private void OnSystemModelDeviceDeleted(object sender, SystemDeviceEventArgs e)
        {
            foreach (ISystemDevice device in e.Devices)
            {
                if (p_VideoSourceInterfaceTypes.IsSupportedType(device.Type))
                {
                    // With no selection the identifier is null and the match fails, so nothing
                    // happens. Once a match clears Value, later devices in the same batch also see
                    // null.
                    if (IsVideoSourceDeviceDescriptorMatch(device, this.Value?.Identifier))
                    {
                        this.Value = null;
                    }
                }
            }
        }

        private bool IsVideoSourceDeviceDescriptorMatch(ISystemDevice device, string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }

            string compareTo = null;

            // A capture bus interface wins: the network stream interface is consulted only when
            // the device has no capture interface, so a device with both is matched by its capture
            // identifier alone.
            var busInterface = device.FindSoleInterface(p_VideoSourceInterfaceTypes.CaptureDeviceBusInterface.Type);

            if (busInterface != null)
            {
                compareTo = busInterface.GetAttributeValue(p_VideoSourceInterfaceTypes.CaptureDeviceBusInterface.AttributeIdentifier);
            }
            else
            {
                busInterface = device.FindSoleInterface(p_VideoSourceInterfaceTypes.NetworkStreamBusInterface.Type);

                if (busInterface != null)
                {
                    compareTo = busInterface.GetAttributeValue(p_VideoSourceInterfaceTypes.NetworkStreamBusInterface.AttributeIp).ToString();
                }
            }

            // Comparison ignores case, so a selection of "cam01" matches an attribute of "CAM01";
            // an empty or missing attribute never matches.
            return !string.IsNullOrEmpty(compareTo) && identifier.Equals(compareTo, StringComparison.OrdinalIgnoreCase);
        }
    }
}
