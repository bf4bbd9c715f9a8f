using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.DistributedData;
using Torverex.Model.Devices.Rdm;
using Torverex.Sympholight.PublicApi.Devices;
using Torverex.Sympholight.Rdm;
using Torverex.Tests.Host;
using Xunit;

namespace Torverex.Tests.Mirrors
{
    public class RdmMirrorTests
    {
        [Fact]
        public void DiscoveredRdmDeviceAndItsSensorsAppearInTheRepository()
        {
            using var provider = DistributedRepositoryTests.BuildPoolServices(new ConfigurationBuilder().Build());
            var pool = provider.GetRequiredService<InstanceRepositoryPool>();
            var configured = new EditableConfiguredDeviceRepository(pool, new FunctionRepository[0]);
            var repository = new RdmDeviceRepositorySympholight(pool, configured, new FunctionRepository[0]);
            var identifier = new RdmIdentifier(0x1234, 0x00000042);
            var sensors = new[]
            {
                new SensorDefinitionData { Identifier = "Sensor_0", ScaleFactor = 0.1 },
                new SensorDefinitionData { Identifier = "Sensor_1", ScaleFactor = 10 },
            };
            var descriptor = new RdmDeviceDescriptor(new DeviceInfoData { SensorCount = 2 }, 17, "Spot", "Maker", "1.0", sensors,
                                                     null, null, null, new short?[] { 250, null });

            repository.AddRdmDevice(identifier, descriptor);

            var device = repository.GetDevice(identifier);
            Assert.NotNull(device);
            Assert.True(repository.IsKnownDevice(identifier));
            Assert.Equal("Spot", device.DeviceLabel);
            Assert.Equal((ushort)17, device.DmxStartAddress);
            Assert.Equal(2, device.SensorDefinitions.Count);
            Assert.Equal(25.0, device.GetProperty<double?>("Sensor_0").Value!.Value, 6);
            Assert.Null(device.GetProperty<double?>("Sensor_1").Value);

            // A sensor reading is stored scaled by its definition; an index past the sensors is ignored.
            device.SetSensorValue(1, 3);
            device.SetSensorValue(5, 3);
            Assert.Equal(30.0, device.GetProperty<double?>("Sensor_1").Value!.Value, 6);
            repository.RemoveDevice(identifier);
            Assert.False(repository.IsKnownDevice(identifier));
        }

        [Theory]
        [InlineData(RdmSensorUnit.Kilogram, RdmSensorPrefix.Centi, "g", 10.0)]
        [InlineData(RdmSensorUnit.Kilogram, RdmSensorPrefix.Deci, "g", 100.0)]
        [InlineData(RdmSensorUnit.Kilogram, RdmSensorPrefix.Milli, "g", 1.0)]
        [InlineData(RdmSensorUnit.Kilogram, RdmSensorPrefix.Kilo, "t", 1.0)]
        [InlineData(RdmSensorUnit.VoltsDc, RdmSensorPrefix.Deci, "V DC", 0.1)]
        [InlineData(RdmSensorUnit.AmpereDc, RdmSensorPrefix.Deca, "A DC", 10.0)]
        [InlineData(RdmSensorUnit.Watt, RdmSensorPrefix.Hecto, "W", 100.0)]
        [InlineData(RdmSensorUnit.KilogrammesPerMeterCubed, RdmSensorPrefix.None, "kg/m³", 1.0)]
        public void SensorUnitFoldsSmallPrefixesIntoTheScaleFactor(RdmSensorUnit unit, RdmSensorPrefix prefix, string unitText, double scale)
        {
            var text = SensorUnitHelper.GetUnitText(unit, prefix, out var scaleFactor);

            Assert.Equal(RdmSensorPrefix.None.ToDescription().Prefix + unitText, text);
            Assert.Equal(scale, scaleFactor, 6);
        }

        [Fact]
        public void SensorUnitKeepsPrefixesItCannotFold()
        {
            // Micro-kilograms become milligrams; hectopascals and centimetres keep their prefix.
            Assert.Equal(RdmSensorPrefix.Milli.ToDescription().Prefix + "g", SensorUnitHelper.GetUnitText(RdmSensorUnit.Kilogram, RdmSensorPrefix.Micro, out var s1));
            Assert.Equal(RdmSensorPrefix.Hecto.ToDescription().Prefix + "Pa", SensorUnitHelper.GetUnitText(RdmSensorUnit.Pascal, RdmSensorPrefix.Hecto, out var s2));
            Assert.Equal(RdmSensorPrefix.Centi.ToDescription().Prefix + "m", SensorUnitHelper.GetUnitText(RdmSensorUnit.Meters, RdmSensorPrefix.Centi, out var s3));
            Assert.Equal(RdmSensorPrefix.None.ToDescription().Prefix + "Units", SensorUnitHelper.GetUnitText((RdmSensorUnit)0x7f, RdmSensorPrefix.None, out var s4));
            Assert.All(new[] { s1, s2, s3, s4 }, s => Assert.Equal(1.0, s));
        }
    }
}
