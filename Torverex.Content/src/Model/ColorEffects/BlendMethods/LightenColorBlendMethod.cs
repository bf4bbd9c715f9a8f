namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
	using Contracts.Content;




	/// <summary>
	///   Descriptions of the operations of the Lighten color blend method for external use (aka the Content Object Type Lighten Color
	///   Blend Method content object).
	/// </summary>
	public static class LightenColorBlendMethod
	{
		/// <summary>
		///   Descriptor of the color blend method content object type lighten.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>Initializes static members of the <see cref="LightenColorBlendMethod" /> static class.</summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static LightenColorBlendMethod()
		{
			// This type has no properties; it only names the method under the blend mode base
			// class.
			Type = new ContentObjectType(
				"Lighten color blend method",
				"Farbüberlagerungsmethode Aufhellen",
				ColorEffectContentClasses.BlendMode);
		}
	}
}
