/*
 * Keeps an image control's ApImageData and the designer's property spec in step, in both
 * directions. LoadDefaultProperty fills Data from the spec's current values. OnPropertyChanged
 * copies one changed property into Data and then publishes the updated JSON.
 * UpdatePropertyFromJson replaces Data wholesale from JSON and pushes only the image reference
 * back into the spec. Each entry point calls its base implementation first, and the private Update
 * helpers do the individual field writes on whatever object Data refers to at the time.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    internal class ApImageViewModel : ApBaseViewModel<ApImageData>
    {
        public ApImageViewModel(DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : base(designTimeContentObject, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// Replaces Data with a freshly deserialized object. Values set earlier through the Update
        /// helpers are discarded, and later helper calls write into the new object.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);

            // The JSON must carry a Media object, because data.Media is dereferenced below with no
            // null check; a payload without it throws NullReferenceException.
            var data = JsonHelper.Deserialize<ApImageData>(json);

            Data = data;

            // Only the image is pushed back into the spec here, passed as path and ID rather than
            // as an object. The explicit cast requires ApImage.PropertyPath to be a descriptor
            // typed with the media-item interface for both type arguments, otherwise it throws
            // InvalidCastException.
            UpdateImageProperty(Spec.GetProperty<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal>((ContentObjectPropertyDescriptor<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal>)ApImage.PropertyPath), data.Media.Path, data.Media.ID);
        }

        /// <summary>
        /// Dispatches on descriptor identity. Each branch casts the property to the value type its
        /// descriptor carries; a mismatched type makes the as-cast yield null, so reading Value
        /// throws.
        /// </summary>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Description == ApBasic.PropertyId)
            {
                UpdateId((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == ApBasic.PropertyTag)
            {
                UpdateTag((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == ApBasic.PropertyParentId)
            {
                UpdateParentId((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                UpdateActionPadId((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                UpdateActionPadDisplayName((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == ApRect.PropertyZIndex)
            {
                UpdateZIndex((property as DesignTimeProperty<int>).Value);
            }
            else if (property.Description == ApRect.PropertyPosition)
            {
                UpdatePosition((property as DesignTimeProperty<Size2D>).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                UpdateSize((property as DesignTimeProperty<Size2D>).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                UpdateVisible((property as DesignTimeProperty<bool>).Value);
            }
            else if (property.Description == ApImage.PropertyPath)
            {
                UpdateImage((property as DesignTimeProperty<IMediaLibraryImageItemInternal>).Value);
            }
            // Runs after every change, including a descriptor that matched no branch, so listeners
            // receive the current JSON together with Data's ID and parent ID as they stand after
            // the update.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }

        /// <summary>
        /// Seeds Data from the spec's present values, one typed getter per property, after the base
        /// has done its own loading. The image goes last and is stored through SetImage rather than
        /// assigned.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            base.LoadDefaultProperty();

            UpdateId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyId));
            UpdateParentId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyParentId));
            UpdateTag(Spec.GetPropertyValue<string, string>(ApBasic.PropertyTag));
            UpdateZIndex(Spec.GetPropertyValue<int, int>(ApRect.PropertyZIndex));
            UpdateVisible(Spec.GetPropertyValue<bool, bool>(ApRect.PropertyVisible));
            UpdateActionPadId(Spec.GetPropertyValue<string, string>(BaseContentClass.PropertyIdentifier));
            UpdateActionPadDisplayName(Spec.GetPropertyValue<string, string>(BaseContentClass.PropertyDisplayName));
            UpdatePosition(Spec.GetPropertyValue<Size2D, Size2D>(ApRect.PropertyPosition));
            UpdateSize(Spec.GetPropertyValue<Size2D, Size2D>(ApRect.PropertySize));

            UpdateImage(Spec.GetPropertyValue<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal>(ApImage.PropertyPath));
        }

        private void UpdateId(string id)
        {
            this.Data.ID = id;
        }

        private void UpdateTag(string tag)
        {
            this.Data.Tag = tag;
        }

        private void UpdateParentId(string id)
        {
            this.Data.ParentID = id;
        }

        private void UpdateActionPadId(string id)
        {
            this.Data.ActionPadID = id;
        }

        private void UpdateActionPadDisplayName(string name)
        {
            this.Data.ActionPadDisplayName = name;
        }

        private void UpdateZIndex(int index)
        {
            this.Data.ZIndex = index;
        }

        private void UpdateVisible(bool visible)
        {
            this.Data.IsVisible = visible;
        }

        /// <summary>
        /// Position is held as a Size2D in LeftTopPosition, and size uses the same type in
        /// WidthHeightSize.
        /// </summary>
        private void UpdatePosition(Size2D pos)
        {
            this.Data.LeftTopPosition = pos;
        }

        private void UpdateSize(Size2D si)
        {
            this.Data.WidthHeightSize = si;
        }

        /// <summary>
        /// Goes through SetImage instead of a field assignment; the JSON path reads the image back
        /// out as Media.Path and Media.ID.
        /// </summary>
        private void UpdateImage(IMediaLibraryImageItemInternal item)
        {
            Data.SetImage(item);
        }
    }
}
