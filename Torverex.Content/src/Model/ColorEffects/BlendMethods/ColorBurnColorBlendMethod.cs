namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
	using Contracts.Content;




	/// <summary>
	///   Descriptions of the operations of the Color Burn color blend method for external use (aka the Content Object Type Color Burn
	///   Color Blend Method content object).
	/// </summary>
	public static class ColorBurnColorBlendMethod
	{
		/// <summary>
		///   Descriptor of the color blend method content object type color burn.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>Initializes static members of the <see cref="ColorBurnColorBlendMethod" /> static class.</summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static ColorBurnColorBlendMethod()
		{
			// A blend method is a bare type based on the blend mode class, with no descriptors of
			// its own.
			Type = new ContentObjectType(
				"Color burn color blend method",
				"Farbüberlagerungsmethode Farbe n nachbelichten",
				ColorEffectContentClasses.BlendMode);
		}
	}
}
