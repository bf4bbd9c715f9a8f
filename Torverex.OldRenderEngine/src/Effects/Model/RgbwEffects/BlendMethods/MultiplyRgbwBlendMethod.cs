using Torverex.Content.Model;
using Torverex.OldRenderEngine.Node;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects.BlendMethods
{
	/// <summary>
	/// Contains info about the multiply blend method.
	/// </summary>
	public static class MultiplyRgbwBlendMethod
	{
		/// <summary>
		/// Content type of this class.
		/// </summary>
		public static readonly ContentObjectType Type;

		/// <summary>
		/// Lives under the BlendMode class, so blended effects of any dimension can select it.
		/// </summary>
		static MultiplyRgbwBlendMethod()
		{
			Type = new ContentObjectType( "MultiplyRgbwBlendMethod", "Multiply Rgbw Blend Method", RgbwEffectContentClasses.BlendMode );
		}
	}
}
