/*
 * Supplies the RgbwColor variant of the post-render fade: the factory creates a
 * PostRenderRgbwEffect for each request, and its mask stores RgbwColor.AlphaBlend of each value
 * back into the array.
 */
using System;

using Torverex.Content.Model.Sequencer;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
	/// <summary>
	/// Factory class for <see cref="PostRenderRgbwEffect"/> objects.
	/// </summary>
	public sealed class PostRenderRgbwEffectFactory : Torverex.Content.Model.ContentObjectFactory
	{
		public PostRenderRgbwEffectFactory() : base(Torverex.Content.Model.Sequencer.PostRenderRgbwEffect.Type)
		{ }

		/// <summary>
		/// Each call yields a new effect bound to the PostRenderRgbwEffect model type.
		/// </summary>
		public override Torverex.Content.Model.RuntimeContentObject CreateInstance(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new PostRenderRgbwEffect(owner, Torverex.Content.Model.Sequencer.PostRenderRgbwEffect.Type, id, designTimeObjectIdentificator);
		}
	}

	/// <summary>
	/// Postrendering Rgbw effect.
	/// </summary>
	internal sealed class PostRenderRgbwEffect : PostRenderEffect<RgbwColor>
	{
		public PostRenderRgbwEffect(Torverex.Content.Model.RuntimeContent owner, Torverex.Content.Model.ContentObjectType type, Guid id, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
		{ }

		/// <summary>
		/// Covers every element in order and changes the array held by the stage state in place;
		/// AlphaBlend decides how each channel responds to alpha.
		/// </summary>
		protected override void ApplyMask(RgbwColor[] values, float alpha)
		{
			for (int i = 0, s = values.Length; i < s; i++)
			{
				values[i] = values[i].AlphaBlend(alpha);
			}
		}
	}
}
