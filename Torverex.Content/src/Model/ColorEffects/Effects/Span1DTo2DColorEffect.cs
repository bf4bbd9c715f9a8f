namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System;
	using System.Linq;
	using Contracts.Content;
	using Torverex.Content.Model.PositionMappedEffects;

	/// <summary>
	///   Descriptions of the properties of the 1D to 2D Transformation Render 2D effect for external use (aka the Content Class
	///   Standard Render 2D content object with a <see cref="Span1DTo2DEffect" /> 2D effect set up).
	/// </summary>
	public static class Span1DTo2DColorEffect
	{
		/// <summary>
		///   Compound property descriptor created from the properties of the class <see cref="Span1DTo2DEffect" />, based on
		///   <see cref="ColorEffectContentClasses.RenderEffect2D" />.
		/// </summary>
		public static readonly ContentClass Class;


		/// <summary>
		///   Descriptor of the Renderable 2D Color Operation 1D to 2D Transformation content object type.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>
		///   Initializes static members of the <see cref="Span1DTo2DColorEffect" /> static class.
		/// </summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static Span1DTo2DColorEffect()
		{
			// The class is based on the 2D render class and passes the 1D render effect property
			// type.
			Class = Span1DTo2DEffect.CreateClass(
				"1D to 2D transformation",
				"1D to 2D Transformation",
				"ContentClass",
				ColorEffectContentClasses.RenderEffect2D,
				ColorEffectPropertyTypes.RenderEffect1D);

			// The type is created after the class because it is built from it.
			Type = Span1DTo2DEffect.CreateType("1D to 2D transformation", "1D to 2D Transformation", Class);
		}
	}
}
