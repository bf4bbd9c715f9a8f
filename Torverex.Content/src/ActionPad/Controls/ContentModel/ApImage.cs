/*
 * Describes the image display control. It defines a ContentClass "apc:ap_image" derived from
 * ApControl.Class, with a single inspectable media-image property named path, and a
 * ContentObjectType built from that class.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApImage
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;
        public static readonly MediaImagePropertyDescriptor PropertyPath;

        static ApImage()
        {
            // The path starts as null, so a new image object has no image set.
            PropertyPath = new MediaImagePropertyDescriptor(
                "path", "path",
                ContentObjectPropertyAccess.FullAccess,
                null,
                ApDisplayNames.ImagePath, null);

            Class = new ContentClass(
                "画像表示制御", "apc:ap_image",
                ApContentResources.Image,
                ApControl.Class,
                new ContentObjectPropertyDescriptor[]
                {
                    PropertyPath.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                },
                null);

            // Built last because it reads Class.DisplayName and Class.Identifier.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
