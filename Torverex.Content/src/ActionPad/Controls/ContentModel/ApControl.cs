/*
 * Declares the control content class, which adds one object-reference property, ApParent, typed by
 * ApParentProperty.Type, on top of two parents, ApBasic and ApRect. The constructor builds the
 * class from both parents and the descriptor array, then derives the object type. ApColorPicker
 * and ApColorPickerWheel both use this class as a parent.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApControl
    {
        public static readonly ContentClass Class;

        public static readonly ContentObjectType Type;

        public static readonly ObjectRefPropertyDescriptor PropertyApParent =
            new ObjectRefPropertyDescriptor(
                "ApParent",
                "ApParent".Localize(),
                ContentObjectPropertyAccess.FullAccess,
                ApParentProperty.Type
            );

        static ApControl()
        {
            var properties =
                new ContentObjectPropertyDescriptor[]
                {
                    PropertyApParent,
                };
            Class = new ContentClass(nameof(ApControl), nameof(ApControl).Localize(),
                A.ME.Q, ApBasic.Class, ApRect.Class, properties);

            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
