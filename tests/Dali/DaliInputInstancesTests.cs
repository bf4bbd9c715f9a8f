using System;
using System.Collections.Generic;
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Xunit;

namespace Torverex.Tests.Dali
{
    /// <summary>
    /// The input instances of a DALI-2 input device (push button, occupancy sensor, light sensor)
    /// as the device's instance container creates, replaces and frees them.
    /// </summary>
    public class DaliInputInstancesTests
    {
        [Fact]
        public void InstancesAreCreatedByTheirCommissionedType()
        {
            using var device = new DaliDevice();

            device.Instances.SetAndStartDaliInstances(new Dictionary<byte, Tuple<DaliInputInstanceType, Guid>>
            {
                { 0, Tuple.Create(DaliInputInstanceType.PushButton, Guid.NewGuid()) },
                { 1, Tuple.Create(DaliInputInstanceType.OccupancySensor, Guid.NewGuid()) },
                { 2, Tuple.Create(DaliInputInstanceType.LightSensor, Guid.NewGuid()) },
            });

            Assert.Equal(3, device.Instances.GetCount());
            Assert.True(device.Instances.GetDaliInstanceType(1, out byte type));
            Assert.Equal((byte)DaliInputInstanceType.OccupancySensor, type);
            Assert.Equal(~0b111u, device.Instances.GetFreeInstanceIndices());
        }

        [Fact]
        public void ChangedTypeReplacesInstanceAndSameTypeIsUnchanged()
        {
            using var device = new DaliDevice();
            Assert.True(device.Instances.CreateAndAddOrUpdateDaliInstance(4, (byte)DaliInputInstanceType.PushButton, Guid.Empty));

            Assert.False(device.Instances.CreateAndAddOrUpdateDaliInstance(4, (byte)DaliInputInstanceType.PushButton, Guid.Empty));
            Assert.True(device.Instances.CreateAndAddOrUpdateDaliInstance(4, (byte)DaliInputInstanceType.LightSensor, Guid.Empty));
            Assert.True(device.Instances.GetDaliInstanceType(4, out byte type));
            Assert.Equal((byte)DaliInputInstanceType.LightSensor, type);
            Assert.Equal(1, device.Instances.GetCount());
        }

        [Fact]
        public void InstanceIndexAboveThirtyOneIsRejectedAndDeleteFreesIndex()
        {
            using var device = new DaliDevice();

            Assert.False(device.Instances.CreateAndAddOrUpdateDaliInstance(32, (byte)DaliInputInstanceType.PushButton, Guid.Empty));
            Assert.True(device.Instances.CreateAndAddOrUpdateDaliInstance(3, 17, Guid.Empty));
            device.Instances.DeleteDaliInstance(3);

            Assert.False(device.Instances.GetDaliInstanceType(3, out byte type));
            Assert.Equal(254, type);
            Assert.Equal(uint.MaxValue, device.Instances.GetFreeInstanceIndices());
        }

        [Fact]
        public void SignedValueForUInt64InstancePropertyIsHeldInItsRange()
        {
            var property = new UInt64TypedDaliInstanceProperty(null, "Test", DaliInstanceProperty.DaliInstancePropertyValueSource.Default,
                DaliMethods.DaliMethodIds.None, DaliMethods.DaliMethodIds.None, 50, 10, 100,
                DaliInstanceProperty.DaliInstancePropertyValueReportingFrequencyType.Never, 0, false);

            property.SetValueAndSource(-5L);
            Assert.Equal(10UL, property.Value);
            property.SetValueAndSource(500L);
            Assert.Equal(100UL, property.Value);
        }
    }
}
