/*
 * Holds the single enum property type for ApColorPickerShapeMode, which ApBasicColorPicker's Shape
 * descriptor uses.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApColorPickerShapeModeType
    {
        public static readonly EnumPropertyType<ApColorPickerShapeMode> Type =
            new EnumPropertyType<ApColorPickerShapeMode>(A.HC.K(72862));
    }
}
