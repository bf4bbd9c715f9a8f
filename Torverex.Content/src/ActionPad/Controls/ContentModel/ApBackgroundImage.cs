/*
 * Defines the content-model class for a pair of background images, one active and one inactive.
 * Both are built as media-image property descriptors in static fields. The static constructor
 * marks both inspectable, wraps them in a ContentClass and derives a ContentObjectType from that
 * class. Field initializers run before the constructor body, so both descriptors exist when the
 * array is built.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApBackgroundImage
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        public static readonly MediaImagePropertyDescriptor PropertyActiveBackgroundImage =
            new MediaImagePropertyDescriptor("ActiveBackgroundImage", "ActiveBackgroundImage"?.Localize(),
                ContentObjectPropertyAccess.FullAccess,
                category: A.DE.D,
                description: A.SE.I);

        public static readonly MediaImagePropertyDescriptor PropertyInactiveBackgroundImage =
            new MediaImagePropertyDescriptor("InactiveBackgroundImage",
                "InactiveBackgroundImage"?.Localize(),
                ContentObjectPropertyAccess.FullAccess,
                category: A.DE.D,
                description: A.SE.KY);

        static ApBackgroundImage()
        {
            var properties =
                new ContentObjectPropertyDescriptor[]
                {
                    PropertyActiveBackgroundImage.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyInactiveBackgroundImage.AddAttributes(new ContentObjectPropertyInspectableAttribute())
                };

            // Type below reads Class.DisplayName and Class.Identifier, so Class must be assigned
            // before Type.
            Class = new ContentClass(nameof(ApBackgroundImage), nameof(ApBackgroundImage)?.Localize(),
                A.ME.S, properties);

            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
