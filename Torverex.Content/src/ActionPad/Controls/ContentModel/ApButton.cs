/*
 * Defines the button content class with three published properties: a pressed flag defaulting to
 * false and two runtime read-write page-navigation strings defaulting to empty. The static
 * constructor builds the class with ApButtonSettings.Class as its parent alongside these
 * descriptors, then derives the object type.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApButton
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        public static readonly BoolPropertyDescriptor PropertyIsPressed =
            new BoolPropertyDescriptor(
                "IsPressed",
                "IsPressed",
                ContentObjectPropertyAccess.FullAccess,
                false, "Indicates whether the user pressed the button");

        public static readonly StringPropertyDescriptor PropertyGoToSpecialPage =
            new StringPropertyDescriptor("GoToSpecialPage", "GoToSpecialPage",
                ContentObjectPropertyAccess.RuntimeReadWrite, "");

        public static readonly StringPropertyDescriptor PropertyGoToPage =
            new StringPropertyDescriptor("GoToPage", "GoToPage",
                ContentObjectPropertyAccess.RuntimeReadWrite, "");

        static ApButton()
        {
            // All three descriptors get the published attribute and none are marked inspectable,
            // unlike the image and colour properties in the sibling classes.
            var properties =
                new ContentObjectPropertyDescriptor[]
                {
                    PropertyIsPressed.AddAttributes(new ContentObjectPropertyPublishedAttribute()),
                    PropertyGoToSpecialPage.AddAttributes(new ContentObjectPropertyPublishedAttribute()),
                    PropertyGoToPage.AddAttributes(new ContentObjectPropertyPublishedAttribute())
                };

            // Reading ApButtonSettings.Class here runs that class's static initialization first,
            // so the parent exists before this class is built.
            Class = new ContentClass(nameof(ApButton), nameof(ApButton)?.Localize(),
                A.ME.H, ApButtonSettings.Class, properties);

            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
