/*
 * Defines the single property type for ProPhotoColor values, named "Color", and hands
 * ProPhotoColorSerializer to its base. It also acts as a factory: design-time objects get a
 * ProPhotoColorDesignTimeProperty and runtime objects a ProPhotoColorRuntimeProperty, both seeded
 * from the same descriptor.
 */
using System.Diagnostics.CodeAnalysis;

using Torverex.Scripting.Compatibility;

using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal sealed class ProPhotoColorPropertyType : ValueTypePropertyType<ProPhotoColor>
	{
		private ProPhotoColorPropertyType() : base("Color", ProPhotoColorSerializer.Instance)
		{
		}

		/// <summary>
		/// This is the only instance, since the constructor is private; share it instead of
		/// creating new types.
		/// </summary>
		public static readonly ProPhotoColorPropertyType Instance = new ProPhotoColorPropertyType();

		protected override DesignTimeProperty<ProPhotoColor> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoColor, ProPhotoColor> description)
		{
			return new ProPhotoColorDesignTimeProperty(owner, description);
		}

		protected override RuntimeProperty<ProPhotoColor> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoColor, ProPhotoColor> description)
		{
			return new ProPhotoColorRuntimeProperty(owner, description);
		}
	}
}
