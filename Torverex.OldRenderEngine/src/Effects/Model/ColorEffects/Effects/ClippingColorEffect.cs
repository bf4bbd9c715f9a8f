/*
 * Defines a clipping color effect through the model-level ClippingEffect, registering a class and
 * an object type under one identifier.
 */
namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
    using Torverex.Content.Model;
    using Torverex.OldRenderEngine.Resources;
    using Effects = Torverex.OldRenderEngine.Effects.Model;

    public static class ClippingColorEffect
    {
        /// <summary>
        /// The Effects alias names the whole model namespace here. The class is a 2D render effect
        /// referring to a 2D render effect, and it must stay above Type, which reads it.
        /// </summary>
        public static readonly ContentClass Class = Effects.ClippingEffect.CreateClass(
            "{DCABC8B5-0C1D-49DC-8EDC-3237F5B249E6}",
            "Clipping Color Effect",
            ObjectBrowserGlyphs.ClippingColorEffect,
            ColorEffectContentClasses.RenderEffect2D,
            ColorEffectPropertyTypes.RenderEffect2D);

        public static readonly ContentObjectType Type = Effects.ClippingEffect.CreateType(
            "{DCABC8B5-0C1D-49DC-8EDC-3237F5B249E6}",
            "Clipping Color Effect",
            Class);
    }
}
