using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Xunit;

namespace Torverex.Tests.ENet
{
    public class ENetSymplConfigurationTests
    {
        [Fact]
        public void RelayStateBitsSetTheRelayProperties()
        {
            StringPropertyDescriptor name = new StringPropertyDescriptor("Device name", PropertyAccess.ReadWrite, true, string.Empty, string.Empty, 32);
            ENet2DeviceConfigurationSymplRelay configuration = new ENet2DeviceConfigurationSymplRelay(new ENetDeviceInfoECube(), name);

            configuration.Update(0x5u | 0x8u);

            Assert.True(configuration.GetPropertyValue(ENet2DeviceConfigurationSymplRelayProperties.Relay1Property));
            Assert.False(configuration.GetPropertyValue(ENet2DeviceConfigurationSymplRelayProperties.Relay2Property));
            Assert.True(configuration.GetPropertyValue(ENet2DeviceConfigurationSymplRelayProperties.Relay3Property));
        }
    }
}
