/*
 * Keeps an iframe control's Spec properties and its ApIFrameData in step, with Url as its only
 * type-specific field. UpdatePropertyFromJson replaces Data with a deserialized copy and pushes
 * only the Url into Spec. OnPropertyChanged maps a changed property owned by Spec onto Data and
 * then announces the update. LoadDefaultProperty copies all ten handled properties from Spec into
 * Data, each private Update method writing one field of the current Data object.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    class ApIFrameViewModel : ApBaseViewModel<ApIFrameData>
    {
        public ApIFrameViewModel(DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
            : base(designTimeContentObject, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// The base runs first, then Data is replaced by the deserialized object, and later Update
        /// calls write into that new object.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);

            var d = JsonHelper.Deserialize<ApIFrameData>(json);
            Data = d;

            // Only the Url goes into Spec here; the shared fields such as ID, parent ID, position
            // and size are not set by this method.
            Spec.SetPropertyValue(ApIFrame.PropertyUrl, d.Url);
        }

        /// <summary>
        /// Acts on a change only when the property belongs to this view model's Spec; a property
        /// owned by any other object updates neither Data nor listeners.
        /// </summary>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.OwnerObject == Spec)
            {
                // Each descriptor match casts to DesignTimeProperty<T> of that property's value
                // type, so a mismatched type throws InvalidCastException. For example, a change to
                // PropertyUrl is cast to DesignTimeProperty<string> and its value replaces
                // Data.Url.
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
                    UpdatePosition(((DesignTimeProperty<Scripting.Compatibility.Size2D>)property).Value);
                }
                else if (property.Description == ApRect.PropertySize)
                {
                    UpdateSize(((DesignTimeProperty<Scripting.Compatibility.Size2D>)property).Value);
                }
                else if (property.Description == ApIFrame.PropertyUrl)
                {
                    UpdateUrl(((DesignTimeProperty<string>)property).Value);
                }

                // Sits inside the owner check but after the chain, so a Spec-owned property that
                // matches no branch still sends Data.ID, Json and Data.ParentID to listeners.
                FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
            }
        }

        /// <summary>
        /// Runs after the base and needs Data to refer to an object, since every setter it calls
        /// dereferences Data.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            base.LoadDefaultProperty();

            UpdateId(Spec.GetPropertyValue(ApBasic.PropertyId));
            UpdateParentId(Spec.GetPropertyValue(ApBasic.PropertyParentId));
            UpdateTag(Spec.GetPropertyValue(ApBasic.PropertyTag));
            UpdateZIndex(Spec.GetPropertyValue(ApRect.PropertyZIndex));
            UpdateVisible(Spec.GetPropertyValue(ApRect.PropertyVisible));
            UpdateActionPadId(Spec.GetPropertyValue(BaseContentClass.PropertyIdentifier));
            UpdateActionPadDisplayName(Spec.GetPropertyValue(BaseContentClass.PropertyDisplayName));
            UpdatePosition(Spec.GetPropertyValue(ApRect.PropertyPosition));
            UpdateSize(Spec.GetPropertyValue(ApRect.PropertySize));
            UpdateUrl(Spec.GetPropertyValue(ApIFrame.PropertyUrl));
        }

        /// <summary>
        /// The setters below take already-typed values and each overwrite one field, with no check
        /// for null or empty strings.
        /// </summary>
        private void UpdateId(string id)
        {
            Data.ID = id;
        }

        private void UpdateParentId(string id)
        {
            Data.ParentID = id;
        }

        private void UpdateZIndex(int index)
        {
            Data.ZIndex = index;
        }

        private void UpdateVisible(bool visible)
        {
            Data.IsVisible = visible;
        }

        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
        }

        private void UpdateActionPadId(string id)
        {
            Data.ActionPadID = id;
        }

        private void UpdateActionPadDisplayName(string name)
        {
            Data.ActionPadDisplayName = name;
        }

        /// <summary>
        /// The left-top position uses the Size2D type, as does the width and height in UpdateSize.
        /// </summary>
        private void UpdatePosition(Scripting.Compatibility.Size2D pos)
        {
            Data.LeftTopPosition = pos;
        }

        private void UpdateSize(Scripting.Compatibility.Size2D si)
        {
            Data.WidthHeightSize = si;
        }

        private void UpdateUrl(string url)
        {
            Data.Url = url;
        }
    }
}
