/*
 * Holds one shared enum property type for ApSliderShapeMode, created once under the name
 * "SliderShapeMode".
 */
using System;

using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApSliderShapeModeProperty
    {
        public static readonly EnumPropertyType<ApSliderShapeMode> Type = new EnumPropertyType<ApSliderShapeMode>("SliderShapeMode");
    }
}
