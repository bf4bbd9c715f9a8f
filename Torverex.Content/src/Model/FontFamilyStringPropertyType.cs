/*
 * Singleton property type for font family strings that serializes with StringSerializer but builds
 * no property classes of its own. Both factory overrides delegate to StringProperty.Type, so font
 * family properties behave at design time and runtime like plain string properties.
 */
using System;

using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    internal sealed class FontFamilyStringPropertyType : ValueTypePropertyType<string>
    {
        public static readonly FontFamilyStringPropertyType Instance = new FontFamilyStringPropertyType();

        private FontFamilyStringPropertyType() 
            : base("FontFamilyStringPropertyType", StringSerializer.Instance)
        {                  
        }

        protected override DesignTimeProperty<string> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description)
        {
            // The cast expects StringProperty.Type to return a DesignTimeProperty<string>; any
            // other result throws InvalidCastException.
            return (DesignTimeProperty<string>)StringProperty.Type.CreateDesignTimeInstance(owner, description);
        }

        protected override RuntimeProperty<string> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description)
        {
            return (RuntimeProperty<string>)StringProperty.Type.CreateRuntimeInstance(owner, description);
        }
    }
}
