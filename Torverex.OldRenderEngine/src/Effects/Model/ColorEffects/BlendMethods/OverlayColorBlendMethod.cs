/*
 * Holds the one shared content object type for the "Overlay" blend method, filed under the
 * BlendMode content class.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.BlendMethods
{
	public static class OverlayColorBlendMethod
	{
		#region Instance fields

		public static readonly ContentObjectType Type;

		#endregion

		#region Constructor

		/// <summary>
		/// Runs once, before Type is first read.
		/// </summary>
		static OverlayColorBlendMethod()
		{
			Type = new ContentObjectType(	"OverlayColorBlendMethod",
											"Overlay",
											ColorEffectContentClasses.BlendMode				);
		}

		#endregion
	}
}
