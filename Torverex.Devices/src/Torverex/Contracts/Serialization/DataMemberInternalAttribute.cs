using System;

namespace Torverex.Contracts.Serialization
{
    /// <summary>
    /// Marks a field or property as part of the internal serialized form of a <see cref="DataContractInternalAttribute"/> type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = false)]
    public sealed class DataMemberInternalAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the position of the member in the serialized form.
        /// </summary>
        public int Order { get; set; }
    }
}
