/*
 * Channel manager for byte values, built on the byte fader spec, that passes 0 to Clear when its
 * channel values are cleared.
 */
using Torverex.OldRenderEngine.Engine.Channels;

namespace Torverex.OldRenderEngine.Effects.Engine.ChannelEffects
{
	internal sealed class ByteChannelsManager : GenericChannelsManager<byte>
	{
		public ByteChannelsManager(string name) : base(name, Torverex.OldRenderEngine.Rendering.Faders.ByteFaderFuncSpec.Class)
		{
		}

		protected override void ClearChannelValues(Torverex.OldRenderEngine.Engine.Channels.ChannelsValues<byte> values)
		{
			values.Clear(0);
		}
	}
}
