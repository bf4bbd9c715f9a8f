using System.Collections.Generic;
using Torverex.Content.Data;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.IntensityEffects;
using Torverex.OldRenderEngine.Node;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects.Effects
{
	/// <summary>
	/// Contains info about the blended effect.
	/// </summary>
	public static class BlendedRgbwEffect
	{
		/// <summary>
		/// Content type of a 1D version of this class using the contained properties.
		/// </summary>
		public static readonly ContentObjectType Type1D;

		/// <summary>
		/// Content type of a 2D version of this class.
		/// </summary>
		public static readonly ContentObjectType Type2D;

		/// <summary>
		/// Content type of a 3D version of this class.
		/// </summary>
		public static readonly ContentObjectType Type3D;

		/// <summary>
		/// The content class used for all versions using the blend effect.
		/// </summary>
		public static readonly ContentClass Class;

		/// <summary>
		/// Content class with dimension appendix of this class.
		/// </summary>
		public static readonly ContentClass Class1D;

		/// <summary>
		/// Content class with dimension appendix of this class.
		/// </summary>
		public static readonly ContentClass Class2D;

		/// <summary>
		/// Content class with dimension appendix of this class.
		/// </summary>
		public static readonly ContentClass Class3D;

		/// <summary>
		/// Class is assigned first because it is listed as a parent of each dimensional class
		/// below.
		/// </summary>
		static BlendedRgbwEffect()
		{
			// The shared class derives from BlendedEffect.Class and adds no properties of its own.
			Class = new ContentClass( "BlendedRgbwEffect", "Blended Rgbw Color Effect", Resources.RgbwEffectResources.BlendedEffectDescription, BlendedEffect.Class, null, null );

			// Every dimensional class has two parents: the shared blended class and the transform
			// effect class of the same dimension, so it can be used wherever a transform effect is
			// expected.
			var class1DBaseClasses = new List< ContentClass > {Class, RgbwEffectContentClasses.TransformEffect1D};
			var class2DBaseClasses = new List< ContentClass > {Class, RgbwEffectContentClasses.TransformEffect2D};
			var class3DBaseClasses = new List< ContentClass > {Class, RgbwEffectContentClasses.TransformEffect3D};
			// All three dimensions share the one BlendMode property type, so every blend method
			// registered under that class can be chosen at any dimension.
			Class1D = BlendedEffect.CreateClass( "BlendedRgbwEffect1D", "Blended Rgbw Color Effect 1D", Resources.RgbwEffectResources.BlendedEffectDescription1Dim, class1DBaseClasses, RgbwEffectPropertyTypes.RenderEffect1D, RgbwEffectPropertyTypes.BlendMode );
			Class2D = BlendedEffect.CreateClass( "BlendedRgbwEffect2D", "Blended Rgbw Color Effect 2D", Resources.RgbwEffectResources.BlendedEffectDescription2Dim, class2DBaseClasses, RgbwEffectPropertyTypes.RenderEffect2D, RgbwEffectPropertyTypes.BlendMode );
			Class3D = BlendedEffect.CreateClass( "BlendedRgbwEffect3D", "Blended Rgbw Color Effect 3D", Resources.RgbwEffectResources.BlendedEffectDescription3Dim, class3DBaseClasses, RgbwEffectPropertyTypes.RenderEffect3D, RgbwEffectPropertyTypes.BlendMode );

			Type1D = BlendedEffect.CreateType( "BlendedRgbwEffect1D", "Blended Rgbw Color Effect 1D", Class1D );
			Type2D = BlendedEffect.CreateType( "BlendedRgbwEffect2D", "Blended Rgbw Color Effect 2D", Class2D );
			Type3D = BlendedEffect.CreateType( "BlendedRgbwEffect3D", "Blended Rgbw Color Effect 3D", Class3D );
		}
	}
}
