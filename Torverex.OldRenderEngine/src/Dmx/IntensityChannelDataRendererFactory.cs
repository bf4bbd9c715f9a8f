/*
 * Factory for the intensity fader function class that creates an IntensityChannelDataRenderer
 * bound to the given universes and stage-detail key.
 */
using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Dmx
{
  public sealed class IntensityChannelDataRendererFactory : DataRendererFactory
  {
    public IntensityChannelDataRendererFactory()
      : base(IntensityFaderFuncSpec.Class)
    {
    }

    public override ChannelDataRenderer Create(
      System.Collections.Generic.List<DmxOutputUniverse> universes,
      object key)
    {
      return new IntensityChannelDataRenderer(universes, key);
    }
  }
}
