/*
 * Builds LayeredEffectImpl objects for one content object type. The constructor hands the type and
 * a value buffer manager to the base EffectFactory, and CreateInstance reads them back as
 * ManufacturedType and BufferManager.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Effects.Engine
{
	/// <summary>
	/// Creates LayeredEffectImpl instances, passing on the factory's buffer manager.
	/// </summary>
	public sealed class LayeredEffectFactory<TPositionType, TValueType> : EffectFactory<TValueType>
	{
		public LayeredEffectFactory(ContentObjectType manufacturedType,
									IValueBufferManager<TValueType> bufferManager) : base(manufacturedType, bufferManager)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			// LayeredEffectImpl takes id before owner, the reverse of this method's parameter
			// order.
			return new LayeredEffectImpl<TPositionType, TValueType>(id, owner, ManufacturedType, BufferManager, designTimeObjectIdentificator);
		}
	}
}
