/*
 * Defines the single collection property type for RgbwColor values, named "RgbwColors", which is
 * reached through RgbwColorCollectionProperty.Type. Its design-time factory builds an
 * RgbwColorCollectionDesignTimeProperty bound to the given owner and descriptor.
 */
using System.Diagnostics.CodeAnalysis;

using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal sealed class RgbwColorCollectionPropertyType : CollectionPropertyType<RgbwColor>
	{
		private RgbwColorCollectionPropertyType(string name) : base(name)
		{
		}

		/// <summary>
		/// This is the only instance, because the constructor is private.
		/// </summary>
		public static readonly RgbwColorCollectionPropertyType Instance = new RgbwColorCollectionPropertyType("RgbwColors");

		protected override DesignTimeProperty<CollectionPropertyValue<RgbwColor>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<RgbwColor>, CollectionPropertyValue<RgbwColor>> description)
		{
			return new RgbwColorCollectionDesignTimeProperty(owner, description);
		}
	}
}
