using Torverex.Content.Model;
using Torverex.OldRenderEngine.Node;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects.BlendMethods
{
	/// <summary>
	/// Contains info about the darken blend method.
	/// </summary>
	public static class DarkenRgbwBlendMethod
	{
		/// <summary>
		/// Content type of this class.
		/// </summary>
		public static readonly ContentObjectType Type;

		/// <summary>
		/// Lives under the BlendMode class, so blended effects of any dimension can select it.
		/// </summary>
		static DarkenRgbwBlendMethod()
		{
			Type = new ContentObjectType( "DarkenRgbwBlendMethod", "Darken Rgbw Blend Method", RgbwEffectContentClasses.BlendMode );
		}
	}
}
