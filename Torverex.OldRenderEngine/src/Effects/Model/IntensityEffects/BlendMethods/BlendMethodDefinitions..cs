/*
 * Registers eleven blend methods for intensity effects as content object types, each held in its
 * own static class with a single Type field. Every Type is built from two strings and the shared
 * IntensityEffectContentClasses.BlendMode class, so all the blend methods belong to one content
 * class and differ only in their strings. The fields hold no other state and need no call order:
 * each Type exists no later than the first read of its field.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.BlendMethods
{
    public static class DarkenIntensityBlendMethod
    {
        /// <summary>
        /// The first string is the second one with BlendMode appended, so Darken gives
        /// DarkenBlendMode; each Type below repeats that pattern, and a new entry would follow it.
        /// </summary>
        public static readonly ContentObjectType Type = new ContentObjectType("DarkenBlendMode", "Darken", IntensityEffectContentClasses.BlendMode);
    }

    public static class DifferenceIntensityBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType("DifferenceBlendMode", "Difference",
                                                                              IntensityEffectContentClasses.BlendMode);
    }

    public static class DivideIntensityBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType("DivideBlendMode", "Divide", IntensityEffectContentClasses.BlendMode);
    }

    public static class ExclusionIntensityBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType("ExclusionBlendMode", "Exclusion",
                                                                              IntensityEffectContentClasses.BlendMode);
    }

    public static class HardLightIntensityBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType("HardLightBlendMode", "HardLight",
                                                                              IntensityEffectContentClasses.BlendMode);
    }

    /// <summary>
    /// Like IntensityDodge below, both strings keep the Intensity prefix as they stand, giving
    /// IntensityBurnBlendMode and IntensityBurn.
    /// </summary>
    public static class IntensityBurnIntensityBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType("IntensityBurnBlendMode", "IntensityBurn",
                                                                              IntensityEffectContentClasses.BlendMode);
    }

    public static class IntensityDodgeIntensityBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType("IntensityDodgeBlendMode", "IntensityDodge",
                                                                              IntensityEffectContentClasses.BlendMode);
    }

    public static class LightenIntensityBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType("LightenBlendMode", "Lighten",
                                                                              IntensityEffectContentClasses.BlendMode);
    }

    public static class MultiplyIntensityBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType("MultiplyBlendMode", "Multiply",
                                                                              IntensityEffectContentClasses.BlendMode);
    }

    /// <summary>
    /// Normal goes through the same constructor as the rest, and nothing in this file sets it apart
    /// from the other ten.
    /// </summary>
    public static class NormalIntensityBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType("NormalBlendMode", "Normal", IntensityEffectContentClasses.BlendMode);
    }

    public static class OverlayIntensityBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType("OverlayBlendMode", "Overlay", IntensityEffectContentClasses.BlendMode);
    }
}
