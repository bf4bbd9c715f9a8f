using Torverex.Content.Data;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;
using Torverex.OldRenderEngine.Node;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects.Effects
{
	/// <summary>
	/// Contains info about the span mapping 1D to 2D rgbw effect.
	/// </summary>
	public static class Span1DTo2DRgbwEffect
	{
		/// <summary>
		/// Content class of this class.
		/// </summary>
		public static readonly ContentClass Class;

		/// <summary>
		/// Content type of a version of this class that takes a 1D input and generates a 2D output.
		/// </summary>
		public static readonly ContentObjectType Type;

		/// <summary>
		/// The 1D render effect property type is the input and the 2D render effect class is the
		/// base, so the result plugs in wherever a 2D effect is expected.
		/// </summary>
		static Span1DTo2DRgbwEffect()
		{
			Class = Span1DTo2DEffect.CreateClass( "RgbwEffectSpan1DTo2D", "Rgbw Effect Span Mapping 1D to 2D", Resources.RgbwEffectResources.Span1DTo2DEffectDescription, RgbwEffectContentClasses.RenderEffect2D, RgbwEffectPropertyTypes.RenderEffect1D );
			Type = Span1DTo2DEffect.CreateType( "RgbwEffectSpan1DTo2D", "Rgbw Effect Span Mapping 1D to 2D Type", Class );
		}
	}
}
