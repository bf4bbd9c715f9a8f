using System;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// The runtime property for a time of day.
    /// </summary>
    internal sealed class DayTimeRuntimeBlockProperty : RuntimeBlockProperty<DateTime>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DayTimeRuntimeBlockProperty"/> class.
        /// </summary>
        /// <param name="owner">The owner of the property.</param>
        /// <param name="propertyDescriptor">The property's descriptor.</param>
        /// <param name="initialValue">The initial value of the property.</param>
        public DayTimeRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor<DateTime, DateTime> propertyDescriptor, DateTime initialValue) :
            base(owner, propertyDescriptor, initialValue)
        {
        }
    }
}
