/*
 * Builds the rectangle color effect's content class and type through the shared RectangleEffect
 * helpers. RenderEffect2D is the base class, and ColorEffectPropertyTypes.RenderEffect1D is the
 * last argument.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
	public static class RectangleColorEffect
	{
		#region Instance fields

		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		#endregion

		#region Constructor

		static RectangleColorEffect()
		{
			Class			= RectangleEffect.CreateClass(	"RectangleColorEffect",
															"Rectangle",
															Strings.RectangleColorEffect_ClassDescription,
															ColorEffectContentClasses.RenderEffect2D,
															ColorEffectPropertyTypes.RenderEffect1D							);
			
			// Assigned after Class, which it receives; the reverse order would pass null.
			Type			= RectangleEffect.CreateType(	"RectangleColorEffect",
															"Rectangle",
															Class															);
		}
		
		#endregion
	}
}
