/*
 * Descriptor for RGBW device functions that carries only the color profile from its base class.
 */
using Torverex.Devices.Contracts.Internal.Rendering;

namespace Torverex.OldRenderEngine.Dmx.Topology
{
  public sealed class RgbwDeviceFunctionDescriptor : ProfiledDeviceFunctionDescriptor
  {
    public RgbwDeviceFunctionDescriptor(Rendering.Data.ColorProfile profile)
      : base(profile)
    {
    }
  }
}
