/*
 * Keeps a serializable snapshot of an edit-text control's settings in Data and resends the whole
 * snapshot, serialized with JsonHelper, through FireApScriptContentUpdated whenever it changes.
 * OnInitializing fills the snapshot once from the design-time specification and sends it. After
 * that, OnPropertyChanged routes each recognized property to a small Update method, which sets one
 * field and resends. SetClear and TriggerGetTextEvent do not touch Data themselves: they increment
 * counter properties. When those changes are reported, OnPropertyChanged copies the new counts
 * into Data, so a receiver can spot a request because the count changed.
 */
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using Torverex.Devices;
using System;

namespace SympholightCore.ActionPad
{
    /// <summary>
    /// Each Update method below changes Data in place and then sends all of it, not just the
    /// changed field, so every message carries the control's complete current state.
    /// </summary>
    class ApEditTextImpl : ApBaseImpl<ApEditTextData>
    {
        /// <summary>
        /// Passes its arguments straight to the base, with null as the fourth argument. No
        /// edit-text state is set here; Data is filled later in OnInitializing.
        /// </summary>
        public ApEditTextImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
            :base(owner, type, id, null, designTimeObjectIdentificator)
        {            
        }

        /// <summary>
        /// Deliberately empty: rebuilding adds no work here, because Data is updated field by field
        /// in OnPropertyChanged.
        /// </summary>
        public override void Rebuilt()
        {
        }

        public void SetClear()
        {
            // The counter's value carries no meaning; only its change matters. For example, 3
            // becomes 4. At int.MaxValue the default unchecked addition wraps to int.MinValue,
            // which still differs from the old value.
            int triggerCount = GetPropertyValue(ApEditText.PropertyClearTextTriggerCount);
            triggerCount = triggerCount + 1;
            // Writes the property rather than Data. If the change is reported, the
            // ClearTextTriggerCount branch of OnPropertyChanged copies it into
            // Data.ClearTriggerCount and sends the snapshot.
            SetPropertyValueInternal(ApEditText.PropertyClearTextTriggerCount, triggerCount);
        }

        public void TriggerGetTextEvent()
        {
            // Same counter scheme as SetClear, applied to the get-text request. A reported change
            // reaches Data.TextTriggerCount through UpdateGetTextTrigger.
            int triggerCount = GetPropertyValue(ApEditText.PropertyGetTextTriggerCount);
            triggerCount = triggerCount + 1;
            SetPropertyValueInternal(ApEditText.PropertyGetTextTriggerCount, triggerCount);
        }

        public void SetVisible(bool visible)
        {
            // Unlike the trigger methods, this uses SetPropertyValue rather than
            // SetPropertyValueInternal. When the change is reported, the Visible branch of
            // OnPropertyChanged sets Data.IsVisible.
            SetPropertyValue(ApRect.PropertyVisible, visible);
        }

        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            // The base runs first. The snapshot below is then filled completely before the single
            // send at the end, so the receiver never sees a half-built state.
            base.OnInitializing(specification);

            Data.ID = specification.GetPropertyValue(ApBasic.PropertyId);
            Data.ParentID = specification.GetPropertyValue(ApBasic.PropertyParentId);
            // Tag starts as the specification's type identifier rather than the Tag property. A
            // later Tag property change overwrites it through UpdateTag.
            Data.Tag = specification.Type.Identifier;

            Data.ZIndex = specification.GetPropertyValue(ApRect.PropertyZIndex);
            Data.IsVisible = specification.GetPropertyValue(ApRect.PropertyVisible);
            // Text always starts empty. It takes a value only when the Text property changes
            // later.
            Data.Text = "";
            // Colors and the background go through Data's setter methods, the same ones the Update
            // methods use. This way initial and later values are stored the same way.
            Data.SetTextColor(specification.GetPropertyValue(ApEditText.PropertyTextColor));
            Data.SetBackground(specification.GetPropertyValue(ApEditText.PropertyBackground));
            Data.SetBorder(specification.GetPropertyValue(ApEditText.PropertyBorderColor));
            Data.BoldText = specification.GetPropertyValue(ApEditText.PropertyBold);
            Data.Italic = specification.GetPropertyValue(ApEditText.PropertyItalic);
            Data.FontFamily = specification.GetPropertyValue(ApEditText.PropertyFont);
            Data.FontSize = specification.GetPropertyValue(ApEditText.PropertyFontSize);
            Data.TextHAlignMode = specification.GetPropertyValue(ApEditText.PropertyTextHAlign);
            Data.TextVAlignMode = specification.GetPropertyValue(ApEditText.PropertyTextVAlign);
            Data.IsMultiLine = specification.GetPropertyValue(ApEditText.PropertyMultiLine);
            Data.CanUpdateByEnterKey = specification.GetPropertyValue(ApEditText.PropertyAcceptEnterKeyTextUpdate);
            // Both counters start at zero in Data. Afterwards they only ever take the values
            // reported for the trigger properties.
            Data.TextTriggerCount = 0;
            Data.ClearTriggerCount = 0;
            // Builds a path of the form "<class display name>/<ID>/<Text property identifier>",
            // using the runtime ID rather than Data.ID.
            Data.TextRequest = ApEditText.Type.ContentClass.DisplayName + "/" + ID + "/" + ApEditText.PropertyText.Identifier;
            // Same path form as TextRequest, but ending in the LastUpdated property identifier.
            Data.SettingsRequest = ApEditText.Type.ContentClass.DisplayName + "/" + ID + "/" + ApBasic.PropertyLastUpdated.Identifier;
            // First send; every later send comes from an Update method.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            // Calls the base first, then compares property.Description with each known description
            // in turn. At most one branch runs, because each returns. Unrecognized properties fall
            // through and cause no send. Each cast must match the property's declared value type,
            // or it throws InvalidCastException.
            base.OnPropertyChanged(property);

            if (property.Description == ApBasic.PropertyId)
            {
                UpdateId(((RuntimeProperty<string>)property).Value);
                return;
            }
            if (property.Description == ApBasic.PropertyTag)
            {
                UpdateTag(((RuntimeProperty<string>)property).Value);
                return;
            }

            if (property.Description == ApBasic.PropertyParentId)
            {
                UpdateParentId(((RuntimeProperty<string>)property).Value);
                return;
            }

            // ActionPadID and ActionPadDisplayName are not set in OnInitializing. They stay at
            // Data's defaults until these properties change.
            if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                UpdateActionPadId(((RuntimeProperty<string>)property).Value);
                return;
            }

            if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                UpdateActionPadDisplayName(((RuntimeProperty<string>)property).Value);
                return;
            }

            if (property.Description == ApRect.PropertyZIndex)
            {
                UpdateZIndex(((RuntimeProperty<int>)property).Value);
                return;
            }
            if (property.Description == ApRect.PropertyPosition)
            {
                UpdatePosition(((RuntimeProperty<Torverex.Scripting.Compatibility.Size2D>)property).Value);
                return;
            }
            if (property.Description == ApRect.PropertySize)
            {
                UpdateSize(((RuntimeProperty<Torverex.Scripting.Compatibility.Size2D>)property).Value);
                return;
            }
            if (property.Description == ApRect.PropertyVisible)
            {
                UpdateVisible(((RuntimeProperty<bool>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyText)
            {
                UpdateText(((RuntimeProperty<string>)property).Value);
                return;
            }
            // The two trigger counts arrive here both after SetClear or TriggerGetTextEvent and
            // after any other write to those properties.
            if (property.Description == ApEditText.PropertyGetTextTriggerCount)
            {
                UpdateGetTextTrigger(((RuntimeProperty<int>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyClearTextTriggerCount)
            {
                UpdateClearTextTrigger(((RuntimeProperty<int>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyTextColor)
            {
                UpdateTextColor(((RuntimeProperty<Torverex.Scripting.Compatibility.ProPhotoColor>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyBackground)
            {
                UpdateBackground(((RuntimeProperty<Torverex.Scripting.Compatibility.ProPhotoGradient>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyBorderColor)
            {
                UpdateBorderColor(((RuntimeProperty<Torverex.Scripting.Compatibility.ProPhotoColor>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyBold)
            {
                UpdateBold(((RuntimeProperty<bool>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyItalic)
            {
                UpdateItalic(((RuntimeProperty<bool>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyFont)
            {
                UpdateFont(((RuntimeProperty<string>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyFontSize)
            {
                UpdateFontSize(((RuntimeProperty<int>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyTextHAlign)
            {
                UpdateTextHAlign(((RuntimeProperty<ApHorizontalAlignmentMode>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyTextVAlign)
            {
                UpdateTextVAlign(((RuntimeProperty<ApVerticalAlignmentMode>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyMultiLine)
            {
                UpdateMultiLine(((RuntimeProperty<bool>)property).Value);
                return;
            }
            if (property.Description == ApEditText.PropertyAcceptEnterKeyTextUpdate)
            {
                UpdateTextByEnterKey(((RuntimeProperty<bool>)property).Value);
                return;
            }
        }

        /// <summary>
        /// Every Update method follows the same order: assign the field, then serialize.
        /// Serializing first would send the previous snapshot.
        /// </summary>
        private void UpdateClearTextTrigger(int count)
        {
            Data.ClearTriggerCount = count;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateGetTextTrigger(int count)
        {
            Data.TextTriggerCount = count;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateId(string id)
        {
            // Data.ID is assigned before the send, so the update goes out under the new ID. No
            // message is sent under the old one.
            Data.ID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateParentId(string id)
        {
            // As with UpdateId, the send uses the new parent ID.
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

        private void UpdateActionPadId(string id)
        {
            Data.ActionPadID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateActionPadDisplayName(string name)
        {
            Data.ActionPadDisplayName = name;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdatePosition(Torverex.Scripting.Compatibility.Size2D pos)
        {
            // The position is stored as a Size2D, the type the Position property carries, and is
            // not converted.
            Data.LeftTopPosition = pos;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateSize(Torverex.Scripting.Compatibility.Size2D si)
        {
            Data.WidthHeightSize = si;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateText(string text)
        {
            // Stores the text exactly as given; no trimming or null check happens here.
            Data.Text = text;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateTextColor(Torverex.Scripting.Compatibility.ProPhotoColor crColor)
        {
            // Uses the same setter as OnInitializing, so a changed color is stored the same way as
            // the initial one.
            Data.SetTextColor(crColor);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateBackground(Torverex.Scripting.Compatibility.ProPhotoGradient crGradient)
        {
            Data.SetBackground(crGradient);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateBorderColor(Torverex.Scripting.Compatibility.ProPhotoColor crColor)
        {
            Data.SetBorder(crColor);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateBold(bool bBold)
        {
            Data.BoldText = bBold;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateItalic(bool bItalic)
        {
            Data.Italic = bItalic;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateFont(string fontFamily)
        {
            Data.FontFamily = fontFamily;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateFontSize(int fontSize)
        {
            Data.FontSize = fontSize;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateTextHAlign(ApHorizontalAlignmentMode mode)
        {
            Data.TextHAlignMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateTextVAlign(ApVerticalAlignmentMode mode)
        {
            Data.TextVAlignMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateMultiLine(bool bMultiline)
        {
            Data.IsMultiLine = bMultiline;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        private void UpdateTextByEnterKey(bool accept)
        {
            Data.CanUpdateByEnterKey = accept;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
    }
}
