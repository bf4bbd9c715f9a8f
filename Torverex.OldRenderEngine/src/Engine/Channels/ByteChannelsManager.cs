/*
 * Channel manager for byte values. It gives the generic base its name and the byte fader class,
 * and when asked to clear channel values it sets every one to 0.
 */
using Torverex.OldRenderEngine.Rendering.Faders;

#pragma warning disable SA1402 // File may only contain a single type
#pragma warning disable SA1649 // Only one type per file
namespace Torverex.OldRenderEngine.Engine.Channels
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
#pragma warning restore SA1402 // File may only contain a single type
#pragma warning restore SA1649 // Only one type per file
