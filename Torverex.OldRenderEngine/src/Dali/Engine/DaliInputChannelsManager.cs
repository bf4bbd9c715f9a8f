/*
 * Channel manager for the DaliOsmInputFuncSpec function class whose channel values are cleared to
 * a colour with A = 1 and R, G, B = 0.
 */
using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Data;

namespace Torverex.OldRenderEngine.Dali.Engine
{
    public sealed class DaliInputChannelsManager : GenericChannelsManager<DaliColor>
    {
        public DaliInputChannelsManager(string name)
          : base(name, DaliOsmInputFuncSpec.Class)
        {
        }

        protected override void ClearChannelValues(ChannelsValues<DaliColor> values)
        {
            values.Clear(new DaliColor { A = 1, R = 0, G = 0, B = 0 });
        }
    }
}
