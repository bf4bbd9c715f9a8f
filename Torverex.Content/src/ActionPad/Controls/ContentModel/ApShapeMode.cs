/*
 * Four shape values with default numbering, Rectangle 0 to Box 3, plus a shared enum property type
 * wrapping them.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public enum ApShapeMode
    {
        Rectangle,
        Ellipse,
        RoundRectangle,
        Box
    }

    internal static class ApShapeModePropertyType
    {
        public static readonly EnumPropertyType<ApShapeMode> Type = new EnumPropertyType<ApShapeMode>("ApShapeMode");
    }
}
