/*
 * Keeps the description texts for the ActionPad content classes as static readonly strings. The
 * caller passes one of these texts to the ContentClass constructor, as ApItems does with the
 * ApItems field. Changing a text here changes it for every class that uses that field. The short
 * entries follow the form "ActionPad X Object.", while the control entries are full sentences.
 */
using System;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    class ControlsClassDescriptions
    {
        #region Public Scripting Properties

        /// <summary>
        /// The short entries from here to ActionPadPageInformation each name the object, add
        /// "Object." or end with a plain period, and carry no further explanation.
        /// </summary>
        public static readonly string ActionPad = "ActionPad Object.";
        public static readonly string ActionPadBasic = "ActionPad Basic Object.";
        public static readonly string ActionPadBasicColorPicker = "ActionPad Basic Color Picker Object.";
        public static readonly string ActionPadBackgroundImage = "ActionPad Background Image Object.";
        public static readonly string ActionPadImageAlignment = "ActionPad Image Alignment Object.";
        public static readonly string ActionPadRect = "ActionPad Rect Object.";
        public static readonly string ActionPadAdvanceColorPickerWheel = "ActionPad Advance Color Wheel Object.";
        public static readonly string ActionPadTextSettings = "ActionPad Text Settings Object.";
        public static readonly string ActionPadAdvanceColorPicker= "ActionPad Advance Color Box Object.";
        public static readonly string ActionPadGridSettings = "ActionPad Grid Settings Object.";
        /// <summary>
        /// Passed as the description of ApItems.Class in ApItems.cs.
        /// </summary>
        public static readonly string ApItems = "ActionPad Items.";
        public static readonly string ActionPadPageInformation = "ActionPad Page Information.";
        /// <summary>
        /// The control entries from here down are full sentences that say what each control does,
        /// not only its name.
        /// </summary>
        public static readonly string ActionPadButtonControl = "This class is a label button component that allows users to specify a text, an image or both.";
        public static readonly string ActionPadControl = "This class is the base functionality of the ActionPad Control.";
        public static readonly string ActionPadIFrameControl = "An inline frame control represents the embedded HTML document.";
        public static readonly string ActionPadFaderControl = "This class represents the functionality of the ActionPad Fader Control.";
        public static readonly string ActionPadTabControl = "This class represents the functionality of the ActionPad Tab Control.";
        public static readonly string ActionPadToggleButtonControl = "This class is a label button component with toggle state.";
        public static readonly string ActionPadButtonSettings = "ActionPad Button Settings.";
        public static readonly string ActionPadImageControl = "A image control shows the image.";
        public static readonly string ActionPadLabelControl = "A text control allows users for editing the single line or multi-line text.";
        public static readonly string ActionPadColorPickerControl = "This class is a color picker component that allows users to select a color from the color palette.";
        /// <summary>
        /// Holds the same text as ActionPadColorPickerControl; because the two are separate fields,
        /// changing one leaves the other unchanged.
        /// </summary>
        public static readonly string ActionPadColorPickerWheelControl = "This class is a color picker component that allows users to select a color from the color palette.";
        #endregion
    }
}
