using SympholightCore.Controllers.Temperature;
using Torverex.Contracts;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Controllers.Temperature;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  public class ControllerTemperatureProviderTests
  {
    [Fact]
    public void HighestReadingOfTheLocationIsReportedAndNaNReadingsAreSkipped()
    {
      using var provider = new ControllerTemperatureProvider();
      provider.RegisterTemperatureReader(new FixedReader(double.NaN, TemperatureSensorLocation.LedBoard));
      provider.RegisterTemperatureReader(new FixedReader(42, TemperatureSensorLocation.LedBoard));
      provider.RegisterTemperatureReader(new FixedReader(38, TemperatureSensorLocation.LedBoard, TemperatureSensorLocation.PowerSupply));

      Assert.Equal(42, provider.GetMaximumTemperature(TemperatureSensorLocation.LedBoard));
      Assert.Equal(38, provider.GetMaximumTemperature(TemperatureSensorLocation.PowerSupply));
    }

    [Fact]
    public void SysfsThermalZoneIsReadInDegreesOrNaNWithoutSensor()
    {
      using var provider = new ControllerTemperatureProvider();
      provider.RegisterTemperatureReader(new LinuxSysfsTemperatureReader());
      const string zone = "/sys/class/thermal/thermal_zone0/temp";

      double temperature = provider.GetMaximumTemperature(TemperatureSensorLocation.LedBoard);

      if (File.Exists(zone))
      {
        Assert.Equal(int.Parse(File.ReadAllText(zone)) / 1000.0, temperature, 0);
      }
      else
      {
        Assert.True(double.IsNaN(temperature));
      }
      Assert.Equal(Tuple.Create(0.0, 110.0), provider.GetTemperatureRange(SympholightHardwareBase.SymplCoreS, TemperatureSensorLocation.LedBoard));
      Assert.Null(provider.GetTemperatureRange(SympholightHardwareBase.Desktop, TemperatureSensorLocation.LedBoard));
    }

    private sealed class FixedReader : ITemperatureReader
    {
      private readonly double _value;
      private readonly TemperatureSensorLocation[] _locations;

      public FixedReader(double value, params TemperatureSensorLocation[] locations)
      {
        _value = value;
        _locations = locations;
      }

      public IList<TemperatureSensorLocation> GetAvailableSensorLocations() => _locations;

      public double ReadTemperature(TemperatureSensorLocation location) => _value;
    }
  }
}
