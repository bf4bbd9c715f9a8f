/*
 * Generic design-time and runtime property classes for enum values, constrained to structs
 * implementing IConvertible, matching the constraint on EnumPropertyDescriptor.
 */
using System;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Both classes start from description.InitialValue, which EnumPropertyDescriptor defaults to
    /// default(TEnumType) when none is given.
    /// </summary>
    internal sealed class DesignTimeEnumProperty<TEnumType> : DesignTimeProperty<TEnumType>
        where TEnumType : struct, IConvertible
    {
        internal DesignTimeEnumProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<TEnumType, TEnumType> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }

    internal sealed class RuntimeEnumProperty<TEnumType> : RuntimeProperty<TEnumType>
        where TEnumType : struct, IConvertible
    {
        public RuntimeEnumProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<TEnumType, TEnumType> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
