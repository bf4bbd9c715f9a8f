/*
 * Supplies property plumbing for five value kinds used by effects: media images, media videos,
 * ProPhoto color collections, single ProPhoto colors and ProPhoto gradients. The regions share one
 * pattern: a property type exposed as a single Instance, a small static holder that exposes it as
 * its generic base type, and a descriptor whose constructors forward to the base with that type
 * filled in. The image and video types also act as factories for design-time and runtime
 * properties, passing their MediaManager only to the design-time ones. The color collection region
 * adds a design-time property that turns each color into invariant-culture text and back.
 */
namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects
{
    using System;
    using System.Globalization;
    using Base.Data.Fluent;
    using Base.Data.Rendering;
    using Base.Data.Serialization;
    using Content.MediaLibrary;
    using Content.Model;
    using Content.Model.Attributes;

    #region Media Image 

    /// <summary>
    /// Convenience class for the static property type.
    /// </summary>
    public static class MediaImageProperty
    {
        /// <summary>
        /// Typed as the generic base so descriptors can pass it straight to the base constructor;
        /// reading it triggers initialization of Instance.
        /// </summary>
        public static readonly ValueTypePropertyType<MediaLibraryImageItem> Type = MediaImagePropertyType.Instance;
    }

    /// <summary>
    /// <see cref="ContentObjectPropertyDescriptor{TModelValue,TView}"/> for MediaImage property types.
    /// </summary>
    public sealed class MediaImagePropertyDescriptor : ValueTypePropertyDescriptor<MediaLibraryImageItem>
    {
        /// <summary>
        /// Takes a separate identifier and display name. The base receives the property type and
        /// initial value ahead of access, so its argument order differs from these parameters.
        /// </summary>
        public MediaImagePropertyDescriptor(
            string identifier,
            string displayName,
            ContentObjectPropertyAccess access,
            MediaLibraryImageItem initialValue = null,
            string description = null,
            string category = null)
            : base(
                identifier,
                displayName,
                MediaImageProperty.Type,
                initialValue,
                access,
                description,
                category)
        {
        }

        /// <summary>
        /// Same as above, but with a single name in place of identifier and display name; the
        /// initial value defaults to null.
        /// </summary>
        public MediaImagePropertyDescriptor(
            string name,
            ContentObjectPropertyAccess access,
            MediaLibraryImageItem initialValue = null,
            string description = null,
            string category = null)
            : base(
                name,
                MediaImageProperty.Type,
                initialValue,
                access,
                description,
                category)
        {
        }
    }

    /// <summary>
    /// <see cref="ContentObjectPropertyType{TModelValue}"/> implementation for the
    /// <see cref="MediaLibraryImageItem"/> content object value type.
    /// </summary>
    public sealed class MediaImagePropertyType : ValueTypePropertyType<MediaLibraryImageItem>
    {
        /// <summary>
        /// Private, so Instance is the only object of this type; the string passed to the base
        /// identifies the property type.
        /// </summary>
        private MediaImagePropertyType()
            : base("{205A8299-D35D-4005-9879-C1B7E796B303}")
        {
        }
        /// <summary>
        /// Declared after the constructor, but initialized before the first access to the type,
        /// which is before MediaImageProperty.Type reads it.
        /// </summary>
        public static readonly MediaImagePropertyType Instance = new MediaImagePropertyType();
        /// <summary>
        /// Shared by all design-time image properties created after it is set, because the type has
        /// a single instance.
        /// </summary>
        private MediaManager mediaManager;

        /// <summary>
        /// Gets or sets the media manager used for media item references.
        /// </summary>
        public MediaManager MediaManager
        {
            get { return mediaManager; }
            // Setting it affects only design-time properties created afterwards; those already
            // created received the value current at their creation.
            set { mediaManager = value; }
        }

        /// <summary>
        /// Creates a <see cref="DesignTimeProperty{T}"/> instance.
        /// </summary>
        protected override DesignTimeProperty<MediaLibraryImageItem> CreateDesignTimeInstance(
            DesignTimeContentObject owner, ContentObjectPropertyDescriptor<MediaLibraryImageItem, MediaLibraryImageItem> description)
        {
            // Passes the current MediaManager, so it must be set before design-time image
            // properties are created if they are to get one.
            return new MediaImageDesignTimeProperty(owner, description, MediaManager);
        }

        /// <summary>
        /// Creates a <see cref="RuntimeProperty{T}"/> instance.
        /// </summary>
        protected override RuntimeProperty<MediaLibraryImageItem> CreateRuntimeInstance(
            RuntimeContentObject owner, ContentObjectPropertyDescriptor<MediaLibraryImageItem, MediaLibraryImageItem> description)
        {
            // Runtime properties receive only owner and descriptor, with no media manager.
            return new MediaImageRuntimeProperty(owner, description);
        }
    }
    #endregion

    #region Media Video

    /// <summary>
    /// Video counterpart of MediaImageProperty, exposing the singleton video property type as its
    /// generic base.
    /// </summary>
    public static class MediaVideoProperty
    {
        public static readonly ValueTypePropertyType<MediaLibraryVideoItem> Type = MediaVideoPropertyType.Instance;
    }

    /// <summary>
    /// Mirrors MediaImagePropertyDescriptor for video items: both constructors forward to the base
    /// with MediaVideoProperty.Type, and the initial value defaults to null.
    /// </summary>
    public sealed class MediaVideoPropertyDescriptor : ValueTypePropertyDescriptor<MediaLibraryVideoItem>
    {
        public MediaVideoPropertyDescriptor(
            string identifier,
            string displayName,
            ContentObjectPropertyAccess access,
            MediaLibraryVideoItem initialValue = null,
            string description = null,
            string category = null)
            : base(
                identifier,
                displayName,
                MediaVideoProperty.Type,
                initialValue,
                access,
                description,
                category)
        {
        }

        public MediaVideoPropertyDescriptor(
            string name,
            ContentObjectPropertyAccess access,
            MediaLibraryVideoItem initialValue = null,
            string description = null,
            string category = null)
            : base(
                name,
                MediaVideoProperty.Type,
                initialValue,
                access,
                description,
                category)
        {
        }
    }

    public sealed class MediaVideoPropertyType : ValueTypePropertyType<MediaLibraryVideoItem>
    {
        /// <summary>
        /// With no access modifier, this constructor is private, so Instance below is the only
        /// object.
        /// </summary>
        MediaVideoPropertyType()
            : base("{E082DDD5-2524-430A-8031-71FA5FFAB14B}")
        {
        }

        public static readonly MediaVideoPropertyType Instance = new MediaVideoPropertyType();

        /// <summary>
        /// Same role as the image type's manager: it is read each time a design-time video property
        /// is created.
        /// </summary>
        private MediaManager mediaManager;

        public MediaManager MediaManager
        {
            get { return mediaManager; }
            set { mediaManager = value; }
        }

        /// <summary>
        /// Creates a <see cref="DesignTimeProperty{T}"/> instance.
        /// </summary>
        protected override DesignTimeProperty<MediaLibraryVideoItem> CreateDesignTimeInstance(
            DesignTimeContentObject owner, ContentObjectPropertyDescriptor<MediaLibraryVideoItem, MediaLibraryVideoItem> description)
        {
            // Hands over the manager as it is at this moment; a later set does not reach
            // properties already created.
            return new MediaVideoDesignTimeProperty(owner, description, MediaManager);
        }

        /// <summary>
        /// Creates a <see cref="RuntimeProperty{T}"/> instance.
        /// </summary>
        protected override RuntimeProperty<MediaLibraryVideoItem> CreateRuntimeInstance(
            RuntimeContentObject owner, ContentObjectPropertyDescriptor<MediaLibraryVideoItem, MediaLibraryVideoItem> description)
        {
            // As for images, runtime video properties are created without a media manager.
            return new MediaVideoRuntimeProperty(owner, description);
        }
    }

    #endregion

    #region ProPhoto color collection

    /// <summary>
    /// <see cref="ContentObjectPropertyDescriptor{TModelValue,TView}"/> for ProPhoto color collection
    /// content objects.
    /// </summary>
    public sealed class ProPhotoColorCollectionPropertyDescriptor :
        ValueTypePropertyDescriptor<CollectionPropertyValue<ProPhotoColor>>
    {
        /// <summary>
        /// Uses ProPhotoColorCollectionPropertyType.Instance directly, with no static holder in
        /// between; the initial value defaults to null.
        /// </summary>
        public ProPhotoColorCollectionPropertyDescriptor(
            string identifier,
            string displayName,
            ContentObjectPropertyAccess access,
            CollectionPropertyValue<ProPhotoColor> initialValue = null,
            string description = null,
            string category = null)
            : base(
                identifier,
                displayName,
                ProPhotoColorCollectionPropertyType.Instance,
                initialValue,
                access,
                description,
                category)
        {
        }

        public ProPhotoColorCollectionPropertyDescriptor(
            string name,
            ContentObjectPropertyAccess access,
            CollectionPropertyValue<ProPhotoColor> initialValue = null,
            string description = null,
            string category = null)
            : base(
                name,
                ProPhotoColorCollectionPropertyType.Instance,
                initialValue,
                access,
                description,
                category)
        {
        }
    }

    /// <summary>
    /// Implements a <see cref="DesignTimePropertyBase{T,TEnumerable}"/> for managing collections
    /// of ProPhoto colors.
    /// </summary>
    public sealed class ProPhotoColorCollectionDesignTimeProperty : CollectionDesignTimeProperty<ProPhotoColor>
    {
        /// <summary>
        /// Internal, so only code within this assembly can construct it.
        /// </summary>
        internal ProPhotoColorCollectionDesignTimeProperty(
            DesignTimeContentObject owner,
            ContentObjectPropertyDescriptor<CollectionPropertyValue<ProPhotoColor>, CollectionPropertyValue<ProPhotoColor>> description)
            : base(owner, description)
        {
        }

        /// <summary>
        /// Writes one color as invariant-culture text and always reports success, so writing never
        /// rejects an item.
        /// </summary>
        protected override bool GetPersistentCollectionValue(ProPhotoColor value, out string result)
        {
            result = value.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// Reads one item back with the same invariant culture used for writing, so text saved
        /// under one machine's locale parses under another. It returns false when the text is not a
        /// valid color.
        /// </summary>
        protected override bool ReadPersistentCollectionValue(string value, out ProPhotoColor result)
        {
            return ProPhotoColor.TryParse(value, CultureInfo.InvariantCulture, out result);
        }
    }

    #endregion

    #region ProPhoto color property

    /// <summary>
    /// Convenience class for the static property type.
    /// </summary>
    public static class ProPhotoColorProperty
    {
        /// <summary>
        /// Typed as the generic base so descriptors can hand it straight to their base constructor.
        /// </summary>
        public static readonly ValueTypePropertyType<ProPhotoColor> Type = ProPhotoColorPropertyType.Instance;
    }

    /// <summary>
    /// <see cref="ContentObjectPropertyDescriptor{TModelValue,TView}"/> for ProPhoto color property types.
    /// </summary>
    public sealed class ProPhotoColorPropertyDescriptor : ValueTypePropertyDescriptor<ProPhotoColor>
    {
        /// <summary>
        /// ProPhotoColor is a value type, which is why the default is new ProPhotoColor() rather
        /// than null; omitting the argument gives the struct's default value.
        /// </summary>
        public ProPhotoColorPropertyDescriptor(
            string identifier,
            string displayName,
            ContentObjectPropertyAccess access,
            ProPhotoColor initialValue = new ProPhotoColor(),
            string description = null,
            string category = null)
            : base(
                identifier,
                displayName,
                ProPhotoColorProperty.Type,
                initialValue,
                access,
                description,
                category)
        {
        }

        /// <summary>
        /// Single-name form of the constructor above, with the same default color.
        /// </summary>
        public ProPhotoColorPropertyDescriptor(
            string name,
            ContentObjectPropertyAccess access,
            ProPhotoColor initialValue = new ProPhotoColor(),
            string description = null,
            string category = null)
            : base(
                name,
                ProPhotoColorProperty.Type,
                initialValue,
                access,
                description,
                category)
        {
        }
    }

    #endregion

    #region ProPhoto gradient property

    /// <summary>
    /// Convenience class for the static property type.
    /// </summary>
    public static class ProPhotoGradientProperty
    {
        /// <summary>
        /// Exposes the gradient property type singleton, which ColorGradientEffect's gradient
        /// descriptor ends up using.
        /// </summary>
        public static readonly ValueTypePropertyType<ProPhotoGradient> Type = ProPhotoGradientPropertyType.Instance;
    }

    /// <summary>
    /// <see cref="ContentObjectPropertyDescriptor{TModelValue,TView}"/> for ProPhoto gradient property types.
    /// </summary>
    public sealed class ProPhotoGradientPropertyDescriptor : ValueTypePropertyDescriptor<ProPhotoGradient>
    {
        /// <summary>
        /// ProPhotoGradient is a reference type here, so the default initial value is null;
        /// ColorGradientEffect supplies ProPhotoGradient.RgbGradient instead.
        /// </summary>
        public ProPhotoGradientPropertyDescriptor(
            string identifier,
            string displayName,
            ContentObjectPropertyAccess access,
            ProPhotoGradient initialValue = null,
            string description = null,
            string category = null)
            : base(
                identifier,
                displayName,
                ProPhotoGradientProperty.Type,
                initialValue,
                access,
                description,
                category)
        {
        }

        /// <summary>
        /// Single-name form, forwarding to the base in the same order as the other descriptors.
        /// </summary>
        public ProPhotoGradientPropertyDescriptor(
            string name,
            ContentObjectPropertyAccess access,
            ProPhotoGradient initialValue = null,
            string description = null,
            string category = null)
            : base(
                name,
                ProPhotoGradientProperty.Type,
                initialValue,
                access,
                description,
                category)
        {
        }
    }

    #endregion
}
