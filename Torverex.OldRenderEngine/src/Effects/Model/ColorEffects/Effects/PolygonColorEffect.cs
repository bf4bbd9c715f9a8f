/*
 * Builds the polygon color effect's content class and type through the shared PolygonEffect
 * helpers. RenderEffect2D is the base class, and ColorEffectPropertyTypes.RenderEffect1D is the
 * last argument.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
	public static class PolygonColorEffect
	{
		#region Instance fields

		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		#endregion

		#region Constructor

		static PolygonColorEffect()
		{
			Class			= PolygonEffect.CreateClass(	"PolygonColorEffect",
															"Polygon",
															Strings.PolygonColorEffect_ClassDescription,
															ColorEffectContentClasses.RenderEffect2D,
															ColorEffectPropertyTypes.RenderEffect1D							);
			
			// Assigned after Class, which it receives; the reverse order would pass null.
			Type			= PolygonEffect.CreateType(		"PolygonColorEffect",
															"Polygon",
															Class															);
		}

		#endregion
	}
}
