/*
 * Base type for properties whose value is a collection of TValueType items. Each derived type
 * supplies only a name.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    public abstract class CollectionPropertyType<TValueType> : ValueTypePropertyType<CollectionPropertyValue<TValueType>>
    {
        /// <summary>
        /// Passes null as the serializer.
        /// </summary>
        protected CollectionPropertyType(string name)
            : base(name, null)
        {
        }

        /// <summary>
        /// Sealed, so every derived collection type gets the same CollectionRuntimeProperty at
        /// runtime.
        /// </summary>
        protected sealed override RuntimeProperty<CollectionPropertyValue<TValueType>> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<TValueType>, CollectionPropertyValue<TValueType>> description)
        {
            return new CollectionRuntimeProperty<TValueType>(owner, description);
        }
    }
}
