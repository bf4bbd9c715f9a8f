/*
 * Pairs the DarkenColorBlendMethod type handed to the factory base with the runtime object that
 * implements it.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Effects.ColorEffects.BlendMethods
{
	internal sealed class DarkenContentObjectFactory : ContentObjectFactory
	{
		internal DarkenContentObjectFactory()
			: base(DarkenColorBlendMethod.Type)
		{
		}

		/// <summary>
		/// Builds a fresh DarkenColorBlendMethodImpl on each call, passing owner, id and
		/// design-time identificator straight through.
		/// </summary>
		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new DarkenColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}
}
