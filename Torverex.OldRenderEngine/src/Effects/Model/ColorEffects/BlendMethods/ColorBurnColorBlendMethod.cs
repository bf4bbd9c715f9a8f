/*
 * Holds the one shared content object type for the "Color burn" blend method, filed under the
 * BlendMode content class.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.BlendMethods
{
	public static class ColorBurnColorBlendMethod
	{
		#region Instance fields

		public static readonly ContentObjectType Type;

		#endregion

		#region Constructor

		/// <summary>
		/// Runs once, before Type is first read.
		/// </summary>
		static ColorBurnColorBlendMethod()
		{
			Type = new ContentObjectType(	"ColorBurnColorBlendMethod",
											"Color burn",
											ColorEffectContentClasses.BlendMode				);
		}

		#endregion
	}
}
