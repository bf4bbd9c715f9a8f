using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// The runtime property for a bool.
    /// </summary>
    internal sealed class BoolRuntimeBlockProperty : RuntimeBlockProperty<bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoolRuntimeBlockProperty"/> class.
        /// </summary>
        /// <param name="owner">The owner of the property.</param>
        /// <param name="propertyDescriptor">The property's descriptor.</param>
        /// <param name="initialValue">The initial value of the property.</param>
        public BoolRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor<bool, bool> propertyDescriptor, bool initialValue) :
            base(owner, propertyDescriptor, initialValue)
        {
        }
    }
}
