/*
 * Channel data renderer that looks up the ChannelsValues<TValuetype> stored in the stage state
 * under ChannelValuesKey and returns its raw value array.
 */
using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Engine.Channels;

namespace Torverex.OldRenderEngine.Dmx
{
  internal sealed class GenericDmxDataRenderer<TValuetype> : ChannelDataRenderer
  {
    public object ChannelValuesKey;

    public GenericDmxDataRenderer(
      System.Collections.Generic.IList<DmxOutputUniverse> universes,
      object channelValuesKey, DeviceFunctionClass deviceFunctionType)
      : base(deviceFunctionType, universes)
    {
      ChannelValuesKey = channelValuesKey;
    }

    /// <summary>
    /// Returns null when the detail is missing or holds a different value type, because the as-cast
    /// fails in both cases.
    /// </summary>
    protected override object GetChannelValues(Torverex.Contracts.Internal.Engine.IStageState state)
    {
      var values = state.FindDetail(ChannelValuesKey) as ChannelsValues<TValuetype>;
      return values == null ? null : values.Values;
    }
  }
}
