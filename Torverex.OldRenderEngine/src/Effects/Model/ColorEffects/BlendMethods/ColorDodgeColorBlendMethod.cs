/*
 * Holds the one shared content object type for the "Color dodge" blend method, filed under the
 * BlendMode content class.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.BlendMethods
{
	public static class ColorDodgeColorBlendMethod
	{
		#region Instance fields

		public static readonly ContentObjectType Type;

		#endregion

		#region Constructor

		/// <summary>
		/// Runs once, before Type is first read.
		/// </summary>
		static ColorDodgeColorBlendMethod()
		{
			Type = new ContentObjectType(	"ColorDodgeColorBlendMethod",
											"Color dodge",
											ColorEffectContentClasses.BlendMode				);
		}

		#endregion
	}
}
