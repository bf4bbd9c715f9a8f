/*
 * Defines layered render effects for one, two and three dimensions as static content classes and
 * object types, all built once in the static constructor. For each dimension, an object-ref
 * collection property named Layer points at that dimension's layer class.
 * LayeredEffect.CreateClass combines that property with the matching render-effect parent and
 * background slot. All classes are built before any type, because each CreateType call takes a
 * finished class.
 */
namespace Torverex.Content.Model.IntensityEffects.Effects
{
    /// <summary>
    /// Layered effects in three dimensions, each holding a collection of layers of the matching
    /// dimension.
    /// </summary>
    public static class LayeredIntensityEffect
    {
        public static readonly ContentObjectType Type1D;
        public static readonly ContentObjectType Type2D;
        public static readonly ContentObjectType Type3D;

        public static readonly ContentClass Class1D;
        public static readonly ContentClass Class2D;
        public static readonly ContentClass Class3D;

        /// <summary>
        /// Runs once, on first use of any member; until it finishes, the six fields are null, so
        /// code it reaches must not read them back.
        /// </summary>
        static LayeredIntensityEffect()
        {
            // Each collection type reads IntensityEffectLayer classes, which forces that class's
            // static constructor to run first.
            ObjectRefCollectionPropertyType propertyLayer1D = new ObjectRefCollectionPropertyType(
                "Layer", IntensityEffectLayer.Class1D);
            // The three property types differ only in the layer class they reference, and all use
            // the property name Layer.
            ObjectRefCollectionPropertyType propertyLayer2D = new ObjectRefCollectionPropertyType(
                "Layer", IntensityEffectLayer.Class2D);
            ObjectRefCollectionPropertyType propertyLayer3D = new ObjectRefCollectionPropertyType(
                "Layer", IntensityEffectLayer.Class3D);

            // Base class, layer type and effect slot must share a dimension; mixing them would
            // accept layers of another dimension.
            Class1D = LayeredEffect.CreateClass(
                name: "LayeredEffect1D",
                identifier: "LayeredEffect1D",
                description: ContentClassDescriptions.LayeredEffect1D,
                parent: IntensityEffectContentClasses.RenderEffect1D,
                layersPropertyType: propertyLayer1D,
                backgroundEffectPropertyType: IntensityEffectPropertyTypes.RenderEffect1D
            );
            // Same call as for 1D, with every dimension-specific argument switched to 2D.
            Class2D = LayeredEffect.CreateClass(
                name: "LayeredEffect2D",
                identifier: "LayeredEffect2D",
                description: ContentClassDescriptions.LayeredEffect2D,
                parent: IntensityEffectContentClasses.RenderEffect2D,
                layersPropertyType: propertyLayer2D,
                backgroundEffectPropertyType: IntensityEffectPropertyTypes.RenderEffect2D
            );
            Class3D = LayeredEffect.CreateClass(
                name: "LayeredEffect3D",
                identifier: "LayeredEffect3D",
                description: ContentClassDescriptions.LayeredEffect3D,
                parent: IntensityEffectContentClasses.RenderEffect3D,
                layersPropertyType: propertyLayer3D,
                backgroundEffectPropertyType: IntensityEffectPropertyTypes.RenderEffect3D
            );


            // Each type reuses its class's name and identifier, for example LayeredEffect1D for
            // both.
            Type1D = LayeredEffect.CreateType(
                name: "LayeredEffect1D",
                identifier: "LayeredEffect1D",
                contentClass: Class1D
            );

            Type2D = LayeredEffect.CreateType(
                name: "LayeredEffect2D",
                identifier: "LayeredEffect2D",
                contentClass: Class2D
            );

            // This is the last of the six fields assigned.
            Type3D = LayeredEffect.CreateType(
                name: "LayeredEffect3D",
                identifier: "LayeredEffect3D",
                contentClass: Class3D
            );
        }
    }
}
