/*
 * Supplies the ProPhotoColor variant of the post-render fade: the factory creates a
 * PostRenderColorEffect for each request, and the effect's mask replaces each color with its
 * AlphaBlend result for the given alpha.
 */
using System;

using Torverex.Content.Model.Sequencer;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
	/// <summary>
	/// Factory class for <see cref="Torverex.Content.Model.Sequencer.PostRenderColorEffect"/> objects.
	/// </summary>
	public sealed class PostRenderColorEffectFactory : Torverex.Content.Model.ContentObjectFactory
	{
		public PostRenderColorEffectFactory() : base(Torverex.Content.Model.Sequencer.PostRenderColorEffect.Type)
		{ }

		/// <summary>
		/// Each call returns a new effect bound to the fixed PostRenderColorEffect model type.
		/// </summary>
		public override Torverex.Content.Model.RuntimeContentObject CreateInstance(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new PostRenderColorEffect(owner, Torverex.Content.Model.Sequencer.PostRenderColorEffect.Type, id, designTimeObjectIdentificator);
		}
	}

	/// <summary>
	/// Postrendering color effect.
	/// </summary>
	internal sealed class PostRenderColorEffect : PostRenderEffect<ProPhotoColor>
	{
		public PostRenderColorEffect(Torverex.Content.Model.RuntimeContent owner, Torverex.Content.Model.ContentObjectType type, Guid id, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
		{ }

		/// <summary>
		/// Walks the whole array and stores each AlphaBlend result back, so the channel values held
		/// by the stage state change in place; an empty array does nothing.
		/// </summary>
		protected override void ApplyMask(ProPhotoColor[] values, float alpha)
		{
			for (int i = 0, s = values.Length; i < s; i++)
			{
				values[i] = values[i].AlphaBlend(alpha);
			}
		}
	}
}
