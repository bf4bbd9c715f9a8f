/*
 * Builds the span 1D-to-2D color effect's content class and type through the shared
 * Span1DTo2DEffect helpers. RenderEffect2D is the base class, and
 * ColorEffectPropertyTypes.RenderEffect1D is the last argument.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
	public static class Span1DTo2DColorEffect
	{
		#region Instance fields

		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		#endregion

		#region Constructor

		static Span1DTo2DColorEffect()
		{
			Class			= Span1DTo2DEffect.CreateClass(	"Span1DTo2DColorEffect",
															"Span 1D to 2D",
															Strings.Span1DTo2DColorEffect_ClassDescription,
															ColorEffectContentClasses.RenderEffect2D,
															ColorEffectPropertyTypes.RenderEffect1D							);
			
			// The type's title, "Span 1-D to 2-D", is hyphenated differently from the class title,
			// and the type must be assigned after Class.
			Type			= Span1DTo2DEffect.CreateType(	"Span1DTo2DColorEffect",
															"Span 1-D to 2-D",
															Class															);
		}

		#endregion
	}
}
