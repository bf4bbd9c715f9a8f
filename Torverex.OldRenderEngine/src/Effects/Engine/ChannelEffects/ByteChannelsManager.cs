/*
 * Specialises the generic channel manager for byte values, pairing it with ByteFaderFuncSpec.Class
 * and resetting every channel to 0 when values are cleared.
 */
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Effects.Engine.ChannelEffects
{
    internal sealed class ByteChannelsManager : GenericChannelsManager<byte>
    {
        public ByteChannelsManager(string name)
            : base(name, ByteFaderFuncSpec.Class)
        {
        }

        protected override void ClearChannelValues(ChannelsValues<byte> values)
        {
            values.Clear(0);
        }
    }
}
