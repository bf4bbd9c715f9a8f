/*
 * Three background image styles, Fit 0, Tile 1 and Stretch 2, with a shared enum property type
 * that ApTab's image style descriptor uses.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public enum ApTabAlignmentMode
    {
        Fit,
        Tile,
        Stretch
    }

    internal static class ApTabAlignmentModePropertyType
    {
        public static readonly EnumPropertyType<ApTabAlignmentMode> Type = new EnumPropertyType<ApTabAlignmentMode>("ApTabAlignmentModePropertyType");
    }
}
