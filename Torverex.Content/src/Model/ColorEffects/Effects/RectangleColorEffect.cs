namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System;
	using System.Linq;
	using Contracts.Content;
	using Torverex.Content.Model.PositionMappedEffects;

	/// <summary>
	///   Descriptions of the properties of the Rectangular Render 2D effect for external use (aka the Content Class Standard Render 2D
	///   content object with a rectangle 2D effect set up).
	/// </summary>
	public static class RectangleColorEffect
	{
		/// <summary>
		///   Compound property descriptor created from the properties of the class <see cref="RectangleEffect" />, based on
		///   <see cref="ColorEffectContentClasses.RenderEffect2D" />.
		/// </summary>
		public static readonly ContentClass Class;


		/// <summary>
		///   Descriptor of the Renderable 2D Color Operation rectangle content object type.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>Initializes static members of the <see cref="RectangleColorEffect" /> static class.</summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static RectangleColorEffect()
		{
			// The class reuses RectangleEffect's properties on the 2D render class and passes the
			// 1D render effect property type.
			Class = RectangleEffect.CreateClass(
				"Rectangle effect",
				"Rechteckeffekt",
				"ContentClass",
				ColorEffectContentClasses.RenderEffect2D,
				ColorEffectPropertyTypes.RenderEffect1D);

			// The type is created after the class because it is built from it.
			Type = RectangleEffect.CreateType("Rectangle effect", "Rechteckeffekt", Class);
		}
	}
}
