using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Dmx
{
  /// <summary>
  /// Lazily created singleton for the RGBW function class, one channel footprint; creation is not
  /// locked.
  /// </summary>
  public sealed class RgbwChannelDmxDataRenderer : IDmxDataRenderer
  {
    private static RgbwChannelDmxDataRenderer _instance;
    private RgbwChannelDmxDataRenderer()
    {
    }

    public static RgbwChannelDmxDataRenderer Instance
    {
      get { return _instance ?? (_instance = new RgbwChannelDmxDataRenderer()); }
    }

    public int FootPrint
    {
      get { return 1; }
    }

    public DeviceFunctionClass FunctionClass
    {
      get { return RgbwFaderFuncSpec.Class; }
    }
  }
}
