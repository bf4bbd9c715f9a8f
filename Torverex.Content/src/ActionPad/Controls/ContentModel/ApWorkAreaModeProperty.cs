/*
 * Holds one shared enum property type for ApWorkAreaMode, created once under the name
 * "WorkAreaMode".
 */
using System;

using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApWorkAreaModeProperty
    {
        public static readonly EnumPropertyType<ApWorkAreaMode> Type = new EnumPropertyType<ApWorkAreaMode>("WorkAreaMode");
    }
}
