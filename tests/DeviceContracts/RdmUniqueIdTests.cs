using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.ENet.Protocol;
using Xunit;

namespace Torverex.Tests.DeviceContracts
{
  public class RdmUniqueIdTests
  {
    [Fact]
    public void TextFormRoundTripsAndOrdersByManufacturerThenDevice()
    {
      var id = new RdmUniqueId(0x453A, 0x12345);
      Assert.Equal("453A:00012345", id.ToString());
      Assert.Equal(id, RdmUniqueId.Parse(id.ToString()));
      Assert.True(RdmUniqueId.TryParse("45a3:1234567", out var lower));
      Assert.Equal(new RdmUniqueId(0x45A3, 0x1234567), lower);

      Assert.True(new RdmUniqueId(0x0001, 0xFFFFFFFF) < new RdmUniqueId(0x0002, 0));
      Assert.Equal(new RdmUniqueId(0x7FFFFFFFFFFFUL), new RdmUniqueId(0x7FFF, 0xFFFFFFFF));
      Assert.Equal(RdmUniqueId.Broadcast, new RdmUniqueId(0xFFFF));
    }

    [Theory]
    [InlineData("")]
    [InlineData("453A")]
    [InlineData("453A:1:2")]
    [InlineData("1453A:00000001")]
    [InlineData("xyz:00000001")]
    public void MalformedTextIsRejected(string text)
    {
      Assert.False(RdmUniqueId.TryParse(text, out var result));
      Assert.Equal(RdmUniqueId.Empty, result);
    }

    [Fact]
    public void WireFormIsBigEndianAndRoundTrips()
    {
      var id = new RdmUniqueId(0x453A, 0x01020304);
      var raw = new RdmRawUniqueId(id);
      Assert.Equal(new byte[] { 0x45, 0x3A }, raw.ManufacturerID);
      Assert.Equal(new byte[] { 1, 2, 3, 4 }, raw.DeviceID);
      Assert.Equal(id, new RdmUniqueId(raw));
    }

    [Fact]
    public void VersionNumbersParseAndCompare()
    {
      Assert.True(VersionNo.TryParse("2.10.3", out var version));
      Assert.True(version.CompareTo(new VersionNo(2, 9, 400)) > 0);
      Assert.True(version.CompareTo(new VersionNo(2, 10, 3)) == 0);
      Assert.False(VersionNo.TryParse("2.x.3", out var bad));
      Assert.Equal(VersionNo.Empty, bad);
    }
  }
}
