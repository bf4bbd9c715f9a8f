/*
 * Holds one shared enum property type for ApSliderOrientationMode, created once under the name
 * "SliderOrientationMode".
 */
using System;

using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApSliderOrientationModeProperty
    {
        public static readonly EnumPropertyType<ApSliderOrientationMode> Type = new EnumPropertyType<ApSliderOrientationMode>("SliderOrientationMode");
    }
}
