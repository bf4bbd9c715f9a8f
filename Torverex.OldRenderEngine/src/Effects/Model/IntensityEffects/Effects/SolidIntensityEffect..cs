/*
 * Defines solid intensity effects in one, two and three dimensions, each as a content class and a
 * content object type made by SolidChannelValueEffect. All three classes share the second string
 * Solid, the HdrIntensityProperty.Type property type and HdrIntensity.Full as the value argument.
 * They differ only in their name and in the RenderEffect1D, 2D or 3D content class they are filed
 * under.
 */
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class SolidIntensityEffect
    {
        /// <summary>
        /// The class fields come before the type fields because static initializers run in textual
        /// order and each CreateType call reads one of these classes.
        /// </summary>
        public static readonly ContentClass Class1D = SolidChannelValueEffect.CreateClass<HdrIntensity>(
            "Solid1DIntensityEffect",
            "Solid",
            Resources.FileBasedLabels_Solid1DIntensityEffect,
            IntensityEffectContentClasses.RenderEffect1D,
            HdrIntensityProperty.Type,
            HdrIntensity.Full);

        public static readonly ContentClass Class2D = SolidChannelValueEffect.CreateClass<HdrIntensity>(
            "Solid2DIntensityEffect",
            "Solid",
            Resources.FileBasedLabels_Solid2DIntensityEffect,
            IntensityEffectContentClasses.RenderEffect2D,
            HdrIntensityProperty.Type,
            HdrIntensity.Full);

        public static readonly ContentClass Class3D = SolidChannelValueEffect.CreateClass<HdrIntensity>(
            "Solid3DIntensityEffect",
            "Solid",
            Resources.FileBasedLabels_Solid3DIntensityEffect,
            IntensityEffectContentClasses.RenderEffect3D,
            HdrIntensityProperty.Type,
            HdrIntensity.Full);

        /// <summary>
        /// Each type repeats the name of its class, here Solid1DIntensityEffect.
        /// </summary>
        public static readonly ContentObjectType Type1D = SolidChannelValueEffect.CreateType(
            "Solid1DIntensityEffect",
            "Solid",
            Class1D);

        public static readonly ContentObjectType Type2D = SolidChannelValueEffect.CreateType(
            "Solid2DIntensityEffect",
            "Solid",
            Class2D);

        public static readonly ContentObjectType Type3D = SolidChannelValueEffect.CreateType(
            "Solid3DIntensityEffect",
            "Solid",
            Class3D);
    }
}
