/*
 * Pairs the DifferenceColorBlendMethod type handed to the factory base with the runtime object
 * that implements it.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Effects.ColorEffects.BlendMethods
{
	internal sealed class DifferenceContentObjectFactory : ContentObjectFactory
	{
		internal DifferenceContentObjectFactory()
			: base(DifferenceColorBlendMethod.Type)
		{
		}

		/// <summary>
		/// Builds a fresh DifferenceColorBlendMethodImpl on each call, passing owner, id and
		/// design-time identificator straight through.
		/// </summary>
		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new DifferenceColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}
}
