/*
 * A property type named "FontFamilyString" that serializes with StringSerializer but hands
 * property creation to StringProperty.Type. Font-family values therefore become ordinary string
 * properties while keeping their own type name.
 */
using Torverex.Base.Data.Serialization;
using System;

namespace Torverex.Content.Model
{
    internal sealed class FontFamilyStringPropertyType : ValueTypePropertyType<string>
    {
        private FontFamilyStringPropertyType()
          : base("FontFamilyString", StringSerializer.Instance)
        {
        }

        protected override DesignTimeProperty<string> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description)
        {
            // The casts throw InvalidCastException if StringProperty.Type is not a
            // ContentObjectPropertyType or returns a property that is not a string property.
            return (DesignTimeProperty<string>)((ContentObjectPropertyType)StringProperty.Type).CreateDesignTimeInstance(owner, description);
        }

        protected override RuntimeProperty<string> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description)
        {
            return (RuntimeProperty<string>)((ContentObjectPropertyType)StringProperty.Type).CreateRuntimeInstance(owner, description);
        }

        public static readonly FontFamilyStringPropertyType Instance = new FontFamilyStringPropertyType();
    }
}
