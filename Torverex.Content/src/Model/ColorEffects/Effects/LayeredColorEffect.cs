/*
 * Builds layered color effects for each dimension. Each class is a render effect that holds a
 * collection of that dimension's color effect layers plus one render effect reference, and each
 * class gets a content object type.
 */
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.ColorEffects.Effects
{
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
			// These collection property types exist only inside this constructor. Reading
			// ColorEffectLayer.Class1D, Class2D and Class3D here first runs that class's static
			// constructor.
			var effectLayers1D = new ObjectRefCollectionPropertyType("ColorEffectLayer1DCollection", ColorEffectLayer.Class1D);
			var effectLayers2D = new ObjectRefCollectionPropertyType("ColorEffectLayer2DCollection", ColorEffectLayer.Class2D);
			var effectLayers3D = new ObjectRefCollectionPropertyType("ColorEffectLayer3DCollection", ColorEffectLayer.Class3D);

			Class1D = LayeredEffect.CreateClass("LayeredEffect1D", "Layered (1D)", ObjectIcons.Layered1D, ColorEffectContentClasses.RenderEffect1D, effectLayers1D, ColorEffectPropertyTypes.RenderEffect1D);
			Class2D = LayeredEffect.CreateClass("LayeredEffect2D", "Layered (2D)", ObjectIcons.Layered2D, ColorEffectContentClasses.RenderEffect2D, effectLayers2D, ColorEffectPropertyTypes.RenderEffect2D);
			Class3D = LayeredEffect.CreateClass("LayeredEffect3D", "Layered (3D)", ObjectIcons.Layered3D, ColorEffectContentClasses.RenderEffect3D, effectLayers3D, ColorEffectPropertyTypes.RenderEffect3D);

			// Types follow the classes because each CreateType call is handed the finished class;
			// if the two blocks were swapped, these calls would receive null.
			Type1D = LayeredEffect.CreateType("LayeredEffect1D", "Layered (1D)", Class1D);
			Type2D = LayeredEffect.CreateType("LayeredEffect2D", "Layered (2D)", Class2D);
			Type3D = LayeredEffect.CreateType("LayeredEffect3D", "Layered (3D)", Class3D);
		}
	}
}
