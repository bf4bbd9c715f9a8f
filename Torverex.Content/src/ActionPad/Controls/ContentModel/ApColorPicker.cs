/*
 * Composes the colour-picker content class from three parents (basic colour picker, control and
 * advanced colour picker), adding no properties of its own, and derives its object type from that
 * class.
 */
using System.Collections.Generic;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApColorPicker
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        static ApColorPicker()
        {
            IEnumerable<ContentClass> parents = new List<ContentClass>()
            {
                ApBasicColorPicker.Class,
                ApControl.Class,
                ApAdvanceColorPicker.Class
            };

            Class = new ContentClass(nameof(ApColorPicker), nameof(ApColorPicker)?.Localize(),
                A.ME.MY, parents);

            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
