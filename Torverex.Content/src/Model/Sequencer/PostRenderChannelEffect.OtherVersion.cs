/*
 * Declares the post-render channel effect class under PostRenderEffect.Class; the color, intensity
 * and RGBW post-render classes derive from it.
 */
using Torverex.Content.Model.Effects;


namespace Torverex.Content.Model.Sequencer
{
    internal static class PostRenderChannelEffect
    {
        public static readonly ContentClass Class = new ContentClass("Post-Render Channel Effect", "Torverex.PostRenderChannelEffect", "PostRenderChannelEffect.Class", PostRenderEffect.Class);
    }
}
