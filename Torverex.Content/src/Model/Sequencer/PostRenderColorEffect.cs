/*
 * Registers the post-render color effect as a class under PostRenderChannelEffect.Class and a
 * plain object type wrapping it. Class is assigned first because the type constructor takes it.
 */
using Torverex.Content.Model.ColorEffects;
using Torverex.Scripting.Compatibility;

using System;


namespace Torverex.Content.Model.Sequencer
{
    public static class PostRenderColorEffect
    {
        public static readonly ContentObjectType Type;
		public static readonly ContentClass Class;

		static PostRenderColorEffect()
		{
			Class = new ContentClass("Post Render Color Effect", "Torverex.PostRenderColorEffect", "PostRenderColorEffect.Class", PostRenderChannelEffect.Class);
			Type = new ContentObjectType("Post-Render Color Effect", "Torverex.PostRenderColorEffect", Class);
		}
	}
}
