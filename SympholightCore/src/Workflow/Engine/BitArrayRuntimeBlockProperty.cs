using System.Collections;
using Torverex.Scripting.Compatibility;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// The runtime property for a bit array.
    /// </summary>
    internal sealed class BitArrayRuntimeBlockProperty : RuntimeBlockProperty<BitArray>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BitArrayRuntimeBlockProperty"/> class.
        /// </summary>
        /// <param name="owner">The owner of the property.</param>
        /// <param name="propertyDescriptor">The property's descriptor.</param>
        /// <param name="initialValue">The initial value of the property.</param>
        public BitArrayRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor<BitArray, BitArray> propertyDescriptor, BitArray initialValue) :
            base(owner, propertyDescriptor, initialValue)
        {
        }
    }
}
