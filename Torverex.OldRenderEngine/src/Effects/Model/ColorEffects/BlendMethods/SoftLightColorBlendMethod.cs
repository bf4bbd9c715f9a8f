/*
 * Declares a single content object type placed on the common ColorEffectContentClasses.BlendMode
 * class.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.BlendMethods
{
    public static class SoftLightColorBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType(A.k.oy(48465), A.k.oy(53632), ColorEffectContentClasses.BlendMode);
    }
}
