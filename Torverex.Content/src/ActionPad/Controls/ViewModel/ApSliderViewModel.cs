/*
 * Keeps a slider's ApSliderData in step with its design-time property spec in both directions.
 * UpdatePropertyFromJson takes JSON from script, replaces Data with the deserialized object and
 * writes each field back into Spec. OnPropertyChanged goes the other way: it routes one changed
 * spec property by its Description to a handler that updates the matching Data member, then fires
 * FireApScriptContentUpdated. LoadDefaultProperty runs every handler once so Data starts with all
 * current spec values, and the private handlers are the one mapping shared by the load and change
 * paths.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;
using System;
using System.Globalization;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    /// <summary>
    /// ViewModel for ApSlider
    /// </summary>
    internal sealed class ApSliderViewModel : ApBaseViewModel<ApSliderData>
    {
        /// <summary>
        /// constructor function
        /// </summary>
        /// <param name="designTimeContentObject"></param>
        /// <param name="actionPadPropertyControl"></param>
        /// <param name="mediaManager"></param>
        public ApSliderViewModel(DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
            : base(designTimeContentObject, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// function to handle json from script
        /// </summary>
        /// <param name="json"></param>
        public override void UpdatePropertyFromJson(string json)
        {
            // The base class processes the JSON first; the slider-specific fields follow.
            base.UpdatePropertyFromJson(json);

            // A new object replaces Data wholesale, so its fields are not merged with the previous
            // Data.
            ApSliderData newData = JsonHelper.Deserialize<ApSliderData>(json);
            Data = newData;
            Spec.SetPropertyValue(ApSlider.PropertyOrientation, newData.OrientationMode);

            // Trackbar colours arrive as wrapper objects; only their gradient is written to the
            // spec, which is the ProPhotoGradient form the trackbar handlers below receive.
            Spec.SetPropertyValue(ApSlider.PropertyTrackbarBackground, newData.TrackbarBackground.Gradient);
            Spec.SetPropertyValue(ApSlider.PropertyTrackbarHighlight, newData.TrackbarHighlight.Gradient);

            Spec.SetPropertyValue(ApSlider.PropertyShape, newData.ShapeMode);

            Spec.SetPropertyValue(ApSlider.PropertyMinValue, Convert.ToDouble(newData.MinValue, CultureInfo.InvariantCulture));
            Spec.SetPropertyValue(ApSlider.PropertyMaxValue, Convert.ToDouble(newData.MaxValue, CultureInfo.InvariantCulture));
            Spec.SetPropertyValue(ApSlider.PropertyStepValue, Convert.ToDouble(newData.StepValue, CultureInfo.InvariantCulture));

            // Images go through the base helper with both the media path and its ID rather than
            // SetPropertyValue, since the spec property holds an IMediaLibraryImageItemInternal
            // and not a path.
            UpdateImageProperty(Spec.GetProperty(ApSlider.PropertyBackground), newData.BackgroundMedia.Path, newData.BackgroundMedia.ID);
            UpdateImageProperty(Spec.GetProperty(ApSlider.PropertyThumbImage), newData.ThumbMedia.Path, newData.ThumbMedia.ID);

            Spec.SetPropertyValue(ApSlider.PropertyTrackbarVisible, newData.IsTrackBarVisible);
            // Only the Color of the thumb colour object is written, like the gradients above.
            Spec.SetPropertyValue(ApSlider.PropertyThumbColor, newData.ThumbColor.Color);
            Spec.SetPropertyValue(ApSlider.PropertyTrackWidth, newData.TrackWidth);
        }

        /// <summary>
        /// handle property changed
        /// </summary>
        /// <param name="property"></param>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            // The base class sees the change first; the slider dispatch below then updates Data.
            base.OnPropertyChanged(property);

            // Each branch matches the property by its Description and casts it to the
            // DesignTimeProperty type that property holds; if descriptor and generic type ever
            // disagree, the cast throws InvalidCastException. A property that matches no branch
            // leaves Data unchanged but still reaches the event below.
            if (property.Description == ApBasic.PropertyId)
            {
                ApBasicIDProperty_ValueChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyParentId)
            {
                ApParentIDProperty_ValueChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyTag)
            {
                ApTagProperty_ValueChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApRect.PropertyZIndex)
            {
                ApRectZIndex_ValueChanged(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                ApRectVisible_ValueChanged(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                ActionPadIDProperty_ValueChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                ActionPadDisplayName_ValueChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApRect.PropertyPosition)
            {
                ApRectPosition_ValueChanged(((DesignTimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                ApRectSize_ValueChanged(((DesignTimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyMaxValue)
            {
                // Min, max and step are each stored as given, independently of the other two.
                ApSliderMaxValue_ValueChanged(((DesignTimeProperty<double>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyMinValue)
            {
                ApSliderMinValue_ValueChanged(((DesignTimeProperty<double>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyStepValue)
            {
                ApSliderStepValue_ValueChanged(((DesignTimeProperty<double>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyOrientation)
            {
                ApSliderOrientationMode_ValueChanged(((DesignTimeProperty<ApSliderOrientationMode>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyBackground)
            {
                ApSliderBackgroundImage_ValueChanged(((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyTrackbarBackground)
            {
                ApSliderTrackbarBackground_ValueChanged(((DesignTimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyTrackbarHighlight)
            {
                ApTrackbarHighligh_ValueChanged(((DesignTimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyThumbImage)
            {
                ApThumpImage_ValueChanged(((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyTrackbarVisible)
            {
                ApSliderShowTrackbar_ValueChanged(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyShape)
            {
                ApSliderShape_ValueChanged(((DesignTimeProperty<ApSliderShapeMode>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyThumbColor)
            {
                ApSliderThumpColor_ValueChanged(((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyTrackWidth)
            {
                ApSliderTrackWidth_ValueChanged(((DesignTimeProperty<int>)property).Value);
            }

            // This runs after every call, matched or not. Script listeners get the current Json
            // together with the ID and parent ID read after the update, so a change to either ID
            // is already reflected in what is sent.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }

        /// <summary>
        /// load properties from spec
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            // The base class loads its defaults first. Every handler then runs once with the
            // spec's current value, so Data holds a full copy of the spec before any change event
            // arrives.
            base.LoadDefaultProperty();

            // The value type of each descriptor must match the parameter type of the handler it is
            // passed to.
            ApBasicIDProperty_ValueChanged(Spec.GetPropertyValue(ApBasic.PropertyId));
            ApParentIDProperty_ValueChanged(Spec.GetPropertyValue(ApBasic.PropertyParentId));
            ApTagProperty_ValueChanged(Spec.GetPropertyValue(ApBasic.PropertyTag));
            ApRectZIndex_ValueChanged(Spec.GetPropertyValue(ApRect.PropertyZIndex));
            ApRectVisible_ValueChanged(Spec.GetPropertyValue(ApRect.PropertyVisible));
            ActionPadIDProperty_ValueChanged(Spec.GetPropertyValue(BaseContentClass.PropertyIdentifier));
            ActionPadDisplayName_ValueChanged(Spec.GetPropertyValue(BaseContentClass.PropertyDisplayName));
            ApRectPosition_ValueChanged(Spec.GetPropertyValue(ApRect.PropertyPosition));
            ApRectSize_ValueChanged(Spec.GetPropertyValue(ApRect.PropertySize));
            // This list names the same properties as the dispatch in OnPropertyChanged. A property
            // added to one should be added to the other, or Data will miss it on load or on
            // change.
            ApSliderMaxValue_ValueChanged(Spec.GetPropertyValue(ApSlider.PropertyMaxValue));
            ApSliderMinValue_ValueChanged(Spec.GetPropertyValue(ApSlider.PropertyMinValue));
            ApSliderStepValue_ValueChanged(Spec.GetPropertyValue(ApSlider.PropertyStepValue));
            ApSliderOrientationMode_ValueChanged(Spec.GetPropertyValue(ApSlider.PropertyOrientation));
            ApSliderBackgroundImage_ValueChanged(Spec.GetPropertyValue(ApSlider.PropertyBackground));
            ApSliderTrackbarBackground_ValueChanged(Spec.GetPropertyValue(ApSlider.PropertyTrackbarBackground));
            ApTrackbarHighligh_ValueChanged(Spec.GetPropertyValue(ApSlider.PropertyTrackbarHighlight));
            ApThumpImage_ValueChanged(Spec.GetPropertyValue(ApSlider.PropertyThumbImage));
            ApSliderShowTrackbar_ValueChanged(Spec.GetPropertyValue(ApSlider.PropertyTrackbarVisible));
            ApSliderShape_ValueChanged(Spec.GetPropertyValue(ApSlider.PropertyShape));
            ApSliderThumpColor_ValueChanged(Spec.GetPropertyValue(ApSlider.PropertyThumbColor));
            ApSliderTrackWidth_ValueChanged(Spec.GetPropertyValue(ApSlider.PropertyTrackWidth));
        }

        /// <summary>
        /// Each handler copies one spec value into the matching Data member as is.
        /// </summary>
        private void ApBasicIDProperty_ValueChanged(string newValue)
        {
            Data.ID = newValue;
        }

        private void ApTagProperty_ValueChanged(string newValue)
        {
            Data.Tag = newValue;
        }

        private void ApParentIDProperty_ValueChanged(string newValue)
        {
            Data.ParentID = newValue;
        }

        private void ActionPadIDProperty_ValueChanged(string newValue)
        {
            Data.ActionPadID = newValue;
        }

        private void ActionPadDisplayName_ValueChanged(string newValue)
        {
            Data.ActionPadDisplayName = newValue;
        }

        private void ApRectZIndex_ValueChanged(int newValue)
        {
            Data.ZIndex = newValue;
        }

        private void ApRectVisible_ValueChanged(bool newValue)
        {
            Data.IsVisible = newValue;
        }

        private void ApRectPosition_ValueChanged(Size2D newValue)
        {
            Data.LeftTopPosition = newValue;
        }

        private void ApRectSize_ValueChanged(Size2D newValue)
        {
            Data.WidthHeightSize = newValue;
        }

        /// <summary>
        /// Media, gradient and colour values go through Data's setter methods, which take the
        /// design-time types, rather than plain assignment. The JSON path reads the stored form
        /// back through BackgroundMedia, TrackbarBackground and similar members.
        /// </summary>
        private void ApSliderBackgroundImage_ValueChanged(IMediaLibraryImageItemInternal newValue)
        {
            Data.SetBackgroundImage(newValue);
        }

        private void ApThumpImage_ValueChanged(IMediaLibraryImageItemInternal newValue)
        {
            Data.SetThumbImage(newValue);
        }

        private void ApSliderTrackbarBackground_ValueChanged(ProPhotoGradient newValue)
        {
            Data.SetTrackbarBackground(newValue);
        }

        private void ApTrackbarHighligh_ValueChanged(ProPhotoGradient newValue)
        {
            Data.SetTrackbarHighlight(newValue);
        }

        private void ApSliderStepValue_ValueChanged(double newValue)
        {
            Data.StepValue = newValue;
        }

        /// <summary>
        /// Stored as given; this handler does not compare it with the max or step.
        /// </summary>
        private void ApSliderMinValue_ValueChanged(double newValue)
        {
            Data.MinValue = newValue;
        }

        private void ApSliderMaxValue_ValueChanged(double newValue)
        {
            Data.MaxValue = newValue;
        }

        private void ApSliderOrientationMode_ValueChanged(ApSliderOrientationMode newValue)
        {
            Data.OrientationMode = newValue;
        }

        private void ApSliderShowTrackbar_ValueChanged(bool newValue)
        {
            Data.IsTrackBarVisible = newValue;
        }

        private void ApSliderShape_ValueChanged(ApSliderShapeMode newValue)
        {
            Data.ShapeMode = newValue;
        }

        private void ApSliderThumpColor_ValueChanged(ProPhotoColor newValue)
        {
            Data.SetThumbColor(newValue);
        }

        private void ApSliderTrackWidth_ValueChanged(int newValue)
        {
            Data.TrackWidth = newValue;
        }
    }
}
