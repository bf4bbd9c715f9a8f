using Torverex.Base.Data.Serialization;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Attributes;

namespace Torverex.Devices.Configuration
{
    /// <summary>
    /// The attribute accessor for <b>Byte</b> attribute type.
    /// </summary>
    internal sealed class ByteAttribute : Torverex.Devices.Configuration.RangeAttributeAccessor<byte>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ByteAttribute"/> class.
        /// </summary>
        /// <param name="owner">The element the attribute belongs to.</param>
        /// <param name="descriptor">The descriptor.</param>
        public ByteAttribute(Torverex.Devices.Configuration.AttributedElement owner, Torverex.Devices.Configuration.ByteAttributeDescriptor descriptor)
            : base(owner, descriptor) { }
    }
}

namespace Torverex.Devices.Configuration
{
    /// <summary>
    /// The attribute descriptor class for <b>Byte</b> attribute type.
    /// </summary>
    public sealed class ByteAttributeDescriptor : RangeAttributeDescriptor<byte>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ByteAttributeDescriptor"/> class.
        /// </summary>
        /// <param name="defaultValue">The default value of this attribute.</param>
        public ByteAttributeDescriptor(string identifier, string description, byte defaultValue)
            : base(identifier, description, defaultValue, ByteSerializer.Instance, 0, 255) { }

        /// <summary>
        /// Nothing here checks that the default lies between minValue and maxValue.
        /// </summary>
        public ByteAttributeDescriptor(string identifier, string description, byte defaultValue, byte minValue, byte maxValue)
            : base(identifier, description, defaultValue, ByteSerializer.Instance, minValue, maxValue) { }

        /// <summary>
        /// Creates a new instance of the acccessor class that belongs
        /// to the attribute for a given attributed element.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <returns>The attribute accessor.</returns>
        public override AttributeAccessorBase CreateAttribute(AttributedElement owner)
        {
            // Each call creates a new accessor for the given owner.
            return new ByteAttribute(owner, this);
        }
    }
}
