/*
 * Keeps an ApTabData object in step with a tab's design-time and runtime property values, and
 * publishes it as JSON through FireApScriptContentUpdated. OnInitializing fills every field from
 * the design-time specification and fires once. After that, OnPropertyChanged sends each changed
 * property to a small setter that updates one field and re-serializes the whole object. Child
 * controls are kept as two parallel lists, Items (their JSON strings) and Ids; UpdateItems
 * rebuilds both and subscribes to each child's own update event. The handler for that event swaps
 * a child's JSON in place, and _listUpdateLock serializes those list changes against
 * serialization.
 */
using System.Collections.Generic;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Content;

namespace SympholightCore.ActionPad
{
    /// <summary>
    /// Implementation class of <see cref="ApTab"/>.
    /// </summary>
    public class ApTabImpl : ApBaseImpl<ApTabData>
    { 
        /// <summary>
        /// Guards Data.Items and Data.Ids, which must stay index-aligned, against a rebuild, an
        /// in-place child replacement and serialization running at the same time.
        /// </summary>
        readonly object _listUpdateLock = new object();

        #region Constructors

        /// <summary>
        /// Constructor for runtime generation of an Action Pad tab.
        /// </summary>
        /// <param name="owner">The owning runtime content.</param>
        /// <param name="type">The type of the control.</param>
        /// <param name="id">The runtime unique ID of this object.</param>
        /// <param name="designTimeObjectIdentificator">Unique ID of the design time object on which this runtime object was based.</param>
        public ApTabImpl(
            RuntimeContent owner,
            ContentObjectType type,
            System.Guid id,
            object designTimeObjectIdentificator)
            : base(
                owner,
                type,
                id,
                null,
                designTimeObjectIdentificator)
        {
        }
        #endregion

        #region overrides

        /// <summary>
        /// Rebuild data.
        /// </summary>
        public override void Rebuilt()
        {
            // Re-reads both media properties from their current runtime values; each setter fires
            // its own notification, so one rebuild publishes the JSON twice.
            UpdateBackgroundImage(GetPropertyValue(ApTab.PropertyBackgroundImage));
            UpdatePageIconPath(GetPropertyValue(ApTab.PropertyPageIcon));
        }


        /// <summary>
        /// Called when the object is being initialized.
        /// </summary>
        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            // The base call runs before the skip check, so base initialization happens even when
            // the copy below is skipped.
            base.OnInitializing(specification);

            // When _shouldSkipUpdate is set, Data is left unpopulated and no JSON is published.
            if (_shouldSkipUpdate)
            {
                return;
            }
            
            // All values here come from the design-time specification, not from runtime property
            // objects, so later runtime changes arrive through OnPropertyChanged instead.
            Data.ID = specification.GetPropertyValue(ApBasic.PropertyId);
            Data.ParentID = specification.GetPropertyValue(ApBasic.PropertyParentId);
            // Tag starts as the specification's type identifier; a later PropertyTag change
            // replaces it through UpdateTag.
            Data.Tag = specification.Type.Identifier;
            Data.Text = specification.GetPropertyValue(ApTab.PropertyText);
            Data.SetPageIconPath(specification.GetPropertyValue(ApTab.PropertyPageIcon));
            Data.TextColor.SetActive(specification.GetPropertyValue(ApTab.PropertyTextColor));
            Data.TextColor.SetInactive(specification.GetPropertyValue(ApTab.PropertyTextColorInactive));
            Data.TextColor.SetHover(specification.GetPropertyValue(ApTab.PropertyTextColorHover));
            Data.PageBackground.SetInactive(specification.GetPropertyValue(ApTab.PropertyPageBackgroundColorInactive));
            Data.PageBackground.SetActive(specification.GetPropertyValue(ApTab.PropertyPageBackgroundColorActive));
            Data.PageBackground.SetHover(specification.GetPropertyValue(ApTab.PropertyPageBackgroundColorHover));
            Data.SetBackground(specification.GetPropertyValue(ApTab.PropertyBackground));
            Data.SetBackgroundImage(specification.GetPropertyValue(ApTab.PropertyBackgroundImage));
            Data.BackgroundImageHAlignMode = specification.GetPropertyValue(ApTab.PropertyBackgroundImageHAlign);
            Data.BackgroundImageVAlignMode = specification.GetPropertyValue(ApTab.PropertyBackgroundImageVAlign);
            Data.BackgroundImageStyleMode = specification.GetPropertyValue(ApTab.PropertyBackgroundImageStyle);
            // Only the custom work-area size is read here; the preset PropertyWorkArea mode is
            // handled only when it changes at runtime.
            Data.WorkAreaPosition = specification.GetPropertyValue(ApTab.PropertyWorkAreaCustom);

            Data.Grid.Show = specification.GetPropertyValue(ApGridSettings.PropertyShowGrid);
            Data.Grid.Snap = specification.GetPropertyValue(ApGridSettings.PropertySnapToGrid);
            Data.Grid.Width = specification.GetPropertyValue(ApGridSettings.PropertyGridWidth);
            Data.Grid.Height = specification.GetPropertyValue(ApGridSettings.PropertyGridHeight);

            // Joins the content class display name, this object's runtime ID and the LastUpdated
            // property identifier with slashes, giving a path of the form
            // "DisplayName/ID/Identifier".
            Data.SettingsRequest = ApTab.Type.ContentClass.DisplayName + "/" + ID + "/" + ApBasic.PropertyLastUpdated.Identifier;

            // A single notification is sent after every field is set, so listeners never see a
            // partly filled tab.
            FireApScriptContentUpdatedInternal();
        }

        /// <summary>
        /// Called when a property value of the object has been changed.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            // The base handler runs first; the chain below then matches the property by its
            // description, and the first match wins. Each branch casts to the value type it
            // expects, so a property whose runtime type differs would throw InvalidCastException.
            // Properties that match no branch are ignored here.
            base.OnPropertyChanged(property);

            if (property.Description == ApBasic.PropertyId)
            {
                UpdateId(((RuntimeProperty<string>)property).Value);
            } 
            else if (property.Description == ApBasic.PropertyParentId)
            {
                UpdateParentId(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyTag)
            {
                UpdateTag(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                UpdateActionPadId(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                UpdateActionPadDisplayName(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApTab.PropertyText)
            {
                UpdateText(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApTab.PropertyTextColor)
            {
                UpdateTextColor(((RuntimeProperty<Torverex.Scripting.Compatibility.ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTab.PropertyTextColorHover)
            {
                UpdateTextColorHover(((RuntimeProperty<Torverex.Scripting.Compatibility.ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTab.PropertyTextColorInactive)
            {
                UpdateTextColorInactive(((RuntimeProperty<Torverex.Scripting.Compatibility.ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTab.PropertyPageBackgroundColorActive)
            {
                UpdatePageBackgroundColorActive(((RuntimeProperty<Torverex.Scripting.Compatibility.ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTab.PropertyPageBackgroundColorInactive)
            {
                UpdatePageBackgroundColorInactive(((RuntimeProperty<Torverex.Scripting.Compatibility.ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTab.PropertyPageBackgroundColorHover)
            {
                UpdatePageBackgroundColorHover(((RuntimeProperty<Torverex.Scripting.Compatibility.ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTab.PropertyPageIcon)
            {
                // The icon is stored as a new ApMedia wrapper rather than as the library item
                // itself.
                UpdatePageIconPath(((RuntimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            else if (property.Description == ApTab.PropertyWorkArea)
            {
                // A preset mode is turned into a width and height and mirrored to the custom-size
                // property; see UpdateWorkarea.
                UpdateWorkarea(((RuntimeProperty<ApWorkAreaMode>)property).Value);
            }
            else if (property.Description == ApTab.PropertyWorkAreaCustom)
            {
                UpdateWorkareaCustom(((RuntimeProperty<Torverex.Scripting.Compatibility.Size2D>)property).Value);
            }
            else if (property.Description == ApTab.PropertyBackground)
            {
                UpdateBackground(((RuntimeProperty<Torverex.Scripting.Compatibility.ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApTab.PropertyBackgroundImage)
            {
                UpdateBackgroundImage(((RuntimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            else if (property.Description == ApTab.PropertyBackgroundImageHAlign)
            {
                UpdateBackgroundImageHAlign(((RuntimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApTab.PropertyBackgroundImageStyle)
            {
                UpdateBackgroundImageStyle(((RuntimeProperty<ApTabAlignmentMode>)property).Value);
            }
            else if (property.Description == ApTab.PropertyBackgroundImageVAlign)
            {
                UpdateBackgroundImageVAlign(((RuntimeProperty<ApVerticalAlignmentMode>)property).Value);
            } 
            else if (property.Description == ApGridSettings.PropertyShowGrid)
            {
                UpdateShowGrid(((RuntimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApGridSettings.PropertySnapToGrid)
            {
                UpdateSnapToGrid(((RuntimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApGridSettings.PropertyGridWidth)
            {                
                UpdateGridWidth(((RuntimeProperty<int>)property).Value);
            }
            else if (property.Description == ApGridSettings.PropertyGridHeight)
            {
                UpdateGridHeight(((RuntimeProperty<int>)property).Value);
            }
            else if (property.Description == ApTab.PropertyChildItems)
            {
                // A new child list rebuilds the tab's whole item and ID list.
                UpdateItems(((RuntimeProperty<IList<RuntimeContentObject>>)property).Value);
            }
        }
        
        /// <summary>
        /// Rebuild the child items' JSON data and subscribe to their script updates (Fires ApScriptContentUpdated event)
        /// </summary>
        /// <param name="items">Items object to be processed</param>
        private void UpdateItems(IList<RuntimeContentObject> items)
        {
            // Same skip rule as OnInitializing: while _shouldSkipUpdate is set, child lists are
            // neither rebuilt nor published.
            if (_shouldSkipUpdate)
            {
                return;
            }
            // A null list leaves the current Items and Ids as they are and fires nothing.
            if (items == null)
            {
                return;
            }
            lock (_listUpdateLock)
            {
                // Both lists are cleared together so the same index keeps referring to the same
                // child in each.
                Data.Items.Clear();
                Data.Ids.Clear();
                foreach (var item in items)
                {
                    // Children that are not ApImpl are skipped and do not appear in the tab's
                    // JSON.
                    var apItem = item as ApImpl;
                    if (apItem == null)
                    {
                        continue;
                    }
                    // The subscription is made before the JSON check, so a child whose JSON cannot
                    // be parsed still reports later updates but has no slot to receive them.
                    apItem.ApScriptContentUpdated += ControlImplOnApScriptContentUpdated;
                    // The child's JSON is parsed only to read its ID; the original string, not a
                    // re-serialized copy, is what gets stored.
                    var apJsonData = JsonHelper.Deserialize<ApBaseData>(apItem.Json);
                    if (apJsonData == null)
                    {
                        continue;
                    }
                    // Items and Ids are appended together, so each child's JSON and ID share an
                    // index.
                    Data.Items.Add(apItem.Json);
                    Data.Ids.Add(apJsonData.ID);
                }
            }
            // Fired after the lock is released, so listeners do not run while the lists are held.
            FireApScriptContentUpdatedInternal();
        }

        /// <summary>
        /// Serialize current data and notify listeners about the updated JSON
        /// </summary>
        private void FireApScriptContentUpdatedInternal()
        {
            string json;
            // Serializing under the lock stops Items and Ids from changing half-way through; the
            // event itself is raised after the lock is released.
            lock (_listUpdateLock)
            {
                json = JsonHelper.Serialize(Data);
            }
            FireApScriptContentUpdated(Data.ID, json, Data.ParentID);
        }

        /// <summary>
        /// Update propagation of one item's JSON into parent data object
        /// </summary>
        /// <param name="sender">The object that sent the event aka. the child item</param>
        /// <param name="apScriptContentUpdatedEventArgs">The event args that hold required ID and JSON for propagation</param>
        private void ControlImplOnApScriptContentUpdated(
            object sender,
            ApScriptContentUpdatedEventArgs apScriptContentUpdatedEventArgs)
        {
            // An empty or null JSON string from a child is dropped without touching the lists.
            var newJson = apScriptContentUpdatedEventArgs.Json;
            if (string.IsNullOrEmpty(newJson))
            {
                return;
            }
            // Parsed only to find the child's ID; if parsing fails the update is dropped.
            var newJsonData = JsonHelper.Deserialize<ApBaseData>(newJson);
            if (newJsonData == null)
            {
                return;
            }
            // Find data of child by ID
            lock (_listUpdateLock)
            {
                // Minus one marks "not found"; it stays so when no stored ID matches.
                var indexOfUpdatedChild = -1;
                for (var i = 0; i < Data.Items.Count; i++)
                {
                    // Stops the search if Items ever holds more entries than Ids, so Ids is never
                    // read past its end.
                    if (i >= Data.Ids.Count)
                    {
                        break;
                    }
                    var idOfCurrentChild = Data.Ids[i];
                    // Matching uses the ID parsed from the new JSON, compared with the IDs saved
                    // by UpdateItems.
                    if (newJsonData.ID != idOfCurrentChild)
                    {
                        continue;
                    }
                    indexOfUpdatedChild = i;
                    break;
                }
                // Update nested ActionPad items JSON if child was found
                if (indexOfUpdatedChild >= 0)
                {
                    // Remove then insert at the same index replaces the entry while keeping child
                    // order. For example, with Ids ["a","b","c"], an update for "b" changes index
                    // 1 only. The stored ID comes from the event arguments, not from the parsed
                    // JSON. The new JSON becomes part of the tab's own JSON at the next
                    // serialization.
                    Data.Items.RemoveAt(indexOfUpdatedChild);
                    Data.Ids.RemoveAt(indexOfUpdatedChild);
                    Data.Items.Insert(indexOfUpdatedChild, newJson);
                    Data.Ids.Insert(indexOfUpdatedChild, apScriptContentUpdatedEventArgs.Id);
                }
            }
        }

        /// <summary>
        /// Each setter below follows one pattern: assign a single Data field, then re-serialize the
        /// whole tab and publish it.
        /// </summary>
        private void UpdateId(string id)
        {
            Data.ID = id;
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateParentId(string id)
        {
            Data.ParentID = id;

            FireApScriptContentUpdatedInternal();
        }

        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateActionPadId(string id)
        {
            // ActionPadID is taken from the base Identifier property, not from PropertyId, which
            // feeds Data.ID.
            Data.ActionPadID = id;

            FireApScriptContentUpdatedInternal();
        }

        private void UpdateActionPadDisplayName(string name)
        {
            Data.ActionPadDisplayName = name;

            FireApScriptContentUpdatedInternal();
        }

        private void UpdateBackground(Torverex.Scripting.Compatibility.ProPhotoGradient crGradient)
        {
            // The gradient is handed to Data.SetBackground, which decides how it is stored.
            Data.SetBackground(crGradient);

            FireApScriptContentUpdatedInternal();
        }

        private void UpdateBackgroundImageHAlign(ApHorizontalAlignmentMode mode)
        {
            Data.BackgroundImageHAlignMode = mode;
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateBackgroundImageStyle(ApTabAlignmentMode mode)
        {
            Data.BackgroundImageStyleMode = mode;
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateBackgroundImageVAlign(ApVerticalAlignmentMode mode)
        {
            Data.BackgroundImageVAlignMode = mode;
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            // A new ApMedia is built on every change, replacing the previous background media
            // object.
            Data.BackgroundMedia = new ApMedia(item);
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateText(string text)
        {
            Data.Text = text;
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateTextColor(Torverex.Scripting.Compatibility.ProPhotoColor crColor)
        {
            Data.TextColor.SetActive(crColor);
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateTextColorHover(Torverex.Scripting.Compatibility.ProPhotoColor crColor)
        {
            Data.TextColor.SetHover(crColor);
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateTextColorInactive(Torverex.Scripting.Compatibility.ProPhotoColor crColor)
        {
            Data.TextColor.SetInactive(crColor);
            FireApScriptContentUpdatedInternal();
        }

        private void UpdatePageBackgroundColorActive(Torverex.Scripting.Compatibility.ProPhotoColor crColor)
        {
            Data.PageBackground.SetActive(crColor);
            FireApScriptContentUpdatedInternal();
        }

        private void UpdatePageBackgroundColorInactive(Torverex.Scripting.Compatibility.ProPhotoColor crColor)
        {
            Data.PageBackground.SetInactive(crColor);
            FireApScriptContentUpdatedInternal();
        }

        private void UpdatePageBackgroundColorHover(Torverex.Scripting.Compatibility.ProPhotoColor crColor)
        {
            Data.PageBackground.SetHover(crColor);
            FireApScriptContentUpdatedInternal();
        }

        private void UpdatePageIconPath(IMediaLibraryImageItemInternal item)
        {
            // Like the background, the page icon is replaced by a new ApMedia on each change.
            Data.PageMedia = new ApMedia(item);
            FireApScriptContentUpdatedInternal();
        }
        private void UpdateWorkarea(ApWorkAreaMode waMode)
        {
            // Derives the size from the enum member's name: "WorkArea" is removed and the rest is
            // split on 'X'. For example, a name such as WorkArea800X600 becomes "800X600", which
            // gives the tokens "800" and "600".
            var WorkAreaText = waMode.ToString().Replace("WorkArea", "");
            var WorkAreaToken = WorkAreaText.Split('X');
            // A name with no 'X', such as WorkAreaCustom, yields one token, so the current size is
            // kept and nothing is fired.
            if (WorkAreaToken.Length <= 1)
            {
                return;
            }
            // The first token becomes the width and the second the height; Convert.ToInt32 throws
            // FormatException if a token is not a whole number.
            Data.WorkAreaPosition = new Torverex.Scripting.Compatibility.Size2D(System.Convert.ToInt32(WorkAreaToken[0]),
                System.Convert.ToInt32(WorkAreaToken[1]));
            // The derived size is pushed to the custom-size property so the two properties agree,
            // and then the tab JSON is published.
            FireApPropertyUpdated(ApTab.PropertyWorkAreaCustom, Data.WorkAreaPosition);
            FireApScriptContentUpdatedInternal();
        }
        
        private void UpdateWorkareaCustom(Torverex.Scripting.Compatibility.Size2D si)
        {
            Data.WorkAreaPosition = si;
            // Any explicit size marks the mode as WorkAreaCustom. If that change comes back as a
            // PropertyWorkArea change, UpdateWorkarea returns early on it, so the custom size is
            // not overwritten.
            FireApPropertyUpdated(ApTab.PropertyWorkArea, ApWorkAreaMode.WorkAreaCustom);
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateShowGrid(bool bShow)
        {
            // Grid settings are plain fields on Data.Grid; each change is published at once.
            Data.Grid.Show = bShow;
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateSnapToGrid(bool bSnap)
        {
            Data.Grid.Snap = bSnap;
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateGridWidth(int width)
        {
            // Width and height are stored as given, with no range check, so zero or negative
            // values reach the JSON unchanged.
            Data.Grid.Width = width;
            FireApScriptContentUpdatedInternal();
        }

        private void UpdateGridHeight(int height)
        {
            Data.Grid.Height = height;
            FireApScriptContentUpdatedInternal();
        }

        #endregion
    }
}
