/*
 * Singleton property type named "Byte" that serializes with ByteSerializer and creates
 * ByteDesignTimeProperty or ByteRuntimeProperty objects for a given owner and descriptor.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    sealed class BytePropertyType : ValueTypePropertyType<byte>
    {
        public static readonly BytePropertyType Instance = new BytePropertyType();

        /// <summary>
        /// Private, so Instance stays the only BytePropertyType.
        /// </summary>
        private BytePropertyType()
            : base("Byte", ByteSerializer.Instance)
        {
        }

        protected override DesignTimeProperty<byte> CreateDesignTimeInstance
                (DesignTimeContentObject owner, ContentObjectPropertyDescriptor<byte, byte> description)
        { return new ByteDesignTimeProperty(owner, description); }

        protected override RuntimeProperty<byte> CreateRuntimeInstance
                (RuntimeContentObject owner, ContentObjectPropertyDescriptor<byte, byte> description)
        { return new ByteRuntimeProperty(owner, description); }
    }
}
