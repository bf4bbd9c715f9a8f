/*
 * Holds one shared enum property type for ApPreviewMode, created when the class is first used.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{ 
    internal static class ApPreviewModePropertyType
    {
        public static readonly EnumPropertyType<ApPreviewMode> Type = new EnumPropertyType<ApPreviewMode>("ApPreviewMode");
    }
}
