using System.Net;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.DeviceManagement;
using Xunit;

namespace Torverex.Tests.VideoInput
{
    public class NetworkStreamTests
    {
        [Theory]
        [InlineData("255.255.255.255", false)]
        [InlineData("0.0.0.0", false)]
        [InlineData("192.168.1.20", true)]
        [InlineData(null, false)]
        public void NetworkStreamLiveDevice_ReportsOfflineForUnassignedAddress(string address, bool online)
        {
            var streamBus = new VideoSourceNetworkStreamBusInterface(
                Fake<IBusInterfaceTypeFactory>.Of((m, a) => Fake<IBusInterfaceType>.Of()));
            // A stream without a network interface has no endpoint at all.
            var endPoint = address == null ? null : new IPEndPoint(IPAddress.Parse(address), 5000);
            var remote = Fake<IRemoteVideoSourceNetworkStreamDevice>.Of((m, a) =>
                m.Name == "get_RemoteNetworkInterface" ? endPoint : m.Name == "get_Name" ? "Stream" : null);

            var device = new LiveVideoSourceNetworkStreamInterface(Fake<IDevicesManager>.Of(), LiveDeviceType.VideoInput,
                                                                   remote, streamBus);

            Assert.Equal(endPoint?.Address, device.Identifier);
            Assert.Equal(online, device.IsOnline);
        }
    }
}
