/*
 * Describes white noise effects in one, two and three dimensions, each as a content class with no
 * property descriptors, plus a matching content object type.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class WhiteNoiseEffect
    {
        public static readonly ContentObjectType Type1D;
        public static readonly ContentObjectType Type2D;
        public static readonly ContentObjectType Type3D;
        public static readonly ContentClass Class1D;
        public static readonly ContentClass Class2D;
        public static readonly ContentClass Class3D;

        /// <summary>
        /// Builds the three classes before the three types, since each type takes its class. The
        /// static constructor runs once, before the first access to any of these fields, so readers
        /// never see them null.
        /// </summary>
        static WhiteNoiseEffect()
        {
            // The property array argument is null here, as it is in the other two classes.
            Class1D = new ContentClass(
                "WhiteNoise1DEffect",
                "WhiteNoise",
                Resources.FileBasedLabels_WhiteNoise1DDescription,
                IntensityEffectContentClasses.RenderEffect1D,
                null,
                null);

            Class2D = new ContentClass(
                "WhiteNoise2DEffect",
                "WhiteNoise",
                Resources.FileBasedLabels_WhiteNoise2DDescription,
                IntensityEffectContentClasses.RenderEffect2D,
                null,
                null);

            Class3D = new ContentClass(
                "WhiteNoise3DEffect",
                "WhiteNoise",
                Resources.FileBasedLabels_WhiteNoise3DDescription,
                IntensityEffectContentClasses.RenderEffect3D,
                null,
                null);

            Type1D = new ContentObjectType("WhiteNoise1DEffect", "WhiteNoise", Class1D);
            Type2D = new ContentObjectType("WhiteNoise2DEffect", "WhiteNoise", Class2D);
            Type3D = new ContentObjectType("WhiteNoise3DEffect", "WhiteNoise", Class3D);
        }
    }
}
