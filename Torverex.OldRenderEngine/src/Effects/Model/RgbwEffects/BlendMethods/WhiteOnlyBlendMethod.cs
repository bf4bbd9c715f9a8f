using Torverex.Content.Model;
using Torverex.OldRenderEngine.Node;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects.BlendMethods
{
	/// <summary>
	/// Contains info about the white only blend method.
	/// </summary>
	public static class WhiteOnlyBlendMethod
	{
		/// <summary>
		/// Content type of this class.
		/// </summary>
		public static readonly ContentObjectType Type;

		/// <summary>
		/// Registered under the BlendMode class, which makes it selectable wherever a blend mode
		/// property is offered.
		/// </summary>
		static WhiteOnlyBlendMethod()
		{
			Type = new ContentObjectType( "RgbwWhiteOnlyBlendMethod", "Rgbw White Only Blend Method", RgbwEffectContentClasses.BlendMode );
		}
	}
}
