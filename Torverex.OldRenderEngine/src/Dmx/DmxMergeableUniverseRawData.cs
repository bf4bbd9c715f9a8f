namespace Torverex.OldRenderEngine.Dmx
{
	using System;

	/// <summary>
	/// Describes a dmx universes merge source which holds the dmx data may be merged with
	/// another dmx universe.
	/// </summary>
	internal class DmxMergeableUniverseRawData : IDmxMergeableUniverseRawData
	{
		/// <summary>
		/// Creates and instance.
		/// </summary>
		/// <param name="universeId">The universe id.</param>
		/// <param name="dmxChannels">The dmx channel values</param>
		/// <param name="startByte">The start byte.</param>
		public DmxMergeableUniverseRawData(Guid universeId, byte[] dmxChannels, byte startByte = 0)
		{
			UniverseId = universeId;
			StartByte = startByte;
			DmxChannels = dmxChannels;
		}

		/// <summary>
		/// Idnetifies the universe.
		/// </summary>
		public Guid UniverseId { get; }

		/// <summary>
		/// The start byte of the DMX universe.
		/// </summary>
		public byte StartByte { get; }

		/// <summary>
		/// The DMX channel values.
		/// </summary>
		public byte[] DmxChannels { get; }

		/// <summary>
		/// Merges this instance to the specified destination.
		/// </summary>
		/// <param name="dmxData">The dest DMX channel data.</param>
		/// <param name="startByte">The start byte, become this instance start byte if render is done.</param>
		public void MergeToDestination(ref byte[] dmxData, ref byte startByte)
		{
			// A null destination is left alone, and the start byte is not changed.
			if (dmxData == null) // each interface should have an output buffer assigned
			{
				return;
			}
			// commonly both arrays have the same length
			var length = DmxChannels.Length < dmxData.Length ? DmxChannels.Length : dmxData.Length;

			startByte = StartByte;
			Buffer.BlockCopy(DmxChannels, 0, dmxData, 0, length);
		}
	}
}
