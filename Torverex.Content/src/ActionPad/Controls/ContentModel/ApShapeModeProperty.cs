/*
 * Holds one shared enum property type for ApShapeMode, created once under the name "ShapeMode".
 */
using System;

using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApShapeModeProperty
    {
        public static readonly EnumPropertyType<ApShapeMode> Type = new EnumPropertyType<ApShapeMode>("ShapeMode");
    }
}
