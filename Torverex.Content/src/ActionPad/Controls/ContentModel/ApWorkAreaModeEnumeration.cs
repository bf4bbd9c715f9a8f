/*
 * Holds the one enum property type for ApWorkAreaMode, created once when the class is first
 * touched and shared by every reader.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApWorkAreaModeEnumeration
    {
        public static readonly EnumPropertyType<Torverex.Content.ActionPad.Controls.ContentModel.ApWorkAreaMode> Enumeration = new EnumPropertyType<Torverex.Content.ActionPad.Controls.ContentModel.ApWorkAreaMode>("ApWorkAreaMode');");
    }
}
