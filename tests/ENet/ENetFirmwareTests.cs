using System;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Xunit;

namespace Torverex.Tests.ENet
{
    public class ENetFirmwareTests
    {
        /// <summary>
        /// No firmware images are embedded in this build: the catalogue is empty and no device
        /// type gets a firmware stream, so a firmware update has nothing to upload.
        /// </summary>
        [Fact]
        public void WithoutEmbeddedFirmwareNoDeviceGetsAnImage()
        {
            Assert.Empty(ENetFirmwareProvider.FirmwareCollectionEntries);
            foreach (ENetDeviceType deviceType in Enum.GetValues(typeof(ENetDeviceType)))
            {
                foreach (SymplHardwareType hardwareType in Enum.GetValues(typeof(SymplHardwareType)))
                {
                    Assert.Null(ENetUpdates.GetFirmware(deviceType, hardwareType, new VersionNo(1, 0, 0)));
                }
            }
        }
    }
}
