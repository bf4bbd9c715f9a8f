/*
 * Keeps an ApSliderData record and the design-time Spec properties of a slider control in step.
 * UpdatePropertyFromJson replaces Data with a deserialized record and writes its values into the
 * Spec. On the way it unwraps the gradient and color holders and routes the two images through
 * UpdateImageProperty with their media path and ID. OnPropertyChanged copies one changed Spec
 * property into Data and then reports the control to script content. LoadDefaultProperty fills
 * Data from the Spec for each property it maps. Both write Data through private setters; some
 * assign a field, others go through Data's own Set methods.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;
using System;
using System.Globalization;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    internal class ApSliderViewModel : ApBaseViewModel<ApSliderData>
    {
        #region Constructor
        public ApSliderViewModel(DesignTimeContentObject designTimeContentObject
            , IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
            : base(designTimeContentObject, actionPadPropertyControl, mediaManager)
        {
        }
        #endregion

        #region Public Function
        /// <summary>
        /// Takes a full serialized slider record and makes Data and the Spec match it; the shared
        /// fields such as ID, position and size are left to the base call.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);
            ApSliderData data = JsonHelper.Deserialize<ApSliderData>(json);
            // Data is replaced as a whole, not merged, before the Spec writes begin, so the old
            // record's values are gone once this line runs.
            Data = data;

            Spec.SetPropertyValue(ApSlider.PropertyOrientation, data.OrientationMode);
            // Data keeps gradients and colors inside holder objects, and the Spec gets only the
            // inner Gradient or Color. The other direction goes through SetTrackbarBackground,
            // SetTrackbarHighlight and SetThumbColor.
            Spec.SetPropertyValue(ApSlider.PropertyTrackbarBackground, data.TrackbarBackground.Gradient);
            Spec.SetPropertyValue(ApSlider.PropertyTrackbarHighlight, data.TrackbarHighlight.Gradient);
            Spec.SetPropertyValue(ApSlider.PropertyShape, data.ShapeMode);
            Spec.SetPropertyValue(ApSlider.PropertyMinValue, Convert.ToDouble(data.MinValue, CultureInfo.InvariantCulture));
            Spec.SetPropertyValue(ApSlider.PropertyMaxValue, Convert.ToDouble(data.MaxValue, CultureInfo.InvariantCulture));
            Spec.SetPropertyValue(ApSlider.PropertyStepValue, Convert.ToDouble(data.StepValue, CultureInfo.InvariantCulture));
            // Images are not set by value. The Spec property for each image is fetched through its
            // descriptor, cast to the image-item descriptor type, and handed with the stored media
            // path and ID to the base UpdateImageProperty.
            UpdateImageProperty(Spec.GetProperty((ContentObjectPropertyDescriptor<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal>)ApSlider.PropertyBackground), data.BackgroundMedia.Path, data.BackgroundMedia.ID);
            UpdateImageProperty(Spec.GetProperty((ContentObjectPropertyDescriptor<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal>)ApSlider.PropertyThumbImage), data.ThumbMedia.Path, data.ThumbMedia.ID);
            Spec.SetPropertyValue(ApSlider.PropertyTrackbarVisible, data.IsTrackBarVisible);
            Spec.SetPropertyValue(ApSlider.PropertyThumbColor, data.ThumbColor.Color);
            Spec.SetPropertyValue(ApSlider.PropertyTrackWidth, data.TrackWidth);
        }

        /// <summary>
        /// Called with one changed Spec property. At most one branch below matches; an unmatched
        /// property leaves Data unchanged but still triggers the notification at the end.
        /// </summary>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);
            // Each cast must name the value type of that descriptor, such as double for min, max
            // and step or an enum for orientation and shape. Casting to any other
            // DesignTimeProperty<T> throws InvalidCastException.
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
            else if (property.Description == ApSlider.PropertyMaxValue)
            {
                UpdateMaxValue(((DesignTimeProperty<double>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyMinValue)
            {
                UpdateMinValue(((DesignTimeProperty<double>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyStepValue)
            {
                UpdateStepValue(((DesignTimeProperty<double>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyOrientation)
            {
                UpdateOrientation(((DesignTimeProperty<ApSliderOrientationMode>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyBackground)
            {
                // The background and thumb images arrive as media library items and are stored
                // through Data's Set methods rather than by field assignment.
                UpdateBackgroundImage(((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyTrackbarBackground)
            {
                UpdateTrackbarBackground(((DesignTimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyTrackbarHighlight)
            {
                UpdateTrackbarHighlight(((DesignTimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyThumbImage)
            {
                UpdateThumbImage(((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyTrackbarVisible)
            {
                UpdateIsTrackBarVisible(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyShape)
            {
                UpdateShape(((DesignTimeProperty<ApSliderShapeMode>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyThumbColor)
            {
                // The thumb color property is handled by UpdateBorderColor, which writes it
                // through Data.SetThumbColor.
                UpdateBorderColor(((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApSlider.PropertyTrackWidth)
            {
                UpdateTrackWidth(((DesignTimeProperty<int>)property).Value);
            }
            // Sent after every call, matched or not. ID and parent ID are read from Data after the
            // branch above, so a changed ID is reported under its new value.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }

        /// <summary>
        /// Reads all twenty-one properties that OnPropertyChanged handles from the Spec into Data,
        /// so Data mirrors the Spec for every mapped field. This method uses the one-type-argument
        /// GetPropertyValue form.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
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
            // Max is read before min and step. Each setter only assigns, so the order has no
            // effect, and nothing here keeps MinValue at or below MaxValue.
            UpdateMaxValue(Spec.GetPropertyValue<double>(ApSlider.PropertyMaxValue));
            UpdateMinValue(Spec.GetPropertyValue<double>(ApSlider.PropertyMinValue));
            UpdateStepValue(Spec.GetPropertyValue<double>(ApSlider.PropertyStepValue));
            UpdateOrientation(Spec.GetPropertyValue<ApSliderOrientationMode>(ApSlider.PropertyOrientation));
            // The image items, gradients and thumb color read here go through the same Set methods
            // as in OnPropertyChanged, so both routes store them the same way.
            UpdateBackgroundImage(Spec.GetPropertyValue<IMediaLibraryImageItemInternal>(ApSlider.PropertyBackground));
            UpdateTrackbarBackground(Spec.GetPropertyValue<ProPhotoGradient>(ApSlider.PropertyTrackbarBackground));
            UpdateTrackbarHighlight(Spec.GetPropertyValue<ProPhotoGradient>(ApSlider.PropertyTrackbarHighlight));
            UpdateThumbImage(Spec.GetPropertyValue<IMediaLibraryImageItemInternal>(ApSlider.PropertyThumbImage));
            UpdateIsTrackBarVisible(Spec.GetPropertyValue<bool>(ApSlider.PropertyTrackbarVisible));
            UpdateShape(Spec.GetPropertyValue<ApSliderShapeMode>(ApSlider.PropertyShape));
            UpdateBorderColor(Spec.GetPropertyValue<ProPhotoColor>(ApSlider.PropertyThumbColor));
            UpdateTrackWidth(Spec.GetPropertyValue<int>(ApSlider.PropertyTrackWidth));
        }
        #endregion

        #region Private Function
        /// <summary>
        /// The shared setters each assign one Data field with no checking, the same as in the other
        /// control view models.
        /// </summary>
        private void UpdateId(string id)
        {
            Data.ID = id;
        }

        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
        }

        private void UpdateParentId(string id)
        {
            Data.ParentID = id;
        }

        private void UpdateActionPadId(string id)
        {
            Data.ActionPadID = id;
        }

        private void UpdateActionPadDisplayName(string name)
        {
            Data.ActionPadDisplayName = name;
        }

        private void UpdateZIndex(int index)
        {
            Data.ZIndex = index;
        }

        private void UpdateVisible(bool visible)
        {
            Data.IsVisible = visible;
        }

        private void UpdatePosition(Size2D pos)
        {
            Data.LeftTopPosition = pos;
        }

        private void UpdateSize(Size2D si)
        {
            Data.WidthHeightSize = si;
        }

        /// <summary>
        /// Passes the item on unchanged; how it is stored, and what a null item does, is decided by
        /// Data.SetBackgroundImage.
        /// </summary>
        private void UpdateBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            Data.SetBackgroundImage(item);
        }

        private void UpdateThumbImage(IMediaLibraryImageItemInternal item)
        {
            Data.SetThumbImage(item);
        }

        /// <summary>
        /// Gradients go through Data's Set methods, while UpdatePropertyFromJson reads them back
        /// out of the holder's Gradient property.
        /// </summary>
        private void UpdateTrackbarBackground(ProPhotoGradient crGradient)
        {
            Data.SetTrackbarBackground(crGradient);
        }

        private void UpdateTrackbarHighlight(ProPhotoGradient crGradient)
        {
            Data.SetTrackbarHighlight(crGradient);
        }

        /// <summary>
        /// Step, min and max are stored as given: a step of 0 or a min of 10 with a max of 5 is not
        /// rejected here.
        /// </summary>
        private void UpdateStepValue(double value)
        {
            Data.StepValue = value;
        }

        private void UpdateMinValue(double value)
        {
            Data.MinValue = value;
        }

        private void UpdateMaxValue(double value)
        {
            Data.MaxValue = value;
        }

        private void UpdateOrientation(ApSliderOrientationMode mode)
        {
            Data.OrientationMode = mode;
        }

        private void UpdateIsTrackBarVisible(bool visible)
        {
            Data.IsTrackBarVisible = visible;
        }

        private void UpdateShape(ApSliderShapeMode mode)
        {
            Data.ShapeMode = mode;
        }

        /// <summary>
        /// Serves ApSlider.PropertyThumbColor; the color goes into Data through SetThumbColor and
        /// is read back through ThumbColor.Color.
        /// </summary>
        private void UpdateBorderColor(ProPhotoColor crColor)
        {
            Data.SetThumbColor(crColor);
        }

        /// <summary>
        /// The width is stored as an int with no range check, and the same value is written back to
        /// the Spec by UpdatePropertyFromJson.
        /// </summary>
        private void UpdateTrackWidth(int width)
        {
            Data.TrackWidth = width;
        }
        #endregion
    }
}
