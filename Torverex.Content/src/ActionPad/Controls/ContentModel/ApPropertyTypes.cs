/*
 * Holds shared singleton property types and a content class used by ActionPad content
 * descriptions: the horizontal alignment enum type, the item-reference class, a collection type of
 * references to that class, and the line-format enum type.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApHorizontalAlignmentType
    {
        public static readonly EnumPropertyType<ApHorizontalAlignmentMode> Instance =
            new EnumPropertyType<ApHorizontalAlignmentMode>("ApHorizontalAlignmentMode");
    }

    internal static class ApItemReferenceClass
    {
        public static readonly ContentClass Instance = new ContentClass(
            "ApItemReference", "apc:ap_item_reference",
            ApContentResources.ItemReference,
            null,
            null);
    }

    internal static class ApItemReferenceCollectionType
    {
        /// <summary>
        /// Reading ApItemReferenceClass.Instance here runs that class's static initialization
        /// first, so the collection type is built with the class already created.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyType Instance =
            new ObjectRefCollectionPropertyType("ApItemReference", ApItemReferenceClass.Instance);
    }

    internal static class ApLineFormatType
    {
        public static readonly EnumPropertyType<ApLineFormatMode> Instance =
            new EnumPropertyType<ApLineFormatMode>("ApLineFormat");
    }
}
