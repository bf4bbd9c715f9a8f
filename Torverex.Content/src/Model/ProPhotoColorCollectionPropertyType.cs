/*
 * Registers one shared collection property type for ProPhotoColor values, named "Colors". When a
 * design-time content object needs the property, it builds a
 * ProPhotoColorCollectionDesignTimeProperty bound to that owner and descriptor.
 */
using System.Diagnostics.CodeAnalysis;

using Torverex.Scripting.Compatibility;

using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal sealed class ProPhotoColorCollectionPropertyType : CollectionPropertyType<ProPhotoColor>
	{
		private ProPhotoColorCollectionPropertyType(string name) : base(name)
		{
		}

		/// <summary>
		/// The constructor is private, so this field is the only instance. Descriptors and helpers
		/// should share it rather than create their own.
		/// </summary>
		public static readonly ProPhotoColorCollectionPropertyType Instance = new ProPhotoColorCollectionPropertyType("Colors");

		protected override DesignTimeProperty<CollectionPropertyValue<ProPhotoColor>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<ProPhotoColor>, CollectionPropertyValue<ProPhotoColor>> description)
		{
			return new ProPhotoColorCollectionDesignTimeProperty(owner, description);
		}
	}
}
