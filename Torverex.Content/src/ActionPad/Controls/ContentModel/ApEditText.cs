using System;

using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Registers the horizontal alignment enum under the type name "HorizontalAlignmentMode". The
    /// EditText descriptors below do not use this instance; they build their own type with a
    /// display name.
    /// </summary>
    internal static class ApHorizontalAlignmentModeProperty
    {
        public static readonly EnumPropertyType<ApHorizontalAlignmentMode> Type = new EnumPropertyType<ApHorizontalAlignmentMode>("HorizontalAlignmentMode");
    }

    /// <summary>
    /// Registers the vertical alignment enum under the type name "VerticalAlignmentMode". As with
    /// the horizontal type, EditText uses its own instance instead.
    /// </summary>
    internal static class ApVerticalAlignmentModeProperty
    {
        public static readonly EnumPropertyType<ApVerticalAlignmentMode> Type = new EnumPropertyType<ApVerticalAlignmentMode>("VerticalAlignmentMode");
    }

    /// <summary>
    /// Content class of EditText.
    /// </summary>
    public static class ApEditText
    {
        #region Public Class Fields
        /// <summary>
        /// Content class of EditText.
        /// </summary>
        public static readonly ContentClass Class;

        /// <summary>
        /// Content type of EditText.
        /// </summary>
        public static readonly ContentObjectType Type;
        #endregion

        #region Public Property Fields


        /// <summary>
        /// Separate property type for the EditText horizontal alignment, named "Text Horizontal
        /// Alignment". It must be declared before PropertyTextHAlign, because static field
        /// initializers run in textual order and the descriptor reads this field.
        /// </summary>
        private static readonly EnumPropertyType<ApHorizontalAlignmentMode> _textHAlignModePropertyType =
            new EnumPropertyType<ApHorizontalAlignmentMode>("Text Horizontal Alignment");

        /// <summary>
        /// Counterpart for vertical alignment. It must also stay above PropertyTextVAlign, or the
        /// descriptor would receive null.
        /// </summary>
        private static readonly EnumPropertyType<ApVerticalAlignmentMode> _textVAlignModePropertyType =
            new EnumPropertyType<ApVerticalAlignmentMode>("Text Vertical Alignment");

        /// <summary>
        /// Descriptor of "Text" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly StringPropertyDescriptor PropertyText = new StringPropertyDescriptor(
            "Text", "Text", ContentObjectPropertyAccess.FullAccess, "", "", null);

        /// <summary>
        /// Descriptor of "PropertyGetTextTriggerCount" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyGetTextTriggerCount = new IntPropertyDescriptor(
            "Get", "Get Trigger", ContentObjectPropertyAccess.FullAccess, 0, "", null);

        /// <summary>
        /// Descriptor of "PropertyClearTextTriggerCount" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyClearTextTriggerCount = new IntPropertyDescriptor(
            "Clear", "Clear Trigger", ContentObjectPropertyAccess.FullAccess, 0, "", null);

        /// <summary>
        /// Descriptor of "PropertyTextColor" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly ProPhotoColorPropertyDescriptor PropertyTextColor = new ProPhotoColorPropertyDescriptor(
            "TextColor", "Text Color", ContentObjectPropertyAccess.FullAccess, ProPhotoColors.Black,
            ControlsPropertyDescriptions.TextInputTextColor, null);

        /// <summary>
        /// Descriptor of "PropertyBackground" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly ProPhotoGradientPropertyDescriptor PropertyBackground = new ProPhotoGradientPropertyDescriptor(
            "BackgroundColor", "Background Color", ContentObjectPropertyAccess.FullAccess, ProPhotoGradient.GrayGradient,
            ControlsPropertyDescriptions.TextInputBackgroundColor, null);

        /// <summary>
        /// Descriptor of "PropertyBorderColor" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly ProPhotoColorPropertyDescriptor PropertyBorderColor = new ProPhotoColorPropertyDescriptor(
            "BorderColor", "Border Color", ContentObjectPropertyAccess.FullAccess, ProPhotoColors.Black,
            ControlsPropertyDescriptions.TextInputBorderColor, null);

        /// <summary>
        /// Descriptor of "PropertyBold" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyBold = new BoolPropertyDescriptor(
            "BoldText", "Bold Text", ContentObjectPropertyAccess.FullAccess, false,
            ControlsPropertyDescriptions.TextInputBoldText, null);

        /// <summary>
        /// Descriptor of "PropertyItalic" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyItalic = new BoolPropertyDescriptor(
            "ItalicText", "Italic Text", ContentObjectPropertyAccess.FullAccess, false,
            ControlsPropertyDescriptions.TextInputItalicText, null);

        /// <summary>
        /// Descriptor of "PropertyAcceptEnterKeyTextUpdate" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyAcceptEnterKeyTextUpdate = new BoolPropertyDescriptor(
            "AcceptEnterKey", "Update On Enter Or Focus Change", ContentObjectPropertyAccess.FullAccess, false,
            ControlsPropertyDescriptions.TextInputUpdateTextTrigger, null);

        /// <summary>
        /// Descriptor of "PropertyFont" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly ApFontFamilyStringPropertyDescriptor PropertyFont = new ApFontFamilyStringPropertyDescriptor(
            "Font", "Font", ContentObjectPropertyAccess.FullAccess, "Arial",
            ControlsPropertyDescriptions.TextInputFont, null);

        /// <summary>
        /// Descriptor of "PropertyFontSize" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyFontSize = new IntPropertyDescriptor(
            "FontSize", "Font Size", ContentObjectPropertyAccess.FullAccess, 18, ControlsPropertyDescriptions.TextInputFontSize, null);

        /// <summary>
        /// Descriptor of "PropertyTextHAlign" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly EnumPropertyDescriptor<ApHorizontalAlignmentMode> PropertyTextHAlign = new EnumPropertyDescriptor<ApHorizontalAlignmentMode>(
            "TextHorizontalAlignment", "Text Horizontal Alignment", ContentObjectPropertyAccess.FullAccess, _textHAlignModePropertyType, ApHorizontalAlignmentMode.Center,
            ControlsPropertyDescriptions.TextInputHorizontalAlignment, null);

        /// <summary>
        /// Descriptor of "PropertyTextVAlign" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly EnumPropertyDescriptor<ApVerticalAlignmentMode> PropertyTextVAlign = new EnumPropertyDescriptor<ApVerticalAlignmentMode>(
            "TextVerticalAlignment", "Text Vertical Alignment", ContentObjectPropertyAccess.FullAccess, _textVAlignModePropertyType, ApVerticalAlignmentMode.Center,
            ControlsPropertyDescriptions.TextInputVerticalAlignment, null);

        /// <summary>
        /// Descriptor of "PropertyMultiLine" property about EditText contained in "EditText" class.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyMultiLine = new BoolPropertyDescriptor(
            "MultiLine", "MultiLine", ContentObjectPropertyAccess.FullAccess, true,
            ControlsPropertyDescriptions.TextInputMultiline, null);
        #endregion

        #region Class Constructor
        /// <summary>
        /// Initializes the "EditText" class.
        /// </summary>
        static ApEditText()
        {
            // All field initializers have already run when this body executes, so every descriptor
            // here is non-null. Only entries passed through AddAttributes with the inspectable
            // attribute are marked inspectable. Text and the Get/Clear trigger counters get no
            // attributes here.
            ContentObjectPropertyDescriptor[] properties = 
            {
                PropertyText,
                PropertyGetTextTriggerCount,
                PropertyClearTextTriggerCount,
                PropertyBackground.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyTextColor.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyBorderColor.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyBold.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyItalic.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyFont.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyTextHAlign.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyTextVAlign.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyMultiLine.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyAcceptEnterKeyTextUpdate.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyFontSize.AddAttributes(
                    new ContentObjectPropertyInspectableAttribute(),
                    new ContentObjectPropertyValueRangeAttribute(1, 200)),
            };
            // The base class is ApControl.Class, so EditText inherits the base control properties
            // in addition to this list. Class must be assigned before Type, which reads its
            // DisplayName and Identifier.
            Class = new ContentClass(
                "ActionPad Text Input", "ActionPadEditTextControl", "Text Input Field", ApControl.Class, properties, null);
            // The display name comes from the class, so the type is shown as "Text Input Field"
            // with the identifier "ActionPadEditTextControl".
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
        #endregion

    }
}
