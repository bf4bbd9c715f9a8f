/*
 * Color item of a 3D sequencer for ProPhotoColor values. Its only behavior of its own is Blend,
 * which hands both buffers to ProPhotoColor.Blend over the target's full length.
 */
using System;

using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
	/// <summary>
	/// Color effect item of a 3D sequencer.
	/// </summary>
	internal sealed class ColorEffect3DSequenceItem : ChannelGroupEffect3DSequenceItemImpl<ProPhotoColor>
	{
		public ColorEffect3DSequenceItem(Torverex.Content.Model.RuntimeContent owner, Torverex.Content.Model.ContentObjectType type, Guid id, IValueBufferManager<ProPhotoColor> colorBufferManager, TaskPool pool, bool extendedMultiThreading, int minBufferSize, int maxBufferSize, object designTimeObjectIdentificator) : base(owner, type, id, colorBufferManager, pool, extendedMultiThreading, minBufferSize, maxBufferSize, designTimeObjectIdentificator)
		{ }

		/// <summary>
		/// ProPhotoColor.Blend receives source first and target second, the reverse of this
		/// method's parameter order; keep that order when changing either side.
		/// </summary>
		public override void Blend(IValueBuffer<ProPhotoColor> target, IValueBuffer<ProPhotoColor> source, float blend)
		{
			ProPhotoColor.Blend(source.Data, target.Data, blend, 0, target.Length);
		}
	}
}
