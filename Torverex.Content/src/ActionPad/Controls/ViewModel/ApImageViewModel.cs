/*
 * Keeps the JSON-facing ApImageData of an image control in step with its design-time property
 * object, Spec, along the same lines as the iframe view model, with the image's media item in
 * place of a URL. LoadDefaultProperty copies each tracked Spec value into Data. OnPropertyChanged
 * copies one changed value and then raises FireApScriptContentUpdated. UpdatePropertyFromJson
 * replaces Data from JSON and hands the media path and ID to the base's UpdateImageProperty,
 * together with Spec's path property. The image reaches Data through SetImage rather than a direct
 * field assignment.
 */
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ContentModel;
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Content;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    public class ApImageViewModelFactory : ApViewModelFactory
    {
        /// <summary>
        /// Cached by GetInstance; the first call fills it.
        /// </summary>
        private static ApImageViewModelFactory _instance;

        public ApImageViewModelFactory(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : base(ApImage.Type, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// Later calls return the first factory built, whatever arguments they pass.
        /// </summary>
        public static ApImageViewModelFactory GetInstance(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
        {
            if (_instance != null)
            {
                return _instance;
            }

            _instance = new ApImageViewModelFactory(actionPadPropertyControl, mediaManager);

            return _instance;
        }

        /// <summary>
        /// Builds a new view model per content object, using the factory's shared property control
        /// and media manager.
        /// </summary>
        public override ApViewModel CreateInstance(Model.DesignTimeContentObject designTimeContentObject)
        {
            return new ApImageViewModel(designTimeContentObject, this.ActionPadPropertyControl, MediaManager);
        }
    }

    internal sealed class ApImageViewModel : ApBaseViewModel<ApImageData>
    {
        public ApImageViewModel(Model.DesignTimeContentObject instance, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : base(instance, actionPadPropertyControl, mediaManager)
        {
        }

        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);

            var updatedApImageData = JsonHelper.Deserialize<ApImageData>(json);

            // Replacing Data outright means fields absent from the JSON do not keep their earlier
            // values.
            Data = updatedApImageData;

            // Media must not be null in the JSON, because reading Media.Path
            // and Media.ID would throw.
            UpdateImageProperty(Spec.GetProperty<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal>(ApImage.PropertyPath), updatedApImageData.Media.Path, updatedApImageData.Media.ID);
        }

        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);

            // No check is made that the property is owned by Spec, so a change on any object that
            // reaches this method is matched by its description alone.
            if (property.Description == ApBasic.PropertyId)
            {
                this.UpdateId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyTag)
            {
                this.UpdateTag(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyParentId)
            {
                this.UpdateParentId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == Model.BaseContentClass.PropertyIdentifier)
            {
                this.UpdateActionPadId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == Model.BaseContentClass.PropertyDisplayName)
            {
                this.UpdateActionPadDisplayName(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApRect.PropertyZIndex)
            {
                this.UpdateZIndex(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApRect.PropertyPosition)
            {
                this.UpdatePosition(((DesignTimeProperty<Scripting.Compatibility.Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                this.UpdateSize(((DesignTimeProperty<Scripting.Compatibility.Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                this.UpdateVisible(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApImage.PropertyPath)
            {
                // The cast expects the media library image item type; a property of another type
                // under this description throws InvalidCastException.
                this.UpdatePath(((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }

            // Runs after every change passed in, matched or not and whatever its owner. It carries
            // the ID and parent ID from Data as it stands after the update above.
            this.FireApScriptContentUpdated(Data.ID, this.Json, Data.ParentID);
        }

        protected override void LoadDefaultProperty()
        {
            // Base defaults load first, then each tracked Spec value is copied in, ending with the
            // image, so Data starts out matching Spec.
            base.LoadDefaultProperty();

            UpdateId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyId));
            UpdateParentId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyParentId));
            UpdateTag(Spec.GetPropertyValue<string, string>(ApBasic.PropertyTag));
            UpdateZIndex(Spec.GetPropertyValue<int, int>(ApRect.PropertyZIndex));
            UpdateVisible(Spec.GetPropertyValue<bool, bool>(ApRect.PropertyVisible));
            UpdateActionPadId(Spec.GetPropertyValue<string, string>(Model.BaseContentClass.PropertyIdentifier));
            UpdateActionPadDisplayName(Spec.GetPropertyValue<string, string>(Model.BaseContentClass.PropertyDisplayName));
            UpdatePosition(Spec.GetPropertyValue<Scripting.Compatibility.Size2D, Scripting.Compatibility.Size2D>(ApRect.PropertyPosition));
            UpdateSize(Spec.GetPropertyValue<Scripting.Compatibility.Size2D, Scripting.Compatibility.Size2D>(ApRect.PropertySize));

            UpdatePath(Spec.GetPropertyValue<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal>(ApImage.PropertyPath));
        }

        #region Update Property Methods
        /// <summary>
        /// Each Update method changes the current Data and raises nothing; in this class, only
        /// OnPropertyChanged fires the update event.
        /// </summary>
        private void UpdateId(string id)
        {
            Data.ID = id;
        }

        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
        }

        private void UpdateParentId(string parentID)
        {
            Data.ParentID = parentID;
        }

        private void UpdateActionPadId(string actionPadId)
        {
            Data.ActionPadID = actionPadId;
        }

        private void UpdateActionPadDisplayName(string displayName)
        {
            Data.ActionPadDisplayName = displayName;
        }

        private void UpdateZIndex(int zIndex)
        {
            Data.ZIndex = zIndex;
        }

        private void UpdateVisible(bool visible)
        {
            Data.IsVisible = visible;
        }

        private void UpdatePosition(Scripting.Compatibility.Size2D leftTopPosition)
        {
            Data.LeftTopPosition = leftTopPosition;
        }

        private void UpdateSize(Scripting.Compatibility.Size2D widthHeightSize)
        {
            Data.WidthHeightSize = widthHeightSize;
        }

        /// <summary>
        /// Turning the media library item into the stored image fields is left entirely to
        /// ApImageData.SetImage.
        /// </summary>
        private void UpdatePath(IMediaLibraryImageItemInternal path)
        {
            Data.SetImage(path);
        }

        #endregion
    }
}
