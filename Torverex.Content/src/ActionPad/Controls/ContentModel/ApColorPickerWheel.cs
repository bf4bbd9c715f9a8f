/*
 * Builds the colour-picker wheel content class from four parents, the same three as ApColorPicker
 * plus the advanced wheel class. It adds no properties of its own and derives its object type from
 * the class.
 */
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApColorPickerWheel
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        static ApColorPickerWheel()
        {
            // Reading each parent's Class here runs that type's static initialization before the
            // list is built.
            IEnumerable<ContentClass> parents = new List<ContentClass>()
            {
                ApBasicColorPicker.Class,
                ApAdvanceColorPickerWheel.Class,
                ApControl.Class,
                ApAdvanceColorPicker.Class
            };
            Class = new ContentClass(nameof(ApColorPickerWheel), nameof(ApColorPickerWheel)?.Localize(),
                A.ME.SY, parents);

            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
