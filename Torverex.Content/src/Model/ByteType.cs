/*
 * Implements the byte property type as one shared instance named Byte and serialized with
 * ByteSerializer. Its nested design-time and runtime property classes both start from the
 * descriptor's initial value. The descriptor class below ties a byte property to that shared type
 * and defaults the initial value to 0.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    sealed class ByteType : ValueTypePropertyType<byte>
    {
        /// <summary>
        /// Private so that Instance is the only ByteType.
        /// </summary>
        private ByteType() : base("Byte", Torverex.Base.Data.Serialization.ByteSerializer.Instance)
        {
        }

        protected override DesignTimeProperty<byte> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<byte, byte> description)
        {
            return new ByteDesignTimePropertyImplementation(owner, description);
        }

        protected override RuntimeProperty<byte> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<byte, byte> description)
        {
            return new ByteRuntimePropertyImplementation(owner, description);
        }

        /// <summary>
        /// Read through ByteProperty.Type, which the descriptors pass to their base class.
        /// </summary>
        public static readonly ByteType Instance = new ByteType();

        sealed class ByteDesignTimePropertyImplementation : DesignTimeProperty<byte>
        {
            internal ByteDesignTimePropertyImplementation(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<byte, byte> description)
                : base(owner, description, description.InitialValue)
            {
            }
        }

        sealed class ByteRuntimePropertyImplementation : RuntimeProperty<byte>
        {
            public ByteRuntimePropertyImplementation(RuntimeContentObject owner, ContentObjectPropertyDescriptor<byte, byte> description)
                : base(owner, description, description.InitialValue)
            {
            }
        }
    }

    // Accessor Types:

    sealed class ByteTypePropertyDescriptor : ValueTypePropertyDescriptor<byte>
    {
        /// <summary>
        /// The class has no access modifier, so only this assembly can create byte descriptors.
        /// This overload separates identifier and display name; the next one uses a single name.
        /// </summary>
        public ByteTypePropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, byte initialValue = 0, string description = null, string category = null)
             : base(identifier, displayName, ByteProperty.Type, initialValue, access, description, category)
        {
        }

		 public ByteTypePropertyDescriptor(string name, ContentObjectPropertyAccess access, byte initialValue = 0, string description = null, string category = null)
             : base(name, ByteProperty.Type, initialValue, access, description, category)
        {
        }
    }
}
