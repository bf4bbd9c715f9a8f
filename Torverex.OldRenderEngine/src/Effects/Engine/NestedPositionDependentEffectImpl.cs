/*
 * Specialises the mapped nested effect for a nested effect that uses the same position type, so
 * size and positions pass through unchanged and subclasses cannot override the mapping.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine
{
	internal abstract class NestedPositionDependentEffectImpl<TPositionType> : NestedPositionMappedEffectImpl<TPositionType, TPositionType>
	{
		protected NestedPositionDependentEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, string effectPropertyName, object designTimeObjectIdentificator) : base(owner, type, id, effectPropertyName, designTimeObjectIdentificator)
		{
		}

		protected sealed override TPositionType MapSize(TPositionType size)
		{
			return size;
		}

		protected sealed override TPositionType[] MapPositions(TPositionType[] positions)
		{
			return positions;
		}
	}
}
