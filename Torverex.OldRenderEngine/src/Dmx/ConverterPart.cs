/*
 * Holds one converter with the channel ids it reads, its write offset into the shared result data,
 * and a scratch buffer for its input.
 */
namespace Torverex.OldRenderEngine.Dmx
{
	using Torverex.OldRenderEngine.Rendering.Data;

	internal sealed class ConverterPart<T>
	{
		public readonly int[] ChannelIds;
		public readonly IConverter<T> Converter;
		public readonly int ResultOffset;
		public readonly T[] SourceBuffer;

		public ConverterPart(IConverter<T> converter, int[] channelIds, int resultOffset)
		{
			Converter = converter;
			ChannelIds = channelIds;
			// One slot per channel id, refilled on every conversion instead of being reallocated.
			SourceBuffer = new T[channelIds.Length];
			ResultOffset = resultOffset;
		}
	}
}
