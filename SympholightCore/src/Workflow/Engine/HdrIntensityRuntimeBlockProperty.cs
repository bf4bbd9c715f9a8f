using Torverex.Scripting.Compatibility;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// The runtime property for an HDR intensity.
    /// </summary>
    internal sealed class HdrIntensityRuntimeBlockProperty : RuntimeBlockProperty<HdrIntensity>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HdrIntensityRuntimeBlockProperty"/> class.
        /// </summary>
        /// <param name="owner">The owner of the property.</param>
        /// <param name="propertyDescriptor">The property's descriptor.</param>
        /// <param name="initialValue">The initial value of the property.</param>
        public HdrIntensityRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor<HdrIntensity, HdrIntensity> propertyDescriptor, HdrIntensity initialValue) :
            base(owner, propertyDescriptor, initialValue)
        {
        }
    }
}
