/*
 * Shared single instance that writes intensity values as one 8-bit DMX channel each. It has a
 * footprint of one channel and takes its output encoding name from EngineStrings.
 */
using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Dmx
{
  public sealed class Intensity8DmxDataRenderer : IDmxDataRenderer
  {
    private static Intensity8DmxDataRenderer _instance;
    private static readonly EncodingType _encoding = new EncodingType(EngineStrings.Get(10018));
    private Intensity8DmxDataRenderer()
    {
    }

    public static Intensity8DmxDataRenderer Instance
    {
      get { return _instance ?? (_instance = new Intensity8DmxDataRenderer()); }
    }

    public EncodingType OutputEncoding
    {
      get { return _encoding; }
    }

    public DeviceFunctionClass FunctionClass
    {
      get { return IntensityFaderFuncSpec.Class; }
    }

    public int FootPrint
    {
      get { return 1; }
    }

    /// <summary>
    /// Writes each intensity (clamped to 0..1) as one 8-bit DMX channel at base address plus
    /// offset.
    /// </summary>
    public void Render(object channelValues, byte[] dmxData, int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets)
    {
      // channelValues must be an HdrIntensity array, or the cast throws. The channels,
      // dmxBaseAddresses and dmxChannelOffsets arrays run in parallel, and channels[i] selects the
      // value.
      var values = (Scripting.Compatibility.HdrIntensity[])channelValues;
      for (int i = 0; i < channels.Length; i++)
      {
        dmxData[dmxBaseAddresses[i] + dmxChannelOffsets[i]] = ToDmx(values[channels[i]].I);
      }
    }

    private static byte ToDmx(float value)
    {
      if (value <= 0f) return 0;
      if (value >= 1f) return 255;
      // Adding 0.5 before truncating rounds to the nearest step. For example, 0.5 gives 127.5 +
      // 0.5 = 128, and 0.2 gives 51 + 0.5 = 51.5, stored as 51.
      return (byte)(value * 255f + 0.5f);
    }
  }
}
