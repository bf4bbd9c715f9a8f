/*
 * Holds one shared enum property type for ApToggleState, created once under the name
 * "ToggleState".
 */
using System;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApToggleStateProperty
    {
        public static readonly EnumPropertyType<ApToggleState> Type = new EnumPropertyType<ApToggleState>("ToggleState");
    }
}
