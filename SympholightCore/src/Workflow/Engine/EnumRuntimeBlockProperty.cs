using System;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// A runtime block property for an enumeration.
    /// </summary>
    /// <typeparam name="TEnumType">The enum type.</typeparam>
    internal sealed class EnumRuntimeBlockProperty<TEnumType> : RuntimeBlockProperty<TEnumType>
        where TEnumType : struct, IConvertible
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeBlockProperty" /> class.
        /// </summary>
        /// <param name="owner">The owner of the property.</param>
        /// <param name="propertyDescriptor">The property's descriptor.</param>
        /// <param name="initialValue">The initial value of the property.</param>
        public EnumRuntimeBlockProperty(RuntimeBlock owner, EnumBlockPropertyDescriptor<TEnumType> propertyDescriptor, TEnumType initialValue)
            : base(owner, propertyDescriptor, initialValue)
        {
        }
    }
}
