using System;

using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Content class of PasswordText.
    /// </summary>
    public static class ApPasswordText
    {
        #region Public Class Fields
        /// <summary>
        /// Content class of PasswordText.
        /// </summary>
        public static readonly ContentClass Class;

        /// <summary>
        /// Content type of PasswordText.
        /// </summary>
        public static readonly ContentObjectType Type;
        #endregion

        #region Public Property Fields
        /// <summary>
        /// Descriptor of "Password" property about PasswordText contained in "PasswordText" class.
        /// </summary>
        public static readonly StringPropertyDescriptor PropertyPassword = new StringPropertyDescriptor(
            "Password", "Password", ContentObjectPropertyAccess.RuntimeReadWrite, "", "", null);

        /// <summary>
        /// Descriptor of "Placeholder" property about PasswordText contained in "PasswordText" class.
        /// </summary>
        public static readonly StringPropertyDescriptor PropertyPlaceholder = new StringPropertyDescriptor(
            "Placeholder", "Placeholder", ContentObjectPropertyAccess.FullAccess, "", ControlsPropertyDescriptions.PasswordInputPlaceholder, null);

        /// <summary>
        /// Descriptor of "PropertyGetTextTriggerCount" property about PasswordText contained in "PasswordText" class.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyGetTextTriggerCount = new IntPropertyDescriptor(
            "Get", "Get Trigger", ContentObjectPropertyAccess.FullAccess, 0, "", null);

        /// <summary>
        /// Descriptor of "PropertyClearTextTriggerCount" property about PasswordText contained in "PasswordText" class.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyClearTextTriggerCount = new IntPropertyDescriptor(
            "Clear", "Clear Trigger", ContentObjectPropertyAccess.FullAccess, 0, "", null);

        /// <summary>
        /// Descriptor of "PropertyAcceptEnterKeyTextUpdate" property about PasswordText contained in "PasswordText" class.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyAcceptEnterKeyTextUpdate = new BoolPropertyDescriptor(
            "AcceptEnterKey", "Update On Enter Or Focus Change", ContentObjectPropertyAccess.FullAccess, false,
            ControlsPropertyDescriptions.PasswordInputUpdateTextTrigger, null);

        /// <summary>
        /// Descriptor of "PropertyShowEyeIcon" property about PasswordText contained in "PasswordText" class.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyShowEyeIcon = new BoolPropertyDescriptor(
            "ShowEyeIcon", "Show Eye Icon", ContentObjectPropertyAccess.FullAccess, true,
            ControlsPropertyDescriptions.PasswordInputShowEyeIcon, null);

        /// <summary>
        /// Descriptor of "Pattern" property about PasswordText contained in "PasswordText" class.
        /// </summary>
        public static readonly StringPropertyDescriptor PropertyPattern = new StringPropertyDescriptor(
            "Pattern", "Pattern", ContentObjectPropertyAccess.FullAccess, null, ControlsPropertyDescriptions.PasswordInputPattern, null);

        /// <summary>
        /// Descriptor of "PropertyPatternWarning" property about PasswordText contained in "PasswordText" class.
        /// </summary>
        public static readonly StringPropertyDescriptor PropertyPatternWarning = new StringPropertyDescriptor(
            "PatternWarning", "Pattern Warning", ContentObjectPropertyAccess.FullAccess, null, ControlsPropertyDescriptions.PasswordInputPatternWarning, null);

        /// <summary>
        /// Descriptor of "Fill" property about PasswordText contained in "PasswordText" class.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFill = new BoolPropertyDescriptor(
            "Fill", "Must Fill", ContentObjectPropertyAccess.FullAccess, false, ControlsPropertyDescriptions.PasswordInputMustFill, null);

        /// <summary>
        /// Descriptor of "MinLength" property about PasswordText contained in "PasswordText" class.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyMinLength = new IntPropertyDescriptor(
            "MinLength", "Min Length", ContentObjectPropertyAccess.FullAccess, 0, ControlsPropertyDescriptions.PasswordInputMinLength, null);

        /// <summary>
        /// Descriptor of "MaxLength" property about PasswordText contained in "PasswordText" class.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyMaxLength = new IntPropertyDescriptor(
            "MaxLength", "Max Length", ContentObjectPropertyAccess.FullAccess, 0, ControlsPropertyDescriptions.PasswordInputMaxLength, null);
        #endregion

        #region Class Constructor
        /// <summary>
        /// Initializes the "PasswordText" class.
        /// </summary>
        static ApPasswordText()
        {
            // Unlike EditText, this list includes PropertyPattern, PropertyPatternWarning,
            // PropertyMinLength and PropertyMaxLength without the inspectable attribute. Clear is
            // listed before Get, in the reverse of EditText's order. PropertyPassword uses
            // RuntimeReadWrite access where every other property here uses FullAccess.
            ContentObjectPropertyDescriptor[] properties = 
            {
                PropertyPassword,
                PropertyClearTextTriggerCount,
                PropertyGetTextTriggerCount,
                PropertyAcceptEnterKeyTextUpdate.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyShowEyeIcon.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyPattern,
                PropertyPatternWarning,
                PropertyFill.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyMinLength,
                PropertyMaxLength,
                PropertyPlaceholder.AddAttributes(new ContentObjectPropertyInspectableAttribute())
            };
            // Also derives from ApControl.Class. Pattern and PatternWarning default to null rather
            // than "", so readers must handle a null value. MinLength and MaxLength both default
            // to 0 and have no value range attribute.
            Class = new ContentClass(
                "ActionPad Password Input", "ActionPadPasswordTextControl", "Password Input Field", ApControl.Class, properties, null);
            // Uses the class display name "Password Input Field" and the identifier
            // "ActionPadPasswordTextControl". Class must be set first.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
        #endregion
    }
}
