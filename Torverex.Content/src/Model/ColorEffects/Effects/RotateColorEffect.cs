namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System;
	using System.Linq;
	using Contracts.Content;
	using Torverex.Content.Model.PositionMappedEffects;

	/// <summary>
	///   Descriptions of the properties of the Rotation Render 2D effect for external use (aka the Content Class Standard Render 2D
	///   content object with a Rotate effect set up).
	/// </summary>
	public static class RotateColorEffect
	{
		/// <summary>
		///   Compound property descriptor created from the properties of the class <see cref="RotateEffect" />, based on
		///   <see cref="ColorEffectContentClasses.RenderEffect2D" />.
		/// </summary>
		public static readonly ContentClass Class;


		/// <summary>
		///   Descriptor of the Renderable 2D Color Operation Rotation content object type.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>Initializes static members of the <see cref="RotateColorEffect" /> static class.</summary>
		static RotateColorEffect()
		{
			// Unlike the polygon and rectangle effects, this passes the 2D render effect property
			// type, matching the 2D class.
			Class = RotateEffect.CreateClass(
				"Rotate effect",
				"Drehungeffekt",
				"ContentClass",
				ColorEffectContentClasses.RenderEffect2D,
				ColorEffectPropertyTypes.RenderEffect2D);

			// The type is created after the class because it is built from it.
			Type = RotateEffect.CreateType("Rotate effect", "Drehungeffekt", Class);
		}
	}
}
