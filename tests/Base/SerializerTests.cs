using Torverex.Base.Data.Serialization;
using Xunit;

namespace Torverex.Tests.Base
{
  public class SerializerTests
  {
    [Fact]
    public void UShortRoundTripsAndFallsBackOnBadText()
    {
      string text = UShortSerializer.Instance.GetTextValue(51234);
      Assert.True(UShortSerializer.Instance.ParseTextValue(text, true, 7, out ushort value));
      Assert.Equal((ushort)51234, value);
      Assert.False(UShortSerializer.Instance.ParseTextValue("not a number", true, 7, out value));
      Assert.Equal((ushort)7, value);
    }
  }
}
