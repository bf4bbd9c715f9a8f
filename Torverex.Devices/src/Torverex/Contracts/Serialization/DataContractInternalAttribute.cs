using System;

namespace Torverex.Contracts.Serialization
{
    /// <summary>
    /// Marks a type whose members marked with <see cref="DataMemberInternalAttribute"/> make up its internal serialized form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class DataContractInternalAttribute : Attribute
    {
    }
}
