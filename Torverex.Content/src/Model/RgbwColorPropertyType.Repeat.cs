/*
 * Defines the single property type for RgbwColor values, named "RGBW", and hands
 * RgbwColorSerializer to its base. For each side it creates the matching holder,
 * RgbwColorDesignTimeProperty for design-time objects and RgbwColorRuntimeProperty for runtime
 * objects, both seeded from the same descriptor.
 */
using System.Diagnostics.CodeAnalysis;

using Torverex.Scripting.Compatibility;

using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal sealed class RgbwColorPropertyType : ValueTypePropertyType<RgbwColor>
	{
		private RgbwColorPropertyType() : base("RGBW", RgbwColorSerializer.Instance)
		{
		}

		/// <summary>
		/// This is the only instance, since the constructor is private.
		/// </summary>
		public static readonly RgbwColorPropertyType Instance = new RgbwColorPropertyType();

		protected override DesignTimeProperty<RgbwColor> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<RgbwColor, RgbwColor> description)
		{
			return new RgbwColorDesignTimeProperty(owner, description);
		}

		protected override RuntimeProperty<RgbwColor> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<RgbwColor, RgbwColor> description)
		{
			return new RgbwColorRuntimeProperty(owner, description);
		}
	}
}
