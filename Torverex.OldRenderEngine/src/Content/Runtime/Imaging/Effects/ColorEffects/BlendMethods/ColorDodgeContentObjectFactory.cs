/*
 * Pairs the ColorDodgeColorBlendMethod type handed to the factory base with the runtime object
 * that implements it.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Effects.ColorEffects.BlendMethods
{
	internal sealed class ColorDodgeContentObjectFactory : ContentObjectFactory
	{
		internal ColorDodgeContentObjectFactory()
			: base(ColorDodgeColorBlendMethod.Type)
		{
		}

		/// <summary>
		/// Builds a fresh ColorDodgeColorBlendMethodImpl on each call, passing owner, id and
		/// design-time identificator straight through.
		/// </summary>
		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new ColorDodgeColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}
}
