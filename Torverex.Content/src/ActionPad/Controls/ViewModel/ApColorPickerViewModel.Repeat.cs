/*
 * Keeps a color picker control's design-time property sheet (Spec) and its serializable data
 * object (Data) in step, in both directions. LoadDefaultProperty copies every handled Spec
 * property into Data. OnPropertyChanged copies only the property that changed and then raises a
 * content-updated notification with the ID, JSON and parent ID. UpdatePropertyFromJson replaces
 * Data with a deserialized object and pushes its values back into Spec. All three routes go
 * through the same private setters. A new property therefore needs a branch in OnPropertyChanged,
 * a line in LoadDefaultProperty and, to round-trip, a line in UpdatePropertyFromJson.
 */
using System.Linq;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
	/// <summary>
	/// Data, Spec and ActionPadPropertyControl come from ApBaseViewModel; the generic argument
	/// fixes Data's type as ApColorPickerData.
	/// </summary>
	internal class ApColorPickerViewModel : ApBaseViewModel<ApColorPickerData>
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="ApColorPickerViewModel"/> class.
		/// </summary>
		/// <param name="designTimeContentObject">The design time content object.</param>
		public ApColorPickerViewModel(DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadPropertyControl, global::Torverex.Content.MediaLibrary.MediaManager mediaManager)
			: base(designTimeContentObject, actionPadPropertyControl, mediaManager)
		{

		}

		#region "Methods"

		/// <summary>
        /// Updates a property from json.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            // The base handling runs first, before Data is replaced below.
            base.UpdatePropertyFromJson(json);

            // Data is replaced as a whole object, not merged field by field, so values written
            // earlier through the Update methods give way to what the JSON carries.
            var apColorPickerData = JsonHelper.Deserialize<ApColorPickerData>(json);
            Data = apColorPickerData;

            // Color and background are read from nested members (Default.Color,
            // Background.Gradient), whereas the reverse path writes them through SetDefault and
            // SetBackground rather than by plain assignment.
            Spec.SetPropertyValue(ApBasicColorPicker.PropertyColor, apColorPickerData.Default.Color);
            Spec.SetPropertyValue(ApBasicColorPicker.PropertyBackground, apColorPickerData.Background.Gradient);
			Spec.SetPropertyValue(ApBasicColorPicker.PropertyShape, apColorPickerData.ShapeMode);
			Spec.SetPropertyValue(ApBasicColorPicker.PropertyHsv, apColorPickerData.HsvColor);
			// The RGB mapping is held in the JSON only as a GUID string and is resolved to an
			// action object through ActionPadPropertyControl. A null or empty GUID, or one the
			// lookup returns null for, leaves the Spec's MaptoRgb value as it was.
			if (!string.IsNullOrEmpty(apColorPickerData.ActionGuidRgb))
			{
				var action = ActionPadPropertyControl.GetColorActionObject(apColorPickerData.ActionGuidRgb);
				if(action != null)
					Spec.SetPropertyValue(ApAdvanceColorPicker.PropertyMaptoRgb, action);
			}
        }

		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="property">The property.</param>
		protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);

            // Dispatch is on the property's Description, and the first match wins. Each cast must
            // match the property's value type: for example, ZIndex must arrive as
            // DesignTimeProperty<int>, or the cast throws InvalidCastException.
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
				// The value is read as ColorActionObject but UpdateMapToRgb takes an
				// ApActionObject, so it is converted to that type on the way in.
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


            // This runs for every change, including descriptions with no branch above. It comes
            // after the branch, so a changed ID or parent ID is already in Data when it is
            // reported.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }

        /// <summary>
        /// Loads the default property.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            // The base defaults load first. Each Spec value is then copied into Data in the same
            // order as the OnPropertyChanged branches. Unlike OnPropertyChanged, this path raises
            // no content-updated notification.
            base.LoadDefaultProperty();

            UpdateId(Spec.GetPropertyValue<string>(ApBasic.PropertyId));
            UpdateParentId(Spec.GetPropertyValue<string>(ApBasic.PropertyParentId));
            UpdateTag(Spec.GetPropertyValue<string>(ApBasic.PropertyTag));
            UpdateZIndex(Spec.GetPropertyValue<int>(ApRect.PropertyZIndex));
            UpdateVisible(Spec.GetPropertyValue<bool>(ApRect.PropertyVisible));
            UpdateActionPadId(Spec.GetPropertyValue<string>(BaseContentClass.PropertyIdentifier));
            UpdateActionPadDisplayName(Spec.GetPropertyValue<string>(BaseContentClass.PropertyDisplayName));
            // Position is carried as a Size2D whose pair of values is stored as the control's
            // left-top corner.
            UpdatePosition(Spec.GetPropertyValue<Size2D>(ApRect.PropertyPosition));
            UpdateSize(Spec.GetPropertyValue<Size2D>(ApRect.PropertySize));
            UpdateColor(Spec.GetPropertyValue<ProPhotoColor>(ApBasicColorPicker.PropertyColor));
            UpdateHsv(Spec.GetPropertyValue<string>(ApBasicColorPicker.PropertyHsv));
			UpdateMapToRgb(Spec.GetPropertyValue<ColorActionObject>(ApAdvanceColorPicker.PropertyMaptoRgb));
            UpdateBackground(Spec.GetPropertyValue<ProPhotoGradient>(ApBasicColorPicker.PropertyBackground));
            UpdateShape(Spec.GetPropertyValue<ApColorPickerShapeMode>(ApBasicColorPicker.PropertyShape));
        }

        /// <summary>
        /// Updates the identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        private void UpdateId(string id)
        {
            // These setters are plain assignments with no checks, so nulls and out-of-range values
            // are stored unchanged.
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
            // The color goes through SetDefault rather than an assignment; UpdatePropertyFromJson
            // reads it back from Data.Default.Color.
            Data.SetDefault(crColor);
        }

        /// <summary>
        /// Updates the HSV color.
        /// </summary>
        /// <param name="crColor">Color of the cr.</param>
        private void UpdateHsv(string crColor)
        {
            Data.HsvColor = crColor;
        }

		/// <summary>
		/// Updates the Color behavior.
		/// </summary>
		/// <param name="actionObject">the action object.</param>
		private void UpdateMapToRgb(ApActionObject actionObject)
		{
			// The parameter is typed as ApActionObject, while both callers supply a
			// ColorActionObject.
			Data.SetMapToRgb(actionObject);
		}

		/// <summary>
		/// Updates the background.
		/// </summary>
		/// <param name="crGradient">The cr gradient.</param>
		private void UpdateBackground(ProPhotoGradient crGradient)
        {
            // The gradient goes through SetBackground; UpdatePropertyFromJson reads it back from
            // Data.Background.Gradient.
            Data.SetBackground(crGradient);
        }

		/// <summary>
		/// Updates the shape.
		/// </summary>
		/// <param name="mode">The mode.</param>
		private void UpdateShape(ApColorPickerShapeMode mode)
		{
			// The shape is stored directly as the enum value taken from the Spec or the property
			// change.
			Data.ShapeMode = mode;
		}
		#endregion
	}
}
