/*
 * Creates layer classes and types for intensity effects in 1D, 2D and 3D through EffectLayer, with
 * each class taking a transform-effect reference of its own dimension. The static constructor
 * builds all three classes before any type, since each EffectLayer.CreateType call receives a
 * finished class.
 */
namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class IntensityEffectLayer
	{
		public static readonly ContentObjectType Type1D;
        public static readonly ContentObjectType Type2D;
        public static readonly ContentObjectType Type3D;

        public static readonly ContentClass Class1D;
        public static readonly ContentClass Class2D;
        public static readonly ContentClass Class3D;

        static IntensityEffectLayer()
        {
            // Unlike the other effect helpers here, EffectLayer.CreateClass gets no parent or base
            // class. The dimension is carried only by the effect property type, TransformEffect1D
            // through TransformEffect3D.
            Class1D = EffectLayer.CreateClass(
                name: "IntensityEffect1DLayer",
                identifier: "IntensityEffect1DLayer",
                description: ContentClassDescriptions.IntensityEffect1DLayer,
                effectPropertyType: IntensityEffectPropertyTypes.TransformEffect1D
            );
            Class2D = EffectLayer.CreateClass(
                name: "IntensityEffect2DLayer",
                identifier: "IntensityEffect2DLayer",
                description: ContentClassDescriptions.IntensityEffect2DLayer,
                effectPropertyType: IntensityEffectPropertyTypes.TransformEffect2D
            );
            Class3D = EffectLayer.CreateClass(
                name: "IntensityEffect3DLayer",
                identifier: "IntensityEffect3DLayer",
                description: ContentClassDescriptions.IntensityEffect3DLayer,
                effectPropertyType: IntensityEffectPropertyTypes.TransformEffect3D
            );


            // Type and class names match one to one, for example IntensityEffect1DLayer for both
            // the name and the identifier.
            Type1D = EffectLayer.CreateType(
                name: "IntensityEffect1DLayer",
                identifier: "IntensityEffect1DLayer",
                contentClass: Class1D
            );

            Type2D = EffectLayer.CreateType(
                name: "IntensityEffect2DLayer",
                identifier: "IntensityEffect2DLayer",
                contentClass: Class2D
            );

            Type3D = EffectLayer.CreateType(
                name: "IntensityEffect3DLayer",
                identifier: "IntensityEffect3DLayer",
                contentClass: Class3D
            );
        }
	}
}
