using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// Firmware update for ENet controllers: the firmware images are embedded resources of 025, and
  /// none is in the repository.
  /// </summary>
  // ENetFirmwareProvider takes the protection service from the static IoC container that IoC tests rebuild and dispose
  [Collection("IoC")]
  public class ENetFirmwareProviderTests
  {
    [Fact]
    public void WithoutEmbeddedFirmwareNoUpdateIsOfferedAndNoImageIsFound()
    {
      var installed = new VersionNo(1, 0, 0);

      Assert.Empty(ENetFirmwareProvider.FirmwareCollectionEntries);
      Assert.False(ENetFirmwareProvider.HasNewerFirmware(ENetDeviceType.Eve, SymplHardwareType.Dmx, installed, out bool isCritical, out IVersionNo newer));
      Assert.False(isCritical);
      Assert.Equal(VersionNo.Empty, newer);
      Assert.Null(ENetFirmwareProvider.GetFirmware(ENetDeviceType.Eve, SymplHardwareType.Dmx, installed));
    }
  }
}
