namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
	using Contracts.Content;




	/// <summary>
	///   Descriptions of the operations of the Difference color blend method for external use (aka the Content Object Type Difference
	///   Color Blend Method content object).
	/// </summary>
	public static class DifferenceColorBlendMethod
	{
		/// <summary>
		///   Descriptor of the color blend method content object type difference.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>Initializes static members of the <see cref="DifferenceColorBlendMethod" /> static class.</summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static DifferenceColorBlendMethod()
		{
			// This type has no properties; it is identified only by its names and the blend mode
			// base class.
			Type = new ContentObjectType(
				"Difference color blend method",
				"Farbüberlagerungsmethode Differenz",
				ColorEffectContentClasses.BlendMode);
		}
	}
}
