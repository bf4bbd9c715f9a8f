/*
 * Declares one content object type built directly on the shared class
 * ColorEffectContentClasses.BlendMode.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.BlendMethods
{
    public static class SaturationColorBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType(A.k.oy(53525), A.k.oy(53546), ColorEffectContentClasses.BlendMode);
    }
}
