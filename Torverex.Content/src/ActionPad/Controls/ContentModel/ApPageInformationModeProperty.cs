/*
 * Holds one shared enum property type for ApPageInformationMode, created once under the name
 * "PageInformationMode".
 */
using System;

using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApPageInformationModeProperty
    {
        public static readonly EnumPropertyType<ApPageInformationMode> Type = new EnumPropertyType<ApPageInformationMode>("PageInformationMode");
    }
}
