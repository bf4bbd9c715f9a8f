using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Torverex.Devices.Contracts.Internal.Network;
using Torverex.Devices.Network;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class NetworkManagerTests
  {
    private sealed class User : INetworkUser
    {
      public readonly List<INetworkInterfaceInfo> Added = new();

      public void AvailableNetworkInterfacesChanged(IList<INetworkInterfaceInfo> addedNetworkInterfaces, IList<INetworkInterfaceInfo> removedNetworkInterfaces)
      {
        Added.AddRange(addedNetworkInterfaces);
      }
    }

    [Fact]
    public void StartReportsTheIPv4AddressesOfAdaptersThatAreUp()
    {
      var user = new User();
      var manager = new NetworkManager(new INetworkUser[] { user });
      try
      {
        manager.Start();

        var expected = NetworkInterface.GetAllNetworkInterfaces()
          .Where(n => (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) && n.OperationalStatus == OperationalStatus.Up)
          .SelectMany(n => n.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Select(a => a.Address))
          .ToHashSet();
        Assert.Equal(expected, manager.AvailableNetworkInterfaces.Select(i => i.IpAddress).ToHashSet());
        Assert.Equal(manager.AvailableNetworkInterfaces.Count, user.Added.Count);
        Assert.All(manager.AvailableNetworkInterfaces, i => Assert.NotNull(i.SubnetMask));
      }
      finally
      {
        manager.Dispose();
      }
    }

    [Fact]
    public void SubnetEqualsComparesTheMaskedAddresses()
    {
      var manager = new NetworkManager(new INetworkUser[0]);
      var mask = IPAddress.Parse("255.255.255.0");
      Assert.True(manager.SubnetEquals(IPAddress.Parse("10.1.2.3"), IPAddress.Parse("10.1.2.200"), mask));
      Assert.False(manager.SubnetEquals(IPAddress.Parse("10.1.2.3"), IPAddress.Parse("10.1.3.3"), mask));
      Assert.False(manager.SubnetEquals(IPAddress.Parse("10.1.2.3"), IPAddress.IPv6Loopback, mask));
      manager.Dispose();
    }
  }
}
