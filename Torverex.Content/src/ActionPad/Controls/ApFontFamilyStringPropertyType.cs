/*
 * Defines one shared string property type, registered under the name "ApFontFamilyString" with the
 * string serializer. It builds its design-time and runtime instances by asking the general string
 * property type to create them. Values therefore behave like plain strings, while the property
 * keeps a type of its own.
 */
using Torverex.Base.Data.Serialization;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls
{
    internal sealed class ApFontFamilyStringPropertyType : ValueTypePropertyType<string>
    {
        public static readonly ApFontFamilyStringPropertyType Instance = new ApFontFamilyStringPropertyType();

        /// <summary>
        /// Because the constructor is private, Instance is the only object of this type that can
        /// exist.
        /// </summary>
        private ApFontFamilyStringPropertyType()
            : base("ApFontFamilyString", StringSerializer.Instance)
        {
        }

        protected override DesignTimeProperty<string> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description)
        {
            return (DesignTimeProperty<string>)StringProperty.Type.CreateDesignTimeInstance(owner, description);
        }

        protected override RuntimeProperty<string> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description)
        {
            return (RuntimeProperty<string>)StringProperty.Type.CreateRuntimeInstance(owner, description);
        }
    }
}
