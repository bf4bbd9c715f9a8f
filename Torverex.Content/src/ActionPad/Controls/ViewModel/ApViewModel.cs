/*
 * Base view model that binds a design-time content object to an action pad property control and
 * the media library. It listens to the owner's PropertyChanged event and passes changes to its own
 * object's properties on to the OnPropertyChanged hook. JSON payloads are written into the
 * object's properties, image references are resolved against the media library, and script updates
 * are raised as events while the latest JSON is kept. Both Initialize overloads detach the
 * listener while properties load and then reattach it, and Dispose detaches it and releases the
 * object only once.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;
using System;
using System.IO;
using System.Linq;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    public abstract class ApViewModel : IDisposable
    {
        /// <summary>
        /// Makes Dispose run the unsubscribe and Spec.Release at most once.
        /// </summary>
        private bool _disposed;

        private readonly DesignTimeContentObject _designTimeContentObject;

        private readonly IActionPadPropertyControl _actionPadPropertyControl;

        private readonly MediaManager _mediaManager;

        private string _json;

        public event EventHandler<ApScriptContentUpdatedEventArgs> ApScriptContentUpdatedViewModel;

        protected ApViewModel(DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
        {
            _designTimeContentObject = designTimeContentObject;
            _actionPadPropertyControl = actionPadPropertyControl;
            _mediaManager = mediaManager;
            // The constructor reads Spec.Owner, so the content object must not be null; Initialize
            // removes this handler and adds it again, leaving a single subscription.
            Spec.Owner.PropertyChanged += OwnerOnPropertyChanged;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                UnRegisterEvents();
                Spec.Release();
            }
        }

        public DesignTimeContentObject Spec => _designTimeContentObject;

        public IActionPadPropertyControl ActionPadPropertyControl => _actionPadPropertyControl;

        public MediaManager MediaManager => _mediaManager;

        /// <summary>
        /// Plain storage here, set by FireApScriptContentUpdated; ApBaseViewModel overrides it to
        /// serialize its typed data.
        /// </summary>
        public virtual string Json
        {
            get => _json;
            set => _json = value;
        }

        public void Initialize(string json)
        {
            // Detaching first keeps property writes made while loading from reaching
            // OnPropertyChanged.
            UnRegisterEvents();
            UpdatePropertyFromJson(json);
            RegisterEvents();
        }

        public void Initialize()
        {
            UnRegisterEvents();
            LoadDefaultProperty();
            RegisterEvents();
        }

        public virtual void UpdatePropertyFromJson(string json)
        {
            // The payload is read as ApRectData, so one object supplies both the shared identity
            // fields and the rectangle fields.
            var apRectInfo = JsonHelper.Deserialize<ApRectData>(json);
            Spec.SetPropertyValue(ApBasic.PropertyId, apRectInfo.ID);
            Spec.SetPropertyValue(ApBasic.PropertyTag, apRectInfo.Tag);
            Spec.SetPropertyValue(ApBasic.PropertyParentId, apRectInfo.ParentID);
            // ActionPadID is stored as the identifier, which ApActionObject reads back as the
            // displayed name.
            Spec.SetPropertyValue(BaseContentClass.PropertyDisplayName, apRectInfo.ActionPadDisplayName);
            Spec.SetPropertyValue(BaseContentClass.PropertyIdentifier, apRectInfo.ActionPadID);
            // Tab objects keep their identity fields but skip position, size, z-order and
            // visibility.
            if (Spec.Type != ApTab.Type)
            {
                Spec.SetPropertyValue(ApRect.PropertyPosition, apRectInfo.LeftTopPosition);
                Spec.SetPropertyValue(ApRect.PropertySize, apRectInfo.WidthHeightSize);
                Spec.SetPropertyValue(ApRect.PropertyZIndex, apRectInfo.ZIndex);
                Spec.SetPropertyValue(ApRect.PropertyVisible, apRectInfo.IsVisible);
            }
        }

        public virtual void UpdateAttributeFromJson(string json)
        {
        }

        /// <summary>
        /// Writes a value pushed from the property control into the matching property of Spec,
        /// between the owner's BeginSilentUpdate and EndSilentUpdate calls.
        /// </summary>
        public virtual void OnApPropertyUpdated(object sender, ApPropertyUpdatedEventArgs args)
        {
            Spec.Owner.BeginSilentUpdate();
            Spec.GetProperty(args.Descriptor).Value = args.Value;
            Spec.Owner.EndSilentUpdate();
        }

        protected void FireApScriptContentUpdated(string id, string json, string tabId)
        {
            // Handlers run before Json is stored, so a handler that reads Json still sees the
            // previous value.
            ApScriptContentUpdatedViewModel?.Invoke(this, new ApScriptContentUpdatedEventArgs(id, json, tabId));
            Json = json;
        }

        protected void OwnerOnPropertyChanged(object sender, DesignTimePropertyEventArgs designTimePropertyEventArgs)
        {
            // Properties of other objects under the same owner are ignored.
            if (designTimePropertyEventArgs.Property.OwnerObject == Spec)
            {
                OnPropertyChanged(designTimePropertyEventArgs.Property);
            }
        }

        /// <summary>
        /// Empty by default; subclasses react here to changes in Spec's own properties.
        /// </summary>
        protected virtual void OnPropertyChanged(DesignTimeProperty property)
        {
        }

        /// <summary>
        /// Called by the parameterless Initialize while the listener is detached.
        /// </summary>
        protected virtual void LoadDefaultProperty()
        {
        }

        /// <summary>
        /// The prefix of the relative path picks the source: empty clears the value, "1|" uses the
        /// file at imagePath, "2|" treats the last path segment as a media item Guid, and any other
        /// prefix clears it; for example "2|x/&lt;guid&gt;" yields "&lt;guid&gt;" from
        /// Path.GetFileName.
        /// </summary>
        protected void UpdateImageProperty(DesignTimeProperty<IMediaLibraryImageItemInternal> property, string imagePath, string imageRelativePath)
        {
            if (string.IsNullOrEmpty(imageRelativePath))
            {
                property.Value = null;
                return;
            }
            if (imageRelativePath.StartsWith("1|", StringComparison.Ordinal))
            {
                // A missing file leaves the property unchanged, while the other failing branches
                // set it to null.
                if (File.Exists(imagePath))
                {
                    property.Value = GetImageByUpdateImageFilePath(imagePath);
                    return;
                }
            }
            else
            {
                if (imageRelativePath.StartsWith("2|", StringComparison.Ordinal))
                {
                    var fileName = Path.GetFileName(imageRelativePath);
                    // new Guid throws FormatException when the file name is not in Guid format.
                    Guid imageId = new Guid(fileName);
                    property.Value = GetImageByGuid(imageId);
                    return;
                }
                property.Value = null;
            }
        }

        private void RegisterEvents()
        {
            Spec.Owner.PropertyChanged += OwnerOnPropertyChanged;
        }

        private void UnRegisterEvents()
        {
            Spec.Owner.PropertyChanged -= OwnerOnPropertyChanged;
        }

        private IMediaLibraryImageItemInternal GetImageByGuid(Guid imageId)
        {
            // FirstOrDefault returns null when no media item has this Id, which clears the
            // property.
            return MediaManager.GetMediaItems().FirstOrDefault(item => item.Id.Equals(imageId));
        }

        private IMediaLibraryImageItemInternal GetImageByUpdateImageFilePath(string imagePath)
        {
            // 通过示例文件的全路径信息，查询用户当前的资产库是否已存在
            var imageInfo = MediaManager.GetMediaItems().FirstOrDefault(item => string.Compare(imagePath, item.OriginalFilePath, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(imagePath, item.TranscodedFilePath, StringComparison.OrdinalIgnoreCase) == 0);
            // 如果用户当前资产库中没有，添加到当前用户库中
            if (imageInfo == null)
            {
                //导入到默认文件夹
                IMediaLibraryItemInternal folder = MediaManager.Library.Elements.FirstOrDefault(element => element.ItemType == MediaTopologyType.Container && element.Category == MediaFileType.Image);
                // Without an image container in the library nothing is imported and null is
                // returned.
                if (folder != null)
                {
                    // The file name without extension becomes the new item's id: "C:\a\logo.png"
                    // gives "logo", and "C:\a\" gives an empty string, so "Image" is used.
                    var id = Path.GetFileNameWithoutExtension(imagePath);
                    if (string.IsNullOrEmpty(id))
                    {
                        id = "Image";
                    }
                    // The as cast yields null if Add returns an item that is not an image item.
                    imageInfo = MediaManager.Add(this, id, imagePath, folder.Id, MediaTopologyType.File, MediaFileType.Image) as IMediaLibraryImageItemInternal;
                }
            }
            return imageInfo;
        }
    }
}
