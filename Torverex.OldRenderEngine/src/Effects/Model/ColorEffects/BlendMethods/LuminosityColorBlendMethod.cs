/*
 * Holds the one shared content object type for the "Luminosity" blend method, filed under the
 * BlendMode content class.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.BlendMethods
{
	public static class LuminosityColorBlendMethod
	{
		#region Instance fields

		public static readonly ContentObjectType Type;

		#endregion

		#region Constructor

		/// <summary>
		/// Runs once, before Type is first read.
		/// </summary>
		static LuminosityColorBlendMethod()
		{
			Type = new ContentObjectType(	"LuminosityColorBlendMethod",
											"Luminosity",
											ColorEffectContentClasses.BlendMode				);
		}

		#endregion
	}
}
