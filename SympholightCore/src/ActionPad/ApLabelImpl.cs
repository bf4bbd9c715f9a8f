/*
 * Keeps a label's data object in step with its content properties and publishes that object as
 * JSON. OnInitializing copies the label's settings from the design-time specification into Data
 * and sends one update. After that, OnPropertyChanged routes each recognised property to an Update
 * method, which sets one field of Data and resends the whole serialized Data with its ID and
 * parent ID. SetText and SetVisible go through the property system, while ResetText edits Data
 * directly.
 */
using System;
using Torverex.Content.ActionPad;
using Torverex.Content.ActionPad.Controls.Data;

namespace SympholightCore.ActionPad
{
    using Torverex.Content.ActionPad.Controls.ContentModel;
    using Torverex.Content.Model;
    using Torverex.Scripting.Compatibility;
using Torverex.Content.ActionPad.Controls;

    /// <summary>
    /// Ap element implementation.
    /// </summary>
    internal class ApLabelImpl : ApBaseImpl<ApLabelData>
    {
        /// <summary>
        /// Constructor of <see cref="ApLabelImpl" />.
        /// </summary>
        /// <param name="owner">Runtime content holding this element.</param>
        /// <param name="type">The type of this element.</param>
        /// <param name="id">The GUID</param>
        /// <param name="actionPadHandler">The ActionPad handler.</param>
        /// <param name="designTimeObjectIdentificator">Lock designTimeObjectIdentificator.</param>
        public ApLabelImpl(
            RuntimeContent owner,
            ContentObjectType type,
            Guid id,
            IActionPadHandler actionPadHandler,
            object designTimeObjectIdentificator) : base(owner, type, id, actionPadHandler, designTimeObjectIdentificator)
        {
        }

        public void SetText(string text)
        {
            // The change goes through the runtime property rather than Data, so Data.Text is only
            // refreshed when the property change reaches OnPropertyChanged and UpdateText.
            SetPropertyValue(ApLabel.PropertyText, text);
        }

        public void ResetText()
        {
            // Only the data object is cleared; the ApLabel.PropertyText property keeps its old
            // value, so Data.Text and the property can differ until the text is next set.
            Data.Text = "";
            // Publishing here is needed because no property change is made that would lead to
            // UpdateText doing it.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }
        
        public void SetVisible(bool visible)
        {
            // As with SetText, Data.IsVisible follows only once the property change is handled by
            // UpdateVisible.
            SetPropertyValue(ApRect.PropertyVisible, visible);
        }

        /// <summary>
        /// Override this method to apply settings from the design time object to the runtime object.
        /// </summary>
        /// <param name="specification">Design time object with the specifications.</param>
        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            // The base runs first, so Data is filled only after base initialisation has happened.
            base.OnInitializing(specification);

            // The identity fields are read before the content fields, and SettingsRequest and the
            // single publish come last, so the first JSON already carries the full ID, parent and
            // settings.
            Data.ID = specification.GetPropertyValue(ApBasic.PropertyId);
            Data.ParentID = specification.GetPropertyValue(ApBasic.PropertyParentId);
            // Tag is taken from the specification's type identifier here, while a later
            // ApBasic.PropertyTag change replaces it through UpdateTag.
            Data.Tag = specification.Type.Identifier;
            Data.ZIndex = specification.GetPropertyValue(ApRect.PropertyZIndex);
            Data.ActionPadID = specification.GetPropertyValue(BaseContentClass.PropertyIdentifier);
            Data.ActionPadDisplayName = specification.GetPropertyValue(BaseContentClass.PropertyDisplayName);

            Data.Text = specification.GetPropertyValue(ApLabel.PropertyText);
            // Colours, background and border go through setter methods on the data object rather
            // than plain assignment, both here and in the matching Update methods.
            Data.SetTextColor(specification.GetPropertyValue(ApLabel.PropertyTextColor));
            Data.FontFamily = specification.GetPropertyValue(ApLabel.PropertyFont);
            Data.FontSize = specification.GetPropertyValue(ApLabel.PropertyFontSize);
            Data.BoldText = specification.GetPropertyValue(ApLabel.PropertyBold);
            Data.Italic = specification.GetPropertyValue(ApLabel.PropertyItalic);
            Data.SetBackground(specification.GetPropertyValue(ApLabel.PropertyBackground));
            Data.ShapeMode = specification.GetPropertyValue(ApLabel.PropertyShape);
            Data.TextHAlignMode = specification.GetPropertyValue(ApLabel.PropertyTextHAlign);
            Data.TextVAlignMode = specification.GetPropertyValue(ApLabel.PropertyTextVAlign);
            Data.TextLineFormatMode = specification.GetPropertyValue(ApLabel.PropertyLineFormat);
            Data.IsEllipsis = specification.GetPropertyValue(ApLabel.PropertyEllipsis);
            Data.TextPadding = specification.GetPropertyValue(ApLabel.PropertyTextPadding);
            Data.SetBorder(specification.GetPropertyValue(ApLabel.PropertyBorderColor));
            
            // Position and size are copied here as well, and again whenever those properties
            // change.
            Data.LeftTopPosition = specification.GetPropertyValue(ApRect.PropertyPosition);
            Data.WidthHeightSize = specification.GetPropertyValue(ApRect.PropertySize);
            Data.IsVisible = specification.GetPropertyValue(ApRect.PropertyVisible);
            
            // The request path is built from three parts joined by slashes: the ApLabel content
            // class display name, this object's ID, and the identifier of
            // ApBasic.PropertyLastUpdated; for display name N and ID G it reads N/G/ followed by
            // that identifier.
            Data.SettingsRequest = $"{ApLabel.Type.ContentClass.DisplayName}/" + ID + "/" + ApBasic.PropertyLastUpdated.Identifier;

            // One publish covers all the fields set above, instead of one publish per field.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);

        }

        /// <summary>
        /// The base handler runs before the label fields are updated.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            // Checks are tried in order and at most one branch runs; a property matching none of
            // them changes nothing in Data and publishes nothing.
            if (Equals(property.Description, ApBasic.PropertyId))
            {
                // Each cast assumes the property's value type for that description (string,
                // Size2D, int, bool, colour, gradient or mode enums); a property of another type
                // would throw InvalidCastException.
                UpdateId(((RuntimeProperty<string>)property).Value);
            }
            else if (Equals(property.Description, ApBasic.PropertyParentId))
            {
                UpdateParentId(((RuntimeProperty<string>)property).Value);
            }
            else if (Equals(property.Description, ApBasic.PropertyTag))
            {
                UpdateTag(((RuntimeProperty<string>)property).Value);
            }
            else if (Equals(property.Description, BaseContentClass.PropertyIdentifier))
            {
                UpdateActionPadId(((RuntimeProperty<string>)property).Value);
            }
            else if (Equals(property.Description, BaseContentClass.PropertyDisplayName))
            {
                UpdateActionPadDisplayName(((RuntimeProperty<string>)property).Value);
            }
            else if (Equals(property.Description, ApRect.PropertyPosition))
            {
                // Position uses the same Size2D type as size; the value is stored as the left-top
                // point.
                UpdatePosition(((RuntimeProperty<Size2D>)property).Value);
            }
            else if (Equals(property.Description, ApRect.PropertySize))
            {
                UpdateSize(((RuntimeProperty<Size2D>)property).Value);
            }
            else if (Equals(property.Description, ApRect.PropertyZIndex))
            {
                UpdateZIndex(((RuntimeProperty<int>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyText))
            {
                UpdateText(((RuntimeProperty<string>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyTextColor))
            {
                UpdateTextColor(((RuntimeProperty<ProPhotoColor>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyFont))
            {
                UpdateFont(((RuntimeProperty<string>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyFontSize))
            {
                UpdateFontSize(((RuntimeProperty<int>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyBold))
            {
                UpdateBold(((RuntimeProperty<bool>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyItalic))
            {
                UpdateItalic(((RuntimeProperty<bool>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyBackground))
            {
                UpdateBackground(((RuntimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyShape))
            {
                UpdateShape(((RuntimeProperty<ApShapeMode>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyTextHAlign))
            {
                UpdateTextHAlign(((RuntimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyTextVAlign))
            {
                UpdateTextVAlign(((RuntimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyLineFormat))
            {
                UpdateLineFormat(((RuntimeProperty<ApLineFormatMode>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyEllipsis))
            {
                UpdateEllipsis(((RuntimeProperty<bool>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyTextPadding))
            {
                UpdateTextPadding(((RuntimeProperty<Thickness2D>)property).Value);
            }
            else if (Equals(property.Description, ApLabel.PropertyBorderColor))
            {
                UpdateBorderColor(((RuntimeProperty<ProPhotoColor>)property).Value);
            }
            else if (Equals(property.Description, ApRect.PropertyVisible))
            {
                // Visibility is checked last, after the label-specific properties.
                UpdateVisible(((RuntimeProperty<bool>)property).Value);
            }
        }

        /// <summary>
        /// Each Update method below follows the same two steps: it changes one field, then
        /// serializes all of Data and publishes it, so listeners always get a full snapshot rather
        /// than a single changed value.
        /// </summary>
        private void UpdateId(string id)
        {
            Data.ID = id;
            // The event is raised with the new ID, since Data.ID is assigned before it is read
            // here.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateParentId(string id)
        {
            Data.ParentID = id;
            // The new parent ID is both inside the JSON and passed as the parent argument.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }
        
        private void UpdateActionPadId(string id)
        {
            Data.ActionPadID = id;
            // The ActionPad identifier and display name come from BaseContentClass properties, not
            // from the label's own properties.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateActionPadDisplayName(string name)
        {
            Data.ActionPadDisplayName = name;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdatePosition(Size2D pos)
        {
            Data.LeftTopPosition = pos;
            // Size is left as it is, so moving the label does not resize it.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateSize(Size2D si)
        {
            Data.WidthHeightSize = si;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateZIndex(int index)
        {
            Data.ZIndex = index;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateVisible(bool visible)
        {
            Data.IsVisible = visible;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }
        
        private void UpdateText(string text)
        {
            Data.Text = text;
            // Reached through SetText or any other change to the text property; a null text is
            // stored as given.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateTextColor(ProPhotoColor crColor)
        {
            // SetTextColor takes the colour object as a whole, as in OnInitializing.
            Data.SetTextColor(crColor);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateBold(bool bBold)
        {
            Data.BoldText = bBold;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateItalic(bool bItalic)
        {
            Data.Italic = bItalic;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateBackground(ProPhotoGradient crGradient)
        {
            // The gradient is passed to SetBackground just as the initial background was.
            Data.SetBackground(crGradient);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateFont(string fontFamily)
        {
            Data.FontFamily = fontFamily;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateFontSize(int fontSize)
        {
            Data.FontSize = fontSize;
            // The font size is stored as the int from the property, with no range check here.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateShape(ApShapeMode mode)
        {
            Data.ShapeMode = mode;
            // The shape, alignment and line-format modes are stored as enum values with no
            // validation.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateTextHAlign(ApHorizontalAlignmentMode mode)
        {
            Data.TextHAlignMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateTextVAlign(ApVerticalAlignmentMode mode)
        {
            Data.TextVAlignMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateLineFormat(ApLineFormatMode mode)
        {
            Data.TextLineFormatMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateEllipsis(bool ellipsis)
        {
            Data.IsEllipsis = ellipsis;
            // Ellipsis is a separate flag from the line format mode; each is updated on its own.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateTextPadding(Thickness2D th)
        {
            Data.TextPadding = th;
            // The padding is stored as one Thickness2D value.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }

        private void UpdateBorderColor(ProPhotoColor crColor)
        {
            // SetBorder receives the border colour property value, as it does in OnInitializing.
            Data.SetBorder(crColor);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApLabelData>(Data), Data.ParentID);
        }
    }
}
