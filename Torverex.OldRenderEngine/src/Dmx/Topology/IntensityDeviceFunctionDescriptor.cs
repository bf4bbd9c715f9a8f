/*
 * Channel descriptor for intensity functions that adds to DeviceFunctionChannelDescriptor only a
 * read-only reference to the channel type carrying the intensity value.
 */
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Rendering;


namespace Torverex.OldRenderEngine.Dmx.Topology
{
	public sealed class IntensityDeviceFunctionDescriptor : DeviceFunctionChannelDescriptor
	{
		readonly ChannelType _intensityChannel;
		
		public IntensityDeviceFunctionDescriptor (ChannelType intensityChannel)
		{
			_intensityChannel = intensityChannel;
		}

		public ChannelType IntensityChannel {
			get {
				return _intensityChannel;
			}
		}
	}
}
