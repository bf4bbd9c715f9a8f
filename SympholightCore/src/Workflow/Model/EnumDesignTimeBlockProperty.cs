namespace SympholightCore.Workflow.Model
{
    using System;
    using Descriptors;

    /// <summary>
    /// The design time block property that represents a property of an enum type.
    /// </summary>
    internal sealed class EnumDesignTimeBlockProperty<TEnumType> : DesignTimeBlockProperty<TEnumType>
        where TEnumType : struct, IConvertible
    {
        /// <summary>
        /// The constraint limits TEnumType to value types that implement IConvertible, the shape
        /// that enums have.
        /// </summary>
        public EnumDesignTimeBlockProperty(
            EnumBlockPropertyDescriptor<TEnumType> propertyDescriptor,
            IDesignTimeBlock owner,
            TEnumType initialValue)
            : base(propertyDescriptor, owner, initialValue)
        {
        }
    }
}
