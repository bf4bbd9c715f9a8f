/*
 * Describes a collection property and binds it to a CollectionPropertyType for its element type.
 * Both constructors default the initial value to null, so such a property starts with no
 * collection. The design-time editing methods create one on the first add, insert or replace.
 */
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model;
using Torverex.Base.Data.Serialization;
using Torverex.Base.Collections;

namespace Torverex.Content.Model
{
    public sealed class CollectionPropertyDescriptor<TValueType> : ValueTypePropertyDescriptor<CollectionPropertyValue<TValueType>>
    {
        public CollectionPropertyDescriptor(string identifier, string displayName, CollectionPropertyType<TValueType> type, ContentObjectPropertyAccess access, CollectionPropertyValue<TValueType> initialValue = null, string description = null, string category = null)
             : base(identifier, displayName, type, initialValue, access, description, category)
        {
        }

        public CollectionPropertyDescriptor(string name, CollectionPropertyType<TValueType> type, ContentObjectPropertyAccess access, CollectionPropertyValue<TValueType> initialValue = null, string description = null, string category = null)
             : base(name, type, initialValue, access, description, category)
        {
        }
    }
}
