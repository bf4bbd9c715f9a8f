using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;

namespace A
{
    // Short names under which the ActionPad content model refers to its property types; each one
    // points at the class it stands for.

    /// <summary>Horizontal alignment property type (ApHorizontalAlignmentType).</summary>
    internal static class CB
    {
        public static readonly EnumPropertyType<ApHorizontalAlignmentMode> K = ApHorizontalAlignmentType.Instance;
    }

    /// <summary>Vertical alignment property type (ApVerticalAlignmentModeEnumeration).</summary>
    internal static class KE
    {
        public static readonly EnumPropertyType<ApVerticalAlignmentMode> K = ApVerticalAlignmentModeEnumeration.Enumeration;
    }

    /// <summary>Background image arrangement property type (ApArrangementModeProperty).</summary>
    internal static class BB
    {
        public static readonly EnumPropertyType<ApArrangementMode> K = ApArrangementModeProperty.Type;
    }

    /// <summary>Button shape property type (ApShapeModePropertyType).</summary>
    internal static class PB
    {
        public static readonly EnumPropertyType<ApShapeMode> K = ApShapeModePropertyType.Type;
    }

    /// <summary>Preview mode property type (ApPreviewModePropertyType).</summary>
    internal static class LB
    {
        public static readonly EnumPropertyType<ApPreviewMode> K = ApPreviewModePropertyType.Type;
    }

    /// <summary>Item reference collection type of a panel (ApItemReferenceCollectionType).</summary>
    internal static class TB
    {
        public static readonly ObjectRefCollectionPropertyType K = ApItemReferenceCollectionType.Instance;
    }
}
