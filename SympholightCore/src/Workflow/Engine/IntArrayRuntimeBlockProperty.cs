using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// The runtime property for an int array.
    /// </summary>
    public class IntArrayRuntimeBlockProperty : RuntimeBlockProperty<int[]>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntArrayRuntimeBlockProperty"/> class.
        /// </summary>
        /// <param name="owner">The owner of the property.</param>
        /// <param name="propertyDescriptor">The property's descriptor.</param>
        /// <param name="initialValue">The initial value of the property.</param>
        public IntArrayRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor<int[], int[]> propertyDescriptor, int[] initialValue) :
            base(owner, propertyDescriptor, initialValue)
        {
        }
    }
}
