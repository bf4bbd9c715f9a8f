using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
	/// <summary>
	/// Creates <see cref="FlipEffect{TValueType}"/> instances of the manufactured type.
	/// </summary>
	public sealed class FlipEffectFactory<TValueType> : EffectFactory<TValueType>
	{
		public FlipEffectFactory(ContentObjectType type, IValueBufferManager<TValueType> bufferManager)
			: base(type, bufferManager)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new FlipEffect<TValueType>(owner, ManufacturedType, id, designTimeObjectIdentificator);
		}
	}
}
