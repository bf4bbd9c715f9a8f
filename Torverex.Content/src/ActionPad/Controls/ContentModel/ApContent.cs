/*
 * Defines the content class for a page of items. Its descriptors cover HTML text, a collection of
 * item references, active and tab flags, a page number and id, a settings string, and a background
 * gradient, image and image placement. The static constructor gathers twelve descriptors, marks
 * seven as inspectable and the settings string as published, and builds a ContentClass whose
 * display name is the unlocalized class name. The object type is then derived from that class.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApContent
    {
        public static readonly ContentObjectType Type;
        public static readonly ContentClass Class;

        /// <summary>
        /// Declared before PropertyBackground because static field initializers run in textual
        /// order; placed below it, this field would still be null when passed as the background
        /// default.
        /// </summary>
        public static readonly ProPhotoGradient DefaultGradient =
            new ProPhotoGradient(new ProPhotoColor[] { ProPhotoColors.Black });

        public static readonly StringPropertyDescriptor PropertyHtml =
           new StringPropertyDescriptor(
               "Html", "Html",
               ContentObjectPropertyAccess.RuntimeReadWrite, "");

        /// <summary>
        /// The default is an empty collection of design-time content objects, and the collection
        /// type comes from ApItemReferenceCollectionType.Instance.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyDescriptor PropertyItems =
        new ObjectRefCollectionPropertyDescriptor("Items",
            "Items",
            ContentObjectPropertyAccess.FullAccess,
            ApItemReferenceCollectionType.Instance,
            new CollectionPropertyValue<DesignTimeContentObject>(), description: A.HC.K(73034));

        /// <summary>
        /// Active defaults to true and is readable at design time and at runtime; no attribute is
        /// added to it in the constructor.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyActive =
            new BoolPropertyDescriptor(
                "Active",
                "Active",
                ContentObjectPropertyAccess.DesignTimeRuntimeReadable,
                true,
                A.HC.K(73114)
            );

        public static readonly StringPropertyDescriptor PropertySettings =
              new StringPropertyDescriptor(
                  "Settings",
                  "Settings",
                  ContentObjectPropertyAccess.RuntimeReadWrite, A.HC.K(73183));

        public static readonly BoolPropertyDescriptor PropertyShowTab =
            new BoolPropertyDescriptor(
                "ShowTab",
                "ShowTab".Localize(),
                ContentObjectPropertyAccess.FullAccess,
                true,
                A.HC.K(73280)
            );


        /// <summary>
        /// The page number defaults to 1 rather than 0, and it is passed to the class without
        /// attributes, while PageId is marked inspectable.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyPageNumber =
            new IntPropertyDescriptor("PageNumber", "PageNumber".Localize(),
                ContentObjectPropertyAccess.FullAccess, 1, A.HC.K(73359));

        public static readonly StringPropertyDescriptor PropertyPageId =
            new StringPropertyDescriptor("PageId", "PageId".Localize(),
                ContentObjectPropertyAccess.FullAccess, "", A.HC.K(73478));

        /// <summary>
        /// The background and all four background-image descriptors pass the same category
        /// argument, and the default gradient is the single black colour held in DefaultGradient.
        /// </summary>
        public static readonly ProPhotoGradientPropertyDescriptor PropertyBackground =
            new ProPhotoGradientPropertyDescriptor("Background", A.HC.K(72578),
                ContentObjectPropertyAccess.FullAccess, DefaultGradient,
                category: A.DE.O,
                description: A.SE.QD);

        public static readonly MediaImagePropertyDescriptor PropertyBackgroundImage =
            new MediaImagePropertyDescriptor("BackgroundImage",
                "BackgroundImage".Localize(),
                ContentObjectPropertyAccess.FullAccess,
                category: A.DE.O,
                description: A.SE.MM);

        /// <summary>
        /// Horizontal image alignment defaults to Right, vertical alignment to Center, and the
        /// image style to Fit.
        /// </summary>
        public static readonly EnumPropertyDescriptor<ApHorizontalAlignmentMode> PropertyBackgroundImageHAlign =
            new EnumPropertyDescriptor<ApHorizontalAlignmentMode>("BackgroundImageHAlign",
                "BackgroundImageHAlign".Localize(),
                ContentObjectPropertyAccess.FullAccess, ApHorizontalAlignmentType.Instance,
                ApHorizontalAlignmentMode.Right, description: A.SE.LD,
                category: A.DE.O);

        public static readonly EnumPropertyDescriptor<ApVerticalAlignmentMode> PropertyBackgroundImageVAlign =
            new EnumPropertyDescriptor<ApVerticalAlignmentMode>("BackgroundImageVAlign",
                "BackgroundImageVAlign".Localize(),
                ContentObjectPropertyAccess.FullAccess, ApVerticalAlignmentModeEnumeration.Enumeration,
                ApVerticalAlignmentMode.Center, description: A.SE.PD,
                category: A.DE.O);

        public static readonly EnumPropertyDescriptor<ApArrangementMode> PropertyBackgroundImageStyle =
            new EnumPropertyDescriptor<ApArrangementMode>("BackgroundImageStyle",
                "BackgroundImageStyle".Localize(),
                ContentObjectPropertyAccess.FullAccess, ApArrangementModeProperty.Type,
                ApArrangementMode.Fit, description: A.SE.AD,
                category: A.DE.O);


        /// <summary>
        /// Every field initializer above has already run before this body, so each descriptor
        /// placed in the array is already constructed.
        /// </summary>
        static ApContent()
        {
            var properties =
                new ContentObjectPropertyDescriptor[]
                {
                   PropertyHtml,
                   PropertyItems,
                   PropertyActive,
                   PropertyShowTab.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                   PropertyBackground.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                   PropertyBackgroundImage.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                   PropertyBackgroundImageHAlign.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                   PropertyBackgroundImageVAlign.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                   PropertyBackgroundImageStyle.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                   PropertyPageId.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                   PropertyPageNumber,
                   PropertySettings.AddAttributes(new ContentObjectPropertyPublishedAttribute())
                };

            // The second argument is nameof(ApContent) without Localize, unlike the sibling
            // classes, so the display name stays the raw class name.
            Class = new ContentClass(nameof(ApContent),
                nameof(ApContent),
                A.ME.K, properties);

            // Type reads Class, so it is assigned only after Class.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
