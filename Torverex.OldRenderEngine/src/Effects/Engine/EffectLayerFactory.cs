/*
 * Gives content loading a factory for one content object type; each CreateInstance call builds a
 * new EffectLayerImpl from the owner, id and design-time identifier it is given.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine
{
	/// <summary>
	/// Creates EffectLayerImpl instances of the manufactured type.
	/// </summary>
	public sealed class EffectLayerFactory<TPositontype, TValuetype> : ContentObjectFactory
	{
		public EffectLayerFactory(ContentObjectType type) : base(type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			// The base class's ManufacturedType is passed to the layer, so every layer made here
			// carries the type given to the constructor.
			return new EffectLayerImpl<TPositontype, TValuetype>(owner, id, ManufacturedType, designTimeObjectIdentificator);
		}
	}
}
