namespace Torverex.OldRenderEngine.Dmx
{
	using System;

	/// <summary>
	/// A mapping from a channel to DMX universe.
	/// </summary>
	internal class DmxUniverseChannelRenderMapping : IComparable<DmxUniverseChannelRenderMapping>
	{
		/// <summary>
		/// Creates an instance.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="baseAddress">The base address.</param>
		/// <param name="channelOffset">The channel offset.</param>
		public DmxUniverseChannelRenderMapping(int channel, int baseAddress, int channelOffset)
		{
			Channel = channel;
			BaseAddress = baseAddress;
			ChannelOffset = channelOffset;
		}

		/// <summary>
		/// Gets the channel.
		/// </summary>
		/// <value>The channel.</value>
		public int Channel { get; }

		/// <summary>
		/// Gets the base address.
		/// </summary>
		/// <value>The base address.</value>
		public int BaseAddress { get; }

		/// <summary>
		/// Gets the channel offset.
		/// </summary>
		/// <value>The channel offset.</value>
		public int ChannelOffset { get; }

		/// <summary>
		/// Compares to.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns>0 if equal, a positive value if this is greater than other, else a negative value.</returns>
		public int CompareTo(DmxUniverseChannelRenderMapping other)
		{
			// Plain subtraction assumes values small enough not to overflow, as DMX addresses are.
			var diff = BaseAddress - other.BaseAddress;
			if (diff == 0)
			{
				diff = Channel - other.Channel;
			}
			return diff != 0 ? diff : ChannelOffset - other.ChannelOffset;
		}

		public static bool operator ==(DmxUniverseChannelRenderMapping a, DmxUniverseChannelRenderMapping b)
		{
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
			{
				return true;
			}
			if (ReferenceEquals(a, null))
			{
				return false;
			}
			if (ReferenceEquals(b, null))
			{
				return false;
			}

			return a.Channel == b.Channel
				   && a.BaseAddress == b.BaseAddress
				   && a.ChannelOffset == b.ChannelOffset;
		}

		public static bool operator !=(DmxUniverseChannelRenderMapping a, DmxUniverseChannelRenderMapping b)
		{
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
			{
				return false;
			}
			if (ReferenceEquals(a, null))
			{
				return true;
			}
			if (ReferenceEquals(b, null))
			{
				return true;
			}

			return a.Channel != b.Channel
					|| a.BaseAddress != b.BaseAddress
					|| a.ChannelOffset != b.ChannelOffset;
		}

		#region Object overrides

		public override bool Equals(object obj)
		{
			var other = obj as DmxUniverseChannelRenderMapping;
			// Equality compares channel, base address and offset.
			return other != null ? this == other : ReferenceEquals(this, obj);
		}

		public bool Equals(DmxUniverseChannelRenderMapping obj)
		{
			return this == obj;
		}

		public override int GetHashCode()
		{
			// The hash uses only channel and base address, so equal mappings always hash alike.
			return Channel << 11 & BaseAddress;
		}

		#endregion
	}
}
