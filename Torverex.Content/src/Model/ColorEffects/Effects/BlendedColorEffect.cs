/*
 * Builds the Blend Mode effect classes. A shared Blend base sits on BlendedEffect.Class. The 1D,
 * 2D and 3D classes each combine that base with the matching transform class, take a render effect
 * of the same dimension and a Blend Mode reference, and get their own content object type.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.ColorEffects.Effects
{
	public static class BlendedColorEffect
	{
		public static readonly ContentObjectType Type1D;
		public static readonly ContentObjectType Type2D;
		public static readonly ContentObjectType Type3D;
		public static readonly ContentClass Class;
		public static readonly ContentClass Class1D;
		public static readonly ContentClass Class2D;
		public static readonly ContentClass Class3D;

		static BlendedColorEffect()
		{
			Class = new ContentClass(
				"Blend",
				"Blend Mode Effect",
				ObjectIcons.Blend,
				BlendedEffect.Class);

			// Class is assigned above because these lists capture its current value. Built any
			// earlier, they would hold null in place of the Blend base.
			var effectBase1D = new List<ContentClass>() { Class, ColorEffectContentClasses.TransformEffect1D };
			var effectBase2D = new List<ContentClass>() { Class, ColorEffectContentClasses.TransformEffect2D };
			var effectBase3D = new List<ContentClass>() { Class, ColorEffectContentClasses.TransformEffect3D };

			Class1D = BlendedEffect.CreateClass("Blend1D", "Blend Mode Effect (1D)", ObjectIcons.Blend1D, effectBase1D, ColorEffectPropertyTypes.RenderEffect1D, ColorEffectPropertyTypes.BlendMode);
			Class2D = BlendedEffect.CreateClass("Blend2D", "Blend Mode Effect (2D)", ObjectIcons.Blend2D, effectBase2D, ColorEffectPropertyTypes.RenderEffect2D, ColorEffectPropertyTypes.BlendMode);
			Class3D = BlendedEffect.CreateClass("Blend3D", "Blend Mode Effect (3D)", ObjectIcons.Blend3D, effectBase3D, ColorEffectPropertyTypes.RenderEffect3D, ColorEffectPropertyTypes.BlendMode);

			// Types are made after the classes they wrap, since each CreateType call is handed the
			// finished class.
			Type1D = BlendedEffect.CreateType("Blend1D", "Blend Mode Effect (1D)", Class1D);
			Type2D = BlendedEffect.CreateType("Blend2D", "Blend Mode Effect (2D)", Class2D);
			Type3D = BlendedEffect.CreateType("Blend3D", "Blend Mode Effect (3D)", Class3D);
		}
	}
}
