/*
 * Creates layered color effects in one, two and three dimensions. For each dimension, the static
 * constructor builds a collection reference type over that dimension's ColorEffectLayer class. It
 * passes that type to LayeredEffect.CreateClass with the matching render-effect class and
 * render-effect reference type. Afterwards it creates the object types from the finished classes.
 */
namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
    using Torverex.Content.Model;
    using Torverex.OldRenderEngine.Effects.Model;
    using Torverex.OldRenderEngine.Resources;

    public static class LayeredColorEffect
    {
        public static readonly ContentObjectType Type1D;
        public static readonly ContentObjectType Type2D;
        public static readonly ContentObjectType Type3D;

        public static readonly ContentClass Class1D;
        public static readonly ContentClass Class2D;
        public static readonly ContentClass Class3D;

        static LayeredColorEffect()
        {
            // These collection types live only in this constructor and carry their own
            // identifiers. Reading ColorEffectLayer.Class1D first runs that type's static
            // constructor, so the layer classes are already set.
            var property1D = new ObjectRefCollectionPropertyType("{611A71A8-151F-4286-AED9-D7317BF4B5C9}",
                                                   ColorEffectLayer.Class1D);

            var property2D = new ObjectRefCollectionPropertyType("{48D8FE74-66C9-4BF6-8097-04FF7F8DA2B9}",
                                                   ColorEffectLayer.Class2D);

            var property3D = new ObjectRefCollectionPropertyType("{09125E59-906F-42DE-A485-C1546F03DD60}",
                                                   ColorEffectLayer.Class3D);

            // The class itself counts as a render effect of its dimension. It holds a collection
            // of layers and also takes the render-effect reference type of the same dimension.
            Class1D = LayeredEffect.CreateClass(
                "{B13C58BD-A81F-4D45-8BCC-6CC88F68DB38}",
                "Layered Color Effect 1D",
                ObjectBrowserGlyphs.LayeredColorEffect1D,
                ColorEffectContentClasses.RenderEffect1D,
                property1D,
                ColorEffectPropertyTypes.RenderEffect1D);

            Class2D = LayeredEffect.CreateClass(
                "{E95BE9CF-42D5-4262-88BD-079115AA249C}",
                "Layered Color Effect 2D",
                ObjectBrowserGlyphs.LayeredColorEffect2D,
                ColorEffectContentClasses.RenderEffect2D,
                property2D,
                ColorEffectPropertyTypes.RenderEffect2D);

            Class3D = LayeredEffect.CreateClass(
                "{21864EE4-C8F6-441C-AE76-F316F10DFEA4}",
                "Layered Color Effect 3D",
                ObjectBrowserGlyphs.LayeredColorEffect3D,
                ColorEffectContentClasses.RenderEffect3D,
                property3D,
                ColorEffectPropertyTypes.RenderEffect3D);

            // Types repeat the class identifiers and names and need the classes assigned above.
            Type1D = LayeredEffect.CreateType(
                "{B13C58BD-A81F-4D45-8BCC-6CC88F68DB38}",
                "Layered Color Effect 1D",
                Class1D);

            Type2D = LayeredEffect.CreateType(
                "{E95BE9CF-42D5-4262-88BD-079115AA249C}",
                "Layered Color Effect 2D",
                Class2D);

            Type3D = LayeredEffect.CreateType(
                "{21864EE4-C8F6-441C-AE76-F316F10DFEA4}",
                "Layered Color Effect 3D",
                Class3D);
        }
    }
}
