using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;

namespace A
{
	/// <summary>
	/// The blended effect base under its short name: <see cref="BlendedEffect{TPositonType, TValueType}"/>
	/// with the merge step named <c>Q</c> and the transform named <c>T</c>.
	/// </summary>
	internal abstract class NHD<TPositionType, TValueType> : BlendedEffect<TPositionType, TValueType>
	{
		protected NHD(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator)
			: base(owner, type, id, bufferManager, designTimeObjectIdentificator)
		{
		}

		/// <summary>
		/// Blends <paramref name="top"/> into <paramref name="bottom"/> in place at the given opacity.
		/// </summary>
		protected abstract void Q(IValueBuffer<TValueType> bottom, IValueBuffer<TValueType> top, float opacity);

		protected sealed override void Merge(IValueBuffer<TValueType> bottom, IValueBuffer<TValueType> top, float opacity)
		{
			Q(bottom, top, opacity);
		}

		/// <summary>
		/// Renders the nested effect and blends it onto <paramref name="valuesBuffer"/>.
		/// </summary>
		public IValueBuffer<TValueType> T(long position, long length, int startChannel, IValueBuffer<TValueType> valuesBuffer)
		{
			return Transform(position, length, startChannel, valuesBuffer);
		}
	}
}
