/*
 * Records one block allocation: the universe and converter it serves, its block id, and the color
 * indexes placed in it in order. Each index's position times the profile's channel count gives its
 * offset within the block.
 */
using System;
using System.Collections.Generic;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.OldRenderEngine.Dmx.LiveModel
{
	public class ColorConversionMapping<T>
	{ 
		public readonly int BlockId;
		public readonly List<int> ChannelIds = new List<int> ();
		public readonly IConverter<T> Converter;
		public readonly DmxOutputUniverse Universe;

		public ColorConversionMapping (DmxOutputUniverse universe, IConverter<T> converter, int blockId)
		{
			Universe = universe;
			Converter = converter;
			BlockId = blockId;
		}
	}
}
