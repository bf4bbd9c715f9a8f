namespace Torverex.OldRenderEngine.Dmx
{
	/// <summary>
	/// A part to render.
	/// </summary>
	internal sealed class ChannelDataRenderPart
	{
		/// <summary>
		/// One render unit for a universe; the channel, base address and offset arrays are read by
		/// the same index.
		/// </summary>
		public readonly int UniverseIndex;
		public readonly int[] Channels;
		public readonly int[] DmxBaseAddresses;
		public readonly int[] DmxChannelOffsets;

		/// <summary>
		/// Creates an instance.
		/// </summary>
		/// <param name="universeIndex">The universe index.</param>
		/// <param name="channels">The channels.</param>
		/// <param name="baseAddresses">The base adresses.</param>
		/// <param name="channelOffsets">The channel offsets.</param>
		public ChannelDataRenderPart(int universeIndex, int[] channels, int[] baseAddresses, int[] channelOffsets)
		{
			UniverseIndex = universeIndex;
			Channels = channels;
			DmxBaseAddresses = baseAddresses;
			DmxChannelOffsets = channelOffsets;
		}
	}
}
