namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
	using Contracts.Content;




	/// <summary>
	///   Descriptions of the operations of the Exclusion color blend method for external use (aka the Content Object Type Exclusion
	///   Color Blend Method content object).
	/// </summary>
	public static class ExclusionColorBlendMethod
	{
		/// <summary>
		///   Descriptor of the color blend method content object type exclusion.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>
		///   Initializes static members of the <see cref="ExclusionColorBlendMethod" /> static class.
		/// </summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static ExclusionColorBlendMethod()
		{
			// This type has no properties; it is identified only by its names and the blend mode
			// base class.
			Type = new ContentObjectType(
				"Exclusion color blend method",
				"Farbüberlagerungsmethode Ausnehmen",
				ColorEffectContentClasses.BlendMode);
		}
	}
}
