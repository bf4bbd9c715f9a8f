/*
 * Holds one shared enum property type for ApPageMode, created when the class is first used.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{ 
    internal static class ApPageModePropertyType
    {
        public static readonly EnumPropertyType<ApPageMode> Type = new EnumPropertyType<ApPageMode>("ApPageMode");
    }
}
