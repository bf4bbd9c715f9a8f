using Torverex.Content.Data;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.ColorEffects;
using Torverex.OldRenderEngine.Effects.Model.IntensityEffects;
using Torverex.OldRenderEngine.Node;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects.Effects
{
	/// <summary>
	/// Contains info about the rgbw effect layer.
	/// </summary>
	public static class RgbwEffectLayer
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
		/// Each layer wraps a transform effect of the matching dimension; classes are assigned
		/// first because the types below are built from them.
		/// </summary>
		static RgbwEffectLayer()
		{
			// Layer classes are referenced by LayeredRgbwEffect's collection property types, so
			// renaming or removing one affects that class too.
			Class1D = EffectLayer.CreateClass( "RgbwEffectLayer1D", "Rgbw Effect Layer 1D", Resources.RgbwEffectResources.EffectLayerDescription1Dim, RgbwEffectPropertyTypes.TransformEffect1D );
			Class2D = EffectLayer.CreateClass( "RgbwEffectLayer2D", "Rgbw Effect Layer 2D", Resources.RgbwEffectResources.EffectLayerDescription2Dim, RgbwEffectPropertyTypes.TransformEffect2D );
			Class3D = EffectLayer.CreateClass( "RgbwEffectLayer3D", "Rgbw Effect Layer 3D", Resources.RgbwEffectResources.EffectLayerDescription3Dim, RgbwEffectPropertyTypes.TransformEffect3D );

			Type1D = EffectLayer.CreateType( "RgbwEffectLayer1D", "Rgbw Effect Layer 1D", Class1D );
			Type2D = EffectLayer.CreateType( "RgbwEffectLayer2D", "Rgbw Effect Layer 2D", Class2D );
			Type3D = EffectLayer.CreateType( "RgbwEffectLayer3D", "Rgbw Effect Layer 3D", Class3D );
		}
	}
}
