namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
	using Contracts.Content;




	/// <summary>
	///   Descriptions of the operations of the Color color blend method for external use (aka the Content Object Type Color Color
	///   Blend Method content object).
	/// </summary>
	public static class ColorColorBlendMethod
	{
		/// <summary>
		///   Descriptor of the color blend method content object type color color.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>Initializes static members of the <see cref="ColorColorBlendMethod" /> static class.</summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static ColorColorBlendMethod()
		{
			// This type has no properties; it is identified only by its names and the blend mode
			// base class.
			Type = new ContentObjectType(
				"Color color blend method",
				"Farbüberlagerungsmethode Farbe",
				ColorEffectContentClasses.BlendMode);
		}
	}
}
