/*
 * Manages byte-valued channels on the generic channels base with the byte fader class, and resets
 * cleared channel values to 0.
 */
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Effects.Engine.Channels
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
