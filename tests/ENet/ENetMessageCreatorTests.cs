using System.Net;
using System.Net.NetworkInformation;
using A;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Xunit;

namespace Torverex.Tests.ENet
{
    public class ENetMessageCreatorTests
    {
        private sealed class TestLocalDevice : LocalENet2Device
        {
            public TestLocalDevice(ENetPort port)
                : base(ENetDeviceType.Sympholight, port, new VersionNo(2, 1, 7), new VersionNo(1, 0, 3))
            {
            }
        }

        [Fact]
        public void WhoIsThereOfTheCreatorIsParsedBackWithItsFields()
        {
            var port = new ENetPort("lo", PhysicalAddress.Parse("02-00-00-00-00-09"), IPAddress.Parse("127.79.0.1"), IPAddress.Parse("255.255.0.0"));
            var local = new TestLocalDevice(port);

            var message = (ENet2Message)ENet2MessageCreator.CreateENetDeviceInfoWhoIsThere(local, "console", networkArea: ENetNetworkArea.Subnet, responseDelayTime: 250);
            byte[] datagram = message.ToByteArray();

            var parsed = Assert.IsType<ENetDeviceInfoWhoIsThere>(ENet2MessageParser.Parse(datagram, datagram.Length));
            Assert.Equal("console", parsed.DeviceName);
            Assert.Equal(ENetDeviceType.Sympholight, parsed.DeviceTypeSender);
            Assert.Equal(ENetRoutingMode.Broadcast, parsed.RoutingModeSender);
            Assert.Equal(IPAddress.Parse("127.79.0.1"), parsed.AddressIpSender.ManagedAddress);
            Assert.Equal(IPAddress.Parse("255.255.0.0"), parsed.IpSubNetMaskSender.ManagedAddress);
            Assert.Equal(PhysicalAddress.Parse("02-00-00-00-00-09"), parsed.AddressMacSender.PhysicalAddress);
            Assert.Equal(new VersionNo(2, 1, 7), parsed.VersionSoftware);
            Assert.Equal(ENetNetworkArea.Subnet, parsed.NetworkArea);
            Assert.Equal((uint)ENetDeviceGroup.All, parsed.DeviceGroup);
            Assert.Equal((ushort)250, parsed.ResponseDelayTime);
            Assert.Equal(64, parsed.Reserved.Length);
        }
    }
}
