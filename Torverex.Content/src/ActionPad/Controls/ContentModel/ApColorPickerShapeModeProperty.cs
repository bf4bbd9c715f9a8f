/*
 * Holds one shared enum property type for ApColorPickerShapeMode, created once under the name
 * "ColorPickerShapeMode".
 */
using System;

using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApColorPickerShapeModeProperty
    {
        public static readonly EnumPropertyType<ApColorPickerShapeMode> Type = new EnumPropertyType<ApColorPickerShapeMode>("ColorPickerShapeMode");
    }
}
