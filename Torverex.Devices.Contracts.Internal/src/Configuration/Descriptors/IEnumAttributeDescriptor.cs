using System;

namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// The descriptor of an attribute that holds an enumeration value.
    /// </summary>
    /// <typeparam name="TEnumType">The enumeration type.</typeparam>
    public interface IEnumAttributeDescriptor<TEnumType> : IAttributeDescriptor<TEnumType> where TEnumType : struct, IConvertible
    {
        /// <summary>
        /// Gets whether the value is stored as its number instead of its name.
        /// </summary>
        bool SaveAsInt { get; }
    }
}
