/*
 * Holds the fixed English help texts for the editable properties of Action Pad controls. These
 * cover common properties, buttons, color pickers, faders, frames, images, labels, tab bars and
 * pages, toggle buttons, and password and text inputs. Every entry is a public static readonly
 * string set by its field initializer, so each text is assigned once during the type's static
 * initialization and can't be reassigned afterwards. Field names pair a control prefix with a
 * property suffix. The Sub, Sub2 and Sub3 prefixes split button properties into text styling,
 * per-state background images and per-state image placement.
 */
using System;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
  /// <summary>
  /// Only static fields are declared, so every text is read through the type name, e.g.
  /// ControlsPropertyDescriptions.ButtonControlFont. Because the fields are readonly rather than
  /// const, they are values read at run time and can't appear where C# requires a compile-time
  /// constant, such as attribute arguments or case labels.
  /// </summary>
  internal class ControlsPropertyDescriptions
  {
    /// <summary>
    /// The constructor sets nothing; an instance carries no state of its own, because every text
    /// belongs to the type.
    /// </summary>
    public ControlsPropertyDescriptions() { }

    /// <summary>
    /// The texts from here through ControlVisible are not tied to one control kind: they cover
    /// identifier, position, size, enabled state and visibility, and the visibility text says a
    /// hidden control still shows in the designer.
    /// </summary>
    public static readonly string ControlActionpadId = "Object identifier.";
    
    public static readonly string ControlPosition = "Object position in the Action Pad.";

    public static readonly string ControlSize = "Size of the Object.";

    public static readonly string ControlEnable = "If disabled, the Object is grayed out, but without function.";

    public static readonly string ControlVisible = "Show or hide this control in the Action Pad, but not in the ActionPad Designer.";

    /// <summary>
    /// The ButtonSub texts cover how button text is styled: bold and italic, a text color for each
    /// of the three states (clicked, mouse-over, unused), alignment, line format, padding, tool tip
    /// and ellipsis.
    /// </summary>
    public static readonly string ButtonSubControlBold = "Button text is bold.";

    public static readonly string ButtonSubControlItalic = "Button text is italic.";

    public static readonly string ButtonSubControlActiveTextColor = "Text color when Button is clicked.";

    public static readonly string ButtonSubControlHoverTextColor = "Text color, when moving the mouse cursor over the Button.";

    public static readonly string ButtonSubControlInactiveTextColor = "Text color, when the Button is unused.";

    public static readonly string ButtonSubControlTextHAlign = "Horizontal alignment of text in the Button.";

    public static readonly string ButtonSubControlTextVAlign = "Vertical alignment of text in the Button.";

    public static readonly string ButtonSubControlLineFormat = "Multi line, single line or word wrap.";

    public static readonly string ButtonSubControlTextPadding = "Padding of the text in the Button top, right, bottom and left.";

    public static readonly string ButtonSubControlToolTip = "Text that is displayed as tool tip with delay.";

    public static readonly string ButtonSubControlEllipsis = "When text is shortened, display ...";

    /// <summary>
    /// The ButtonSub2 texts choose one background image per state from the Image Library, and the
    /// ButtonSub3 texts that follow give each of those three images its own horizontal alignment,
    /// vertical alignment and fit style, nine placement texts in all.
    /// </summary>
    public static readonly string ButtonSub2ControlActiveBackgroundImage = "When clicked, select an image from the Image Library as background.";
    
    public static readonly string ButtonSub2ControlHoverBackgroundImage = "When mouse-over, select an image from the Image Library as background.";

    public static readonly string ButtonSub2ControlInactiveBackgroundImage = "When element not used, select an image from the Image Library as background.";

    public static readonly string ButtonSub3ControlActiveBackgroundImageHAlign = "Horizontal alignment of image when active.";

    public static readonly string ButtonSub3ControlActiveBackgroundImageVAlign = "Vertical alignment of image when active.";
    
    public static readonly string ButtonSub3ControlActiveBackgroundImageStyle = "Fit, stretch or tile the image when active.";
    
    public static readonly string ButtonSub3ControlHoverBackgroundImageHAlign = "Horizontal alignment of image on mouse-over.";

    public static readonly string ButtonSub3ControlHoverBackgroundImageVAlign = "Vertical alignment of image on mouse-over.";

    public static readonly string ButtonSub3ControlHoverBackgroundImageStyle = "Fit, stretch or tile the image on mouse-over.";

    public static readonly string ButtonSub3ControlInactiveBackgroundImageHAlign = "Horizontal alignment of image when inactive.";
    
    public static readonly string ButtonSub3ControlInactiveBackgroundImageValign = "Vertical alignment of image when inactive.";
    
    public static readonly string ButtonSub3ControlInactiveBackgroundImageStyle = "Fit, stretch or tile image when inactive.";

    public static readonly string ButtonControlText = "Text on the Button.  If left empty, the Button Text will be shown.";

    /// <summary>
    /// The visual state follows a Sequence, one of its properties, an operator and a value; the
    /// text also says event triggering on Workflow Blocks is unaffected and that the activation
    /// state is used when nothing is defined.
    /// </summary>
    public static readonly string ButtonControlState = "The visual state of the Button depending on a Sequence, a property of it, an operator and a value. This setting does not affect the triggering of events on the corresponding Workflow Blocks. If nothing defined, the state depends on the activation state.";

    public static readonly string ButtonControlFont = "The font type of the Button text.";

    public static readonly string ButtonControlFontSize = "The font size of the Button text.";

    public static readonly string ButtonControlShapeStyle = "The shape of the Button.";

    /// <summary>
    /// These three texts mirror the active, hover and inactive states used by the Sub texts above,
    /// but describe color gradients rather than images.
    /// </summary>
    public static readonly string ButtonControlActiveBackground = "The color gradient of the Button, when it is pressed.";

    public static readonly string ButtonControlHoverBackground = "The color gradient of the Button, when moving the mouse cursor over the Button.";

    public static readonly string ButtonControlInactiveBackground = "The color gradient of the Button, when not pressed.";

    public static readonly string ButtonControlBorderColor = "The color of the Button border.";

    public static readonly string ButtonControlPreview = "The color gradient of the Button in the preview of the ActionPad Designer.";

    /// <summary>
    /// This overlaps ControlVisible in meaning, yet the two are separate fields, so editing one
    /// text leaves the other unchanged.
    /// </summary>
    public static readonly string ButtonControlVisible = "If the Button is visible in the Action Pad. To enable or disable Buttons in the Action Pad, but not in the ActionPad Designer.";

    /// <summary>
    /// ColorPickerControlBackground and LabelControlBackground hold the same wording, but as
    /// separate fields each has to be edited on its own.
    /// </summary>
    public static readonly string ColorPickerControlColor = "Starting color for the Color Picker.";

    public static readonly string ColorPickerControlBackground = "Select a color gradient as background.";

    public static readonly string ColorPickerControlShapestyle = "The shape of the Color Picker.";

    public static readonly string ColorPickerControlMapToRgb = "Select the single color Effect in the Sequence the Color Picker is mapped to.";

    public static readonly string ColorPickerWheelShowPreview = "Show or hide the color preview";

    /// <summary>
    /// The Fader texts cover range (maximum, minimum, step), orientation, a whole-fader background
    /// image, gradients for the inactive and active track bar parts, the thumb image, and track bar
    /// visibility and width; the visibility text names the background image as replacement for a
    /// hidden track bar.
    /// </summary>
    public static readonly string FaderControlMaxValue = "Maximum value of the Fader.";

    public static readonly string FaderControlMinValue = "Minimum value of the Fader.";

    public static readonly string FaderControlStepValue = "Set the Fader step size.";

    public static readonly string FaderControlOrientation = "Set Fader vertically or horizontally.";

    public static readonly string FaderControlBackground = "Select an image from the Image Library as background for the whole Fader.";
    
    public static readonly string FaderControlTrackbarBackground = "Color gradient for inactive part of track bar.";

    public static readonly string FaderControlTrackbarHighlight = "Color gradient for active part of track bar.";

    public static readonly string FaderControlThumbImage = "Select an image from the Image Library as knob of the Fader.";
    
    public static readonly string FaderControlTrackbarVisible = "Show or hide the track bar in the Action Pad (use background image instead).";
    
    public static readonly string FaderControlTrackbarWidth = "Width of the fader track bar. Does not affect the thumb.";

    /// <summary>
    /// The example in the text includes a scheme, so the help asks for a full, absolute address
    /// rather than a relative path.
    /// </summary>
    public static readonly string FrameControlUrl = "Full URL for the Frame content, e. g. http://www.vendor.example.";

    public static readonly string ImageControlPath = "Select an image from the Image Library.";

    /// <summary>
    /// The Label texts parallel the button text styling (color, font, size, bold, italic) but have
    /// no per-state variants.
    /// </summary>
    public static readonly string LabelControlText = "The text for the Label.";

    public static readonly string LabelControlTextColor = "The color of the text.";

    public static readonly string LabelControlFont = "The font type for the text.";

    public static readonly string LabelControlFontSize = "The font size for the text.";

    public static readonly string LabelControlBold = "Display text in bold.";

    public static readonly string LabelControlItalic = "Display text in italic.";

    public static readonly string LabelControlBackground = "Select a color gradient as background.";
    
    /// <summary>
    /// TabBar texts apply to the bar that holds the page tabs, Tab texts to one page's name, color
    /// and work area, and TabSub texts to the page background; TabSubControlBackgroundImageStyle
    /// relates image size to screen size instead of the fit, stretch or tile wording used
    /// elsewhere.
    /// </summary>
    public static readonly string TabBarBackground = "Select a color gradient as background for the tab bar.";

    public static readonly string TabBarBackgroundImageHAlign = "Horizontal alignment of image.";

    public static readonly string TabBarBackgroundImageVAlign = "Vertical alignment of image.";

    public static readonly string TabBarBackgroundImageStyle = "Fit, stretch or tile the image.";

    public static readonly string TabControlText = "Displayed name of the page.";

    public static readonly string TabControlTextColor = "The font color for the page name.";

    /// <summary>
    /// Both work area texts state sizes in pixels; the custom variant covers a size entered by
    /// hand.
    /// </summary>
    public static readonly string TabControlWorkArea = "Width and height of the page in pixels.";

    public static readonly string TabControlWorkAreaCustom = "Custom width and height of the page in pixels.";

    public static readonly string TabSubControlBackground = "Select a color gradient as background for the page.";

    public static readonly string TabSubControlBackgroundImage = "Select an image from the Image Library as background.";

    public static readonly string TabSubControlBackgroundImageHAlign = "Placement of the background image horizontally.";

    public static readonly string TabSubControlBackgroundImageStyle = "Select the size mapping of the image in relation to the screen size.";

    public static readonly string TabSubControlBackgroundImageVAlign = "Placement of the background image vertically.";

    /// <summary>
    /// ToggleAction is paired with the off state and StartAction with the on state, so the field
    /// name alone does not tell which state its text belongs to.
    /// </summary>
    public static readonly string ToggleButtonControlToggleAction = "Select or create Trigger when Button toggles to off state.";

    public static readonly string ToggleButtonControlStartAction = "Select or create Trigger when Button toggles to on state.";

    /// <summary>
    /// The PasswordInput texts cover when the value updates, the eye icon, a validation pattern
    /// with its warning, a required flag, length limits and a placeholder; most of them, like the
    /// TextInput texts, have no closing period.
    /// </summary>
    public static readonly string PasswordInputUpdateTextTrigger = "Update on enter or focus change when clicked";

    /// <summary>
    /// The string holds the bullet character itself, so the source file must keep an encoding that
    /// can store it, or the displayed text changes.
    /// </summary>
    public static readonly string PasswordInputShowEyeIcon = "Show the eye icon to have the ability of showing the actual characters or showing the • character instead of the actual characters.  Hide the eye icon to always show the • character";

    /// <summary>
    /// The \r\n sequences split the text into four lines. The two examples differ in anchoring:
    /// ^[a-z]+$ matches only when every character is a lowercase letter, so abc passes and abc1
    /// fails, while [0-9]+ has no anchors and matches any input holding at least one digit, so abc1
    /// passes.
    /// </summary>
    public static readonly string PasswordInputPattern = "Specify the regular expression that is validated to the password input\r\nAs example,\r\n^[a-z]+$ the password contains all characters between a and z.\r\n[0-9]+ the password contains at least one numerical characters";

    public static readonly string PasswordInputPatternWarning = "Show the warning message when the pattern does not match";

    public static readonly string PasswordInputMustFill = "Must contain a value when clicked";

    /// <summary>
    /// Both length texts speak only of acceptable lengths; no actual limit is fixed here.
    /// </summary>
    public static readonly string PasswordInputMinLength = "The minimum acceptable lengths for the password";

    public static readonly string PasswordInputMaxLength = "The maximum acceptable lengths for the password ";

    public static readonly string PasswordInputPlaceholder = "A hint text that describes the expected password input";

    /// <summary>
    /// This repeats the password input wording word for word; since they are separate fields,
    /// changing one does not change the other.
    /// </summary>
    public static readonly string TextInputUpdateTextTrigger = "Update on enter or focus change when clicked";

    /// <summary>
    /// The TextInput texts cover colors, bold and italic, font, alignment, multiline mode and font
    /// size; the vertical alignment text limits itself to single-line mode, which ties it to
    /// TextInputMultiline being off.
    /// </summary>
    public static readonly string TextInputBackgroundColor = "The background color of the text input";

    public static readonly string TextInputTextColor = "The text color of the text input";

    public static readonly string TextInputBorderColor = "The border color of the text input";

    public static readonly string TextInputBoldText = "Bold the text when clicked";

    public static readonly string TextInputItalicText = "Italic the text input when clicked";

    public static readonly string TextInputFont = "Select the font";

    public static readonly string TextInputHorizontalAlignment = "Horizontal alignment of the text";

    public static readonly string TextInputVerticalAlignment = "Vertical alignment of the text.  It is applied on single line only.";

    public static readonly string TextInputMultiline = "Multiline when clicked; otherwise, single line";

    public static readonly string TextInputFontSize = "Specify the font size";
  }
}
