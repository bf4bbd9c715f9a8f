/*
 * Extends the color picker data with a wheel's border color, ring width and preview flag, all
 * serialized. The constructor and SetBorder make sure Border exists before its color is set.
 */
using System.Runtime.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
	[DataContract]
	public class ApColorPickerWheelData : ApColorPickerData
	{
		private ApColor _border;

		private int _ringWidth;

		private bool _showFeedback;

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
		public int RingWidth
		{
			get
			{
				return _ringWidth;
			}
			set
			{
				_ringWidth = value;
			}
		}

		/// <summary>
		/// Backed by _showFeedback but serialized under the property name ShowPreview.
		/// </summary>
		[DataMember]
		public bool ShowPreview
		{
			get
			{
				return _showFeedback;
			}
			set
			{
				_showFeedback = value;
			}
		}

		public ApColorPickerWheelData()
		{
			Border = new ApColor();
		}

		public void SetBorder(ProPhotoColor crColor)
		{
			if (Border == null)
			{
				Border = new ApColor();
			}
			Border.Color = crColor;
		}
	}
}
