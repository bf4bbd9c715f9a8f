/*
 * Keeps the JSON-facing ApIFrameData of an iframe control in step with its design-time property
 * object, Spec. The factory hands out one cached instance and builds a new view model for each
 * content object. LoadDefaultProperty copies every tracked Spec value into Data. After that,
 * OnPropertyChanged copies one changed Spec property into Data and raises
 * FireApScriptContentUpdated with the element's ID, its Json and its parent ID.
 * UpdatePropertyFromJson works the other way: it replaces Data wholesale from JSON and pushes only
 * the Url back into Spec.
 */
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ContentModel;
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Content;
using Torverex.Content.MediaLibrary;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    public class ApIFrameViewModelFactory : ApViewModelFactory
    {
        /// <summary>
        /// Shared cache for GetInstance; the first call sets it and nothing here clears it.
        /// </summary>
        private static ApIFrameViewModelFactory _instance;

        public ApIFrameViewModelFactory(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : base(ApIFrame.Type, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// Once a factory is cached, it is returned as is, so the property control and media
        /// manager passed on later calls are ignored and the first call's arguments stay in effect.
        /// </summary>
        public static ApIFrameViewModelFactory GetInstance(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
        {
            if (_instance != null)
            {
                return _instance;
            }

            _instance = new ApIFrameViewModelFactory(actionPadPropertyControl, mediaManager);

            return _instance;
        }

        /// <summary>
        /// Each call builds a fresh view model around the given content object, sharing this
        /// factory's property control and media manager.
        /// </summary>
        public override ApViewModel CreateInstance(Model.DesignTimeContentObject designTimeContentObject)
        {
            return new ApIFrameViewModel(designTimeContentObject, this.ActionPadPropertyControl, MediaManager);
        }
    }

    internal sealed class ApIFrameViewModel : ApBaseViewModel<ApIFrameData>
    {
        public ApIFrameViewModel(Model.DesignTimeContentObject instance, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : base(instance, actionPadPropertyControl, mediaManager)
        {
        }

        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);

            var updatedApIFrameData = JsonHelper.Deserialize<ApIFrameData>(json);

            // The whole Data object is swapped for the deserialized one, so fields absent from the
            // JSON take whatever the deserializer leaves them rather than their previous values.
            Data = updatedApIFrameData;

            // Of the deserialized fields only Url is written back to Spec; ID, tag, position, size
            // and the rest keep their old Spec values, so Spec and Data can differ until those are
            // next copied in.
            this.Spec.SetPropertyValue(ApIFrame.PropertyUrl, updatedApIFrameData.Url);
        }

        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);

            // Only changes on this control's own Spec are handled; a property owned by another
            // object is ignored entirely, and no update event is raised for it.
            if (property.OwnerObject == this.Spec)
            {
                //Basic
                if (property.Description == ApBasic.PropertyId)
                {
                    // Each cast must match the type the property holds (string, int, bool or
                    // Size2D); a mismatch throws InvalidCastException.
                    this.UpdateId(((DesignTimeProperty<string>)property).Value);
                }
                else if (property.Description == ApBasic.PropertyParentId)
                {
                    this.UpdateParentId(((DesignTimeProperty<string>)property).Value);
                }
                else if (property.Description == ApBasic.PropertyTag)
                {
                    this.UpdateTag(((DesignTimeProperty<string>)property).Value);
                }
                //Rect
                else if (property.Description == ApRect.PropertyZIndex)
                {
                    this.UpdateZIndex(((DesignTimeProperty<int>)property).Value);
                }
                else if (property.Description == ApRect.PropertyVisible)
                {
                    this.UpdateVisible(((DesignTimeProperty<bool>)property).Value);
                }
                else if (property.Description == BaseContentClass.PropertyIdentifier)
                {
                    this.UpdateActionPadId(((DesignTimeProperty<string>)property).Value);
                }
                else if (property.Description == BaseContentClass.PropertyDisplayName)
                {
                    this.UpdateActionPadDisplayName(((DesignTimeProperty<string>)property).Value);
                }
                else if (property.Description == ApRect.PropertyPosition)
                {
                    // Position and size share the Size2D type, so only the description tells the
                    // two apart.
                    this.UpdatePosition(((DesignTimeProperty<Scripting.Compatibility.Size2D>)property).Value);
                }
                else if (property.Description == ApRect.PropertySize)
                {
                    this.UpdateSize(((DesignTimeProperty<Scripting.Compatibility.Size2D>)property).Value);
                }
                //ApIFrame
                else if (property.Description == ApIFrame.PropertyUrl)
                {
                    this.UpdateUrl(((DesignTimeProperty<string>)property).Value);
                }

                // Raised for every Spec-owned change, including descriptions that matched no
                // branch, so listeners receive the current Json even when Data did not change.
                this.FireApScriptContentUpdated(Data.ID, this.Json, Data.ParentID);
            }
        }

        protected override void LoadDefaultProperty()
        {
            // Base defaults load first, then each tracked Spec value is read and copied, so Data
            // starts out matching Spec field for field.
            base.LoadDefaultProperty();

            UpdateId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyId));
            UpdateParentId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyParentId));
            UpdateTag(Spec.GetPropertyValue<string, string>(ApBasic.PropertyTag));
            UpdateZIndex(Spec.GetPropertyValue<int, int>(ApRect.PropertyZIndex));
            UpdateVisible(Spec.GetPropertyValue<bool, bool>(ApRect.PropertyVisible));
            UpdateActionPadId(Spec.GetPropertyValue<string, string>(BaseContentClass.PropertyIdentifier));
            UpdateActionPadDisplayName(Spec.GetPropertyValue<string, string>(BaseContentClass.PropertyDisplayName));
            UpdatePosition(Spec.GetPropertyValue<Scripting.Compatibility.Size2D, Scripting.Compatibility.Size2D>(ApRect.PropertyPosition));
            UpdateSize(Spec.GetPropertyValue<Scripting.Compatibility.Size2D, Scripting.Compatibility.Size2D>(ApRect.PropertySize));

            UpdateUrl(Spec.GetPropertyValue<string, string>(ApIFrame.PropertyUrl));
        }

        #region Update Property Methods
        /// <summary>
        /// Each Update method sets a single field on the current Data and raises nothing; in this
        /// class, only OnPropertyChanged fires the update event.
        /// </summary>
        private void UpdateId(string id)
        {
            Data.ID = id;
        }

        private void UpdateParentId(string parentID)
        {
            Data.ParentID = parentID;
        }

        private void UpdateZIndex(int zIndex)
        {
            Data.ZIndex = zIndex;
        }

        private void UpdateVisible(bool visible)
        {
            Data.IsVisible = visible;
        }

        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
        }

        private void UpdateActionPadId(string actionPadId)
        {
            Data.ActionPadID = actionPadId;
        }

        private void UpdateActionPadDisplayName(string displayName)
        {
            Data.ActionPadDisplayName = displayName;
        }

        private void UpdatePosition(Scripting.Compatibility.Size2D leftTopPosition)
        {
            Data.LeftTopPosition = leftTopPosition;
        }

        private void UpdateSize(Scripting.Compatibility.Size2D widthHeightSize)
        {
            Data.WidthHeightSize = widthHeightSize;
        }

        private void UpdateUrl(string url)
        {
            Data.Url = url;
        }

        #endregion
    }
}
