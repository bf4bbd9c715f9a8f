/*
 * Converts typed channel values into a flat float array laid out in fixed-size blocks. The
 * constructor turns each mapping of the config into a ConverterPart whose write offset is its
 * block id times the block size, and sizes ChannelData to hold every block. Convert then gathers
 * each part's input channels into the part's own buffer and runs its converter into ChannelData,
 * so all parts share one output array.
 */
namespace Torverex.OldRenderEngine.Dmx
{
	using Torverex.OldRenderEngine.Dmx.LiveModel;
	using Torverex.OldRenderEngine.Engine.Core;
	using Torverex.OldRenderEngine.Rendering.Data;

	internal abstract class ConversionResult<T> : StageStateDetail
	{
		protected readonly ConverterPart<T>[] _converterParts;

		protected ConversionResult(ColorConversionConfigUpdater<T> conversionConfig, object theKey) : base(theKey)
		{
			var converterParts = new System.Collections.Generic.List<ConverterPart<T>>();
			foreach (var mapping in conversionConfig.GetMappings())
			{
				// The offset places the part's output at the start of its block; for example,
				// block id 2 with a block size of 4 writes from index 8.
				var converterPart =
					new ConverterPart<T>(mapping.Converter,
					                     mapping.ChannelIds.ToArray(),
					                     mapping.BlockId * conversionConfig.ChannelBlockSize);
				converterParts.Add(converterPart);
			}
			_converterParts = converterParts.ToArray();
			ChannelData = new float[conversionConfig.BlockCount * conversionConfig.ChannelBlockSize];
		}

		public float[] ChannelData { get; }

		public bool Convert(T[] channels)
		{
			var c = channels.Length;
			if (c > 0)
			{
				var convCount = 0; // counts the conversions
				var converterParts = _converterParts;
				for (var i = 0; i < converterParts.Length; i++)
				{
					var part = converterParts[i];
					// build conversion journals
					var converterContext = part.SourceBuffer;
					var cids = part.ChannelIds;
					var cidsCount = cids.Length;
					var hasLegalCid = false;
					// Ids at or beyond the input length are skipped, and their buffer slots keep
					// whatever an earlier call left in them, because the buffer is reused.
					for (var j = 0; j < cidsCount; j++)
					{
						var channelId = cids[j];
						if (channelId < c)
						{
							converterContext[j] = channels[channelId];
							hasLegalCid = true;
						}
					}
					// A part runs only if at least one of its ids was in range. The method returns
					// true if any part ran, and false for empty input.
					if (hasLegalCid)
					{
						part.Converter.Convert(converterContext, 0, ChannelData, part.ResultOffset, cidsCount);
						convCount++;
					}
				}
				return convCount > 0;
			}
			return false;
		}
	}
}
