using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.ColorEffects;
using Torverex.OldRenderEngine.Node;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects.Effects
{
	/// <summary>
	/// Contains info about the solid effect.
	/// </summary>
	public static class SolidRgbwEffect
	{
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
		/// All three dimensions use the RGBW color property type with black as the default value;
		/// classes are assigned before the types built from them.
		/// </summary>
		static SolidRgbwEffect()
		{
			Class1D = SolidChannelValueEffect.CreateClass( "SolidRgbwEffect1D", "Solid Rgbw Color Effect 1D", Resources.RgbwEffectResources.SolidEffectDescription1Dim, RgbwEffectContentClasses.RenderEffect1D, RgbwColorProperty.Type, RgbwColors.Black );
			Class2D = SolidChannelValueEffect.CreateClass( "SolidRgbwEffect2D", "Solid Rgbw Color Effect 2D", Resources.RgbwEffectResources.SolidEffectDescription2Dim, RgbwEffectContentClasses.RenderEffect2D, RgbwColorProperty.Type, RgbwColors.Black );
			Class3D = SolidChannelValueEffect.CreateClass( "SolidRgbwEffect3D", "Solid Rgbw Color Effect 3D", Resources.RgbwEffectResources.SolidEffectDescription3Dim, RgbwEffectContentClasses.RenderEffect3D, RgbwColorProperty.Type, RgbwColors.Black );

			Type1D = SolidChannelValueEffect.CreateType( "SolidRgbwEffect1D", "Solid Rgbw Color Effect 1D", Class1D );
			Type2D = SolidChannelValueEffect.CreateType( "SolidRgbwEffect2D", "Solid Rgbw Color Effect 2D", Class2D );
			Type3D = SolidChannelValueEffect.CreateType( "SolidRgbwEffect3D", "Solid Rgbw Color Effect 3D", Class3D );
		}
	}
}
