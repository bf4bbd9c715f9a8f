using Torverex.Base.Data;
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

    [Fact]
    public void DescriptionPairEmptyTextFailsOnlyWhenAValueIsRequired()
    {
      var fallback = new StringDescriptionPair();
      Assert.False(StringDescriptionPairSerializer.Instance.ParseTextValue("", true, fallback, out StringDescriptionPair value));
      Assert.Same(fallback, value);
      Assert.True(StringDescriptionPairSerializer.Instance.ParseTextValue(null, false, fallback, out value));
      Assert.False(IndexDescriptionPairDataTypeSerializer.Instance.ParseTextValue(null, true, null, out _));
    }
  }
}
