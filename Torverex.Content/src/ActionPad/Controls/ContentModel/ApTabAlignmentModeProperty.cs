/*
 * Holds one shared enum property type for ApTabAlignmentMode, created once under the name
 * "TabAlignmentMode".
 */
using System;

using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApTabAlignmentModeProperty
    {
        public static readonly EnumPropertyType<ApTabAlignmentMode> Type = new EnumPropertyType<ApTabAlignmentMode>("TabAlignmentMode");
    }
}
