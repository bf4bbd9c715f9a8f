using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Base
{
  public class CompatibilitySerializerTests
  {
    private static T RoundTrip<T>(IValueTypeSerializer<T> serializer, T value, T fallback)
    {
      Assert.True(serializer.ParseTextValue(serializer.GetTextValue(value), true, fallback, out T parsed));
      return parsed;
    }

    [Fact]
    public void CompatibilityValuesRoundTrip()
    {
      var color = new ProPhotoColor(0.25f, 0.5f, 1f, 0.75f);
      Assert.Equal(color, RoundTrip(ProPhotoColorSerializer.Instance, color, ProPhotoColors.Black));
      var rgbw = new RgbwColor(0.1f, 0.2f, 0.3f, 0.4f, 0.5f);
      Assert.Equal(rgbw, RoundTrip(RgbwColorSerializer.Instance, rgbw, RgbwColors.Black));
      var intensity = new HdrIntensity(2.5f, 0.5f);
      Assert.Equal(intensity, RoundTrip(HdrIntensitySerializer.Instance, intensity, HdrIntensity.None));
      var vector2 = new Vector2D(3.25, -1);
      Assert.Equal(vector2, RoundTrip(Vector2DSerializer.Instance, vector2, new Vector2D(0, 0)));
      var vector3 = new Vector3D(1, -2.5, 1e-3);
      Assert.Equal(vector3, RoundTrip(Vector3DSerializer.Instance, vector3, new Vector3D(0, 0, 0)));
      var size = new Size2D(2.5, 4);
      Assert.Equal(size, RoundTrip(Size2DSerializer.Instance, size, new Size2D(0, 0)));
      var thickness = new Thickness2D(1, 2, 3, 4.5);
      Assert.Equal(thickness, RoundTrip(Thickness2DSerializer.Instance, thickness, Thickness2D.Empty));
    }

    [Fact]
    public void EmptyAndMalformedTextFollowEachSerializersRule()
    {
      // HdrIntensity accepts empty text even when a value is required.
      Assert.True(HdrIntensitySerializer.Instance.ParseTextValue("", true, HdrIntensity.Full, out HdrIntensity intensity));
      Assert.Equal(HdrIntensity.Full, intensity);
      Assert.False(ProPhotoColorSerializer.Instance.ParseTextValue("", true, ProPhotoColors.Red, out ProPhotoColor color));
      Assert.Equal(ProPhotoColors.Red, color);

      // A wrong part count: Size2D succeeds with the fallback when no value is required,
      // Vector2D always fails.
      var fallback = new Size2D(7, 8);
      Assert.True(Size2DSerializer.Instance.ParseTextValue("1;2;3", false, fallback, out Size2D size));
      Assert.Equal(fallback, size);
      Assert.False(Size2DSerializer.Instance.ParseTextValue("1;2;3", true, fallback, out size));
      Assert.False(Vector2DSerializer.Instance.ParseTextValue("1;2;3", false, new Vector2D(7, 8), out Vector2D vector));
      Assert.Equal(new Vector2D(7, 8), vector);
    }
  }
}
