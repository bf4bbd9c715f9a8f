/*
 * A typed block property holding a media library image item. Unlike the numeric variants, it takes
 * the non-generic BlockPropertyDescriptor and passes it to the base with the owner and starting
 * value.
 */
using Torverex.Content.MediaLibrary;

using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model {
    internal sealed class MediaLibraryImageItemDesignTimeBlockProperty : DesignTimeBlockProperty<MediaLibraryImageItem> {
        public MediaLibraryImageItemDesignTimeBlockProperty(BlockPropertyDescriptor propertyDescriptor,
                                                            IDesignTimeBlock owner,
                                                            MediaLibraryImageItem initialValue)
            : base(propertyDescriptor, owner, initialValue) { }
    }
}
