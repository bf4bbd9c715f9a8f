/*
 * Registers the post-render RGBW effect as a class under PostRenderChannelEffect.Class and a plain
 * object type wrapping it. Class is assigned first because the type constructor takes it as its
 * argument.
 */
using Torverex.Content.Model.ColorEffects;
using Torverex.Content.Model.RgbwEffects;
using Torverex.Scripting.Compatibility;

using System;


namespace Torverex.Content.Model.Sequencer
{
    public static class PostRenderRgbwEffect
    {
        public static readonly ContentObjectType Type;
		public static readonly ContentClass Class;

		static PostRenderRgbwEffect()
		{
			Class = new ContentClass("Post Render RGBW Effect", "Torverex.PostRenderRgbwEffect", "PostRenderColorEffect.Class", PostRenderChannelEffect.Class);
			Type = new ContentObjectType("Post-Render RGBW Effect", "Torverex.PostRenderRgbwEffect", Class);
		}
	}
}
