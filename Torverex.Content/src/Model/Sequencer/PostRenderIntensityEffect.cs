/*
 * Registers the post-render intensity effect as a class under PostRenderChannelEffect.Class and a
 * plain object type wrapping it. Class is assigned first because the type constructor takes it.
 */
using Torverex.Content.Model.IntensityEffects;
using System;


namespace Torverex.Content.Model.Sequencer
{
    public static class PostRenderIntensityEffect
    {
        public static readonly ContentObjectType Type;
        public static readonly ContentClass Class;

		static PostRenderIntensityEffect()
		{
			Class = new ContentClass("Post Render Intensity Effect", "Torverex.PostRenderIntensityEffect", "PostRenderIntensityEffect.Class", PostRenderChannelEffect.Class);
			Type = new ContentObjectType("Post-Render Intensity Effect", "Torverex.PostRenderIntensityEffect", Class);
		}
	}
}
