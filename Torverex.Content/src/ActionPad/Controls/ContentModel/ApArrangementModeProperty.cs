/*
 * Holds one shared enum property type for ApArrangementMode, created once under the name
 * "ArrangementMode".
 */
using System;

using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApArrangementModeProperty
    {
        public static readonly EnumPropertyType<ApArrangementMode> Type = new EnumPropertyType<ApArrangementMode>("ArrangementMode");
    }
}
