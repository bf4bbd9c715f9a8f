/*
 * Holds one shared enum property type for ApLineFormatMode, created once under the name
 * "LineFormatMode".
 */
using System;

using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApLineFormatModeProperty
    {
        public static readonly EnumPropertyType<ApLineFormatMode> Type = new EnumPropertyType<ApLineFormatMode>("LineFormatMode");
    }
}
