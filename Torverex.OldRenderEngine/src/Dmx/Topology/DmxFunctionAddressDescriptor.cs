/*
 * Holds a function's DMX address as an unsigned start offset and length; the grid configurator
 * fills them with the cell's start channel and the per-element footprint.
 */
using Torverex.Devices.Configuration.Descriptors;

namespace Torverex.OldRenderEngine.Dmx.Topology
{
	public sealed class DmxFunctionAddressDescriptor : DeviceFunctionAddressDescriptor
	{
		readonly uint _offset;
		readonly uint _length;
		
		public DmxFunctionAddressDescriptor (uint offset, uint length)
		{
			_offset = offset;
			_length = length;
		}
		
		
		public uint Offset {
			get {
				return _offset;
			}
		}

		
		public uint Length {
			get {
				return _length;
			}
		}
	}
}
