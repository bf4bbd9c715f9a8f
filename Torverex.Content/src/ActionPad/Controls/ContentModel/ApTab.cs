/*
 * Defines the tab content class: text and icon, text and page background colors per state, work
 * area size, and a background gradient and image with alignment and style. It also holds a
 * reference to a root container and a collection of child items. The static constructor creates
 * all seventeen descriptors and lists them in one array. It then builds the ContentClass with
 * ApBasic.Class and ApGridSettings.Class and derives the ContentObjectType from that class.
 * Reading ApRootProperty.Type and ApTabChildItemsCollection.Type during this constructor triggers
 * their own type initialization first.
 */
using System;
using Torverex.Contracts.Internal.Content;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;
using Torverex.Scripting.Compatibility.Api;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Every field is assigned in the static constructor, so the first read of any field runs that
    /// constructor before the value is returned.
    /// </summary>
    public static class ApTab {
        public static readonly ContentClass Class;

        public static readonly ContentObjectType Type;
        public static readonly StringPropertyDescriptor PropertyText;
        public static readonly MediaImagePropertyDescriptor PropertyPageIcon;
        public static readonly ProPhotoColorPropertyDescriptor PropertyTextColor;
        public static readonly ProPhotoColorPropertyDescriptor PropertyTextColorHover;
        public static readonly ProPhotoColorPropertyDescriptor PropertyTextColorInactive;
        public static readonly ProPhotoColorPropertyDescriptor PropertyPageBackgroundColorActive;
        public static readonly ProPhotoColorPropertyDescriptor PropertyPageBackgroundColorHover;
        public static readonly ProPhotoColorPropertyDescriptor PropertyPageBackgroundColorInactive;

        public static readonly EnumPropertyDescriptor<ApWorkAreaMode> PropertyWorkArea;
        /// <summary>
        /// A fixed width and height kept beside the enum work area; both descriptors are
        /// inspectable.
        /// </summary>
        public static readonly Size2DPropertyDescriptor PropertyWorkAreaCustom;
        public static readonly ProPhotoGradientPropertyDescriptor PropertyBackground;
        public static readonly MediaImagePropertyDescriptor PropertyBackgroundImage;
        public static readonly EnumPropertyDescriptor<ApHorizontalAlignmentMode> PropertyBackgroundImageHAlign;
        public static readonly EnumPropertyDescriptor<ApVerticalAlignmentMode> PropertyBackgroundImageVAlign;
        public static readonly EnumPropertyDescriptor<ApTabAlignmentMode> PropertyBackgroundImageStyle;
        /// <summary>
        /// Child items and root are reference properties rather than appearance settings.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyDescriptor PropertyChildItems;
        public static readonly ObjectRefPropertyDescriptor PropertyApRoot;

        static ApTab()
        {
            PropertyText = new StringPropertyDescriptor(PropertyIdentifiers.TEXT, PropertyIdentifiers.TEXT, ContentObjectPropertyAccess.FullAccess,
                "", WordIdentifiers.Text);
            PropertyPageIcon = new MediaImagePropertyDescriptor(PropertyIdentifiers.PAGE_ICON, PropertyIdentifiers.PAGE_ICON, ContentObjectPropertyAccess.FullAccess, null, WordIdentifiers.PageIcon);
            // All six color descriptors default to black and share WordIdentifiers.Color; only
            // their identifiers and display names tell normal, hover, inactive and active apart.
            PropertyTextColor = new ProPhotoColorPropertyDescriptor(PropertyIdentifiers.TEXT_COLOR, "Text Color",
                ContentObjectPropertyAccess.FullAccess, ProPhotoColors.Black, WordIdentifiers.Color);
            PropertyTextColorHover = new ProPhotoColorPropertyDescriptor(PropertyIdentifiers.TEXT_COLOR_HOVER, "Text Color - Hover",
                ContentObjectPropertyAccess.FullAccess, ProPhotoColors.Black, WordIdentifiers.Color);
            PropertyTextColorInactive = new ProPhotoColorPropertyDescriptor(PropertyIdentifiers.TEXT_COLOR_INACTIVE,
                "Text Color - Inactive",
                ContentObjectPropertyAccess.FullAccess, ProPhotoColors.Black, WordIdentifiers.Color);
            PropertyPageBackgroundColorActive = new ProPhotoColorPropertyDescriptor(PropertyIdentifiers.PAGE_BACKGROUND_COLOR_ACTIVE,
                "Page Background Color - Active", ContentObjectPropertyAccess.FullAccess, ProPhotoColors.Black, WordIdentifiers.Color);
            PropertyPageBackgroundColorHover = new ProPhotoColorPropertyDescriptor(PropertyIdentifiers.PAGE_BACKGROUND_COLOR_HOVER,
                "Page Background Color - Hover", ContentObjectPropertyAccess.FullAccess, ProPhotoColors.Black, WordIdentifiers.Color);
            PropertyPageBackgroundColorInactive = new ProPhotoColorPropertyDescriptor(PropertyIdentifiers.PAGE_BACKGROUND_COLOR_INACTIVE,
                "Page Background Color - Inactive", ContentObjectPropertyAccess.FullAccess, ProPhotoColors.Black, WordIdentifiers.Color);
            // WorkArea defaults to the 1024X768 enum member, and the custom size below defaults to
            // 1024 by 768 to match. Both use the display name Work Area and the same word
            // identifier.
            PropertyWorkArea = new EnumPropertyDescriptor<ApWorkAreaMode>(PropertyIdentifiers.WORK_AREA, "Work Area", ContentObjectPropertyAccess.FullAccess, ApWorkAreaModePropertyType.Type, ApWorkAreaMode.WorkArea1024X768, WordIdentifiers.WorkArea);
            PropertyWorkAreaCustom = new Size2DPropertyDescriptor(PropertyIdentifiers.WORK_AREA_CUSTOM, "Work Area", ContentObjectPropertyAccess.FullAccess,
                new Size2D(1024, 768), WordIdentifiers.WorkArea);
            // The five background descriptors from here on pass
            // ApConstants.BackgroundAttributeGroup as a trailing argument; no other descriptor in
            // this class does.
            PropertyBackground = new ProPhotoGradientPropertyDescriptor(PropertyIdentifiers.BACKGROUND, PropertyIdentifiers.BACKGROUND,
                ContentObjectPropertyAccess.FullAccess, ProPhotoGradient.GrayGradient, WordIdentifiers.Background, ApConstants.BackgroundAttributeGroup);

            // The identifier is BACKGROUND_IMAGE with IMAGE as its name, and the null default
            // means no image is set.
            PropertyBackgroundImage = new MediaImagePropertyDescriptor(PropertyIdentifiers.BACKGROUND_IMAGE, PropertyIdentifiers.IMAGE, ContentObjectPropertyAccess.FullAccess, null,
                WordIdentifiers.BackgroundImage, ApConstants.BackgroundAttributeGroup);
            // Image alignment defaults to center on both axes.
            PropertyBackgroundImageHAlign = new EnumPropertyDescriptor<ApHorizontalAlignmentMode>(PropertyIdentifiers.BACKGROUND_IMAGE_HALIGN, "Image H-Align",
                ContentObjectPropertyAccess.FullAccess, ApHorizontalAlignmentModePropertyType.Type, ApHorizontalAlignmentMode.Center, WordIdentifiers.BackgroundImageHAlign, ApConstants.BackgroundAttributeGroup);
            PropertyBackgroundImageVAlign = new EnumPropertyDescriptor<ApVerticalAlignmentMode>(PropertyIdentifiers.BACKGROUND_IMAGE_VALIGN, "Image V-Align", ContentObjectPropertyAccess.FullAccess, ApVerticalAlignmentModePropertyType.Type, ApVerticalAlignmentMode.Center, WordIdentifiers.BackgroundImageVAlign, ApConstants.BackgroundAttributeGroup);
            // Style uses ApTabAlignmentMode, defined in its own file, and defaults to Fit.
            PropertyBackgroundImageStyle = new EnumPropertyDescriptor<ApTabAlignmentMode>(PropertyIdentifiers.BACKGROUND_IMAGE_STYLE, "Image Style",
                ContentObjectPropertyAccess.FullAccess, ApTabAlignmentModePropertyType.Type, ApTabAlignmentMode.Fit, WordIdentifiers.BackgroundImageStyle, ApConstants.BackgroundAttributeGroup);
            // Child items default to a collection value created once here and are typed by
            // ApTabChildItemsCollection.Type.
            PropertyChildItems = new ObjectRefCollectionPropertyDescriptor(PropertyIdentifiers.CHILD_ITEMS, PropertyIdentifiers.CHILD_ITEMS,
                ContentObjectPropertyAccess.FullAccess, ApTabChildItemsCollection.Type, new CollectionPropertyValue<DesignTimeContentObject>(), "");
            // The root reference uses ApRootProperty.Type and so targets ApContent.Class; it is
            // built without a default value argument.
            PropertyApRoot = new ObjectRefPropertyDescriptor(PropertyIdentifiers.AP_ROOT, "Root Container", ContentObjectPropertyAccess.FullAccess, ApRootProperty.Type);

            // Root and child items come first and carry no attributes; every other descriptor gets
            // only the inspectable attribute.
            ContentObjectPropertyDescriptor[] properties = new ContentObjectPropertyDescriptor[]
            {
                PropertyApRoot,
                PropertyChildItems,
                PropertyText.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyPageIcon.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyTextColor.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyTextColorHover.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyTextColorInactive.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyPageBackgroundColorActive.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyPageBackgroundColorHover.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyPageBackgroundColorInactive.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyWorkArea.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyWorkAreaCustom.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyBackground.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyBackgroundImage.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyBackgroundImageHAlign.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyBackgroundImageVAlign.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyBackgroundImageStyle.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                };
            // ApBasic.Class and ApGridSettings.Class are both passed before the property array;
            // ApParentProperty points back at this Class.
            Class = new ContentClass("ApTab", "An ApTab", ClassIdentifiers.ApTab, ApBasic.Class, ApGridSettings.Class, properties);
            // Type takes its name and identifier from Class, so it must follow Class.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }

  }
