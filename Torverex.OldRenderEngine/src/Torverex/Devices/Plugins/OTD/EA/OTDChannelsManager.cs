/*
 * Manages byte channel values for a named interface of the SymplTrace device class, and clears
 * them by filling them with zero.
 */
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.Devices.Interfaces.SymplTrace.Topology;

namespace Torverex.Devices.Plugins.OTD.EA
{
	internal sealed class OTDChannelsManager : GenericChannelsManager<byte>
	{
		public OTDChannelsManager(string interfaceName) :
			base(interfaceName, SymplTraceDeviceTypes.SymplTraceDeviceClass)
		{ }

		protected override void ClearChannelValues(ChannelsValues<byte> values)
		{
			values.Clear(0);
		}
	}
}
