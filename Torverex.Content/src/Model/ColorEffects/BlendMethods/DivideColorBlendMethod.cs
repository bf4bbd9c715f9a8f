namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
	using Contracts.Content;




	/// <summary>
	///   Descriptions of the operations of the Divide color blend method for external use (aka the Content Object Type Divide Color
	///   Blend Method content object).
	/// </summary>
	public static class DivideColorBlendMethod
	{
		/// <summary>
		///   Descriptor of the color blend method content object type divide.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>Initializes static members of the <see cref="DivideColorBlendMethod" /> static class.</summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static DivideColorBlendMethod()
		{
			// This type has no properties; it only names the method under the blend mode base
			// class.
			Type = new ContentObjectType(
				"Divide color blend method",
				"Farbüberlagerungsmethode Teilen",
				ColorEffectContentClasses.BlendMode);
		}
	}
}
