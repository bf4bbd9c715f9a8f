/*
 * Builds a GenericDmxDataRenderer for the value type, passing on the universes, the stage-detail
 * key and the function class given at construction.
 */
using Torverex.Devices.Configuration;

namespace Torverex.OldRenderEngine.Dmx
{
  public sealed class GenericChannelDataRendererFactory<TValuetype> : DataRendererFactory
  {
    public GenericChannelDataRendererFactory(DeviceFunctionClass functionClass)
      : base(functionClass)
    {
    }

    public override ChannelDataRenderer Create(
      System.Collections.Generic.List<DmxOutputUniverse> universes, object key)
    {
      return new GenericDmxDataRenderer<TValuetype>(universes, key, FunctionClass);
    }
  }
}
