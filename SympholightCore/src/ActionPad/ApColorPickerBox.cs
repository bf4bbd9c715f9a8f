/*
 * Builds and maintains the runtime side of a color-picker box control. A factory creates
 * ApColorPickerBoxImpl instances, which copy design-time properties into an ApColorPickerData
 * object on initialization and keep it in sync as properties change. Every change re-serializes
 * the whole Data object to JSON and publishes it through FireApScriptContentUpdated, keyed by
 * Data.ID and Data.ParentID. A color arrives either through SetColor, which also pushes it to a
 * mapped RGB action object, or through the color property, which only updates Data and marks the
 * cached color stale. Changing the RGB mapping also makes each tab that lists this control
 * rebuild.
 */
using System;
using System.Collections.Generic;
using log4net;
using log4net.Core;
using Sympholight;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Enum = System.Enum;
using static System.Net.Mime.MediaTypeNames;
using Torverex.Contracts;
using Torverex.Devices;
using Newtonsoft.Json.Linq;

namespace SympholightCore.ActionPad
{
    /// <summary>
    /// Although the box implementation is produced here, the factory is registered against
    /// ApColorPicker.Type, so that content type maps to ApColorPickerBoxImpl.
    /// </summary>
    internal class ApColorPickerBoxFactory : ContentObjectFactory
    {
        public ApColorPickerBoxFactory() : base(ApColorPicker.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id,
            object designTimeObjectIdentificator)
        {
            // ManufacturedType is the type handed to the base constructor, so each instance
            // carries ApColorPicker.Type.
            return new ApColorPickerBoxImpl(owner, ManufacturedType, id, designTimeObjectIdentificator);
        }

        /// <summary>
        /// Shared factory instance, created once when the class is first used.
        /// </summary>
        public static ApColorPickerBoxFactory Instance = new ApColorPickerBoxFactory();
    }

    internal class ApColorPickerBoxImpl : ApBaseImpl<ApColorPickerData>
    {
        /// <summary>
        /// Last color accepted by SetColor, used to skip repeated calls with an equal color; the
        /// property path does not update it.
        /// </summary>
        private ProPhotoColor _crColor;

        /// <summary>
        /// Set when the color arrives through the property path, so the next SetColor call is not
        /// skipped against a cached color that no longer matches Data.
        /// </summary>
        private bool _crColorStale;

        public ApColorPickerBoxImpl(RuntimeContent owner, ContentObjectType type, Guid id,
            object designTimeObjectIdentificator
        ) : base(owner, type, id, null, designTimeObjectIdentificator)
        {
        }

        /// <summary>
        /// Example: SetColor(red) twice in a row updates and sends only once. If the color property
        /// then changes to blue, the stale flag makes the next SetColor(red) run again even though
        /// _crColor still equals red.
        /// </summary>
        public void SetColor(ProPhotoColor crColor)
        {
            if (_crColorStale || _crColor != crColor)
            {
                _crColorStale = false;
                _crColor = crColor;
                UpdateColor(crColor);
                // Only SetColor forwards the color to the mapped action object; a change through
                // the color property updates Data alone.
                SendMappedColor(crColor);
            }
        }

        public void SetVisible(bool visible)
        {
            // Goes through the property system rather than writing Data.IsVisible directly.
            SetPropertyValue(ApRect.PropertyVisible, visible);
        }

        public bool IsMappedToContentObject()
        {
            return Data.IsMappedToContentObject();
        }

        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);

            // Each design-time property is copied into Data before the request paths and the first
            // publish, so the first serialized snapshot is complete.
            Data.ID = specification.GetPropertyValue(ApBasic.PropertyId);
            Data.ParentID = specification.GetPropertyValue(ApBasic.PropertyParentId);
            Data.Tag = specification.Type.Identifier;
            Data.ZIndex = specification.GetPropertyValue(ApRect.PropertyZIndex);
            Data.SetDefault(specification.GetPropertyValue(ApBasicColorPicker.PropertyColor));
            Data.SetBackground(specification.GetPropertyValue(ApBasicColorPicker.PropertyBackground));
            Data.ShapeMode = specification.GetPropertyValue(ApBasicColorPicker.PropertyShape);
            Data.SetMapToRgb(specification.GetPropertyValue(ApAdvanceColorPicker.PropertyMaptoRgb));
            Data.IsVisible = specification.GetPropertyValue(ApRect.PropertyVisible);
            Data.HsvColor = specification.GetPropertyValue(ApBasicColorPicker.PropertyHsv);

            // Request paths take the form DisplayName/ID/PropertyIdentifier, built from the picker
            // class display name and this object's runtime ID.
            Data.ColorRequest = ApColorPicker.Type.ContentClass.DisplayName + "/" + ID +
                                "/" + ApBasicColorPicker.PropertyColor.Identifier;
            
            Data.SettingsRequest = ApColorPicker.Type.ContentClass.DisplayName + "/" + ID +
                            "/" + ApBasic.PropertyLastUpdated.Identifier;
            
            Data.HsvRequest = ApColorPicker.Type.ContentClass.DisplayName + "/" + ID +
                              "/" + ApBasicColorPicker.PropertyHsv.Identifier;

            // Publishes the initial state; later changes republish through the Update methods
            // below.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);
            // Matches on the identity of the property description object, not on its name, so only
            // these exact descriptors are handled. Any other property is left to the base class.
            // Each branch casts to the runtime property type of that descriptor.
            if (ReferenceEquals(property.Description, ApBasic.PropertyId))
                UpdateId(((RuntimeProperty<string>)property).Value);
            else if (ReferenceEquals(property.Description, ApBasic.PropertyParentId))
                UpdateParentId(((RuntimeProperty<string>)property).Value);
            else if (ReferenceEquals(property.Description, ApBasic.PropertyTag))
                UpdateTag(((RuntimeProperty<string>)property).Value);
            else if (ReferenceEquals(property.Description, ApRect.PropertyZIndex))
                UpdateZIndex(((RuntimeProperty<int>)property).Value);
            else if (ReferenceEquals(property.Description, BaseContentClass.PropertyIdentifier))
                UpdateActionPadId(((RuntimeProperty<string>)property).Value);
            else if (ReferenceEquals(property.Description, BaseContentClass.PropertyDisplayName))
                UpdateActionPadDisplayName(((RuntimeProperty<string>)property).Value);
            else if (ReferenceEquals(property.Description, ApRect.PropertyPosition))
                UpdatePosition(((RuntimeProperty<Size2D>)property).Value);
            else if (ReferenceEquals(property.Description, ApRect.PropertySize))
                UpdateSize(((RuntimeProperty<Size2D>)property).Value);
            else if (ReferenceEquals(property.Description, ApBasicColorPicker.PropertyColor))
            {
                // Marks the cached color out of date so the next SetColor is applied even if it
                // equals _crColor.
                _crColorStale = true;
                UpdateColor(((RuntimeProperty<ProPhotoColor>)property).Value);
            }
            else if (ReferenceEquals(property.Description, ApBasicColorPicker.PropertyHsv))
                UpdateHsv(((RuntimeProperty<string>)property).Value);
            else if (ReferenceEquals(property.Description, ApAdvanceColorPicker.PropertyMaptoRgb))
                UpdateMapToRgb(((RuntimeProperty<ColorActionObject>)property).Value);
            else if (ReferenceEquals(property.Description, ApBasicColorPicker.PropertyBackground))
                UpdateBackground(((RuntimeProperty<ProPhotoGradient>)property).Value);
            else if (ReferenceEquals(property.Description, ApBasicColorPicker.PropertyShape))
                UpdateShape(((RuntimeProperty<ApColorPickerShapeMode>)property).Value);
            else if (ReferenceEquals(property.Description, ApRect.PropertyVisible))
                UpdateVisible(((RuntimeProperty<bool>)property).Value);
        }

        private void UpdateId(string id)
        {
            Data.ID = id;

            // Published under the new ID, since Data.ID is assigned first.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        private void UpdateParentId(string id)
        {
            Data.ParentID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        private void UpdateZIndex(int index)
        {
            Data.ZIndex = index;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        private void UpdateVisible(bool visible)
        {
            Data.IsVisible = visible;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        private void UpdateActionPadId(string id)
        {
            Data.ActionPadID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        private void UpdateActionPadDisplayName(string name)
        {
            Data.ActionPadDisplayName = name;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        private void UpdatePosition(Size2D pos)
        {
            Data.LeftTopPosition = pos;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        private void UpdateSize(Size2D si)
        {
            Data.WidthHeightSize = si;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        private void UpdateColor(ProPhotoColor crColor)
        {
            Data.SetDefault(crColor);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        private void UpdateHsv(string hsv)
        {
            Data.HsvColor = hsv;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        private void UpdateMapToRgb(ApActionObject actionObject)
        {
            // Both fields are cleared first, so a null mapping or one without a Spec removes the
            // previous link, and SendMappedColor then does nothing.
            Data.ActionGuidRgb = "";
            Data.ActionKeyRgb = "";
            if (actionObject?.Spec != null)
            {
                Data.ActionGuidRgb = actionObject.Spec.ID.ToString();
                // Key format is TypeName/Guid/Value, using the same Guid string stored in
                // ActionGuidRgb.
                Data.ActionKeyRgb = actionObject.Spec.Type.Name + "/" + Data.ActionGuidRgb + "/" + "Value";
            }

            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
            // Tabs that contain this control are rebuilt after the new mapping has been published.
            RebuildTab();
        }

        private void UpdateBackground(ProPhotoGradient crGradient)
        {
            Data.SetBackground(crGradient);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        private void UpdateShape(ApColorPickerShapeMode mode)
        {
            Data.ShapeMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize<ApColorPickerData>(Data), Data.ParentID);
        }

        /// <summary>
        /// Needs both mapping strings to be non-empty. The target is looked up first by identifier
        /// and then by parsing the stored string as a Guid. When UpdateMapToRgb set the string, it
        /// came from Spec.ID.ToString(), so it parses.
        /// </summary>
        private void SendMappedColor(ProPhotoColor crColor)
        {
            if (!string.IsNullOrEmpty(Data.ActionGuidRgb) && !string.IsNullOrEmpty(Data.ActionKeyRgb))
            {
                RuntimeContentObject rco = Owner.GetObjectByIdentifier(Data.ActionGuidRgb);
                if (rco == null)
                {
                    rco = Owner.GetInstance(Guid.Parse(Data.ActionGuidRgb), true);
                }

                if (rco != null)
                {
                    // The color is written to the target's property with identifier "Value", and
                    // only if that property exists.
                    RuntimeProperty rp = rco.FindPropertyByIdentifier("Value");
                    if (rp != null) rp.SetValue(crColor);
                }
            }
        }

        /// <summary>
        /// Scans every tab instance in the owner and calls Rebuilt on each one whose child items
        /// include an object with this ID. The inner loop stops at the first match.
        /// </summary>
        private void RebuildTab()
        {
            IList<RuntimeContentObject> tabContentObject = Owner.GetAllInstances(ApTab.Class);
            if (tabContentObject != null)
            {
                foreach (RuntimeContentObject rco in tabContentObject)
                {
                    IList<RuntimeContentObject> children =
                        rco.GetPropertyValue(ApTab.PropertyChildItems);
                    var isChild = false;
                    foreach (RuntimeContentObject child in children)
                    {
                        if (child.ID.Equals(ID))
                        {
                            isChild = true;
                            break;
                        }
                    }
                    if (isChild)
                    {
                        ApTabImpl apTabImpl = (ApTabImpl)rco;
                        apTabImpl.Rebuilt();
                    }
                }
            }
        }
    }
}
