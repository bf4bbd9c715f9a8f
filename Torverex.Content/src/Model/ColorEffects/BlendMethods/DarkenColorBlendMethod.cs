namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
	using Contracts.Content;




	/// <summary>
	///   Descriptions of the operations of the Darken color blend method for external use (aka the Content Object Type Darken Color
	///   Blend Method content object).
	/// </summary>
	public static class DarkenColorBlendMethod
	{
		/// <summary>
		///   Descriptor of the color blend method content object type darken.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>Initializes static members of the <see cref="DarkenColorBlendMethod" /> static class.</summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static DarkenColorBlendMethod()
		{
			// This type has no descriptors; its names and the blend mode base class identify it.
			Type = new ContentObjectType(
				"Darken color blend method",
				"Farbüberlagerungsmethode Abdunkeln",
				ColorEffectContentClasses.BlendMode);
		}
	}
}
