/*
 * Keeps a color-wheel picker's data object and its design-time property spec in step through the
 * same three paths as the plain color picker, plus a border color, ring width and preview flag.
 * UpdatePropertyFromJson replaces Data from JSON and pushes its values into Spec.
 * OnPropertyChanged writes one edited spec property into Data and then raises a script content
 * update, while LoadDefaultProperty writes all handled spec properties into Data. Every per-field
 * write to Data here goes through a private setter, so a new property needs a dispatch branch, a
 * default-load line and, if it is serialized, a write in UpdatePropertyFromJson.
 */
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Content.MediaLibrary;
using Torverex.Scripting.Compatibility;
using Torverex.Content.ActionPad.Controls.ContentModel;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    internal sealed class ApColorPickerWheelViewModel : ApBaseViewModel<ApColorPickerWheelData>
    {
        public ApColorPickerWheelViewModel(DesignTimeContentObject contentItem, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
            : base(contentItem, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// Calls the base first, then replaces Data with the deserialized object. Default,
        /// Background and Border are dereferenced without null checks, so the JSON must yield all
        /// three.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);

            var obj = JsonHelper.Deserialize<ApColorPickerWheelData>(json);
            Data = obj;

            Spec.SetPropertyValue(ApBasicColorPicker.PropertyColor, obj.Default.Color);
            // The HSV value is a string in both Data and the spec and is copied across without
            // parsing.
            Spec.SetPropertyValue(ApBasicColorPicker.PropertyHsv, obj.HsvColor);
            Spec.SetPropertyValue(ApBasicColorPicker.PropertyBackground, obj.Background.Gradient);
            Spec.SetPropertyValue(ApBasicColorPicker.PropertyShape, obj.ShapeMode);

            // Only a non-empty guid is resolved through the property control. An empty guid or a
            // null result leaves the spec's existing map-to-RGB value in place.
            if (!string.IsNullOrEmpty(obj.ActionGuidRgb))
            {
                var colorAction = ActionPadPropertyControl.GetColorActionObject(obj.ActionGuidRgb);
                if (colorAction != null)
                {
                    Spec.SetPropertyValue(ApAdvanceColorPicker.PropertyMaptoRgb, colorAction);
                }
            }

            // The wheel-only values are written last. RingWidth goes into the spec as read, with
            // no range check here.
            Spec.SetPropertyValue(ApAdvanceColorPickerWheel.PropertyBorderColor, obj.Border.Color);
            Spec.SetPropertyValue(ApAdvanceColorPickerWheel.PropertyRingWidth, obj.RingWidth);
            Spec.SetPropertyValue(ApAdvanceColorPickerWheel.PropertyShowPreview, obj.ShowPreview);
        }

        /// <summary>
        /// Each branch compares the description and casts to the value type that property holds. A
        /// mismatched cast throws InvalidCastException, and a description with no branch leaves
        /// Data unchanged.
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
            else if (property.Description == ApAdvanceColorPickerWheel.PropertyBorderColor)
            {
                // The border arrives as a plain ProPhotoColor and is handed to Data.SetBorder.
                // UpdatePropertyFromJson reads the border color from Border.Color.
                SetBorder(((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApAdvanceColorPickerWheel.PropertyRingWidth)
            {
                // Ring width is an int property, so this cast fails if the property holds any
                // other type.
                SetRingWidth(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApAdvanceColorPickerWheel.PropertyShowPreview)
            {
                SetShowPreview(((DesignTimeProperty<bool>)property).Value);
            }

            // Fires for every change, including unhandled ones, and only after the branch, so a
            // changed id or parent id is already the value sent.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }

        /// <summary>
        /// After the base defaults load, reads every property that OnPropertyChanged handles from
        /// the spec into Data, including the three wheel-only ones. No content update is raised
        /// here.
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
            SetBorder(Spec.GetPropertyValue<ProPhotoColor, ProPhotoColor>(ApAdvanceColorPickerWheel.PropertyBorderColor));
            SetRingWidth(Spec.GetPropertyValue<int, int>(ApAdvanceColorPickerWheel.PropertyRingWidth));
            SetShowPreview(Spec.GetPropertyValue<bool, bool>(ApAdvanceColorPickerWheel.PropertyShowPreview));
        }

        /// <summary>
        /// The setters write into whatever object Data holds now, so after UpdatePropertyFromJson
        /// they change the deserialized instance.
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
        /// Goes through Data.SetDefault rather than a field assignment. The JSON path reads this
        /// color from Default.Color.
        /// </summary>
        private void SetDefaultColor(ProPhotoColor color)
        {
            Data.SetDefault(color);
        }

        private void SetHsvColor(string color)
        {
            Data.HsvColor = color;
        }

        private void SetBorder(ProPhotoColor borderColor)
        {
            Data.SetBorder(borderColor);
        }

        /// <summary>
        /// Accepts any ApActionObject. OnPropertyChanged and LoadDefaultProperty pass the
        /// ColorActionObject held by the spec.
        /// </summary>
        private void SetActionMaptoRgb(ApActionObject actionMaptoRgb)
        {
            Data.SetMapToRgb(actionMaptoRgb);
        }

        /// <summary>
        /// The gradient is handed to Data.SetBackground, and the JSON path reads it from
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

        private void SetShowPreview(bool showPreview)
        {
            Data.ShowPreview = showPreview;
        }

        /// <summary>
        /// Stores the width as given, with no bounds applied in this class.
        /// </summary>
        private void SetRingWidth(int ringWidth)
        {
            Data.RingWidth = ringWidth;
        }
    }
}
