using System.Linq;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
	/// <summary>
	/// Design-time editor for the colour wheel: the same properties as the plain picker, plus
	/// border colour, ring width and preview, kept in step with ApColorPickerWheelData.
	/// </summary>
	internal class ApColorPickerWheelViewModel : ApBaseViewModel<ApColorPickerWheelData>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ApColorPickerWheelViewModel"/> class.
		/// </summary>
		/// <param name="designTimeContentObject">The design time content object.</param>
		public ApColorPickerWheelViewModel(DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadPropertyControl, global::Torverex.Content.MediaLibrary.MediaManager mediaManager)
			: base(designTimeContentObject, actionPadPropertyControl, mediaManager)
		{

		}

		#region "Methods"

		/// <summary>
		/// Updates a property from json.
		/// </summary>
		public override void UpdatePropertyFromJson(string json)
		{
			base.UpdatePropertyFromJson(json);

			// Data is replaced wholesale here, after the base call, so no earlier state on Data
			// carries over.
			var apColorPickerWheelData = JsonHelper.Deserialize<ApColorPickerWheelData>(json);
			Data = apColorPickerWheelData;

			// Default, Background and Border are each dereferenced without a null check, so the
			// JSON must include all three objects.
			Spec.SetPropertyValue(ApBasicColorPicker.PropertyColor, apColorPickerWheelData.Default.Color);
			Spec.SetPropertyValue(ApBasicColorPicker.PropertyHsv, apColorPickerWheelData.HsvColor);
			Spec.SetPropertyValue(ApBasicColorPicker.PropertyBackground, apColorPickerWheelData.Background.Gradient);
			Spec.SetPropertyValue(ApBasicColorPicker.PropertyShape, apColorPickerWheelData.ShapeMode);
			// With no action id, or an id the property control cannot resolve, the spec's linked
			// action is left as it was.
			if (!string.IsNullOrEmpty(apColorPickerWheelData.ActionGuidRgb))
			{
				var action = ActionPadPropertyControl.GetColorActionObject(apColorPickerWheelData.ActionGuidRgb);
				if (action != null)
					Spec.SetPropertyValue(ApAdvanceColorPicker.PropertyMaptoRgb, action);
			}
			// The wheel-only values are pushed last, after the values shared with the plain
			// picker.
			Spec.SetPropertyValue(ApAdvanceColorPickerWheel.PropertyBorderColor, apColorPickerWheelData.Border.Color);
			Spec.SetPropertyValue(ApAdvanceColorPickerWheel.PropertyRingWidth, apColorPickerWheelData.RingWidth);
			Spec.SetPropertyValue(ApAdvanceColorPickerWheel.PropertyShowPreview, apColorPickerWheelData.ShowPreview);
		}

		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="property">The property.</param>
		protected override void OnPropertyChanged(DesignTimeProperty property)
		{
			// Each branch casts to the value type tied to its description; a mismatch throws
			// InvalidCastException.
			base.OnPropertyChanged(property);

			if (property.Description == ApBasic.PropertyId)
			{
				UpdateId(((DesignTimeProperty<string>)property).Value);
			}
			else if (property.Description == ApBasic.PropertyParentId)
			{
				UpdateParentId(((DesignTimeProperty<string>)property).Value);
			}
			else if (property.Description == ApBasic.PropertyTag)
			{
				UpdateTag(((DesignTimeProperty<string>)property).Value);
			}
			else if (property.Description == ApRect.PropertyZIndex)
			{
				UpdateZIndex(((DesignTimeProperty<int>)property).Value);
			}
			else if (property.Description == ApRect.PropertyVisible)
			{
				UpdateVisible(((DesignTimeProperty<bool>)property).Value);
			}
			else if (property.Description == BaseContentClass.PropertyIdentifier)
			{
				UpdateActionPadId(((DesignTimeProperty<string>)property).Value);
			}
			else if (property.Description == BaseContentClass.PropertyDisplayName)
			{
				UpdateActionPadDisplayName(((DesignTimeProperty<string>)property).Value);
			}
			else if (property.Description == ApRect.PropertyPosition)
			{
				UpdatePosition(((DesignTimeProperty<Size2D>)property).Value);
			}
			else if (property.Description == ApRect.PropertySize)
			{
				UpdateSize(((DesignTimeProperty<Size2D>)property).Value);
			}
			else if (property.Description == ApBasicColorPicker.PropertyColor)
			{
				UpdateColor(((DesignTimeProperty<ProPhotoColor>)property).Value);
			}
			else if (property.Description == ApBasicColorPicker.PropertyHsv)
			{
				UpdateHsv(((DesignTimeProperty<string>)property).Value);
			}
			else if (property.Description == ApAdvanceColorPicker.PropertyMaptoRgb)
			{
				// The spec holds a ColorActionObject, and it is passed on to the ApActionObject
				// parameter.
				UpdateMapToRgb(((DesignTimeProperty<ColorActionObject>)property).Value);
			}
			else if (property.Description == ApBasicColorPicker.PropertyBackground)
			{
				UpdateBackground(((DesignTimeProperty<ProPhotoGradient>)property).Value);
			}
			else if (property.Description == ApBasicColorPicker.PropertyShape)
			{
				UpdateShape(((DesignTimeProperty<ApColorPickerShapeMode>)property).Value);
			}
			else if (property.Description == ApAdvanceColorPickerWheel.PropertyBorderColor)
			{
				UpdateBorderColor(((DesignTimeProperty<ProPhotoColor>)property).Value);
			}
			else if (property.Description == ApAdvanceColorPickerWheel.PropertyRingWidth)
			{
				UpdateRingWidth(((DesignTimeProperty<int>)property).Value);
			}
			else if (property.Description == ApAdvanceColorPickerWheel.PropertyShowPreview)
			{
				UpdatePreview(((DesignTimeProperty<bool>)property).Value);
			}

			// Fires after every change, whether or not a branch handled it, carrying the JSON for
			// the whole control.
			FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
		}

		/// <summary>
		/// Loads the default property.
		/// </summary>
		protected override void LoadDefaultProperty()
		{
			// Fills Data from the spec in the same order as the branches in OnPropertyChanged,
			// with the wheel-only values last; nothing is reported from here.
			base.LoadDefaultProperty();

			UpdateId(Spec.GetPropertyValue<string>(ApBasic.PropertyId));
			UpdateParentId(Spec.GetPropertyValue<string>(ApBasic.PropertyParentId));
			UpdateTag(Spec.GetPropertyValue<string>(ApBasic.PropertyTag));
			UpdateZIndex(Spec.GetPropertyValue<int>(ApRect.PropertyZIndex));
			UpdateVisible(Spec.GetPropertyValue<bool>(ApRect.PropertyVisible));
			UpdateActionPadId(Spec.GetPropertyValue<string>(BaseContentClass.PropertyIdentifier));
			UpdateActionPadDisplayName(Spec.GetPropertyValue<string>(BaseContentClass.PropertyDisplayName));
			UpdatePosition(Spec.GetPropertyValue<Size2D>(ApRect.PropertyPosition));
			UpdateSize(Spec.GetPropertyValue<Size2D>(ApRect.PropertySize));
			UpdateColor(Spec.GetPropertyValue<ProPhotoColor>(ApBasicColorPicker.PropertyColor));
			UpdateHsv(Spec.GetPropertyValue<string>(ApBasicColorPicker.PropertyHsv));
			UpdateMapToRgb(Spec.GetPropertyValue<ColorActionObject>(ApAdvanceColorPicker.PropertyMaptoRgb));
			UpdateBackground(Spec.GetPropertyValue<ProPhotoGradient>(ApBasicColorPicker.PropertyBackground));
			UpdateShape(Spec.GetPropertyValue<ApColorPickerShapeMode>(ApBasicColorPicker.PropertyShape));
			UpdateBorderColor(Spec.GetPropertyValue<ProPhotoColor>(ApAdvanceColorPickerWheel.PropertyBorderColor));
			UpdateRingWidth(Spec.GetPropertyValue<int>(ApAdvanceColorPickerWheel.PropertyRingWidth));
			UpdatePreview(Spec.GetPropertyValue<bool>(ApAdvanceColorPickerWheel.PropertyShowPreview));
		}

		/// <summary>
		/// Updates the identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		private void UpdateId(string id)
		{
			Data.ID = id;
		}

		/// <summary>
		/// Updates the parent identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		private void UpdateParentId(string id)
		{
			Data.ParentID = id;
		}

		/// <summary>
		/// Updates the z-index.
		/// </summary>
		/// <param name="index">The index.</param>
		private void UpdateZIndex(int index)
		{
			Data.ZIndex = index;
		}

		/// <summary>
		/// Updates the visible.
		/// </summary>
		/// <param name="visible">if set to <c>true</c> [visible].</param>
		private void UpdateVisible(bool visible)
		{
			Data.IsVisible = visible;
		}

		/// <summary>
		/// Updates the tag.
		/// </summary>
		/// <param name="tag">The tag.</param>
		private void UpdateTag(string tag)
		{
			Data.Tag = tag;
		}

		/// <summary>
		/// Updates the action pad id.
		/// </summary>
		/// <param name="id">The identifier.</param>
		private void UpdateActionPadId(string id)
		{
			Data.ActionPadID = id;
		}

		/// <summary>
		/// Updates the action pad display name.
		/// </summary>
		/// <param name="name">The name.</param>
		private void UpdateActionPadDisplayName(string name)
		{
			Data.ActionPadDisplayName = name;
		}

		/// <summary>
		/// Updates the position.
		/// </summary>
		/// <param name="pos">The position.</param>
		private void UpdatePosition(Size2D pos)
		{
			Data.LeftTopPosition = pos;
		}

		/// <summary>
		/// Updates the size.
		/// </summary>
		/// <param name="si">The si.</param>
		private void UpdateSize(Size2D si)
		{
			Data.WidthHeightSize = si;
		}

		/// <summary>
		/// Updates the color.
		/// </summary>
		/// <param name="crColor">Color of the cr.</param>
		private void UpdateColor(ProPhotoColor crColor)
		{
			Data.SetDefault(crColor);
		}

		/// <summary>
		/// Updates the HSV color.
		/// </summary>
		/// <param name="hsv">The HSV color.</param>
		private void UpdateHsv(string hsv)
		{
			Data.HsvColor = hsv;
		}

		/// <summary>
		/// Updates the border color.
		/// </summary>
		/// <param name="crColor">The border color.</param>
		private void UpdateBorderColor(ProPhotoColor crColor)
		{
			// Goes through SetBorder, so Data decides how the colour is stored inside Border.
			Data.SetBorder(crColor);
		}

		/// <summary>
		/// Updates the Color behavior.
		/// </summary>
		/// <param name="actionObject">the action object.</param>
		private void UpdateMapToRgb(ApActionObject actionObject)
		{
			Data.SetMapToRgb(actionObject);
		}

		/// <summary>
		/// Updates the background.
		/// </summary>
		/// <param name="crGradient">The cr gradient.</param>
		private void UpdateBackground(ProPhotoGradient crGradient)
		{
			Data.SetBackground(crGradient);
		}

		/// <summary>
		/// Updates the shape.
		/// </summary>
		/// <param name="mode">The mode.</param>
		private void UpdateShape(ApColorPickerShapeMode mode)
		{
			Data.ShapeMode = mode;
		}

		/// <summary>
		/// Updates the preview.
		/// </summary>
		/// <param name="preview">if set to <c>true</c> [preview].</param>
		private void UpdatePreview(bool preview)
		{
			Data.ShowPreview = preview;
		}

		/// <summary>
		/// Updates the width of the ring.
		/// </summary>
		/// <param name="width">The width.</param>
		private void UpdateRingWidth(int width)
		{
			// The width is stored exactly as given, with no range check here.
			Data.RingWidth = width;
		}
		#endregion
	}
}
