namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
	using Contracts.Content;


	/// <summary>
	///   Descriptions of the operations of the Hue color blend method for external use (aka the Content Object Type Hue Color Blend
	///   Method content object).
	/// </summary>
	public static class HueColorBlendMethod
	{
		/// <summary>
		///   Descriptor of the color blend method content object type hue.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>Initializes static members of the <see cref="HueColorBlendMethod" /> static class.</summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static HueColorBlendMethod()
		{
			// This type has no descriptors and is based on the blend mode class.
			Type = new ContentObjectType(
				"Hue color blend method",
				"Luminanz-Maximum",
				ColorEffectContentClasses.BlendMode);
		}
	}
}
