/*
 * Lets content objects refer to media library images. The singleton MediaImagePropertyType carries
 * a MediaManager that must be set before any design-time property is created, because each
 * design-time property subscribes to the manager's LibraryItemRemoving event in its constructor.
 * At design time the item is saved as its Guid text and looked up again by FindById on load, and
 * removing the item from the library clears the value. At runtime the item is shown by its
 * DisplayName and cannot be parsed from text.
 */
using System;

using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.Model
{
    public static class MediaImageProperty
    {
        public static readonly MediaImagePropertyType Type = MediaImagePropertyType.Instance;
    }

    public sealed class MediaImagePropertyDescriptor : ValueTypePropertyDescriptor<IMediaLibraryImageItemInternal>
    {
        public MediaImagePropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, IMediaLibraryImageItemInternal initialValue = null, string description = null, string category = null)
            : base(identifier, displayName, MediaImageProperty.Type, initialValue, access, description, category)
        {
        }

        public MediaImagePropertyDescriptor(string name, ContentObjectPropertyAccess access, IMediaLibraryImageItemInternal initialValue = null, string description = null, string category = null)
            : base(name, MediaImageProperty.Type, initialValue, access, description, category)
        {
        }
    }

    public sealed class MediaImagePropertyType : ValueTypePropertyType<IMediaLibraryImageItemInternal>
    {
        private MediaManager mediaManager;

        private MediaImagePropertyType()
            : base("MediaImagePropertyType", null)
        {
        }

        public static readonly MediaImagePropertyType Instance = new MediaImagePropertyType();

        public MediaManager MediaManager
        {
            get
            {
                return this.mediaManager;
            }

            set
            {
                this.mediaManager = value;
            }
        }

        /// <summary>
        /// Reads the manager at creation time. Each design-time property keeps its own reference,
        /// so a later assignment to MediaManager does not reach existing properties.
        /// </summary>
        protected override DesignTimeProperty<IMediaLibraryImageItemInternal> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal> description)
        {
            return new MediaImageDesignTimeProperty(owner, description, MediaManager);
        }

        protected override RuntimeProperty<IMediaLibraryImageItemInternal> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal> description)
        {
            return new MediaImageRuntimeProperty(owner, description);
        }
    }

    internal sealed class MediaImageDesignTimeProperty : DesignTimeProperty<IMediaLibraryImageItemInternal>
    {
        private readonly MediaManager mediaManager;

        internal MediaImageDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal> description, MediaManager mediaManager)
            : base(owner, description, description.InitialValue)
        {
            this.mediaManager = mediaManager;
            // While subscribed, the manager's event holds a reference to this property, so
            // disposing it is what lets it be released.
            this.mediaManager.LibraryItemRemoving += new MediaLibraryItemRemovingEventHandler(this.OnLibraryItemRemoving);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // A new delegate with the same target and method compares equal to the one added,
                // so this removes the handler added in the constructor.
                this.mediaManager.LibraryItemRemoving -= new MediaLibraryItemRemovingEventHandler(this.OnLibraryItemRemoving);
            }
        }

        /// <summary>
        /// With no item, the target is left untouched and success is still reported.
        /// </summary>
        public override bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            IMediaLibraryImageItemInternal item = this.Value;
            if (item != null)
            {
                target.Value = item.Id.ToString();
            }

            return true;
        }

        /// <summary>
        /// Empty text means no image. Text that is not a Guid returns false and leaves the value as
        /// it was. A valid Guid whose item is missing or is not an image sets the value to null and
        /// returns true.
        /// </summary>
        public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            needsValueResolve = false;
            if (string.IsNullOrEmpty(source.Value))
            {
                this.Value = null;
                return true;
            }

            Guid id;
            bool parsed = Guid.TryParse(source.Value, out id);
            if (parsed)
            {
                this.Value = this.mediaManager.FindById(id) as IMediaLibraryImageItemInternal;
            }

            return parsed;
        }

        private void OnLibraryItemRemoving(object sender, MediaLibraryRemoveItemEventArgs e)
        {
            // Interface operands compare by reference here, so only the very item being removed
            // clears the value.
            if (this.Value == e.Item)
            {
                this.Value = null;
            }
        }
    }

    internal sealed class MediaImageRuntimeProperty : RuntimeProperty<IMediaLibraryImageItemInternal>
    {
        public MediaImageRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal> description)
            : base(owner, description, description.InitialValue)
        {
        }

        public override string GetTextValue()
        {
            IMediaLibraryImageItemInternal item = this.Value;
            if (item == null)
            {
                return null;
            }

            // The runtime text is the item's display name, or null when there is no item. TryParse
            // below always fails, so this text is for display only.
            return item.DisplayName;
        }

        public override bool TryParse(string textValue)
        {
            return false;
        }
    }
}
