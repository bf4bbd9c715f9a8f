/*
 * Contract for a live content object. Initialize takes a DesignTimeContentObject specification,
 * and AddReference and Release come as a pair. Properties are fetched by descriptor, either
 * untyped or through typed descriptors whose runtime value type sets what get and set exchange.
 */
namespace Torverex.Content.Model
{
    public interface IRuntimeContentObject
    {
        void Initialize(DesignTimeContentObject specification);

        void AddReference();

        void Release();

        RuntimeProperty GetProperty(ContentObjectPropertyDescriptor descriptor);

        RuntimeProperty<TRuntimeValueType> GetProperty<TDesignTimeValueType, TRuntimeValueType>(ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor);

        TRuntimeValueType GetPropertyValue<TDesignTimeValueType, TRuntimeValueType>(ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor);

        void SetPropertyValue<TDesignTimeValueType, TRuntimeValueType>(ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor, TRuntimeValueType value);
    }
}
