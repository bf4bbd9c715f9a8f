/*
 * Keeps one runtime action-pad content object in step with its tabs and appearance settings, and
 * exposes page navigation across those tabs. Design-time values are copied into Data during
 * initialization. Later property changes are routed through OnPropertyChanged to small Update
 * methods. Each Update method edits Data and writes the whole object back, serialized as JSON,
 * into the Settings property. Navigation methods only write the page-id property, relying on the
 * tab list built by UpdateItems, so they have no effect until items have been assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;

namespace SympholightCore.ActionPad
{
    /// <summary>
    /// Runtime object for ApContent whose state lives in the ApContentData exposed as Data; tabs
    /// are tracked both as live objects and as settings-only copies in Data.Items.
    /// </summary>
    internal sealed class ApContentImpl: ApBaseImpl<ApContentData>
    {
        /// <summary>
        /// Live tab objects in the same order as Data.Items, because UpdateItems appends to both in
        /// one loop; page navigation indexes into this list.
        /// </summary>
        private readonly List<ApTabImpl> _listTabs;
        public ApContentImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator) : base(owner, ApContent.Type, id, null, designTimeObjectIdentificator)
        {
	        _listTabs = new List<ApTabImpl>();
            // Html starts empty and gets its real JSON only once OnInitializing runs.
            SetPropertyValueInternal(ApContent.PropertyHtml, "");
        }
        public void SetPageNumber(int pageNumber)
        {
            // OnPropertyChanged maps this property onto Data.PageNumber and reserializes Settings.
            SetPropertyValueInternal(ApContent.PropertyPageNumber, pageNumber);
        }
        public void SetPageIdentifier(string pageId)
        {
            // The id is cleared first, so assigning the page that is already selected still goes
            // through a change from empty to that id.
            SetPropertyValueInternal(ApContent.PropertyPageId, string.Empty);
            SetPropertyValueInternal(ApContent.PropertyPageId, pageId);
        }

        public void GoToFirstPage()
        {
	        var firstTab = _listTabs.FirstOrDefault();
	        if(null != firstTab)
	        {
		        SetPageIdentifier(firstTab.Data.ActionPadID);
	        }
        }

        public void GoToPreviousPage()
        {
            // With no tabs this is -1, which becomes -2 and is ignored; at index 0 it becomes -1
            // and the page stays as it is.
            var selectedPageIndex = GetLastSelectedPageIndex();
            selectedPageIndex--;

            if (selectedPageIndex >= 0)
            {
                var previousTab = _listTabs[selectedPageIndex];
                SetPageIdentifier(previousTab.Data.ActionPadID);
            }
        }

        public void GoToNextPage()
        {
            // An id that matches no tab yields -1, so this moves to index 0, the first tab; for
            // three tabs with index 2 selected, 3 is not below 3 and nothing changes.
            var selectedPageIndex = GetLastSelectedPageIndex();
            selectedPageIndex++;

            if (selectedPageIndex < _listTabs.Count)
            {
                var nextTab = _listTabs[selectedPageIndex];
                SetPageIdentifier(nextTab.Data.ActionPadID);
            }
        }

        public void GoToLastPage()
        {
            var lastTab = _listTabs.LastOrDefault();
            if (null != lastTab)
            {
                SetPageIdentifier(lastTab.Data.ActionPadID);
            }
        }

        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);

            // Produces "<class display name>/<this ID>/<settings identifier>", the request path
            // stored with the settings.
            Data.SettingsRequest = $"{ApContent.Type.ContentClass.DisplayName}/{ID}/{ApContent.PropertySettings.Identifier}";
            Data.ShowTab = specification.GetPropertyValue(ApContent.PropertyShowTab);
            Data.PageId = specification.GetPropertyValue(ApContent.PropertyPageId);
            Data.SetBackground(specification.GetPropertyValue(ApContent.PropertyBackground));
            Data.SetBackgroundImage(specification.GetPropertyValue(ApContent.PropertyBackgroundImage));
            Data.BackgroundImageHAlignMode = specification.GetPropertyValue(ApContent.PropertyBackgroundImageHAlign);
            Data.BackgroundImageVAlignMode = specification.GetPropertyValue(ApContent.PropertyBackgroundImageVAlign);
            Data.BackgroundImageStyleMode = specification.GetPropertyValue(ApContent.PropertyBackgroundImageStyle);

            // Html receives only the reduced options JSON, not the full Data.
            SetPropertyValueInternal(ApContent.PropertyHtml, GetDataOptions());
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            // Properties are recognised by reference identity of their description object, and
            // each cast assumes the property carries the matching value type.
            if (ReferenceEquals(property.Description, ApContent.PropertyItems))
            {
                UpdateItems(((RuntimeProperty<IList<RuntimeContentObject>>)property).Value);
                // Only an items change also refreshes Html; the other branches touch just Settings
                // through their Update methods.
                SetPropertyValueInternal(ApContent.PropertyHtml, GetDataOptions());
            }
            else if (ReferenceEquals(property.Description, ApContent.PropertyShowTab))
            {
                UpdateShowTab(((RuntimeProperty<bool>)property).Value);
            }
            else if (ReferenceEquals(property.Description, ApContent.PropertyPageNumber))
            {
                UpdatePageNumber(((RuntimeProperty<int>)property).Value);
            }
            else if (ReferenceEquals(property.Description, ApContent.PropertyPageId))
            {
                UpdatePageId(((RuntimeProperty<string>)property).Value);
            }
            else if (ReferenceEquals(property.Description, ApContent.PropertyBackground))
            {
                UpdateBackground(((RuntimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (ReferenceEquals(property.Description, ApContent.PropertyBackgroundImage))
            {
                UpdateBackgroundImage(((RuntimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            else if (ReferenceEquals(property.Description, ApContent.PropertyBackgroundImageHAlign))
            {
                UpdateBackgroundImageHAlign(((RuntimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (ReferenceEquals(property.Description, ApContent.PropertyBackgroundImageVAlign))
            {
                UpdateBackgroundImageVAlign(((RuntimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (ReferenceEquals(property.Description, ApContent.PropertyBackgroundImageStyle))
            {
                UpdateBackgroundImageStyle(((RuntimeProperty<ApArrangementMode>)property).Value);
            }
        }

        /// <summary>
        /// Returns the position of the first tab whose ActionPadID equals pageId, or -1 when pageId
        /// is null, empty or unmatched.
        /// </summary>
        private int GetPageIndex(string pageId)
        {
            var index = -1;

            if (!string.IsNullOrEmpty(pageId))
            {
                var foundTab = _listTabs.Find(tab => pageId == tab.Data.ActionPadID);

                if (null != foundTab)
                {
                    index = _listTabs.IndexOf(foundTab);
                }
            }

            return index;
        }

        /// <summary>
        /// An empty stored page id counts as the first tab, so navigation from a fresh object
        /// starts at index 0 when tabs exist.
        /// </summary>
        private int GetLastSelectedPageIndex()
        {
            var pageId = GetPropertyValue(ApContent.PropertyPageId);
            if (string.IsNullOrEmpty(pageId) && _listTabs.Count > 0)
            {
                pageId = _listTabs.First().Data.ActionPadID;
            }

            var index = GetPageIndex(pageId);

            return index;
        }

        /// <summary>
        /// Rebuilds both tab collections from the assigned items and publishes the result to
        /// Settings.
        /// </summary>
        private void UpdateItems(IList<RuntimeContentObject> items)
        {
            Data.Items.Clear();
            
            if (_listTabs.Count >0)
            {
	            for (var i=0; i<_listTabs.Count; i++)
	            {
		            // Handlers are detached before the list is cleared so tabs that were dropped
		            // no longer rewrite this object's settings.
		            _listTabs[i].ApScriptContentUpdated -= TabImplOnApScriptContentUpdated;
		        }
                _listTabs.Clear();
            }

            if (null != items)
            {
                foreach (var item in items)
                {
                    // Items that are not ApTabImpl are skipped and never appear in navigation or
                    // in Data.Items.
                    if (!(item is ApTabImpl runtimeTabImpl)) continue;
                    Data.Items.Add(CloneTabSettingsOnly(runtimeTabImpl.Data));
                    runtimeTabImpl.ApScriptContentUpdated += TabImplOnApScriptContentUpdated;
                    _listTabs.Add(runtimeTabImpl);
                }
            }
            
            // A fresh Guid on each call makes every serialized rebuild differ from the last, even
            // when the tab set is unchanged.
            Data.ItemUpdated = Guid.NewGuid();
           
            SetPropertyValueInternal(ApContent.PropertySettings, JsonHelper.Serialize(Data));
        }

        /// <summary>
        /// Builds a new ApTabData from the listed members only; any other member of ApTabData keeps
        /// its default value in the copy.
        /// </summary>
        private ApTabData CloneTabSettingsOnly(ApTabData srcTabData)
        {
	        return new ApTabData()
	        {
		        ID                           = srcTabData.ID,
		        ParentID                     = srcTabData.ParentID,
		        ActionPadDisplayName         = srcTabData.ActionPadDisplayName,
		        ActionPadID                  = srcTabData.ActionPadID,
		        Background                   = srcTabData.Background,
		        PageBackground               = srcTabData.PageBackground,
		        Text                         = srcTabData.Text,
		        TextColor                    = srcTabData.TextColor,
		        WorkAreaPosition             = srcTabData.WorkAreaPosition,
		        BackgroundImageHAlignMode    = srcTabData.BackgroundImageHAlignMode,
		        BackgroundImageStyleMode     = srcTabData.BackgroundImageStyleMode,
		        BackgroundImageVAlignMode    = srcTabData.BackgroundImageVAlignMode,
		        BackgroundMedia              = srcTabData.BackgroundMedia,
		        Grid                         = srcTabData.Grid,
		        PageMedia                    = srcTabData.PageMedia,
		        SettingsRequest              = srcTabData.SettingsRequest,
		        Tag                          = srcTabData.Tag
	        };
        }

        /// <summary>
        /// Refreshes the stored copy of a tab whose script content changed, so Settings reflects
        /// the tab's current data.
        /// </summary>
        private void TabImplOnApScriptContentUpdated(object sender, ApScriptContentUpdatedEventArgs apScriptContentUpdatedEventArgs)
        {
	        // Senders that are not ApBaseImpl<ApTabData>, or that have no Data, are ignored.
	        var tabImpl = sender as ApBaseImpl<ApTabData>;
	        if (tabImpl?.Data != null)
	        {
		        for (var i = 0; i < Data.Items.Count; i++)
		        {
			        var tabData = Data.Items[i];
			        // Tabs are matched by ID; only the first match is replaced and reserialized,
			        // and no match leaves Settings untouched.
			        if (tabData.ID == tabImpl.Data.ID)
			        {
				        Data.Items[i] = CloneTabSettingsOnly(tabImpl.Data);
				        SetPropertyValueInternal(ApContent.PropertySettings, JsonHelper.Serialize(Data));

				        break;
			        }
		        }
            }
        }

        private void UpdateShowTab(bool showTab)
        {
            Data.ShowTab = showTab;

            SetPropertyValueInternal(ApContent.PropertySettings, JsonHelper.Serialize(Data));
        }

        private void UpdatePageNumber(int pageNumber)
        {
            Data.PageNumber = pageNumber;

            SetPropertyValueInternal(ApContent.PropertySettings, JsonHelper.Serialize(Data));
        }

        private void UpdatePageId(string pageId)
        {
            Data.PageId = pageId;
            
            SetPropertyValueInternal(ApContent.PropertySettings, JsonHelper.Serialize(Data));
        }

        /// <summary>
        /// Serializes a new ApContentData holding just SettingsRequest and PageNumber; every other
        /// member keeps its default.
        /// </summary>
        private string GetDataOptions()
        {
            var options = new ApContentData
            {
                SettingsRequest = Data.SettingsRequest,
                PageNumber      = Data.PageNumber
            };

            return JsonHelper.Serialize(options);
        }

        private void UpdateBackground(ProPhotoGradient crGradient)
        {
            // Data.SetBackground is used here, as in OnInitializing, instead of a direct field
            // assignment.
            Data.SetBackground(crGradient);

            SetPropertyValueInternal(ApContent.PropertySettings, JsonHelper.Serialize(Data));
        }

        private void UpdateBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            // The library item is wrapped in a new ApMedia before being stored as the background
            // media.
            Data.BackgroundMedia = new ApMedia(item);

            SetPropertyValueInternal(ApContent.PropertySettings, JsonHelper.Serialize(Data));
        }

        private void UpdateBackgroundImageHAlign(ApHorizontalAlignmentMode mode)
        {
            // Like the other Update methods, this changes one field and then writes all of Data to
            // Settings again.
            Data.BackgroundImageHAlignMode = mode;

            SetPropertyValueInternal(ApContent.PropertySettings, JsonHelper.Serialize(Data));
        }

        private void UpdateBackgroundImageVAlign(ApVerticalAlignmentMode mode)
        {
            Data.BackgroundImageVAlignMode = mode;

            SetPropertyValueInternal(ApContent.PropertySettings, JsonHelper.Serialize(Data));
        }

        private void UpdateBackgroundImageStyle(ApArrangementMode mode)
        {
            Data.BackgroundImageStyleMode = mode;

            SetPropertyValueInternal(ApContent.PropertySettings, JsonHelper.Serialize(Data));
        }
    }
}
