using Torverex.Contracts.Internal.Devices;
using Xunit;

namespace Torverex.Tests.ContractsInternal
{
    public class StringPropertyAccessorTests
    {
        [Fact]
        public void DeviceNameLongerThanLimitIsCutToLimit()
        {
            var descriptor = new StringPropertyDescriptor("Name", PropertyAccess.ReadWrite, true, "name", string.Empty, 5);
            var accessor = (PropertyAccessor<string>)descriptor.GetAccessor();

            accessor.Value = "Lighting";
            Assert.Equal("Light", accessor.Value);

            accessor.Value = "Lamp";
            Assert.Equal("Lamp", accessor.Value);
        }
    }
}
