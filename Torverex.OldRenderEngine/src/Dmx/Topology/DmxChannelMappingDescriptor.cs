/*
 * Describes where a function's channel sits on the DMX bus: a start offset, a length, the bus
 * encoding and the channel type. Equality is by value, with the channel type compared only by its
 * Name, so two distinct ChannelType instances with the same name count as equal.
 */
using System;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Rendering;
using Torverex.Devices.Interfaces;

namespace Torverex.OldRenderEngine.Dmx.Topology
{
	public sealed class DmxChannelMappingDescriptor : IEquatable<DmxChannelMappingDescriptor>
	{
		readonly int _offset;
		readonly int _length;
		readonly EncodingType _busEncoding;
		readonly ChannelType _channelType;

		public DmxChannelMappingDescriptor (int offset, int length, EncodingType busEncoding, ChannelType channelType)
		{
			_offset = offset;
			_length = length;
			_busEncoding = busEncoding;
			_channelType = channelType;
		}


		public int Offset {
			get {
				return _offset;
			}
		}


		public int Length {
			get {
				return _length;
			}
		}

		public EncodingType BusEncoding {
			get {
				return _busEncoding;
			}
		}


		public ChannelType ChannelType {
			get {
				return _channelType;
			}
		}


		/// <summary>
		/// A null argument gives false; otherwise the ChannelType of both descriptors is
		/// dereferenced, so neither may be null.
		/// </summary>
		public bool Equals (DmxChannelMappingDescriptor other)
		{
			return other != null
				&& this.Offset == other.Offset
				&& this.Length == other.Length
				&& this.BusEncoding == other.BusEncoding
				&& this.ChannelType.Name == other.ChannelType.Name;
		}
	}
}
