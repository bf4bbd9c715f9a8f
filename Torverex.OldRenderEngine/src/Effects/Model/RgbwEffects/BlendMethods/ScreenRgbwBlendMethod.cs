using Torverex.Content.Model;
using Torverex.OldRenderEngine.Node;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects.BlendMethods
{
	/// <summary>
	/// Contains info about the screen blend method.
	/// </summary>
	public static class ScreenRgbwBlendMethod
	{
		/// <summary>
		/// Content type of this class.
		/// </summary>
		public static readonly ContentObjectType Type;

		/// <summary>
		/// Lives under the BlendMode class, so blended effects of any dimension can select it.
		/// </summary>
		static ScreenRgbwBlendMethod()
		{
			Type = new ContentObjectType( "ScreenRgbwBlendMethod", "Screen Rgbw Blend Method", RgbwEffectContentClasses.BlendMode );
		}
	}
}
