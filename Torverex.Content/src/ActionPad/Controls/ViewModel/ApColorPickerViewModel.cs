/*
 * Keeps a color picker's serializable data object and its design-time property spec in step, in
 * both directions. UpdatePropertyFromJson replaces Data with the deserialized JSON and copies its
 * values into Spec. OnPropertyChanged copies one edited spec property into Data and then raises a
 * script content update, while LoadDefaultProperty copies every handled spec property into Data at
 * once. All per-field writes to Data here go through the private setters, so a new property needs
 * a branch in OnPropertyChanged, a line in LoadDefaultProperty and, if it comes from JSON, a write
 * in UpdatePropertyFromJson.
 */
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Content.MediaLibrary;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    internal sealed class ApColorPickerViewModel : ApBaseViewModel<ApColorPickerData>
    {
        public ApColorPickerViewModel(DesignTimeContentObject contentItem, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
            : base(contentItem, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// The base handling runs first, and then a fresh data object from the JSON replaces Data.
        /// Default and Background are read from the deserialized object without a null check, so
        /// the JSON must yield both.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);

            var obj = JsonHelper.Deserialize<ApColorPickerData>(json);
            Data = obj;

            Spec.SetPropertyValue(ApBasicColorPicker.PropertyColor, obj.Default.Color);
            Spec.SetPropertyValue(ApBasicColorPicker.PropertyBackground, obj.Background.Gradient);
            Spec.SetPropertyValue(ApBasicColorPicker.PropertyShape, obj.ShapeMode);
            Spec.SetPropertyValue(ApBasicColorPicker.PropertyHsv, obj.HsvColor);

            // The JSON holds the map-to-RGB action only as a guid string, which is resolved to a
            // color action object through the property control. An empty guid or a null lookup
            // result leaves the spec's current map-to-RGB value as it was.
            if (!string.IsNullOrEmpty(obj.ActionGuidRgb))
            {
                var colorAction = ActionPadPropertyControl.GetColorActionObject(obj.ActionGuidRgb);
                if (colorAction != null)
                {
                    Spec.SetPropertyValue(ApAdvanceColorPicker.PropertyMaptoRgb, colorAction);
                }
            }
        }

        /// <summary>
        /// Dispatches on the property's description to the matching setter. The cast in each branch
        /// must fit the property's value type, or it throws InvalidCastException, and a description
        /// with no branch changes nothing in Data.
        /// </summary>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Description == ApBasic.PropertyId)
            {
                SetId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyParentId)
            {
                SetParentId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyTag)
            {
                SetTag(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApRect.PropertyZIndex)
            {
                SetZIndex(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                SetVisible(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                SetActionPadId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                SetActionPadDisplayName(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApRect.PropertyPosition)
            {
                SetPosition(((DesignTimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                SetWidthHeight(((DesignTimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApBasicColorPicker.PropertyColor)
            {
                SetDefaultColor(((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApBasicColorPicker.PropertyHsv)
            {
                SetHsvColor(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApAdvanceColorPicker.PropertyMaptoRgb)
            {
                SetActionMaptoRgb(((DesignTimeProperty<ColorActionObject>)property).Value);
            }
            else if (property.Description == ApBasicColorPicker.PropertyBackground)
            {
                SetBackground(((DesignTimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApBasicColorPicker.PropertyShape)
            {
                SetShapeMode(((DesignTimeProperty<ApColorPickerShapeMode>)property).Value);
            }

            // Raised for every property change, handled or not. It runs after the branch, so an
            // edit to the id or parent id is already in the values passed along.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }

        /// <summary>
        /// After the base defaults load, copies the spec's current value of each property that
        /// OnPropertyChanged handles into Data. Unlike OnPropertyChanged, it raises no content
        /// update itself.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            base.LoadDefaultProperty();

            SetId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyId));
            SetParentId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyParentId));
            SetTag(Spec.GetPropertyValue<string, string>(ApBasic.PropertyTag));

            SetZIndex(Spec.GetPropertyValue<int, int>(ApRect.PropertyZIndex));
            SetVisible(Spec.GetPropertyValue<bool, bool>(ApRect.PropertyVisible));

            SetActionPadId(Spec.GetPropertyValue<string, string>(BaseContentClass.PropertyIdentifier));
            SetActionPadDisplayName(Spec.GetPropertyValue<string, string>(BaseContentClass.PropertyDisplayName));
            SetPosition(Spec.GetPropertyValue<Size2D, Size2D>(ApRect.PropertyPosition));
            SetWidthHeight(Spec.GetPropertyValue<Size2D, Size2D>(ApRect.PropertySize));
            SetDefaultColor(Spec.GetPropertyValue<ProPhotoColor, ProPhotoColor>(ApBasicColorPicker.PropertyColor));
            SetHsvColor(Spec.GetPropertyValue<string, string>(ApBasicColorPicker.PropertyHsv));
            SetActionMaptoRgb(Spec.GetPropertyValue<ColorActionObject, ColorActionObject>(ApAdvanceColorPicker.PropertyMaptoRgb));
            SetBackground(Spec.GetPropertyValue<ProPhotoGradient, ProPhotoGradient>(ApBasicColorPicker.PropertyBackground));
            SetShapeMode(Spec.GetPropertyValue<ApColorPickerShapeMode, ApColorPickerShapeMode>(ApBasicColorPicker.PropertyShape));
        }

        /// <summary>
        /// Each setter writes into whatever object Data holds now, so after UpdatePropertyFromJson
        /// replaces Data they change the deserialized instance.
        /// </summary>
        private void SetId(string id)
        {
            Data.ID = id;
        }

        private void SetParentId(string parentId)
        {
            Data.ParentID = parentId;
        }

        private void SetZIndex(int zIndex)
        {
            Data.ZIndex = zIndex;
        }

        private void SetVisible(bool visible)
        {
            Data.IsVisible = visible;
        }

        private void SetTag(string tag)
        {
            Data.Tag = tag;
        }

        private void SetActionPadId(string actionPadId)
        {
            Data.ActionPadID = actionPadId;
        }

        private void SetActionPadDisplayName(string actionPadDisplayName)
        {
            Data.ActionPadDisplayName = actionPadDisplayName;
        }

        private void SetPosition(Size2D position)
        {
            Data.LeftTopPosition = position;
        }

        private void SetWidthHeight(Size2D widthHeight)
        {
            Data.WidthHeightSize = widthHeight;
        }

        /// <summary>
        /// Unlike the plain assignments, the color goes through Data.SetDefault. The JSON path
        /// reads the default color from Default.Color.
        /// </summary>
        private void SetDefaultColor(ProPhotoColor color)
        {
            Data.SetDefault(color);
        }

        private void SetHsvColor(string color)
        {
            Data.HsvColor = color;
        }

        /// <summary>
        /// Takes an ApActionObject, and the spec paths pass the ColorActionObject they read into
        /// it. The JSON path carries only the ActionGuidRgb string.
        /// </summary>
        private void SetActionMaptoRgb(ApActionObject actionMaptoRgb)
        {
            Data.SetMapToRgb(actionMaptoRgb);
        }

        /// <summary>
        /// The gradient goes through Data.SetBackground, and the JSON path reads it from
        /// Background.Gradient.
        /// </summary>
        private void SetBackground(ProPhotoGradient backgroundGradient)
        {
            Data.SetBackground(backgroundGradient);
        }

        private void SetShapeMode(ApColorPickerShapeMode shapeMode)
        {
            Data.ShapeMode = shapeMode;
        }
    }
}
