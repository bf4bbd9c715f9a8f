/*
 * Keeps a serializable data record for a password text control in step with its runtime
 * properties, and sends the whole record as JSON through FireApScriptContentUpdated after each
 * change. OnInitializing fills most fields from the design-time specification and fires the first
 * update. After that, OnPropertyChanged routes each handled property change to a small Update
 * method that sets one field and fires again. The two Trigger methods raise a counter property by
 * one, so that each call is a new property change the handlers can pass on.
 */
using System;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;
using log4net;

namespace SympholightCore.ActionPad
{
    /// <summary>
    /// Data is the record inherited from the base class, and every update sends it in full, not
    /// just the field that changed.
    /// </summary>
    internal class ApPasswordTextImpl : ApBaseImpl<ApPasswordTextData>
    {
        public ApPasswordTextImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
            : base(owner, type, id, null, designTimeObjectIdentificator)
        {
        }

        public override void Rebuilt()
        {
        }

        /// <summary>
        /// The count is only a change signal. For example, 3 becomes 4, and when the change is
        /// handled, UpdateClearTextTrigger copies 4 into Data.ClearTriggerCount.
        /// </summary>
        public void TriggerClearTextEvent()
        {
            int clearTrigger = GetPropertyValue(ApPasswordText.PropertyClearTextTriggerCount) + 1;
            SetPropertyValueInternal(ApPasswordText.PropertyClearTextTriggerCount, clearTrigger);
        }

        /// <summary>
        /// Works like the clear trigger, but the new count ends up in Data.PasswordTriggerCount
        /// through UpdateGetTextTrigger.
        /// </summary>
        public void TriggerGetTextEvent()
        {
            int triggerCount = GetPropertyValue(ApPasswordText.PropertyGetTextTriggerCount) + 1;
            SetPropertyValueInternal(ApPasswordText.PropertyGetTextTriggerCount, triggerCount);
        }

        public void SetVisible(bool visible)
        {
            // A change to the shared Visible property is routed by OnPropertyChanged to
            // UpdateVisible.
            SetPropertyValue(ApRect.PropertyVisible, visible);
        }

        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            // Runs the base initialization before Data is filled from the specification.
            base.OnInitializing(specification);

            Data.ID = specification.GetPropertyValue(ApBasic.PropertyId);
            Data.ParentID = specification.GetPropertyValue(ApBasic.PropertyParentId);
            // The tag comes from the specification's type identifier, not from PropertyTag. A
            // later PropertyTag change overwrites it through UpdateTag.
            Data.Tag = specification.Type.Identifier;

            Data.ZIndex = specification.GetPropertyValue(ApRect.PropertyZIndex);
            Data.IsVisible = specification.GetPropertyValue(ApRect.PropertyVisible);

            Data.CanUpdateByEnterKey = specification.GetPropertyValue(ApPasswordText.PropertyAcceptEnterKeyTextUpdate);
            Data.ShowEyeIcon = specification.GetPropertyValue(ApPasswordText.PropertyShowEyeIcon);
            Data.Pattern = specification.GetPropertyValue(ApPasswordText.PropertyPattern);
            Data.PatternWarning = specification.GetPropertyValue(ApPasswordText.PropertyPatternWarning);
            Data.Placeholder = specification.GetPropertyValue(ApPasswordText.PropertyPlaceholder);
            Data.Required = specification.GetPropertyValue(ApPasswordText.PropertyFill);
            Data.MinLength = specification.GetPropertyValue(ApPasswordText.PropertyMinLength);
            Data.MaxLength = specification.GetPropertyValue(ApPasswordText.PropertyMaxLength);
            // Both counters start at zero in Data, whatever the trigger-count properties hold.
            // Each later value is copied from those properties by the handlers.
            Data.ClearTriggerCount = 0;
            Data.PasswordTriggerCount = 0;
            // Request paths join the content class display name, this object's ID and a property
            // identifier with slashes. They use ID rather than Data.ID, and UpdateId does not
            // rebuild them.
            Data.PasswordRequest = $"{ApPasswordText.Type.ContentClass.DisplayName}/{ID}/{ApPasswordText.PropertyPassword.Identifier}";
            Data.SettingsRequest = $"{ApPasswordText.Type.ContentClass.DisplayName}/{ID}/{ApBasic.PropertyLastUpdated.Identifier}";

            // Fires only once, after every field set here is filled, so the first update already
            // carries the complete initial record.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            // Each branch casts the property to the value type that its field expects, so a
            // property of another type would throw InvalidCastException. Properties not listed
            // here produce no update.
            if (property.Description == ApBasic.PropertyId)
            {
                UpdateId(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyTag)
            {
                UpdateTag(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyParentId)
            {
                UpdateParentId(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                UpdateActionPadId(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                UpdateActionPadDisplayName(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApRect.PropertyZIndex)
            {
                UpdateZIndex(((RuntimeProperty<int>)property).Value);
            }
            else if (property.Description == ApRect.PropertyPosition)
            {
                UpdatePosition(((RuntimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                UpdateSize(((RuntimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                UpdateVisible(((RuntimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyPassword)
            {
                // A password change is only traced. It is neither stored in Data nor fired, so the
                // serialized record never carries the password.
                System.Diagnostics.Trace.WriteLine("Update Password");
            }
            else if (property.Description == ApPasswordText.PropertyClearTextTriggerCount)
            {
                // Trigger-count changes, whether from the Trigger methods or set directly, reach
                // the data record here.
                UpdateClearTextTrigger(((RuntimeProperty<int>)property).Value);
            }

            else if (property.Description == ApPasswordText.PropertyGetTextTriggerCount)
            {
                UpdateGetTextTrigger(((RuntimeProperty<int>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyAcceptEnterKeyTextUpdate)
            {
                UpdateTextByEnterKey(((RuntimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyShowEyeIcon)
            {
                UpdateShowEyeIcon(((RuntimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyPattern)
            {
                UpdatePattern(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyPatternWarning)
            {
                UpdatePatternWarning(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyPlaceholder)
            {
                UpdatePlaceholder(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyFill)
            {
                UpdateFill(((RuntimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyMinLength)
            {
                UpdateMinLength(((RuntimeProperty<int>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyMaxLength)
            {
                UpdateMaxLength(((RuntimeProperty<int>)property).Value);
            }
        }

        /// <summary>
        /// The get-text count is stored under PasswordTriggerCount, and the full record is then
        /// resent.
        /// </summary>
        private void UpdateGetTextTrigger(int count)
        {
            Data.PasswordTriggerCount = count;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateTextByEnterKey(bool accept)
        {
            Data.CanUpdateByEnterKey = accept;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateClearTextTrigger(int count)
        {
            Data.ClearTriggerCount = count;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateShowEyeIcon(bool show)
        {
            Data.ShowEyeIcon = show;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// The update is fired with the new Data.ID as its key, while the request paths built in
        /// OnInitializing still hold the object's ID.
        /// </summary>
        private void UpdateId(string id)
        {
            Data.ID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// The new parent ID is both stored and passed as the parent argument of this same update.
        /// </summary>
        private void UpdateParentId(string id)
        {
            Data.ParentID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateZIndex(int index)
        {
            Data.ZIndex = index;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateVisible(bool visible)
        {
            Data.IsVisible = visible;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// ActionPadID is set only here, not in OnInitializing, so it keeps its default until the
        /// identifier property changes.
        /// </summary>
        private void UpdateActionPadId(string id)
        {
            Data.ActionPadID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// Like ActionPadID, the display name enters Data only when its property changes.
        /// </summary>
        private void UpdateActionPadDisplayName(string name)
        {
            Data.ActionPadDisplayName = name;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// Position and size are also filled only on change. Until then, the record carries their
        /// default values.
        /// </summary>
        private void UpdatePosition(Size2D pos)
        {
            Data.LeftTopPosition = pos;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateSize(Size2D si)
        {
            Data.WidthHeightSize = si;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdatePattern(string pattern)
        {
            Data.Pattern = pattern;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdatePatternWarning(string pattern)
        {
            Data.PatternWarning = pattern;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdatePlaceholder(string placeholder)
        {
            Data.Placeholder = placeholder;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// The Fill property is stored in the record under the name Required.
        /// </summary>
        private void UpdateFill(bool required)
        {
            Data.Required = required;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        /// <summary>
        /// Lengths are copied as given, and MinLength is not checked against MaxLength.
        /// </summary>
        private void UpdateMinLength(int length)
        {
            Data.MinLength = length;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateMaxLength(int length)
        {
            Data.MaxLength = length;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
    }
}
