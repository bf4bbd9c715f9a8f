/*
 * Derives a device's live identifier, a MAC address string, from the address attribute that the
 * devices manager reports for its system device. It can commit the change at once or leave
 * committing to the caller.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Torverex.DistributedData;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Model.Devices;


namespace Torverex.Sympholight.Devices
{
    public class ConfiguredDeviceSympholight : ConfiguredDevice
    {
        readonly IDevicesManager _devicesManager;

        public ConfiguredDeviceSympholight(DistributedRepository owner, string type, string identifier, IDevicesManager devicesManager) : base(owner, type, identifier) 
        {
            _devicesManager = devicesManager;
        }

        public void Configure(ISystemDevice systemDevice, bool commit = true)
        {
            var physicalMac = "";
            // Only the Ethernet MAC and the unique ID descriptors are handled; any other
            // attribute, or none, leaves physicalMac at its initial value.
            var addressAttribute = _devicesManager.GetAddressAttributeForSystemDevice(systemDevice);
            if (addressAttribute != null)
            {
                if (addressAttribute.Descriptor == Torverex.Devices.Description.EthernetBusInterface.AttributeMac)
                {
                    physicalMac = addressAttribute.TextValue;
                }

                if (addressAttribute.Descriptor == Torverex.Devices.Description.SymplBusInterface.AttributeUniqueId)
                {
                    // The cast throws InvalidCastException if the unique ID accessor is not an
                    // AttributeAccessor<Guid>.
                    var uniqueId = ((Torverex.Devices.Configuration.Accessors.AttributeAccessor<Guid>)addressAttribute).Value;
                    // Bytes 8 to 13 of the GUID byte array become the six MAC bytes. For GUID
                    // 00000000-0000-0000-0102-030405060708 they are 01 02 03 04 05 06, which
                    // PhysicalAddress prints as 010203040506.
                    var macAddressBytes = uniqueId.ToByteArray().Skip(8).Take(6).ToArray();
                    // When the unique ID equals Guid.Empty no address is built.
                    if (Guid.Empty != uniqueId)
                    {
                        var macAddress = new PhysicalAddress(macAddressBytes);
                        physicalMac = macAddress.ToString();
                    }
                }
            }

            // Assigned on every call, so losing the address attribute resets the identifier too.
            // Passing commit false lets a caller group several changes before one Commit.
            LiveDeviceIdentifier.Value = physicalMac;
            if (commit)
            {
                Commit();
            }
        }
    }
}
