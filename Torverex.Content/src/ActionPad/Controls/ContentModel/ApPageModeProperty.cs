/*
 * Holds one shared enum property type for ApPageMode, created once under the name "PageMode".
 */
using System;

using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApPageModeProperty
    {
        public static readonly EnumPropertyType<ApPageMode> Type = new EnumPropertyType<ApPageMode>("PageMode");
    }
}
