using Torverex.Content.Data;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Node;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects.Effects
{
	/// <summary>
	/// Contains info about the layered rgbw effect.
	/// </summary>
	public static class LayeredRgbwEffect
	{
		/// <summary>
		/// Content type of a 1D version of this class.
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
		/// Layer classes come from RgbwEffectLayer, whose own static constructor runs on first
		/// access, so the collection property types see initialized layer classes.
		/// </summary>
		static LayeredRgbwEffect()
		{
			// Each dimension gets its own collection property type so that a layered effect only
			// holds layers of the same dimension.
			var effectLayer1DArray = new ObjectRefCollectionPropertyType( "EffectLayers1DArray", RgbwEffectLayer.Class1D );
			var effectLayer2DArray = new ObjectRefCollectionPropertyType( "EffectLayers2DArray", RgbwEffectLayer.Class2D );
			var effectLayer3DArray = new ObjectRefCollectionPropertyType( "EffectLayers3DArray", RgbwEffectLayer.Class3D );

			// Classes must be built before types, because each CreateType call takes the class
			// assigned just above it.
			Class1D = LayeredEffect.CreateClass( "RgbwEffectLayered1D", "Rgbw Layered Effect 1D", Resources.RgbwEffectResources.LayeredEffectDescription1Dim, RgbwEffectContentClasses.RenderEffect1D, effectLayer1DArray, RgbwEffectPropertyTypes.RenderEffect1D );
			Class2D = LayeredEffect.CreateClass( "RgbwEffectLayered2D", "Rgbw Layered Effect 2D", Resources.RgbwEffectResources.LayeredEffectDescription2Dim, RgbwEffectContentClasses.RenderEffect2D, effectLayer2DArray, RgbwEffectPropertyTypes.RenderEffect2D );
			Class3D = LayeredEffect.CreateClass( "RgbwEffectLayered3D", "Rgbw Layered Effect 3D", Resources.RgbwEffectResources.LayeredEffectDescription3Dim, RgbwEffectContentClasses.RenderEffect3D, effectLayer3DArray, RgbwEffectPropertyTypes.RenderEffect3D );

			// Type names and titles repeat the class names and titles exactly; keep each pair in
			// step when renaming.
			Type1D = LayeredEffect.CreateType( "RgbwEffectLayered1D", "Rgbw Layered Effect 1D", Class1D );
			Type2D = LayeredEffect.CreateType( "RgbwEffectLayered2D", "Rgbw Layered Effect 2D", Class2D );
			Type3D = LayeredEffect.CreateType( "RgbwEffectLayered3D", "Rgbw Layered Effect 3D", Class3D );
		}
	}
}
