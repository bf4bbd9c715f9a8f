namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
	using Contracts.Content;




	/// <summary>
	///   Descriptions of the operations of the Color Dodge color blend method for external use (aka the Content Object Type Color
	///   Dodge Color Blend Method content object).
	/// </summary>
	public static class ColorDodgeColorBlendMethod
	{
		/// <summary>
		///   Descriptor of the Color Blend Method Content Object Type Color Dodge.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>
		///   Initializes static members of the <see cref="ColorDodgeColorBlendMethod" /> static class.
		/// </summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static ColorDodgeColorBlendMethod()
		{
			// This type has no properties; it only names the method under the blend mode base
			// class.
			Type = new ContentObjectType(
				"Color dodge color blend method",
				"Farbüberlagerungsmethode Farbe abwedeln",
				ColorEffectContentClasses.BlendMode);
		}
	}
}
