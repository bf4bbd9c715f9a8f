/*
 * Holds one shared enum property type for ApPreviewMode, created once under the name
 * "PreviewMode".
 */
using System;

using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApPreviewModeProperty
    {
        public static readonly EnumPropertyType<ApPreviewMode> Type = new EnumPropertyType<ApPreviewMode>("PreviewMode");
    }
}
