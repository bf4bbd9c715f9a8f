using Torverex.Scripting.Compatibility;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// The runtime property for a ProPhoto color.
    /// </summary>
    internal sealed class ProPhotoColorRuntimeBlockProperty : RuntimeBlockProperty<ProPhotoColor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProPhotoColorRuntimeBlockProperty"/> class.
        /// </summary>
        /// <param name="owner">The owner of the property.</param>
        /// <param name="propertyDescriptor">The property's descriptor.</param>
        /// <param name="initialValue">The initial value of the property.</param>
        public ProPhotoColorRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor<ProPhotoColor, ProPhotoColor> propertyDescriptor, ProPhotoColor initialValue) :
            base(owner, propertyDescriptor, initialValue)
        {
        }
    }
}
