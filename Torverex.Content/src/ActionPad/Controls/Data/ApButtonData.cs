/*
 * Holds the serializable settings of an action-pad button: its text for each state, font, colors,
 * background media for each state with their layout modes, shape, padding, line formatting, and
 * the state and navigation request strings. Plain values are data members directly. Each
 * enum-typed mode is kept out of the contract and written through a private string twin that
 * converts by name. TextPadding is not serialized; setting it pushes its four sides into the
 * private Padding member, which is. Helper methods wrap media items, set the border color, and
 * copy or clear a state action.
 */
using System;
using System.Runtime.Serialization;
using Torverex.Contracts.Internal.Content;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
    /// <summary>
    /// Members marked DataMember belong to the contract whether public or private. So the private
    /// string twins and Padding below are serialized, while the public enum modes and TextPadding,
    /// which lack the attribute, are not.
    /// </summary>
    [DataContract]
    public class ApButtonData : ApRectData
    {
        /// <summary>
        /// Builds the object members that code dereferences without null checks. Padding must exist
        /// before TextPadding is set, because that setter writes into it. Text, fonts and media
        /// stay null, and every enum mode starts at its zero value.
        /// </summary>
        public ApButtonData()
        {
            // Starts from the default Thickness2D, so the first assignment of any other value
            // counts as a change and is copied into Padding.
            _textPadding = default(Thickness2D);
            Padding = new ApThickness();
            TextColor = new ApColorGroup();
            Border = new ApColor();
            Background = new ApGradientGroup();
        }

        #region Data Objects Consumed and Exposed
        #region Text Properties
        /// <summary>
        /// Text, HoverText and ActiveText are independent strings. This class does no fallback
        /// between them, so a null HoverText stays null.
        /// </summary>
        private string _text = null;
        [DataMember]
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        private string _hoverText = null;
        [DataMember]
        public string HoverText
        {
            get { return _hoverText; }
            set { _hoverText = value; }
        }

        private string _activeText = null;
        [DataMember]
        public string ActiveText
        {
            get { return _activeText; }
            set { _activeText = value; }
        }

        private string _fontFamily = null;
        [DataMember]
        public string FontFamily
        {
            get { return _fontFamily; }
            set { _fontFamily = value; }
        }

        /// <summary>
        /// This mode is not a data member. It is serialized by name through the private TextHAlign
        /// string further down, and TextVAlignMode works the same way through TextVAlign.
        /// </summary>
        private ApHorizontalAlignmentMode _horizontalTextAlign;
        public ApHorizontalAlignmentMode TextHAlignMode
        {
            get { return _horizontalTextAlign; }
            set { _horizontalTextAlign = value; }
        }

        private ApVerticalAlignmentMode _verticalTextAlign;
        public ApVerticalAlignmentMode TextVAlignMode
        {
            get { return _verticalTextAlign; }
            set { _verticalTextAlign = value; }
        }

        private bool _boldText;
        [DataMember]
        public bool BoldText
        {
            get { return _boldText; }
            set { _boldText = value; }
        }

        private bool _italic;
        [DataMember]
        public bool Italic
        {
            get { return _italic; }
            set { _italic = value; }
        }
        #endregion

        #region Border and Background Properties
        /// <summary>
        /// The constructor creates Border, but the setter accepts null; SetBorder recreates the
        /// object in that case.
        /// </summary>
        private ApColor _borderColor = null;
        [DataMember]
        public ApColor Border
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }

        private ApGradientGroup _backgroundColor = null;
        [DataMember]
        public ApGradientGroup Background
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; }
        }

        /// <summary>
        /// Holds one color each for the active, inactive and hover states, all black when newly
        /// built.
        /// </summary>
        private ApColorGroup _textColor = null;
        [DataMember]
        public ApColorGroup TextColor
        {
            get { return _textColor; }
            set { _textColor = value; }
        }
        #endregion

        #region Enable, Press and Background Media Properties
        /// <summary>
        /// Has no initializer, so a new button has IsEnabled false until it is set.
        /// </summary>
        private bool _isEnabled;
        [DataMember]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        private bool _isPressed = false;
        [DataMember]
        public bool IsPressed
        {
            get { return _isPressed; }
            set { _isPressed = value; }
        }

        /// <summary>
        /// Stays null until a setter or one of the Set...BackgroundImage helpers assigns it. Media
        /// and layout modes for the inactive, active and hover states are stored separately.
        /// </summary>
        private ApMedia _inactiveBackgroundImage = null;
        [DataMember]
        public ApMedia InactiveBackgroundMedia
        {
            get { return _inactiveBackgroundImage; }
            set { _inactiveBackgroundImage = value; }
        }

        /// <summary>
        /// Like the text alignment modes, each background layout mode is serialized through a
        /// private string of the same name without the Mode suffix, such as
        /// InactiveBackgroundImageStyle.
        /// </summary>
        private ApArrangementMode _inactiveBkgImageStyle;
        public ApArrangementMode InactiveBackgroundImageStyleMode
        {
            get { return _inactiveBkgImageStyle; }
            set { _inactiveBkgImageStyle = value; }
        }

        private ApHorizontalAlignmentMode _inactiveBkgImageHAlign;
        public ApHorizontalAlignmentMode InactiveBackgroundImageHAlignMode
        {
            get { return _inactiveBkgImageHAlign; }
            set { _inactiveBkgImageHAlign = value; }
        }

        private ApVerticalAlignmentMode _inactiveBkgImageVAlign;
        public ApVerticalAlignmentMode InactiveBackgroundImageVAlignMode
        {
            get { return _inactiveBkgImageVAlign; }
            set { _inactiveBkgImageVAlign = value; }
        }

        private ApMedia _activeBackgroundImage = null;
        [DataMember]
        public ApMedia ActiveBackgroundMedia
        {
            get { return _activeBackgroundImage; }
            set { _activeBackgroundImage = value; }
        }

        private ApArrangementMode _activeBkgImageStyle;
        public ApArrangementMode ActiveBackgroundImageStyleMode
        {
            get { return _activeBkgImageStyle; }
            set { _activeBkgImageStyle = value; }
        }

        private ApHorizontalAlignmentMode _activeBkgImageHAlign;
        public ApHorizontalAlignmentMode ActiveBackgroundImageHAlignMode
        {
            get { return _activeBkgImageHAlign; }
            set { _activeBkgImageHAlign = value; }
        }

        private ApVerticalAlignmentMode _activeBkgImageVAlign;
        public ApVerticalAlignmentMode ActiveBackgroundImageVAlignMode
        {
            get { return _activeBkgImageVAlign; }
            set { _activeBkgImageVAlign = value; }
        }

        private ApMedia _hoverBackgroundImage = null;
        [DataMember]
        public ApMedia HoverBackgroundMedia
        {
            get { return _hoverBackgroundImage; }
            set { _hoverBackgroundImage = value; }
        }

        private ApArrangementMode _hoverBkgImageStyle;
        public ApArrangementMode HoverBackgroundImageStyleMode
        {
            get { return _hoverBkgImageStyle; }
            set { _hoverBkgImageStyle = value; }
        }

        private ApHorizontalAlignmentMode _hoverBkgImageHAlign;
        public ApHorizontalAlignmentMode HoverBackgroundImageHAlignMode
        {
            get { return _hoverBkgImageHAlign; }
            set { _hoverBkgImageHAlign = value; }
        }

        private ApVerticalAlignmentMode _hoverBkgImageVAlign;
        public ApVerticalAlignmentMode HoverBackgroundImageVAlignMode
        {
            get { return _hoverBkgImageVAlign; }
            set { _hoverBkgImageVAlign = value; }
        }
        #endregion

        #region Shape, Padding, Ellipsis
        /// <summary>
        /// Serialized through the private Shape string.
        /// </summary>
        private ApShapeMode _shape;
        public ApShapeMode ShapeMode
        {
            get { return _shape; }
            set { _shape = value; }
        }

        /// <summary>
        /// Not itself serialized. The setter compares the new value with the stored one using
        /// Thickness2D's != operator, and only on a difference stores it and copies Left, Top,
        /// Right and Bottom into Padding. For example, setting 4,2,4,2 twice copies once. The copy
        /// runs one way only: a Padding read in from data does not change what this getter returns.
        /// </summary>
        public Thickness2D TextPadding
        {
            get => _textPadding;
            set
            {
                if (_textPadding != value)
                {
                    _textPadding = value;
                    // Padding must be non-null here, and the constructor supplies it.
                    Padding.Left = _textPadding.Left;
                    Padding.Top = _textPadding.Top;
                    Padding.Right = _textPadding.Right;
                    Padding.Bottom = _textPadding.Bottom;
                }
            }
        }
        private Thickness2D _textPadding;

        /// <summary>
        /// Private but a data member, so this is the serialized form of the text padding. Code
        /// outside the class reaches it only through TextPadding.
        /// </summary>
        private ApThickness _padding;
        [DataMember]
        private ApThickness Padding
        {
            get { return _padding; }
            set { _padding = value; }
        }

        private bool _isEllipsis;        
        [DataMember]
        public bool IsEllipsis { 
            get
            {
                return _isEllipsis;

            } 
            set 
            {
                _isEllipsis = value;
            }
        }
        
        /// <summary>
        /// Serialized through the private TextLineFormat string, as PreviewMode is through Preview.
        /// </summary>
        private ApLineFormatMode _lineFormat;
        public ApLineFormatMode TextLineFormatMode 
        { 
            get { return _lineFormat; } 
            set { _lineFormat = value; } 
        }
        #endregion

        private ApPreviewMode _previewMode;
        public ApPreviewMode PreviewMode
        {
            get { return _previewMode; }
            set { _previewMode = value; }
        }
        #endregion

        #region Data Objects Exposed Only
        /// <summary>
        /// These auto-properties are plain serialized strings, with no validation or parsing in
        /// this class.
        /// </summary>
        [DataMember]
        public string ToolTip { get; set; }

        /// <summary>
        /// SetState fills the five State* strings together.
        /// </summary>
        [DataMember]
        public string StateTarget { get; set; }

        [DataMember]
        public string StateOp { get; set; }

        [DataMember]
        public string StateVal { get; set; }

        [DataMember]
        public string StateInfo { get; set; }

        [DataMember]
        public string StateValType { get; set; }

        /// <summary>
        /// SetState leaves PressOrReleaseRequest and the two page requests untouched.
        /// </summary>
        [DataMember]
        public string PressOrReleaseRequest { get; set; }

        [DataMember]
        public string GotoSpecialPageRequest { get; set; }

        [DataMember]
        public string GotoPageRequest { get; set; }
        #endregion        

        #region Data Objects Exposed but Must Match Exact Strings

        /// <summary>
        /// Stored as a plain int with no range check here, so zero or negative sizes pass through.
        /// </summary>
        [DataMember]
        public int FontSize { get; set; }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Each of the three image helpers wraps the library item in a new ApMedia and replaces any
        /// media already set for its state. They differ only in which state they write.
        /// </summary>
        public void SetInactiveBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            InactiveBackgroundMedia = new ApMedia(item);
        }

        public void SetActiveBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            ActiveBackgroundMedia = new ApMedia(item);
        }

        public void SetHoverBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            HoverBackgroundMedia = new ApMedia(item);
        }

        /// <summary>
        /// Creates a border object only if Border was set to null. Otherwise it keeps the same
        /// ApColor instance and changes only its color.
        /// </summary>
        public void SetBorder(ProPhotoColor color)
        {
            if (Border == null)
                Border = new ApColor();

            Border.Color = color;
        }

        /// <summary>
        /// A null action sets all five State* strings to empty rather than null. Otherwise Op is
        /// turned into text with ToString, and Value, Target, Info and ValueType are copied as they
        /// are, including any nulls.
        /// </summary>
        public void SetState(StateActionObject stateActionObject)
        {
            if (stateActionObject == null)
            {
                StateTarget = string.Empty;
                StateOp = string.Empty;
                StateVal = string.Empty;
                StateValType = string.Empty;
                StateInfo = string.Empty;
            }
            else
            {
                StateOp = stateActionObject.Op.ToString();
                StateVal = stateActionObject.Value;
                StateTarget = stateActionObject.Target;
                StateInfo = stateActionObject.Info;
                StateValType = stateActionObject.ValueType;
            }
        }
        #endregion       

        #region Template Properties Exposed Via Property Management
        /// <summary>
        /// Each private string below is the serialized form of one enum mode. The getter returns
        /// the member's name via Enum.GetName. The setter parses with ignoreCase true, so a name in
        /// any letter case is accepted, while a null or unknown name makes Enum.Parse throw and
        /// stops reading the value.
        /// </summary>
        [DataMember]
        private string TextHAlign
        {
            get { return Enum.GetName(typeof(ApHorizontalAlignmentMode), TextHAlignMode); }
            set { TextHAlignMode = (ApHorizontalAlignmentMode)Enum.Parse(typeof(ApHorizontalAlignmentMode), value, true); }
        }

        [DataMember]
        private string TextVAlign
        {
            get { return Enum.GetName(typeof(ApVerticalAlignmentMode), TextVAlignMode); }
            set { TextVAlignMode = (ApVerticalAlignmentMode)Enum.Parse(typeof(ApVerticalAlignmentMode), value, true); }
        }

        /// <summary>
        /// The nine background-image twins follow the same pattern: three per state, for
        /// arrangement style, horizontal alignment and vertical alignment.
        /// </summary>
        [DataMember]
        private string InactiveBackgroundImageStyle
        {
            get { return Enum.GetName(typeof(ApArrangementMode), InactiveBackgroundImageStyleMode); }
            set { InactiveBackgroundImageStyleMode = (ApArrangementMode)Enum.Parse(typeof(ApArrangementMode), value, true); }
        }

        [DataMember]
        private string InactiveBackgroundImageHAlign
        {
            get { return Enum.GetName(typeof(ApHorizontalAlignmentMode), InactiveBackgroundImageHAlignMode); }
            set { InactiveBackgroundImageHAlignMode = (ApHorizontalAlignmentMode)Enum.Parse(typeof(ApHorizontalAlignmentMode), value, true); }
        }

        [DataMember]
        private string InactiveBackgroundImageVAlign
        {
            get { return Enum.GetName(typeof(ApVerticalAlignmentMode), InactiveBackgroundImageVAlignMode); }
            set { InactiveBackgroundImageVAlignMode = (ApVerticalAlignmentMode)Enum.Parse(typeof(ApVerticalAlignmentMode), value, true); }
        }

        [DataMember]
        private string ActiveBackgroundImageStyle
        {
            get { return Enum.GetName(typeof(ApArrangementMode), ActiveBackgroundImageStyleMode); }
            set { ActiveBackgroundImageStyleMode = (ApArrangementMode)Enum.Parse(typeof(ApArrangementMode), value, true); }
        }

        [DataMember]
        private string ActiveBackgroundImageHAlign
        {
            get { return Enum.GetName(typeof(ApHorizontalAlignmentMode), ActiveBackgroundImageHAlignMode); }
            set { ActiveBackgroundImageHAlignMode = (ApHorizontalAlignmentMode)Enum.Parse(typeof(ApHorizontalAlignmentMode), value, true); }
        }

        [DataMember]
        private string ActiveBackgroundImageVAlign
        {
            get { return Enum.GetName(typeof(ApVerticalAlignmentMode), ActiveBackgroundImageVAlignMode); }
            set { ActiveBackgroundImageVAlignMode = (ApVerticalAlignmentMode)Enum.Parse(typeof(ApVerticalAlignmentMode), value, true); }
        }

        [DataMember]
        private string HoverBackgroundImageStyle
        {
            get { return Enum.GetName(typeof(ApArrangementMode), HoverBackgroundImageStyleMode); }
            set { HoverBackgroundImageStyleMode = (ApArrangementMode)Enum.Parse(typeof(ApArrangementMode), value, true); }
        }

        [DataMember]
        private string HoverBackgroundImageHAlign
        {
            get { return Enum.GetName(typeof(ApHorizontalAlignmentMode), HoverBackgroundImageHAlignMode); }
            set { HoverBackgroundImageHAlignMode = (ApHorizontalAlignmentMode)Enum.Parse(typeof(ApHorizontalAlignmentMode), value, true); }
        }

        [DataMember]
        private string HoverBackgroundImageVAlign
        {
            get { return Enum.GetName(typeof(ApVerticalAlignmentMode), HoverBackgroundImageVAlignMode); }
            set { HoverBackgroundImageVAlignMode = (ApVerticalAlignmentMode)Enum.Parse(typeof(ApVerticalAlignmentMode), value, true); }
        }

        /// <summary>
        /// Shape, TextLineFormat and Preview make the same name round trip for their modes.
        /// </summary>
        [DataMember]
        private string Shape
        {
            get { return Enum.GetName(typeof(ApShapeMode), ShapeMode); }
            set { ShapeMode = (ApShapeMode)Enum.Parse(typeof(ApShapeMode), value, true); }
        }

        [DataMember]
        private string TextLineFormat
        {
            get { return Enum.GetName(typeof(ApLineFormatMode), TextLineFormatMode); }
            set { TextLineFormatMode = (ApLineFormatMode)Enum.Parse(typeof(ApLineFormatMode), value, true); }
        }

        [DataMember]
        private string Preview
        {
            get { return Enum.GetName(typeof(ApPreviewMode), PreviewMode); }
            set { PreviewMode = (ApPreviewMode)Enum.Parse(typeof(ApPreviewMode), value, true); }
        }
        #endregion
    }
}
