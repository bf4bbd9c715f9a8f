/*
 * Lets content objects refer to media library videos in the same way as the image property.
 * MediaVideoPropertyType is a singleton whose MediaManager has to be assigned before design-time
 * properties are built, because their constructor subscribes to the manager's LibraryItemRemoving
 * event. Design-time properties save the video's Guid as text, resolve it through FindById when
 * loading, and drop the value when the library removes that item. Runtime properties expose only
 * the display name as text.
 */
using System;

using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.Model
{
    public static class MediaVideoProperty
    {
        public static readonly MediaVideoPropertyType Type = MediaVideoPropertyType.Instance;
    }

    public sealed class MediaVideoPropertyDescriptor : ValueTypePropertyDescriptor<IMediaLibraryVideoItemInternal>
    {
        public MediaVideoPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, IMediaLibraryVideoItemInternal initialValue = null, string description = null, string category = null)
            : base(identifier, displayName, MediaVideoProperty.Type, initialValue, access, description, category)
        {
        }

        public MediaVideoPropertyDescriptor(string name, ContentObjectPropertyAccess access, IMediaLibraryVideoItemInternal initialValue = null, string description = null, string category = null)
            : base(name, MediaVideoProperty.Type, initialValue, access, description, category)
        {
        }
    }

    public sealed class MediaVideoPropertyType : ValueTypePropertyType<IMediaLibraryVideoItemInternal>
    {
        private MediaManager mediaManager;

        private MediaVideoPropertyType()
            : base("MediaVideoPropertyType", null)
        {
        }

        public static readonly MediaVideoPropertyType Instance = new MediaVideoPropertyType();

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

        protected override DesignTimeProperty<IMediaLibraryVideoItemInternal> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IMediaLibraryVideoItemInternal, IMediaLibraryVideoItemInternal> description)
        {
            // MediaManager is captured per property at creation, so swapping the manager later
            // leaves earlier properties tied to the old one.
            return new MediaVideoDesignTimeProperty(owner, description, MediaManager);
        }

        protected override RuntimeProperty<IMediaLibraryVideoItemInternal> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IMediaLibraryVideoItemInternal, IMediaLibraryVideoItemInternal> description)
        {
            return new MediaVideoRuntimeProperty(owner, description);
        }
    }

    internal sealed class MediaVideoDesignTimeProperty : DesignTimeProperty<IMediaLibraryVideoItemInternal>
    {
        private readonly MediaManager mediaManager;

        internal MediaVideoDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IMediaLibraryVideoItemInternal, IMediaLibraryVideoItemInternal> description, MediaManager mediaManager)
            : base(owner, description, description.InitialValue)
        {
            this.mediaManager = mediaManager;
            // The subscription keeps this property referenced by the manager until Dispose runs
            // with isDisposing true.
            this.mediaManager.LibraryItemRemoving += new MediaLibraryItemRemovingEventHandler(this.OnLibraryItemRemoving);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Delegates with the same target and method are equal, so this detaches the
                // handler added in the constructor.
                this.mediaManager.LibraryItemRemoving -= new MediaLibraryItemRemovingEventHandler(this.OnLibraryItemRemoving);
            }
        }

        /// <summary>
        /// A null item writes nothing, leaving target.Value as it was, and reports success.
        /// </summary>
        public override bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            IMediaLibraryVideoItemInternal item = this.Value;
            if (item != null)
            {
                // Guid.ToString uses the hyphenated 32-digit form, which Guid.TryParse in
                // LoadPersistentValue accepts.
                target.Value = item.Id.ToString();
            }

            return true;
        }

        /// <summary>
        /// There are three outcomes. Empty text sets null and succeeds. Text that is not a Guid
        /// fails and keeps the current value. A Guid sets the value to the found item, or to null
        /// when the item is absent or is not a video, and succeeds.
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
                this.Value = this.mediaManager.FindById(id) as IMediaLibraryVideoItemInternal;
            }

            return parsed;
        }

        private void OnLibraryItemRemoving(object sender, MediaLibraryRemoveItemEventArgs e)
        {
            // This is a reference comparison, so the value is cleared only when the removed item
            // is the one this property holds.
            if (this.Value == e.Item)
            {
                this.Value = null;
            }
        }
    }

    internal sealed class MediaVideoRuntimeProperty : RuntimeProperty<IMediaLibraryVideoItemInternal>
    {
        public MediaVideoRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IMediaLibraryVideoItemInternal, IMediaLibraryVideoItemInternal> description)
            : base(owner, description, description.InitialValue)
        {
        }

        public override string GetTextValue()
        {
            IMediaLibraryVideoItemInternal item = this.Value;
            if (item == null)
            {
                return null;
            }

            return item.DisplayName;
        }

        /// <summary>
        /// Always rejects text, so the display name from GetTextValue cannot be typed back in.
        /// </summary>
        public override bool TryParse(string textValue)
        {
            return false;
        }
    }
}
