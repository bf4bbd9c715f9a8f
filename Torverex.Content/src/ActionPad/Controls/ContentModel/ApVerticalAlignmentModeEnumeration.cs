/*
 * Holds one enum property type for ApVerticalAlignmentMode, created at type initialization;
 * ApTextSettings builds its own separate instance for the same enum.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApVerticalAlignmentModeEnumeration
    {
        public static readonly EnumPropertyType<Torverex.Content.ActionPad.Controls.ContentModel.ApVerticalAlignmentMode> Enumeration =
            new EnumPropertyType<Torverex.Content.ActionPad.Controls.ContentModel.ApVerticalAlignmentMode>("TabelaControlVAlignMode");
    }
}
