namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System;
	using System.Linq;
	using Contracts.Content;
	using Torverex.Content.Model.PositionMappedEffects;

	/// <summary>
	///   Descriptions of the properties of the Polygonal Render 2D effect for external use (aka the Content Class Standard Render 2D
	///   content object with a polygon input effect set up).
	/// </summary>
	public static class PolygonColorEffect
	{
		/// <summary>
		///   Compound property descriptor created from the properties of the class <see cref="PolygonEffect" />, based on
		///   <see cref="ColorEffectContentClasses.RenderEffect2D" />.
		/// </summary>
		public static readonly ContentClass Class;


		/// <summary>
		///   Descriptor of the Renderable 2D Color Operation polygon content object type.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>Initializes static members of the <see cref="PolygonColorEffect" /> static class.</summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static PolygonColorEffect()
		{
			// The class reuses PolygonEffect's properties and is based on the 2D render class. The
			// last argument is the 1D render effect property type, which differs from the class
			// dimension.
			Class = PolygonEffect.CreateClass(
				"Polygon effect",
				"Polygoneffekt",
				"ContentClass",
				ColorEffectContentClasses.RenderEffect2D,
				ColorEffectPropertyTypes.RenderEffect1D);

			// The type is created after the class because it is built from it.
			Type = PolygonEffect.CreateType("Polygon effect", "Polygoneffekt", Class);
		}
	}
}
