/*
 * Factory for the RGB fader function class that creates an RgbChannelDmxDataRenderer for the given
 * universes and stage-detail key.
 */
using Torverex.Devices.Interfaces;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Dmx
{
  public sealed class GenericColorMultiChannelDataRendererFactory : DataRendererFactory
  {
    public GenericColorMultiChannelDataRendererFactory()
      : base(RgbFaderFuncSpec.Class)
    {
    }

    public override ChannelDataRenderer Create(
      System.Collections.Generic.List<DmxOutputUniverse> universes, object key)
    {
      return new RgbChannelDmxDataRenderer(universes, key);
    }
  }
}
