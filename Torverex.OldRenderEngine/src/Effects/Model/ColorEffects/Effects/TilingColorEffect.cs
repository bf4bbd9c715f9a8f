/*
 * Builds the tiling color effect's content class and type through the shared TilingEffect helpers.
 * RenderEffect2D serves both as the base class and as the property type argument.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
	public static class TilingColorEffect
	{
		#region Instance fields

		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		#endregion

		#region Constructor

		static TilingColorEffect()
		{
			Class			= TilingEffect.CreateClass(	"TilingColorEffect",
														"Tiling",
														Strings.TilingColorEffect_ClassDescription,
														ColorEffectContentClasses.RenderEffect2D,
														ColorEffectPropertyTypes.RenderEffect2D							);
			
			// Assigned after Class, which it receives; the reverse order would pass null.
			Type			= TilingEffect.CreateType(	"TilingColorEffect",
														"Tiling",
														Class															);
		}

		#endregion
	}
}
