/*
 * Restricts the design-time block property to values derived from ValueDescriptionPair. It adds no
 * behaviour of its own and passes the descriptor, owning block and initial value straight to the
 * base.
 */
using Torverex.Base.Data;
using Torverex.Contracts.Internal.EventArgs;
using SympholightCore.Workflow.Model.Descriptors;
using System.Text.Json;

namespace SympholightCore.Workflow.Model
{
    internal class ValueDescriptionPairDesignTimeBlockProperty<TValueType> : DesignTimeBlockProperty<TValueType>
        where TValueType : ValueDescriptionPair
    {
        public ValueDescriptionPairDesignTimeBlockProperty(BlockPropertyDescriptor propertyDescriptor,
            IDesignTimeBlock owner, TValueType initialValue)
            : base(propertyDescriptor, owner, initialValue)
        {
        }
    }
}
