/*
 * One content object type whose class is ColorEffectContentClasses.BlendMode, with nothing else
 * attached.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.BlendMethods
{
    public static class ScreenColorBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType(A.k.oy(48403), A.k.oy(53593), ColorEffectContentClasses.BlendMode);
    }
}
