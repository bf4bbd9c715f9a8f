/*
 * Defines the page-information content class with a single enum page-number property. The static
 * constructor builds that descriptor and tags it as published. It then wraps the descriptor in a
 * ContentClass under the ApPageInformation class identifier and derives a ContentObjectType from
 * that class. The enum property type the descriptor needs is declared at the end of the file and
 * is initialized on first access.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility.Api;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApPageInformation
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        public static readonly EnumPropertyDescriptor<ApPageInformationMode> PropertyPageNumber;

        static ApPageInformation()
        {
            // The default is ApPageInformationMode.Current; this descriptor must exist before
            // Class, which embeds it in its property array.
            PropertyPageNumber = new EnumPropertyDescriptor<ApPageInformationMode>(PropertyIdentifiers.PAGE_INDEX, "Page Number",
                ContentObjectPropertyAccess.FullAccess, ApPageInformationModePropertyType.Type, ApPageInformationMode.Current, "Current Page number or the Page number which will be showed when the current AP is loaded.");

            Class = new ContentClass(
                "ApPageInformation",
                "Returns the Page Number of an action pad.",
                ClassIdentifiers.ApPageInformation,
                new ContentObjectPropertyDescriptor[] { PropertyPageNumber.AddAttributes(new ContentObjectPropertyPublishedAttribute()) });
            // Type copies its display name and identifier from Class, so it can only be built
            // after Class.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }

    internal static class ApPageInformationModePropertyType
    {
        /// <summary>
        /// The property type name given here differs from the class name; it is the name the enum
        /// property type carries.
        /// </summary>
        public static readonly EnumPropertyType<ApPageInformationMode> Type = new EnumPropertyType<ApPageInformationMode>("ApPageNumberPropertyType");
    }
}
