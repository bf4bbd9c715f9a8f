/*
 * Holds the one shared content object type for the "Hue" blend method, filed under the BlendMode
 * content class.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.BlendMethods
{
	public static class HueColorBlendMethod
	{
		#region Instance fields

		public static readonly ContentObjectType Type;

		#endregion

		#region Constructor

		/// <summary>
		/// Runs once, before Type is first read.
		/// </summary>
		static HueColorBlendMethod()
		{
			Type = new ContentObjectType(	"HueColorBlendMethod",
											"Hue",
											ColorEffectContentClasses.BlendMode				);
		}

		#endregion
	}
}
