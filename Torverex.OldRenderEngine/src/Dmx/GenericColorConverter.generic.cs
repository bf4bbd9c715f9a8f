/*
 * Renderer for RGB fader channels that takes the ProPhotoColor values stored under
 * ChannelValuesKey. It runs them through the stage's RgbLiveModelRenderer to get DMX channel data.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Rendering;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using System;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Dmx
{
  internal sealed class RgbChannelDmxDataRenderer : ChannelDataRenderer
  {
    public object ChannelValuesKey;
    public RgbChannelDmxDataRenderer(System.Collections.Generic.IList<DmxOutputUniverse> universes, object channelValuesKey)
      : base(RgbFaderFuncSpec.Class, universes)
    {
      ChannelValuesKey = channelValuesKey;
    }

    protected override object GetChannelValues(Torverex.Contracts.Internal.Engine.IStageState state)
    {
      ChannelsValues<ProPhotoColor> pholcolors = state.FindDetail(ChannelValuesKey) as ChannelsValues<ProPhotoColor>;
      if (pholcolors != null)
      {
        ProPhotoColor[] values = pholcolors.Values;

        // Convert the colors into channel data with the stage's live model renderer.
        RgbLiveModelRenderer conv = state.FindDetail(RgbLiveModelRenderer.Key) as RgbLiveModelRenderer;
        // On success this returns the live model's ChannelData, not the colors. If the colors or
        // the renderer are missing, or UpdateFrom fails, the caller gets null.
        if (values != null && conv != null && conv.UpdateFrom(values))
          return conv.ChannelData;
      }

      return null;
    }
  }
}
