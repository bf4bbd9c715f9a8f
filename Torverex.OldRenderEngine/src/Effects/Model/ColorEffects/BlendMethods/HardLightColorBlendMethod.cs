/*
 * Holds the one shared content object type for the "Hard light" blend method, filed under the
 * BlendMode content class.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.BlendMethods
{
	public static class HardLightColorBlendMethod
	{
		#region Instance fields

		public static readonly ContentObjectType Type;

		#endregion

		#region Constructor

		/// <summary>
		/// Runs once, before Type is first read.
		/// </summary>
		static HardLightColorBlendMethod()
		{
			Type = new ContentObjectType(	"HardLightColorBlendMethod",
											"Hard light",
											ColorEffectContentClasses.BlendMode				);
		}

		#endregion
	}
}
