/*
 * Serializable data for a text label laid out as a rectangle: text, font, colors, border,
 * background gradient, alignment, line format and padding. The enum settings are not data members;
 * private string properties carry them by name and parse them case-insensitively. TextPadding is a
 * non-serialized Thickness2D whose setter copies its four sides into the private Padding, so
 * Padding is what gets serialized. The constructor creates Padding, Background and TextColor,
 * while Border stays null until SetBorder or an assignment.
 */
using System;
using System.Runtime.Serialization;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
	[DataContract]
	public class ApLabelData : ApRectData
	{
		/// <summary>
		/// Not serialized and not rebuilt from Padding, so after the data is read it holds
		/// default(Thickness2D) even when Padding has values.
		/// </summary>
		private Thickness2D _textPadding;

		private string _text;

		private string _fontFamily;

		private bool _bold;

		private bool _italic;

		private ApColor _textColor;

		private ApShapeMode _shapeMode;

		private ApHorizontalAlignmentMode _textHAlignMode;

		private ApVerticalAlignmentMode _textVAlignMode;

		private ApLineFormatMode _textLineFormatMode;

		private bool _isEllipsis;

		private ApThickness _padding;

		private ApColor _border;

		private ApGradient _background;

		private int _fontSize;

		public Thickness2D TextPadding
		{
			get
			{
				return _textPadding;
			}
			// Sides are copied only when the value differs, so setting the current thickness again
			// leaves Padding untouched. Padding must already exist here, or the first side
			// assignment throws.
			set
			{
				if (_textPadding != value)
				{
					_textPadding = value;
					_ = _textPadding;
					Padding.Left = _textPadding.Left;
					Padding.Top = _textPadding.Top;
					Padding.Right = _textPadding.Right;
					Padding.Bottom = _textPadding.Bottom;
				}
			}
		}

		[DataMember]
		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
			}
		}

		[DataMember]
		public string FontFamily
		{
			get
			{
				return _fontFamily;
			}
			set
			{
				_fontFamily = value;
			}
		}

		[DataMember]
		public bool BoldText
		{
			get
			{
				return _bold;
			}
			set
			{
				_bold = value;
			}
		}

		[DataMember]
		public bool Italic
		{
			get
			{
				return _italic;
			}
			set
			{
				_italic = value;
			}
		}

		[DataMember]
		public ApColor TextColor
		{
			get
			{
				return _textColor;
			}
			set
			{
				_textColor = value;
			}
		}

		public ApShapeMode ShapeMode
		{
			get
			{
				return _shapeMode;
			}
			set
			{
				_shapeMode = value;
			}
		}

		public ApHorizontalAlignmentMode TextHAlignMode
		{
			get
			{
				return _textHAlignMode;
			}
			set
			{
				_textHAlignMode = value;
			}
		}

		public ApVerticalAlignmentMode TextVAlignMode
		{
			get
			{
				return _textVAlignMode;
			}
			set
			{
				_textVAlignMode = value;
			}
		}

		public ApLineFormatMode TextLineFormatMode
		{
			get
			{
				return _textLineFormatMode;
			}
			set
			{
				_textLineFormatMode = value;
			}
		}

		[DataMember]
		public bool IsEllipsis
		{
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
		/// Private, so it changes only through the TextPadding setter or the serializer.
		/// </summary>
		[DataMember]
		private ApThickness Padding
		{
			get
			{
				return _padding;
			}
			set
			{
				_padding = value;
			}
		}

		[DataMember]
		public ApColor Border
		{
			get
			{
				return _border;
			}
			set
			{
				_border = value;
			}
		}

		[DataMember]
		public ApGradient Background
		{
			get
			{
				return _background;
			}
			set
			{
				_background = value;
			}
		}

		[DataMember]
		public int FontSize
		{
			get
			{
				return _fontSize;
			}
			set
			{
				_fontSize = value;
			}
		}

		/// <summary>
		/// Enum.Parse throws on null or on an unknown name; the three alignment and format
		/// properties below behave the same way.
		/// </summary>
		[DataMember]
		private string Shape
		{
			get
			{
				return Enum.GetName(typeof(ApShapeMode), ShapeMode);
			}
			set
			{
				ShapeMode = (ApShapeMode)Enum.Parse(typeof(ApShapeMode), value, ignoreCase: true);
			}
		}

		[DataMember]
		private string TextHAlign
		{
			get
			{
				return Enum.GetName(typeof(ApHorizontalAlignmentMode), TextHAlignMode);
			}
			set
			{
				TextHAlignMode = (ApHorizontalAlignmentMode)Enum.Parse(typeof(ApHorizontalAlignmentMode), value, ignoreCase: true);
			}
		}

		[DataMember]
		private string TextVAlign
		{
			get
			{
				return Enum.GetName(typeof(ApVerticalAlignmentMode), TextVAlignMode);
			}
			set
			{
				TextVAlignMode = (ApVerticalAlignmentMode)Enum.Parse(typeof(ApVerticalAlignmentMode), value, ignoreCase: true);
			}
		}

		[DataMember]
		private string TextLineFormat
		{
			get
			{
				return Enum.GetName(typeof(ApLineFormatMode), TextLineFormatMode);
			}
			set
			{
				TextLineFormatMode = (ApLineFormatMode)Enum.Parse(typeof(ApLineFormatMode), value, ignoreCase: true);
			}
		}

		/// <summary>
		/// The field is set directly rather than through the setter, because the setter writes into
		/// Padding, which does not exist until the next line.
		/// </summary>
		public ApLabelData()
		{
			_textPadding = default(Thickness2D);
			Padding = new ApThickness();
			Background = new ApGradient();
			TextColor = new ApColor();
		}

		public void SetBackground(ProPhotoGradient gradient)
		{
			if (Background == null)
			{
				Background = new ApGradient();
			}
			Background.Gradient = gradient;
		}

		/// <summary>
		/// Creates a missing TextColor first, so a null color wrapper never blocks the assignment.
		/// </summary>
		public void SetTextColor(ProPhotoColor color)
		{
			if (TextColor == null)
			{
				TextColor = new ApColor();
			}
			TextColor.Color = color;
		}

		/// <summary>
		/// The constructor does not create Border, so the first call normally makes the wrapper
		/// before setting its color.
		/// </summary>
		public void SetBorder(ProPhotoColor color)
		{
			if (Border == null)
			{
				Border = new ApColor();
			}
			Border.Color = color;
		}
	}
}
