/*
 * Holds the one shared content object type for the "Divide" blend method, filed under the
 * BlendMode content class.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.BlendMethods
{
	public static class DivideColorBlendMethod
	{
		#region Instance fields

		public static readonly ContentObjectType Type;

		#endregion

		#region Constructor

		/// <summary>
		/// Runs once, before Type is first read.
		/// </summary>
		static DivideColorBlendMethod()
		{
			Type = new ContentObjectType(	"DivideColorBlendMethod",
											"Divide",
											ColorEffectContentClasses.BlendMode				);
		}

		#endregion
	}
}
