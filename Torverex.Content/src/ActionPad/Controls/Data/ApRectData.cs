/*
 * Base data for rectangular controls: z-order, visibility, and left, top, width and height stored
 * as integers. The four coordinates are serialized through private int properties. The public
 * Size2D properties pair them for callers and convert back to int when written.
 */
using System;
using System.Runtime.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
	[DataContract]
	public class ApRectData : ApBaseData
	{
		private int _zindex;

		private int _left;

		private int _top;

		private int _width;

		private int _height;

		private bool _isVisible;

		/// <summary>
		/// Size2D is reused as a point: Width carries left and Height carries top.
		/// </summary>
		public Size2D LeftTopPosition
		{
			get
			{
				return new Size2D(_left, _top);
			}
			// Convert.ToInt32 rounds a floating value to the nearest integer with halves going to
			// even, so 10.5 becomes 10 and 11.5 becomes 12. A value outside the int range throws
			// OverflowException.
			set
			{
				_left = Convert.ToInt32(value.Width);
				_top = Convert.ToInt32(value.Height);
			}
		}

		public Size2D WidthHeightSize
		{
			get
			{
				return new Size2D(_width, _height);
			}
			set
			{
				_width = Convert.ToInt32(value.Width);
				_height = Convert.ToInt32(value.Height);
			}
		}

		[DataMember]
		public int ZIndex
		{
			get
			{
				return _zindex;
			}
			set
			{
				_zindex = value;
			}
		}

		[DataMember]
		private int Left
		{
			get
			{
				return _left;
			}
			set
			{
				_left = value;
			}
		}

		[DataMember]
		private int Top
		{
			get
			{
				return _top;
			}
			set
			{
				_top = value;
			}
		}

		[DataMember]
		private int Width
		{
			get
			{
				return _width;
			}
			set
			{
				_width = value;
			}
		}

		[DataMember]
		private int Height
		{
			get
			{
				return _height;
			}
			set
			{
				_height = value;
			}
		}

		[DataMember]
		public bool IsVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				_isVisible = value;
			}
		}
	}
}
