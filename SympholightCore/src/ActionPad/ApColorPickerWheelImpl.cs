using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;
using System;
using System.Collections.Generic;

namespace SympholightCore.ActionPad
{
    /// <summary>
    /// Represents a color picker wheel in action pad.
    /// </summary>
    class ApColorPickerWheelImpl : ApBaseImpl<ApColorPickerWheelData>
    {
        /// <summary>
        /// Last colour passed to SetColor; only used to skip repeated calls with the same colour,
        /// so it is not updated by the Color property path in OnPropertyChanged.
        /// </summary>
        ProPhotoColor _crColor;
        /// <summary>
        /// Set when the colour arrives through the property path, so the next SetColor call is not
        /// skipped against a cached colour that no longer matches Data.
        /// </summary>
        bool _crColorStale;
        public ApColorPickerWheelImpl(RuntimeContent owner, ContentObjectType type,
                    Guid id, object designTimeObjectIdentificator)
          : base(owner, type, id, null, designTimeObjectIdentificator)
        {
        }

        /// <summary>
        /// Set Color of ColorPickerWheel when colpickwheel color changes.
        /// </summary>
        /// <param name="crColor"></param>
        public void SetColor(ProPhotoColor crColor)
        {
            // Equal colours return early, unless the Color property path changed the display
            // since, so the display is not refreshed and the mapped target is not written again;
            // this also stops a loop if writing the target feeds the same colour back here.
            if (_crColorStale || _crColor != crColor)
            {
                _crColorStale = false;
                _crColor = crColor;
                // The display is updated before the target is written, so the panel shows the new
                // colour even when no target is mapped or the target lookup finds nothing.
                UpdateColor(crColor);
                // Only this path forwards the colour to the mapped target; a change arriving
                // through the Color property updates the display but sends nothing.
                SendMappedColor(crColor);
            }
        }
        
        /// <summary>
        /// Set visibility
        /// </summary>
        /// <param name="visible"></param>
        public void SetVisible(bool visible)
        {
            this.SetPropertyValue(ApRect.PropertyVisible, visible);
        }

        /// <summary>
        /// On Initializing Colorpicker wheel object
        /// </summary>
        /// <param name="specification">Contains design time specification of the object</param>
        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);
            // Each value is copied from the design-time specification into Data before the single
            // serialize at the end, so the first update the panel sees is complete.
            Data.ID = specification.GetPropertyValue(ApBasic.PropertyId);
            Data.ParentID = specification.GetPropertyValue(ApBasic.PropertyParentId);
            Data.Tag = specification.Type.Identifier;

            Data.ZIndex = specification.GetPropertyValue(ApRect.PropertyZIndex);

            Data.ShowPreview = specification.GetPropertyValue(ApAdvanceColorPickerWheel.PropertyShowPreview);
            Data.SetBorder(specification.GetPropertyValue(ApAdvanceColorPickerWheel.PropertyBorderColor));

            Data.RingWidth = specification.GetPropertyValue(ApAdvanceColorPickerWheel.PropertyRingWidth);

            Data.SetDefault(specification.GetPropertyValue(ApBasicColorPicker.PropertyColor));

            Data.SetBackground(specification.GetPropertyValue(ApBasicColorPicker.PropertyBackground));

            Data.ShapeMode = specification.GetPropertyValue(ApBasicColorPicker.PropertyShape);

            Data.SetMapToRgb(specification.GetPropertyValue(ApAdvanceColorPicker.PropertyMaptoRgb));

            Data.IsVisible = specification.GetPropertyValue(ApRect.PropertyVisible);

            // Request keys follow the pattern "class display name/object ID/property identifier",
            // one per property the panel reads or writes.
            Data.ColorRequest = ApColorPickerWheel.Type.ContentClass.DisplayName + "/" + ID.ToString() + "/" + ApBasicColorPicker.PropertyColor.Identifier;

            Data.SettingsRequest = ApColorPickerWheel.Type.ContentClass.DisplayName + "/" + ID.ToString() + "/" + ApBasic.PropertyLastUpdated.Identifier;

            Data.HsvRequest = ApColorPickerWheel.Type.ContentClass.DisplayName + "/" + ID.ToString() + "/" + ApBasicColorPicker.PropertyHsv.Identifier;

            // Initial push of the whole Data object; every later change resends the full
            // serialized Data, never only the changed field.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// On property value changed of ColorPickerWheel object
        /// </summary>
        /// <param name="property">Contains RuntimeProperty instance</param>
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            // The base handler runs first, then at most one branch matches; properties not listed
            // here change nothing in Data and send no update.
            base.OnPropertyChanged(property);

            if (property.Description == ApBasic.PropertyId)
            {
                // Each cast must match the property's declared value type, or an
                // InvalidCastException is thrown.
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
            else if (property.Description == ApRect.PropertyZIndex)
            {
                UpdateZIndex(((RuntimeProperty<int>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                UpdateActionPadId(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                UpdateActionPadDisplayName(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApRect.PropertyPosition)
            {
                UpdatePosition(((RuntimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                UpdateSize(((RuntimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApBasicColorPicker.PropertyColor)
            {
                _crColorStale = true;
                UpdateColor(((RuntimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApBasicColorPicker.PropertyHsv)
            {
                UpdateHsv(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApAdvanceColorPicker.PropertyMaptoRgb)
            {
                // The value is read as ColorActionObject and handed to a method taking
                // ApActionObject.
                UpdateMapToRgb(((RuntimeProperty<ColorActionObject>)property).Value);
            }
            else if (property.Description == ApBasicColorPicker.PropertyBackground)
            {
                UpdateBackground(((RuntimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApBasicColorPicker.PropertyShape)
            {
                UpdateShape(((RuntimeProperty<ApColorPickerShapeMode>)property).Value);
            }
            else if (property.Description == ApAdvanceColorPickerWheel.PropertyBorderColor)
            {
                UpdateBorderColor(((RuntimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApAdvanceColorPickerWheel.PropertyRingWidth)
            {
                UpdateRingWidth(((RuntimeProperty<int>)property).Value);
            }
            else if (property.Description == ApAdvanceColorPickerWheel.PropertyShowPreview)
            {
                UpdatePreview(((RuntimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                UpdateVisible(((RuntimeProperty<bool>)property).Value);
            }
        }

        #region Private Methods
        /// <summary>
        /// Update Id of ColorPickerWheel
        /// </summary>
        /// <param name="id">Contains ColorPickerWheel Id</param>
        private void UpdateId(string id)
        {
            Data.ID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Update Parent Id of ColorPickerWheel
        /// </summary>
        /// <param name="id">Contains Parent Id</param>
        private void UpdateParentId(string id)
        {
            Data.ParentID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Update ZIndex of ColorPickerWheel
        /// </summary>
        /// <param name="index">Contains ColorPickerWheel index</param>
        private void UpdateZIndex(int index)
        {
            Data.ZIndex = index;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Update Visible of ColorPickerWheel
        /// </summary>
        /// <param name="visible">Contains ColorPickerWheel visibility</param>
        private void UpdateVisible(bool visible)
        {
            Data.IsVisible = visible;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Update Tag of ColorPickerWheel
        /// </summary>
        /// <param name="tag">Contains ColorPickerWheel Tag</param>
        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Update Id of associated Action Pad object
        /// </summary>
        /// <param name="id">Contains ActionPad Id that associated with ColpickWheel Object</param>
        private void UpdateActionPadId(string id)
        {
            Data.ActionPadID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Update Name of associated Action Pad object
        /// </summary>
        /// <param name="name">Contains ActionPad name that associated with ColpickWheel Object</param>
        private void UpdateActionPadDisplayName(string name)
        {
            Data.ActionPadDisplayName = name;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Update Position of ColorPickerWheel
        /// </summary>
        /// <param name="pos">Contains ColorPickerWheel Position</param>
        private void UpdatePosition(Size2D pos)
        {
            Data.LeftTopPosition = pos;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Update Size of ColorPickerWheel
        /// </summary>
        /// <param name="si">Contains ColorPickerWheel Size</param>
        private void UpdateSize(Size2D si)
        {
            Data.WidthHeightSize = si;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Color of color picker wheel changes.
        /// </summary>
        /// <param name="crColor"></param>
        private void UpdateColor(ProPhotoColor crColor)
        {
            Data.SetDefault(crColor);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Set Hsv Color of ColorWheel when color changes
        /// </summary>
        /// <param name="hsv"></param>
        private void UpdateHsv(string hsv)
        {
            Data.HsvColor = hsv;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Border Color
        /// </summary>
        /// <param name="crColor"></param>
        private void UpdateBorderColor(ProPhotoColor crColor)
        {
            Data.SetBorder(crColor);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Map to rgb
        /// </summary>
        /// <param name="actionObject">actionObject</param>
        private void UpdateMapToRgb(ApActionObject actionObject)
        {
            // Both keys are cleared first, so a null action object or one with no Spec leaves the
            // mapping empty and SendMappedColor does nothing.
            Data.ActionGuidRgb = "";
            Data.ActionKeyRgb = "";
            if (actionObject?.Spec != null)
            {
                Data.ActionGuidRgb = actionObject.Spec.ID.ToString();
                // Key built as "type name/guid/Value", in the same slash form as the request keys.
                Data.ActionKeyRgb = actionObject.Spec.Type.Name + "/" + Data.ActionGuidRgb + "/" + "Value";
            }
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
            // A mapping change is the only change that also rebuilds the tabs holding this wheel.
            RebuildTab();
        }

        /// <summary>
        /// Set Background of ColorWheel
        /// </summary>
        /// <param name="crGradient"></param>
        private void UpdateBackground(ProPhotoGradient crGradient)
        {
            Data.SetBackground(crGradient);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// Set Shape of ColorPicker Wheel
        /// </summary>
        /// <param name="mode"></param>
        private void UpdateShape(ApColorPickerShapeMode mode)
        {
            Data.ShapeMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Update Preview
        /// </summary>
        /// <param name="preview">Contains ColorPickerWheel Preview</param>
        private void UpdatePreview(bool preview)
        {
            Data.ShowPreview = preview;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// To Set RingWidth of ColorPickerWheel
        /// </summary>
        /// <param name="width"></param>
        private void UpdateRingWidth(int width)
        {
            Data.RingWidth = width;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(this.Data), Data.ParentID);
        }

        /// <summary>
        /// Set Mapped Color based on ColorPickerWheel color changes
        /// </summary>
        /// <param name="crColor"></param>
        private void SendMappedColor(ProPhotoColor crColor)
        {
            // Both keys are set or cleared together in UpdateMapToRgb; sending needs both.
            if (!string.IsNullOrEmpty(Data.ActionGuidRgb) && !string.IsNullOrEmpty(Data.ActionKeyRgb))
            {
                // Looks up by identifier first and falls back to a GUID instance lookup;
                // Guid.Parse throws a FormatException if the stored value is not a GUID.
                RuntimeContentObject contentObject = Owner.GetObjectByIdentifier(Data.ActionGuidRgb);
                if (contentObject == null)
                {
                    contentObject = Owner.GetInstance(Guid.Parse(Data.ActionGuidRgb), true);
                }
                if (contentObject != null)
                {
                    // Writes only when the target has a property named "Value"; otherwise the
                    // colour is dropped with no error.
                    RuntimeProperty property = contentObject.FindPropertyByIdentifier("Value");
                    if (property != null)
                        property.SetValue(crColor);
                }
            }
        }

        /// <summary>
        /// Rebuild Method
        /// </summary>
        private void RebuildTab()
        {
            // Every tab in the content is scanned; each tab that lists this wheel among its
            // children is rebuilt once.
            List<RuntimeContentObject> tabContentObjects = Owner.GetAllInstances(ApTab.Class);
            if (tabContentObjects != null)
            {
                foreach (RuntimeContentObject tabContent in tabContentObjects)
                {

                    // Only direct children are checked, so a wheel nested deeper inside a tab's
                    // children does not trigger that tab's rebuild.
                    IList<RuntimeContentObject> children = tabContent.GetPropertyValue(ApTab.PropertyChildItems);
                    bool isFind = false;
                    foreach (RuntimeContentObject child in children)
                    {
                        if (child.ID.Equals(ID))
                        {
                            isFind = true;
                            break;
                        }
                    }
                    if (isFind)
                    {
                        // Each tab instance is assumed to be an ApTabImpl; any other type throws
                        // an InvalidCastException here.
                        var item = (ApTabImpl)tabContent;
                        item.Rebuilt();
                    }
                }
            }
        }
        #endregion
    }
}
