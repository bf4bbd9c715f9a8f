/*
 * Builds the span 2D-to-3D color effect's content class and type through the shared
 * Span2DTo3DEffect helpers. RenderEffect3D is the base class, and
 * ColorEffectPropertyTypes.RenderEffect2D is the last argument.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
	public static class Span2DTo3DColorEffect
	{
		#region Instance fields

		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		#endregion

		#region Constructor

		static Span2DTo3DColorEffect()
		{
			Class			= Span2DTo3DEffect.CreateClass(	"Span2DTo3DColorEffect",
															"Span 2D to 3D",
															Strings.Span2DTo3DColorEffect_ClassDescription,
															ColorEffectContentClasses.RenderEffect3D,
															ColorEffectPropertyTypes.RenderEffect2D							);
			
			// The type's title, "Span 2-D to 3-D", is hyphenated differently from the class title,
			// and the type must be assigned after Class.
			Type			= Span2DTo3DEffect.CreateType(	"Span2DTo3DColorEffect",
															"Span 2-D to 3-D",
															Class															);
		}

		#endregion
	}
}
