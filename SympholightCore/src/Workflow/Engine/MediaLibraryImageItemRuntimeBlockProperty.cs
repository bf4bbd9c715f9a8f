using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;
using Torverex.Content.MediaLibrary;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// The runtime property for a read-only media library image item property.
    /// </summary>
    internal sealed class MediaLibraryImageItemRuntimeBlockProperty : RuntimeBlockProperty<MediaLibraryImageItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaLibraryImageItemRuntimeBlockProperty"/> class.
        /// </summary>
        /// <param name="owner">The owner of the property.</param>
        /// <param name="propertyDescriptor">The property's descriptor.</param>
        /// <param name="initialValue">The initial value of the property.</param>
        public MediaLibraryImageItemRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor propertyDescriptor, MediaLibraryImageItem initialValue) :
            base(owner, propertyDescriptor, initialValue)
        {
        }
    }
}
