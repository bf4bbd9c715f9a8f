namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System;
	using System.Linq;
	using Contracts.Content;
	using Torverex.Content.Model.PositionMappedEffects;

	/// <summary>
	///   Descriptions of the properties of the Tiling Render 2D effect for external use (aka the Content Class Standard Render 2D
	///   content object with a tiling effect set up).
	/// </summary>
	public static class TilingColorEffect
	{
		/// <summary>
		///   Compound property descriptor created from the properties of the class <see cref="TilingEffect" />, based on
		///   <see cref="ColorEffectContentClasses.RenderEffect2D" />.
		/// </summary>
		public static readonly ContentClass Class;


		/// <summary>
		///   Descriptor of the Renderable 2D Color Operation tiling content object type.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>
		///   Initializes static members of the <see cref="TilingColorEffect" /> static class.
		/// </summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static TilingColorEffect()
		{
			// The class is based on the 2D render class and passes the 2D render effect property
			// type, the same as the rotate effect.
			Class = TilingEffect.CreateClass(
				"Tiling effect",
				"Kachelungeffekt",
				"ContentClass",
				ColorEffectContentClasses.RenderEffect2D,
				ColorEffectPropertyTypes.RenderEffect2D);

			// The type is created after the class because it is built from it.
			Type = TilingEffect.CreateType("Tiling effect", "Kachelungeffekt", Class);
		}
	}
}
