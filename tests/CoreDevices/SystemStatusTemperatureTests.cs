using Torverex.Devices.ENet.Protocol;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  /// <summary>
  /// The dashboard's controller temperature: 037 SystemStatusModule scales degrees by 1000 and tags
  /// them ENetPrefix.Micro; ENetTemperature shows them in degrees.
  /// </summary>
  public class SystemStatusTemperatureTests
  {
    [Fact]
    public void DegreesScaledByAThousandAreShownInDegrees()
    {
      var temperature = new ENetTemperature { Value = (int)Math.Round(47.25 * 1000), Prefix = ENetPrefix.Micro, Unit = ENetUnit.Celsius };

      Assert.Equal("47.25 °C", temperature.ToString());
      Assert.Equal(47.25, temperature.ToDouble());
    }
  }
}
