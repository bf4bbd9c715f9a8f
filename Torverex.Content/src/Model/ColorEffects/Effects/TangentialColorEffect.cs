namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System;
	using System.Linq;
	using Contracts.Content;
	using Torverex.Content.Model.PositionMappedEffects;

	/// <summary>
	///   Descriptions of the properties of the Tangential Render 2D effect for external use (aka the Content Class Standard Render 2D
	///   content object with a tangential effect set up).
	/// </summary>
	public static class TangentialColorEffect
	{
		/// <summary>
		///   Compound property descriptor created from the properties of the class <see cref="TangentialEffect" />, based on
		///   <see cref="ColorEffectContentClasses.RenderEffect2D" />.
		/// </summary>
		public static readonly ContentClass Class;


		/// <summary>
		///   Descriptor of the Renderable 2D Color Operation tangential content object type.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>
		///   Initializes static members of the <see cref="TangentialColorEffect" /> static class.
		/// </summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static TangentialColorEffect()
		{
			// The class is based on the 2D render class and passes the 1D render effect property
			// type, the same as the polygon effect.
			Class = TangentialEffect.CreateClass(
				"Tangential effect",
				"Tangentialeffekt",
				"ContentClass",
				ColorEffectContentClasses.RenderEffect2D,
				ColorEffectPropertyTypes.RenderEffect1D);

			// The type is created after the class because it is built from it.
			Type = TangentialEffect.CreateType("Tangential effect", "Tangentialeffekt", Class);
		}
	}
}
