namespace Torverex.OldRenderEngine.Dmx
{
	/// <summary>
	/// A DMX render job.
	/// </summary>
	internal sealed class DmxRenderPart
	{
		/// <summary>
		/// A renderer together with parallel arrays of channels, base addresses and offsets, read
		/// by the same index.
		/// </summary>
		public DmxRenderPart(
			IDmxDataRenderer renderer,
			int[] channels,
			int[] dmxBaseAddresses,
			int[] dmxChannelOffsets)
		{
			Renderer = renderer;
			Channels = channels;
			DmxBaseAddresses = dmxBaseAddresses;
			DmxChannelOffsets = dmxChannelOffsets;
		}

		/// <summary>
		/// Gets the renderer.
		/// </summary>
		/// <value>The renderer.</value>
		public IDmxDataRenderer Renderer { get; }

		/// <summary>
		/// Gets the channels.
		/// </summary>
		/// <value>The channels.</value>
		public int[] Channels { get; }

		/// <summary>
		/// Gets the DMX base addresses.
		/// </summary>
		/// <value>The DMX base addresses.</value>
		public int[] DmxBaseAddresses { get; }

		/// <summary>
		/// Gets the DMX channel offsets.
		/// </summary>
		/// <value>The DMX channel offsets.</value>
		public int[] DmxChannelOffsets { get; }
	}
}
