/*
 * Builds the color wheel's content model once in a static constructor, which creates three
 * property descriptors, tags them inspectable, and passes them with ApImage.Class into a new
 * ContentClass. Type is then made from that class.
 */
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;
using System;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Content model for the color wheel, built on ApImage.Class, with three inspectable
    /// properties.
    /// </summary>
    public static class ApAdvanceColorPickerWheel
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        public static readonly ProPhotoColorPropertyDescriptor PropertyBorderColor;
        public static readonly IntPropertyDescriptor PropertyRingWidth;
        public static readonly BoolPropertyDescriptor PropertyShowPreview;
        

        /// <summary>
        /// Runs once, before any static field is first read, so every readonly field below is set
        /// before outside code can see it.
        /// </summary>
        static ApAdvanceColorPickerWheel()
        {
            // Defaults: white border, ring width 20, preview shown.
            PropertyBorderColor = new ProPhotoColorPropertyDescriptor("BorderColor", "Border Color", ContentObjectPropertyAccess.FullAccess, ProPhotoColors.White, Properties.Resources.BorderColorDescription);
            // The default of 20 lies inside the 10 to int.MaxValue range attached when this
            // descriptor is listed below.
            PropertyRingWidth = new IntPropertyDescriptor("RingWidth", "Ring Width", ContentObjectPropertyAccess.FullAccess, 20, Properties.Resources.RingWidthDescription);
            PropertyShowPreview = new BoolPropertyDescriptor("ShowPreview", "Show Preview", ContentObjectPropertyAccess.FullAccess, true, Properties.Resources.ShowPreviewDescription);

       
            // Only descriptors listed here become part of the class. Each one is marked
            // inspectable so users can edit it.
            ContentObjectPropertyDescriptor[] propertyDescriptors =
            {
                PropertyShowPreview.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyBorderColor.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyRingWidth.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(10, int.MaxValue)),
            };

            const string identifier = "AdvanceColorPickerWheel";
            const string displayName = "Advance Color Picker Wheel";

            // ApImage.Class is passed ahead of the descriptor array, and displayName fills both
            // the first and third arguments.
            Class = new ContentClass(displayName, identifier, displayName, ApImage.Class, propertyDescriptors);
            // Must come after Class is assigned, since it reads Class's display name and
            // identifier.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
