/*
 * Pairs the SoftLightColorBlendMethod type handed to the factory base with the runtime object that
 * implements it.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Effects.ColorEffects.BlendMethods
{
	internal sealed class SoftLightContentObjectFactory : ContentObjectFactory
	{
		internal SoftLightContentObjectFactory()
			: base(SoftLightColorBlendMethod.Type)
		{
		}

		/// <summary>
		/// Builds a fresh SoftLightColorBlendMethodImpl on each call, passing owner, id and
		/// design-time identificator straight through.
		/// </summary>
		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new SoftLightColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}
}
