/*
 * Creates the layer classes for 1D, 2D and 3D color effects through EffectLayer.CreateClass, each
 * tied to the transform effect property type of its dimension, and makes a content object type for
 * each class.
 */
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.ColorEffects.Effects
{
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
			// LayeredColorEffect reads these classes. Its first access runs this static
			// constructor, which fills them before they are wrapped into layer collections.
			Class1D = EffectLayer.CreateClass("ColorEffectLayer1D", "Layer (1D)", ObjectIcons.Layer1D, ColorEffectPropertyTypes.TransformEffect1D);
			Class2D = EffectLayer.CreateClass("ColorEffectLayer2D", "Layer (2D)", ObjectIcons.Layer2D, ColorEffectPropertyTypes.TransformEffect2D);
			Class3D = EffectLayer.CreateClass("ColorEffectLayer3D", "Layer (3D)", ObjectIcons.Layer3D, ColorEffectPropertyTypes.TransformEffect3D);

			Type1D = EffectLayer.CreateType("ColorEffectLayer1D", "Layer (1D)", Class1D);
			Type2D = EffectLayer.CreateType("ColorEffectLayer2D", "Layer (2D)", Class2D);
			Type3D = EffectLayer.CreateType("ColorEffectLayer3D", "Layer (3D)", Class3D);
		}
	}
}
