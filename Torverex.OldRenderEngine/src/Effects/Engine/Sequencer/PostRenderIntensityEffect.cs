/*
 * Supplies the HdrIntensity variant of the post-render fade, with a factory that creates one
 * effect per request and a mask that scales alpha only.
 */
using System;

using Torverex.Content.Model.Sequencer;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
	/// <summary>
	/// Factory class for <see cref="Torverex.Content.Model.Sequencer.PostRenderIntensityEffect"/> objects.
	/// </summary>
	public sealed class PostRenderIntensityEffectFactory : Torverex.Content.Model.ContentObjectFactory
	{
		public PostRenderIntensityEffectFactory() : base(Torverex.Content.Model.Sequencer.PostRenderIntensityEffect.Type)
		{ }

		public override Torverex.Content.Model.RuntimeContentObject CreateInstance(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new PostRenderIntensityEffect(owner, Torverex.Content.Model.Sequencer.PostRenderIntensityEffect.Type, id, designTimeObjectIdentificator);
		}
	}

	/// <summary>
	/// Postrendering intensity effect.
	/// </summary>
	internal sealed class PostRenderIntensityEffect : PostRenderEffect<HdrIntensity>
	{
		public PostRenderIntensityEffect(Torverex.Content.Model.RuntimeContent owner, Torverex.Content.Model.ContentObjectType type, Guid id, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
		{ }

		protected override void ApplyMask(HdrIntensity[] values, float alpha)
		{
			for (int i = 0, s = values.Length; i < s; i++)
			{
				values[i].A = values[i].A * alpha;
			}
		}
	}
}
