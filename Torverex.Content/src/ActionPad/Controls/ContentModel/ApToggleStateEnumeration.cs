/*
 * Holds the single enum property type for ApToggleState, created at type initialization and used
 * by the V2 toggle property of ApToggleButton.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApToggleStateEnumeration
    {
        public static readonly EnumPropertyType<Torverex.Content.ActionPad.Controls.ContentModel.ApToggleState> Enumeration = new EnumPropertyType<Torverex.Content.ActionPad.Controls.ContentModel.ApToggleState>("TabelaControlToggleState");
    }
}
