using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// The runtime property for a double.
    /// </summary>
    internal sealed class DoubleRuntimeBlockProperty : RuntimeBlockProperty<double>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleRuntimeBlockProperty"/> class.
        /// </summary>
        /// <param name="owner">The owner of the property.</param>
        /// <param name="propertyDescriptor">The property's descriptor.</param>
        /// <param name="initialValue">The initial value of the property.</param>
        public DoubleRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor<double, double> propertyDescriptor, double initialValue) :
            base(owner, propertyDescriptor, initialValue)
        {
        }
    }
}
