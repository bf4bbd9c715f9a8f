using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Access points under which the ActionPad classes name the enum property types of the
    /// existing *Enumeration and *Property holders.
    /// </summary>
    internal static class ApVerticalAlignmentType
    {
        public static readonly EnumPropertyType<ApVerticalAlignmentMode> Instance = ApVerticalAlignmentModeEnumeration.Enumeration;
    }

    internal static class ApArrangementType
    {
        public static readonly EnumPropertyType<ApArrangementMode> Instance = ApArrangementModeProperty.Type;
    }

    internal static class ApShapeType
    {
        public static readonly EnumPropertyType<ApShapeMode> Instance = ApShapeModePropertyType.Type;
    }

    internal static class ApWorkAreaModePropertyType
    {
        public static readonly EnumPropertyType<ApWorkAreaMode> Type = ApWorkAreaModeEnumeration.Enumeration;
    }

    internal static class ApHorizontalAlignmentModePropertyType
    {
        public static readonly EnumPropertyType<ApHorizontalAlignmentMode> Type = ApHorizontalAlignmentType.Instance;
    }

    internal static class ApVerticalAlignmentModePropertyType
    {
        public static readonly EnumPropertyType<ApVerticalAlignmentMode> Type = ApVerticalAlignmentModeEnumeration.Enumeration;
    }

    /// <summary>
    /// Collection type of the items placed on a tab page.
    /// </summary>
    internal static class ApTabChildItemsCollection
    {
        public static readonly ObjectRefCollectionPropertyType Type = ApItemReferenceCollectionType.Instance;
    }

    /// <summary>
    /// Font settings of ActionPad texts.
    /// </summary>
    internal static class ApFontFamilyModel
    {
        /// <summary>Font used where a text names none.</summary>
        public static readonly string DefaultFontName = "Arial";
    }
}
