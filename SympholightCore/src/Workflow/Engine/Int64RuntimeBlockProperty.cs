using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// The runtime property for a long.
    /// </summary>
    internal sealed class Int64RuntimeBlockProperty : RuntimeBlockProperty<long>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Int64RuntimeBlockProperty"/> class.
        /// </summary>
        /// <param name="owner">The owner of the property.</param>
        /// <param name="propertyDescriptor">The property's descriptor.</param>
        /// <param name="initialValue">The initial value of the property.</param>
        public Int64RuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor<long, long> propertyDescriptor, long initialValue) :
            base(owner, propertyDescriptor, initialValue)
        {
        }
    }
}
