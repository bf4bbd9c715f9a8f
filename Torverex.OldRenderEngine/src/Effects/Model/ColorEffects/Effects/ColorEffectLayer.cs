/*
 * Creates media layer classes and object types for color effects in one, two and three dimensions
 * through EffectLayer. The static constructor builds all three classes first, each given the
 * transform-effect reference type of its dimension, and then builds the types from those classes.
 * LayeredColorEffect reads Class1D to Class3D, which runs this constructor before its own property
 * types are built.
 */
namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
    using Torverex.Content.Model;
    using Torverex.OldRenderEngine.Effects.Model;
    using Torverex.OldRenderEngine.Resources;

    public static class ColorEffectLayer
    {
        public static readonly ContentObjectType Type1D;
        public static readonly ContentObjectType Type2D;
        public static readonly ContentObjectType Type3D;

        public static readonly ContentClass Class1D;
        public static readonly ContentClass Class2D;
        public static readonly ContentClass Class3D;

        static ColorEffectLayer()
        {
            // The reference passed to each layer class is the transform effect of the same
            // dimension, so a 2D layer takes TransformEffect2D, and so on.
            Class1D = EffectLayer.CreateClass(
                "{536BFCDD-7D54-46EC-8678-A94A32C44CE1}",
                "Color Effect Media Layer 1D",
                ObjectBrowserGlyphs.MediaLayer1D,
                ColorEffectPropertyTypes.TransformEffect1D);

            Class2D = EffectLayer.CreateClass(
                "{BCAF24EB-53AD-455C-A27E-F87FC083BFDB}",
                "Color Effect Media Layer 2D",
                ObjectBrowserGlyphs.MediaLayer2D,
                ColorEffectPropertyTypes.TransformEffect2D);

            Class3D = EffectLayer.CreateClass(
                "{717121DA-B127-4A14-B0F1-5A0CB38566D3}",
                "Color Effect Media Layer 3D",
                ObjectBrowserGlyphs.MediaLayer3D,
                ColorEffectPropertyTypes.TransformEffect3D);

            // Types reuse the class identifier and name strings verbatim and need the class
            // assigned above.
            Type1D = EffectLayer.CreateType(
                "{536BFCDD-7D54-46EC-8678-A94A32C44CE1}",
                "Color Effect Media Layer 1D",
                Class1D);

            Type2D = EffectLayer.CreateType(
                "{BCAF24EB-53AD-455C-A27E-F87FC083BFDB}",
                "Color Effect Media Layer 2D",
                Class2D);

            Type3D = EffectLayer.CreateType(
                "{717121DA-B127-4A14-B0F1-5A0CB38566D3}",
                "Color Effect Media Layer 3D",
                Class3D);
        }
    }
}
