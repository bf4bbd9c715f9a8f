/*
 * Serializable data for a color picker control laid out as a rectangle: a default color, a
 * background gradient, a shape mode and string fields that tie the picker to an action object. The
 * shape enum is not a data member itself; a private string property carries it by name and parses
 * it back case-insensitively. SetMapToRgb fills the two mapping strings from an action object's
 * spec, and IsMappedToContentObject reports whether that mapping is present. The Set helpers
 * create a missing wrapper before assigning the color or gradient.
 */
using System;
using System.Runtime.Serialization;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
	[DataContract]
	public class ApColorPickerData : ApRectData
	{
		private ApColor _default;

		private string _actionGuidRgb;

		private string _actionKeyRgb;

		private string _colorRequest;

		private string _hsvRequest;

		private string _hsvColor;

		private ApColorPickerShapeMode _shapeMode;

		private ApGradient _background;

		[DataMember]
		public ApColor Default
		{
			get
			{
				return _default;
			}
			set
			{
				_default = value;
			}
		}

		[DataMember]
		public string ActionGuidRgb
		{
			get
			{
				return _actionGuidRgb;
			}
			set
			{
				_actionGuidRgb = value;
			}
		}

		[DataMember]
		public string ActionKeyRgb
		{
			get
			{
				return _actionKeyRgb;
			}
			set
			{
				_actionKeyRgb = value;
			}
		}

		[DataMember]
		public string ColorRequest
		{
			get
			{
				return _colorRequest;
			}
			set
			{
				_colorRequest = value;
			}
		}

		[DataMember]
		public string HsvRequest
		{
			get
			{
				return _hsvRequest;
			}
			set
			{
				_hsvRequest = value;
			}
		}

		[DataMember]
		public string HsvColor
		{
			get
			{
				return _hsvColor;
			}
			set
			{
				_hsvColor = value;
			}
		}

		public ApColorPickerShapeMode ShapeMode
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

		/// <summary>
		/// Enum.Parse throws on a null value or on a name that matches no member, so bad shape text
		/// fails when the data is read.
		/// </summary>
		[DataMember]
		private string Shape
		{
			get
			{
				return Enum.GetName(typeof(ApColorPickerShapeMode), ShapeMode);
			}
			set
			{
				ShapeMode = (ApColorPickerShapeMode)Enum.Parse(typeof(ApColorPickerShapeMode), value, ignoreCase: true);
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

		public ApColorPickerData()
		{
			Background = new ApGradient();
			Default = new ApColor();
		}

		/// <summary>
		/// Both strings are cleared first, so a null object or a null Spec leaves the picker
		/// unmapped. Example: a spec whose Type.Name is "Light" and whose ID prints as g gives the
		/// key "Light_g_", trailing underscore included.
		/// </summary>
		public void SetMapToRgb(ApActionObject actionObject)
		{
			ActionGuidRgb = "";
			ActionKeyRgb = "";
			if (actionObject?.Spec != null)
			{
				ActionGuidRgb = actionObject.Spec.ID.ToString();
				ActionKeyRgb = actionObject.Spec.Type.Name + "_" + ActionGuidRgb + "_";
			}
		}

		/// <summary>
		/// Only ActionGuidRgb is tested, so after SetMapToRgb(null) it is "" and this returns
		/// false.
		/// </summary>
		public bool IsMappedToContentObject()
		{
			return !string.IsNullOrWhiteSpace(ActionGuidRgb);
		}

		/// <summary>
		/// ApGradient.Gradient ignores null, so passing null keeps the current gradient, which
		/// starts as the single black stop from the ApGradient constructor.
		/// </summary>
		public void SetBackground(ProPhotoGradient gradient)
		{
			if (Background == null)
			{
				Background = new ApGradient();
			}
			Background.Gradient = gradient;
		}

		public void SetDefault(ProPhotoColor color)
		{
			if (Default == null)
			{
				Default = new ApColor();
			}
			Default.Color = color;
		}
	}
}
