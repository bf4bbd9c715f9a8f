/*
 * Defines the single property type for ProPhotoGradient values, named "Color Gradient", and passes
 * null as the serializer to its base. Design-time properties persist through the key and value
 * lists of ProPhotoGradientDesignTimeProperty. Runtime properties use
 * ProPhotoGradientRuntimeProperty, which has no text form.
 */
using System.Diagnostics.CodeAnalysis;

using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal sealed class ProPhotoGradientPropertyType : ValueTypePropertyType<ProPhotoGradient>
	{
		private ProPhotoGradientPropertyType() : base("Color Gradient", null)
		{
		}
		
		/// <summary>
		/// This is the only instance; the constructor is private.
		/// </summary>
		public static readonly ProPhotoGradientPropertyType Instance = new ProPhotoGradientPropertyType();

		protected override DesignTimeProperty<ProPhotoGradient> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoGradient, ProPhotoGradient> description)
		{
			return new ProPhotoGradientDesignTimeProperty(owner, description);
		}

		protected override RuntimeProperty<ProPhotoGradient> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoGradient, ProPhotoGradient> description)
		{
			return new ProPhotoGradientRuntimeProperty(owner, description);
		}
	}
}
