using Torverex.Content.Data;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;
using Torverex.OldRenderEngine.Node;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects.Effects
{
	/// <summary>
	/// Contains info about the span mapping 2D to 3D rgbw effect.
	/// </summary>
	public static class Span2DTo3DRgbwEffect
	{
		/// <summary>
		/// Content class of this class.
		/// </summary>
		public static readonly ContentClass Class;

		/// <summary>
		/// Content type of a version of this class that takes a 2D input and generates a 3D output.
		/// </summary>
		public static readonly ContentObjectType Type;

		/// <summary>
		/// The 2D render effect property type is the input and the 3D render effect class is the
		/// base, so the result plugs in wherever a 3D effect is expected.
		/// </summary>
		static Span2DTo3DRgbwEffect()
		{
			Class = Span2DTo3DEffect.CreateClass( "RgbwEffectSpan2DTo3D", "Rgbw Effect Span Mapping 2D to 3D", Resources.RgbwEffectResources.Span2DTo3DEffectDescription, RgbwEffectContentClasses.RenderEffect3D, RgbwEffectPropertyTypes.RenderEffect2D );
			Type = Span2DTo3DEffect.CreateType( "RgbwEffectSpan2DTo3D", "Rgbw Effect Span Mapping 2D to 3D Type", Class );
		}
	}
}
