namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System;
	using System.Linq;
	using Contracts.Content;
	using Torverex.Content.Model.PositionMappedEffects;

	/// <summary>
	///   Descriptions of the properties of the 2D to 3D Transformation Render 3D effect for external use (aka the Content Class
	///   Standard Render 3D content object with a <see cref="Span2DTo3DEffect" /> effect set up).
	/// </summary>
	public static class Span2DTo3DColorEffect
	{
		/// <summary>
		///   Compound property descriptor created from the properties of the class <see cref="Span2DTo3DEffect" />, based on
		///   <see cref="ColorEffectContentClasses.RenderEffect3D" />.
		/// </summary>
		public static readonly ContentClass Class;


		/// <summary>
		///   Descriptor of the Renderable 3D Color Operation 2D to 3D Transformation content object type.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>Initializes static members of the <see cref="Span2DTo3DColorEffect" /> static class.</summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static Span2DTo3DColorEffect()
		{
			// The class is based on the 3D render class and passes the 2D render effect property
			// type.
			Class = Span2DTo3DEffect.CreateClass(
				"2D to 3D transformation",
				"2D to 3D Transformation",
				"ContentClass",
				ColorEffectContentClasses.RenderEffect3D,
				ColorEffectPropertyTypes.RenderEffect2D);

			// The type is created after the class because it is built from it.
			Type = Span2DTo3DEffect.CreateType("2D to 3D transformation", "2D to 3D Transformation", Class);
		}
	}
}
