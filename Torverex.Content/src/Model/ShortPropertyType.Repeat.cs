/*
 * Defines the single property type for short values, named "Short", and hands ShortSerializer to
 * its base. It builds ShortDesignTimeProperty or ShortRuntimeProperty holders seeded from the
 * descriptor.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
	internal sealed class ShortPropertyType : ValueTypePropertyType<short>
	{
		private ShortPropertyType() : base("Short", ShortSerializer.Instance)
		{
		}

		/// <summary>
		/// This is the only instance; the constructor is private.
		/// </summary>
		public static readonly ShortPropertyType Instance = new ShortPropertyType();

		protected override DesignTimeProperty<short> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<short, short> description)
		{
			return new ShortDesignTimeProperty(owner, description);
		}

		protected override RuntimeProperty<short> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<short, short> description)
		{
			return new ShortRuntimeProperty(owner, description);
		}
	}
}
