using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Devices;
using Xunit;

namespace Torverex.Tests.Base
{
  public class NumericPropertyAccessorTests
  {
    [Fact]
    public void InitialZeroOutsideTheLimitsIsClamped()
    {
      var doubleAccessor = (PropertyAccessor<double>)new DoublePropertyDescriptor("Gain", PropertyAccess.ReadWrite, true, "gain", 0, 1, 10).GetAccessor();
      Assert.Equal(1.0, doubleAccessor.Value);

      var intAccessor = (PropertyAccessor<int>)new IntPropertyDescriptor("Level", PropertyAccess.ReadWrite, true, "level", 0, 1, 10).GetAccessor();
      Assert.Equal(1, intAccessor.Value);
    }
  }
}
