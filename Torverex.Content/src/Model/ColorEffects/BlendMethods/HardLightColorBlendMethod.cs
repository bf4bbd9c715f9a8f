namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
	using Contracts.Content;




	/// <summary>
	///   Descriptions of the operations of the Hard Light color blend method for external use (aka the Content Object Type Hard Light
	///   Color Blend Method content object).
	/// </summary>
	public static class HardLightColorBlendMethod
	{
		/// <summary>
		///   Descriptor of the color blend method content object type hard light.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>
		///   Initializes static members of the <see cref="HardLightColorBlendMethod" /> static class.
		/// </summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static HardLightColorBlendMethod()
		{
			// This type has no properties; it only names the method under the blend mode base
			// class.
			Type = new ContentObjectType(
				"Hard light color blend method",
				"Farbüberlagerungsmethode Hartes Licht",
				ColorEffectContentClasses.BlendMode);
		}
	}
}
