/*
 * Defines the slider content class through thirteen descriptors covering the value range, step,
 * current value, orientation, shape, images, track colors and track width. The static constructor
 * creates every descriptor and lists them with their attributes in one array. It builds the
 * ContentClass from that array together with ApControl.Class, then derives the ContentObjectType
 * from the finished class. Descriptors must therefore exist before the array, and the class before
 * the type. The two enum property types used by orientation and shape are declared at the end of
 * the file.
 */
using System;
using Torverex.Contracts.Internal.Content;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;
using Torverex.Scripting.Compatibility.Api;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApSlider
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;
        public static readonly DoublePropertyDescriptor PropertyMaxValue;
        public static readonly DoublePropertyDescriptor PropertyMinValue;
        public static readonly DoublePropertyDescriptor PropertyStepValue;
        public static readonly EnumPropertyDescriptor<ApSliderOrientationMode> PropertyOrientation;
        public static readonly MediaImagePropertyDescriptor PropertyBackground;
        public static readonly ProPhotoGradientPropertyDescriptor PropertyTrackbarBackground;
        public static readonly ProPhotoGradientPropertyDescriptor PropertyTrackbarHighlight;
        public static readonly MediaImagePropertyDescriptor PropertyThumbImage;
        public static readonly BoolPropertyDescriptor PropertyTrackbarVisible;
        public static readonly DoublePropertyDescriptor PropertyFaderValue;
        public static readonly EnumPropertyDescriptor<ApSliderShapeMode> PropertyShape;
        public static readonly ProPhotoColorPropertyDescriptor PropertyThumbColor;
        public static readonly IntPropertyDescriptor PropertyTrackWidth;

        static ApSlider()
        {
            // The defaults give a 0 to 100 range moved in steps of 1, that is (100 - 0) / 1 = 100
            // steps. Each default lies inside the range attached below: min and max from 0, step
            // from 0.01, all up to double.MaxValue.
            PropertyMaxValue = new DoublePropertyDescriptor(PropertyIdentifiers.MAX_VALUE, "Max Value",
                ContentObjectPropertyAccess.FullAccess, 100.00, WordIdentifiers.MaximumValue);
            PropertyMinValue = new DoublePropertyDescriptor(PropertyIdentifiers.MIN_VALUE, "Min Value",
                ContentObjectPropertyAccess.FullAccess, 0.0, WordIdentifiers.MinimumValue);
            PropertyStepValue = new DoublePropertyDescriptor(PropertyIdentifiers.STEP_VALUE, "Step Value",
                ContentObjectPropertyAccess.FullAccess, 1.00, WordIdentifiers.StepValue);
            // Orientation starts Horizontal and uses the orientation property type declared at the
            // bottom of this file.
            PropertyOrientation = new EnumPropertyDescriptor<ApSliderOrientationMode>(PropertyIdentifiers.ORIENTATION, PropertyIdentifiers.ORIENTATION, ContentObjectPropertyAccess.FullAccess, ApSliderOrientationModePropertyType.Type, ApSliderOrientationMode.Horizontal, WordIdentifiers.Orientation);
            // The background image and thumb image both default to null, so a new slider starts
            // without either image.
            PropertyBackground = new MediaImagePropertyDescriptor(PropertyIdentifiers.BACKGROUND_IMAGE, PropertyIdentifiers.IMAGE, ContentObjectPropertyAccess.FullAccess, null, WordIdentifiers.Background);
            // The track background defaults to the gray gradient and the highlight to the RGB
            // gradient.
            PropertyTrackbarBackground = new ProPhotoGradientPropertyDescriptor(PropertyIdentifiers.TRACKBAR_BACKGROUND, "Trackbar Background",
                ContentObjectPropertyAccess.FullAccess, ProPhotoGradient.GrayGradient, WordIdentifiers.TrackbarBackground);
            PropertyTrackbarHighlight = new ProPhotoGradientPropertyDescriptor(PropertyIdentifiers.TRACKBAR_HIGHLIGHT, "Trackbar Highlight",
                ContentObjectPropertyAccess.FullAccess, ProPhotoGradient.RgbGradient, WordIdentifiers.TrackbarHighlight);
            PropertyThumbImage = new MediaImagePropertyDescriptor(PropertyIdentifiers.THUMB_IMAGE, PropertyIdentifiers.THUMB_IMAGE, ContentObjectPropertyAccess.FullAccess, null, WordIdentifiers.ThumbImage);
            // The trackbar starts visible.
            PropertyTrackbarVisible = new BoolPropertyDescriptor(PropertyIdentifiers.TRACKBAR_VISIBLE, "Trackbar Visible", ContentObjectPropertyAccess.FullAccess,
                true, WordIdentifiers.TrackbarVisible);
            // The fader value defaults to 0 and passes null where every other descriptor passes a
            // word identifier.
            PropertyFaderValue = new DoublePropertyDescriptor(PropertyIdentifiers.FADER_VALUE,
                "Faders Value",
                ContentObjectPropertyAccess.FullAccess, 0, null);
            // The shape defaults to RoundRectangular and uses the shape property type declared at
            // the bottom of this file.
            PropertyShape =
                new EnumPropertyDescriptor<ApSliderShapeMode>(PropertyIdentifiers.SHAPE, PropertyIdentifiers.SHAPE, ContentObjectPropertyAccess.FullAccess, ApSliderShapeModePropertyType.Type, ApSliderShapeMode.RoundRectangular, WordIdentifiers.Shape);
            PropertyThumbColor = new ProPhotoColorPropertyDescriptor(PropertyIdentifiers.THUMB_COLOR, "Thumb Color",
                ContentObjectPropertyAccess.FullAccess, ProPhotoColors.Black, WordIdentifiers.ThumbColor);
            // Track width defaults to 5, which lies inside the 2 to 37 range attached below.
            PropertyTrackWidth = new IntPropertyDescriptor(PropertyIdentifiers.TRACKBAR_WIDTH, "Track Width",
                ContentObjectPropertyAccess.FullAccess, 5, WordIdentifiers.TrackWidth);

            // The fader value is the only entry marked published rather than inspectable. Every
            // other entry gets the inspectable attribute, and max, min, step and track width also
            // get value ranges.
            ContentObjectPropertyDescriptor[] properties = new ContentObjectPropertyDescriptor[]
            {
                PropertyFaderValue.AddAttributes(new ContentObjectPropertyPublishedAttribute()),
                PropertyMaxValue.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0d, double.MaxValue)),
                PropertyMinValue.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0d, double.MaxValue)),
                PropertyStepValue.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0.01, double.MaxValue)),
                PropertyOrientation.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyBackground.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyTrackbarBackground.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyTrackbarHighlight.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyThumbImage.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyThumbColor.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyShape.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyTrackWidth.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(2, 37)),
                PropertyTrackbarVisible.AddAttributes(new ContentObjectPropertyInspectableAttribute())
            };

            // ApControl.Class is passed between the class identifier and the property array.
            Class = new ContentClass("ApSlider", "An ApSlider", ClassIdentifiers.ApSlider, ApControl.Class, properties);
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }

    internal static class ApSliderOrientationModePropertyType
    {
        /// <summary>
        /// Enum property type for slider orientation, read by PropertyOrientation above.
        /// </summary>
        public static readonly EnumPropertyType<ApSliderOrientationMode> Type = new EnumPropertyType<ApSliderOrientationMode>("ApSliderOrientationModePropertyType");
    }

    internal static class ApSliderShapeModePropertyType
    {
        /// <summary>
        /// Enum property type for slider shape, read by PropertyShape above.
        /// </summary>
        public static readonly EnumPropertyType<ApSliderShapeMode> Type = new EnumPropertyType<ApSliderShapeMode>("ApSliderShapeModePropertyType");
    }
}
