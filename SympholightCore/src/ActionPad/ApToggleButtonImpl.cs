/*
 * Keeps a toggle button's serialized runtime data (Data) in step with its content properties, and
 * re-sends the whole object after each change. OnInitializing fills every Data field from the
 * design-time specification and sends it once. OnPropertyChanged then routes each changed property
 * to a small Update method, which sets one field and calls FireApScriptContentUpdated with the
 * button's ID, the full JSON of Data and the parent ID. The script-facing text setters write Data
 * directly, while SetPressState and SetVisible write properties instead. A legacy bool toggle
 * property and the ApToggleState property are mirrored, and only the latter raises ToggleOn or
 * ToggleOff. After the show file finishes loading, a state target naming a missing instance is
 * cleared and the tabs holding this button are rebuilt.
 */
using System;
using System.Linq;
using Torverex.Content.ActionPad;
using Torverex.Content.ActionPad.Controls;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Sympholight.Scripting;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Scripting.Compatibility;
using Torverex.Contracts.Internal.Content;

namespace SympholightCore.ActionPad
{
    /// <summary>
    /// Runtime side of a toggle button on an action pad, built on ApBaseImpl with
    /// ApToggleButtonData as the payload that every update serializes in full.
    /// </summary>
    internal class ApToggleButtonImpl : ApBaseImpl<ApToggleButtonData>
    {
        /// <summary>
        /// Held for the whole life of the object so that OnDestroy can unsubscribe the same
        /// FinishLoad handler the constructor attached.
        /// </summary>
        private readonly IShowFileManager _showFileManager;

        /// <summary>
        /// Raised from OnPropertyChanged only when PropertyToggleOnOffV2 takes the value ToggleOn;
        /// ToggleOff is its counterpart, and ToggleOnOffDisable raises neither.
        /// </summary>
        public event EventHandler ToggleOn;
        public event EventHandler ToggleOff;

        /// <summary>
        /// Subscribes to FinishLoad at construction, so showFileManager must not be null or the
        /// subscription throws a NullReferenceException; the handler stays attached until OnDestroy
        /// removes it.
        /// </summary>
        public ApToggleButtonImpl(RuntimeContent owner, ContentObjectType type, Guid id, IActionPadHandler actionPadHandler, IShowFileManager showFileManager, object designTimeObjectIdentificator)
            : base(owner, type, id, actionPadHandler, designTimeObjectIdentificator)
        {
            _showFileManager = showFileManager;
            _showFileManager.FinishLoad += ShowFileManager_FinishLoad;
        }

        /// <summary>
        /// Changes only the runtime Data.Text, not the stored PropertyText, so ResetButtonText can
        /// later restore the stored value. Because no property is written, OnPropertyChanged is not
        /// involved and the update is sent here.
        /// </summary>
        public void SetButtonText(string text)
        {
            string buttonText = text;
            // Only null is actually changed: an empty string already equals "", so
            // SetButtonText(null) and SetButtonText("") both send Text as "".
            if (string.IsNullOrEmpty(buttonText))
            {
                buttonText = "";
            }

            Data.Text = buttonText;
            // send message to update button text
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// Same pattern as SetButtonText, for the text shown in the active state; the stored
        /// PropertyActiveText is left untouched so ResetActiveButtonText can restore it.
        /// </summary>
        public void SetActiveButtonText(string text)
        {
            string activeText = text;
            if (string.IsNullOrEmpty(activeText))
            {
                activeText = "";
            }

            Data.ActiveText = activeText;
            // send message to update button active text
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// Same pattern for the tooltip, writing Data.ToolTip only and leaving PropertyToolTip as
        /// it was.
        /// </summary>
        public void SetToolTipText(string text)
        {
            string toolTipText = text;
            if (string.IsNullOrEmpty(toolTipText))
            {
                toolTipText = "";
            }

            Data.ToolTip = toolTipText;
            // send message to update button tooltip text
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// Undoes SetButtonText by reading the stored PropertyText back into Data; this works
        /// because SetButtonText never wrote that property.
        /// </summary>
        public void ResetButtonText()
        {
            Data.Text = GetPropertyValue(ApButtonSettings.PropertyText);
            // send message to reset button text
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// Restores Data.ActiveText from PropertyActiveText. That property is given "" during
        /// initialization when it was null, so a reset after initialization does not read back
        /// null.
        /// </summary>
        public void ResetActiveButtonText()
        {
            Data.ActiveText = GetPropertyValue(ApButtonSettings.PropertyActiveText);
            // send message to reset button active text
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// Restores Data.ToolTip from the stored PropertyToolTip, undoing SetToolTipText.
        /// </summary>
        public void ResetToolTipText()
        {
            Data.ToolTip = GetPropertyValue(ApTextSettings.PropertyToolTip);
            // send message to reset button tooltip text
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        // Set the button to on/off (controls whether "OnPress" section is ran);
        public void SetPressState(bool isPressed)
        {
            // Unlike the text setters, this writes a property, so Data.ToggleState, the mirrored
            // bool property and the ToggleOn/ToggleOff events are handled in the
            // PropertyToggleOnOffV2 branch of OnPropertyChanged. For example, true maps to
            // ToggleOn and false to ToggleOff; ToggleOnOffDisable cannot be reached from here.
            SetPropertyValue(ApToggleButton.PropertyToggleOnOffV2, isPressed ? ApToggleState.ToggleOn : ApToggleState.ToggleOff);
        }

        // Set the button to visible/not visible
        public void SetVisible(bool visible)
        {
            // Writes the visibility property rather than Data.IsVisible; Data is updated in the
            // PropertyVisible branch of OnPropertyChanged through UpdateVisible.
            SetPropertyValue(ApRect.PropertyVisible, visible);
        }

        /// <summary>
        /// Re-reads both stored background images and wraps each in a new ApMedia through the
        /// Update methods, so one call sends two updates, active first and then inactive.
        /// </summary>
        public override void Rebuilt()
        {
            UpdateActiveBackgroundImage(GetPropertyValue(ApBackgroundImage.PropertyActiveBackgroundImage));
            UpdateInactiveBackgroundImage(GetPropertyValue(ApBackgroundImage.PropertyInactiveBackgroundImage));
        }

        /// <summary>
        /// Detaching here keeps the show file manager from calling FinishLoad handling on a
        /// destroyed button, and from holding a reference to it.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _showFileManager.FinishLoad -= ShowFileManager_FinishLoad;
        }

        /// <summary>
        /// Builds Data from the specification rather than from runtime properties, setting every
        /// field before the single update at the end so that the first message carries the complete
        /// button.
        /// </summary>
        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);

            // Joins three segments with "/": the class display name, this object's Guid and the
            // property identifier, giving a shape such as "Name/<guid>/Identifier". FinishLoad
            // relies on the same layout when it reads segment 1 of StateTarget as a Guid.
            Data.ToggleOnOffRequest = string.Join("/", ApToggleButton.Type.ContentClass.DisplayName, this.ID.ToString(), ApToggleButton.PropertyToggleOnOffV2.Identifier);
            Data.SettingsRequest = string.Join("/", ApToggleButton.Type.ContentClass.DisplayName, this.ID.ToString(), ApBasic.PropertyLastUpdated.Identifier);
            // Data.ID comes from the PropertyId value and is separate from this.ID, the Guid used
            // in the request paths above. Data.ID is the first argument of every
            // FireApScriptContentUpdated call.
            Data.ID = specification.GetPropertyValue(ApBasic.PropertyId);
            Data.ParentID = specification.GetPropertyValue(ApBasic.PropertyParentId);
            Data.Tag = specification.Type.Identifier;
            Data.ZIndex = specification.GetPropertyValue(ApRect.PropertyZIndex);
            Data.Text = specification.GetPropertyValue(ApButtonSettings.PropertyText);
            Data.ActiveText = specification.GetPropertyValue(ApButtonSettings.PropertyActiveText);
            // Only null is replaced. The "" is also written back into the specification, so later
            // reads, such as ResetActiveButtonText, get "" rather than null.
            if (Data.ActiveText == null)
            {
                Data.ActiveText = "";
                specification.SetPropertyValue(ApButtonSettings.PropertyActiveText, Data.ActiveText);
            }

            // The initial state action goes through Data.SetState, while later changes to
            // PropertyState go through UpdateState, which fills the five State fields itself.
            Data.SetState(specification.GetPropertyValue(ApButtonSettings.PropertyState));
            Data.FontFamily = specification.GetPropertyValue(ApButtonSettings.PropertyFont);
            Data.FontSize = specification.GetPropertyValue(ApButtonSettings.PropertyFontSize);
            Data.ShapeMode = specification.GetPropertyValue(ApButtonSettings.PropertyShape);
            // Active and inactive background gradients live in one Data.Background holder, set
            // separately; UpdateActiveBackgroundGradient and UpdateInactiveBackgroundGradient use
            // the same two calls later.
            Data.Background.SetActive(specification.GetPropertyValue(ApButtonSettings.PropertyActiveBackground));
            Data.Background.SetInactive(specification.GetPropertyValue(ApButtonSettings.PropertyInactiveBackground));
            Data.SetBorder(specification.GetPropertyValue(ApButtonSettings.PropertyBorderColor));
            Data.PreviewMode = specification.GetPropertyValue(ApButtonSettings.PropertyPreview);

            Data.IsVisible = specification.GetPropertyValue(ApRect.PropertyVisible);
            Data.IsEnabled = specification.GetPropertyValue(ApButtonSettings.PropertyEnable);

            Data.BoldText = specification.GetPropertyValue(ApTextSettings.PropertyBold);
            Data.Italic = specification.GetPropertyValue(ApTextSettings.PropertyItalic);
            Data.TextColor.SetActive(specification.GetPropertyValue(ApTextSettings.PropertyActiveTextColor));
            Data.TextColor.SetInactive(specification.GetPropertyValue(ApTextSettings.PropertyInactiveTextColor));
            Data.TextHAlignMode = specification.GetPropertyValue(ApTextSettings.PropertyTextHAlign);
            Data.TextVAlignMode = specification.GetPropertyValue(ApTextSettings.PropertyTextVAlign);
            Data.TextLineFormatMode = specification.GetPropertyValue(ApTextSettings.PropertyLineFormat);
            Data.TextPadding = specification.GetPropertyValue(ApTextSettings.PropertyTextPadding);
            Data.ToolTip = specification.GetPropertyValue(ApTextSettings.PropertyToolTip);
            Data.IsEllipsis = specification.GetPropertyValue(ApTextSettings.PropertyEllipsis);

            // At initialization the images are passed to Data's setter methods; after a property
            // change or Rebuilt they are instead wrapped in new ApMedia objects by the Update
            // methods.
            Data.SetActiveBackgroundImage(specification.GetPropertyValue(ApBackgroundImage.PropertyActiveBackgroundImage));
            Data.SetInactiveBackgroundImage(specification.GetPropertyValue(ApBackgroundImage.PropertyInactiveBackgroundImage));
            Data.ActiveBackgroundImageHAlignMode = specification.GetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageHAlign);
            Data.ActiveBackgroundImageVAlignMode = specification.GetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageVAlign);
            Data.ActiveBackgroundImageStyleMode = specification.GetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageStyle);
            Data.InactiveBackgroundImageHAlignMode = specification.GetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageHAlign);
            Data.InactiveBackgroundImageVAlignMode = specification.GetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageVAlign);
            Data.InactiveBackgroundImageStyleMode = specification.GetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageStyle);

            // The toggle state always starts as ToggleOnOffDisable, whatever PropertyToggleOnOffV2
            // holds; it becomes ToggleOn or ToggleOff only when that property changes and
            // OnPropertyChanged handles it.
            Data.ToggleState = ApToggleState.ToggleOnOffDisable;
            // send message to init new button
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// Runs the base handler first, then compares property.Description by reference against
        /// each known description; the chain is an else-if chain, so at most one branch runs, and a
        /// property not listed does nothing here. Each branch casts with `as` to the type it
        /// expects, so a property of another generic type gives null and reading .Value throws a
        /// NullReferenceException.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            // Identity and layering properties: each of these four branches stores the new value
            // in Data and re-sends the whole object.
            if (property.Description == ApBasic.PropertyId)
            {
                UpdateId((property as RuntimeProperty<string>).Value);
            }
            else if (property.Description == ApBasic.PropertyParentId)
            {
                UpdateParentId((property as RuntimeProperty<string>).Value);
            }
            else if (property.Description == ApBasic.PropertyTag)
            {
                UpdateTag((property as RuntimeProperty<string>).Value);
            }
            else if (property.Description == ApRect.PropertyZIndex)
            {
                UpdateZIndex((property as RuntimeProperty<int>).Value);
            }
            
            else if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                // The content class's identifier and display name are stored in Data as
                // ActionPadID and ActionPadDisplayName.
                UpdateActionPadId((property as RuntimeProperty<string>).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                UpdateActionPadDisplayName((property as RuntimeProperty<string>).Value);
            }

            else if (property.Description == ApRect.PropertyPosition)
            {
                // Position and size are both Size2D values, held in Data as LeftTopPosition and
                // WidthHeightSize.
                UpdatePosition((property as RuntimeProperty<Size2D>).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                UpdateSize((property as RuntimeProperty<Size2D>).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyText)
            {
                UpdateText((property as RuntimeProperty<string>).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyActiveText)
            {
                UpdateActiveText((property as RuntimeProperty<string>).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyState)
            {
                // A state action may be null, and UpdateState then blanks every State field in
                // Data.
                UpdateState((property as RuntimeProperty<StateActionObject>).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyFont)
            {
                UpdateFont((property as RuntimeProperty<string>).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyFontSize)
            {
                UpdateFontSize((property as RuntimeProperty<int>).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyShape)
            {
                UpdateShape((property as RuntimeProperty<ApShapeMode>).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyActiveBackground)
            {
                UpdateActiveBackgroundGradient((property as RuntimeProperty<ProPhotoGradient>).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyInactiveBackground)
            {
                UpdateInactiveBackgroundGradient((property as RuntimeProperty<ProPhotoGradient>).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyBorderColor)
            {
                UpdateBorderColor((property as RuntimeProperty<ProPhotoColor>).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyPreview)
            {
                UpdatePreview((property as RuntimeProperty<ApPreviewMode>).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                UpdateVisible((property as RuntimeProperty<bool>).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyEnable)
            {
                UpdateEnable((property as RuntimeProperty<bool>).Value);
            }
            else if (property.Description == ApBackgroundImage.PropertyActiveBackgroundImage)
            {
                // Image changes go through UpdateActiveBackgroundImage or
                // UpdateInactiveBackgroundImage, which wrap the media item in a new ApMedia, the
                // same path Rebuilt takes.
                UpdateActiveBackgroundImage((property as RuntimeProperty<IMediaLibraryImageItemInternal>).Value);
            }
            else if (property.Description == ApBackgroundImage.PropertyInactiveBackgroundImage)
            {
                UpdateInactiveBackgroundImage((property as RuntimeProperty<IMediaLibraryImageItemInternal>).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageHAlign)
            {
                UpdateActiveBackgroundImageHAlign((property as RuntimeProperty<ApHorizontalAlignmentMode>).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageVAlign)
            {
                UpdateActiveBackgroundImageVAlign((property as RuntimeProperty<ApVerticalAlignmentMode>).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageStyle)
            {
                UpdateActiveBackgroundImageStyle((property as RuntimeProperty<ApArrangementMode>).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyInactiveBackgroundImageHAlign)
            {
                UpdateInactiveBackgroundImageHAlign((property as RuntimeProperty<ApHorizontalAlignmentMode>).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyInactiveBackgroundImageVAlign)
            {
                UpdateInactiveBackgroundImageVAlign((property as RuntimeProperty<ApVerticalAlignmentMode>).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyInactiveBackgroundImageStyle)
            {
                UpdateInactiveBackgroundImageStyle((property as RuntimeProperty<ApArrangementMode>).Value);
            }
            else if (property.Description == ApTextSettings.PropertyBold)
            {
                UpdateBold((property as RuntimeProperty<bool>).Value);
            }
            else if (property.Description == ApTextSettings.PropertyItalic)
            {
                UpdateItalic((property as RuntimeProperty<bool>).Value);
            }
            else if (property.Description == ApTextSettings.PropertyActiveTextColor)
            {
                UpdateActiveTextColor((property as RuntimeProperty<ProPhotoColor>).Value);
            }
            else if (property.Description == ApTextSettings.PropertyInactiveTextColor)
            {
                UpdateInactiveTextColor((property as RuntimeProperty<ProPhotoColor>).Value);
            }
            else if (property.Description == ApTextSettings.PropertyTextHAlign)
            {
                UpdateTextHAlign((property as RuntimeProperty<ApHorizontalAlignmentMode>).Value);
            }
            else if (property.Description == ApTextSettings.PropertyTextVAlign)
            {
                UpdateTextVAlign((property as RuntimeProperty<ApVerticalAlignmentMode>).Value);
            }
            else if (property.Description == ApTextSettings.PropertyLineFormat)
            {
                UpdateLineFormat((property as RuntimeProperty<ApLineFormatMode>).Value);
            }
            else if (property.Description == ApTextSettings.PropertyTextPadding)
            {
                UpdateTextPadding((property as RuntimeProperty<Thickness2D>).Value);
            }
            else if (property.Description == ApTextSettings.PropertyToolTip)
            {
                UpdateToolTip((property as RuntimeProperty<string>).Value);
            }
            else if (property.Description == ApTextSettings.PropertyEllipsis)
            {
                UpdateEllipsis((property as RuntimeProperty<bool>).Value);
            }
            else if (property.Description == ApToggleButton.PropertyToggleOnOff)
            {
                // Legacy bool toggle property: it is mapped onto PropertyToggleOnOffV2 (true to
                // ToggleOn, false to ToggleOff) with SetPropertyValueInternal. Data and the events
                // are handled in the V2 branch, not here.
                bool isToggled = (property as RuntimeProperty<bool>).Value;
                SetPropertyValueInternal(ApToggleButton.PropertyToggleOnOffV2, isToggled ? ApToggleState.ToggleOn : ApToggleState.ToggleOff);
            }
            else if (property.Description == ApToggleButton.PropertyToggleOnOffV2)
            {
                // Mirrors V2 back into the bool property and raises the matching event. For
                // ToggleOnOffDisable neither branch runs: the bool keeps its old value and no
                // event fires, yet Data.ToggleState is still updated and sent below.
                ApToggleState buttonState = (property as RuntimeProperty<ApToggleState>).Value;
                if (buttonState == ApToggleState.ToggleOn)
                {
                    SetPropertyValueInternal(ApToggleButton.PropertyToggleOnOff, true);
                    FireToggleOnEvent();
                }
                else if (buttonState == ApToggleState.ToggleOff)
                {
                    SetPropertyValueInternal(ApToggleButton.PropertyToggleOnOff, false);
                    FireToggleOffEvent();
                }

                // Set after the event has fired, so a ToggleOn or ToggleOff handler runs while
                // Data.ToggleState still holds the previous state.
                Data.ToggleState = buttonState;
                FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
            }
            
        }
    

        /// <summary>
        /// The null-conditional call makes a toggle with no subscribers a no-op, and sender is
        /// always this button with empty arguments.
        /// </summary>
        private void FireToggleOnEvent()
        {
            ToggleOn?.Invoke(this, EventArgs.Empty);
        }

        private void FireToggleOffEvent()
        {
            ToggleOff?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Every Update method below follows one pattern: set a single Data field, then send the
        /// whole serialized Data. Since Data.ID and Data.ParentID are read after the assignment,
        /// the message sent by UpdateId already carries the new ID.
        /// </summary>
        private void UpdateId(string id)
        {
            this.Data.ID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        /// <summary>
        /// The message sent here already uses the new parent ID, because Data.ParentID is read
        /// after it is assigned.
        /// </summary>
        private void UpdateParentId(string id)
        {
            this.Data.ParentID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateZIndex(int index)
        {
            Data.ZIndex = index;
            // send message to update button's zindex
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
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
        private void UpdatePosition(Size2D pos)
        {
            Data.LeftTopPosition = pos;
            // send message to update button's position
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateSize(Size2D si)
        {
            Data.WidthHeightSize = si;
            // send message to update button's size
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateText(string text)
        {
            Data.Text = text;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateActiveText(string text)
        {
            Data.ActiveText = text;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        /// <summary>
        /// A null action blanks all five State fields to "", which FinishLoad treats as "no target"
        /// through IsNullOrEmpty. Otherwise Op is stored as its ToString text and the other four
        /// values are copied as given.
        /// </summary>
        private void UpdateState(StateActionObject stateActionObject)
        {
            if (stateActionObject == null)
            {
                Data.StateTarget = "";
                Data.StateOp = "";
                Data.StateVal = "";
                Data.StateInfo = "";
                Data.StateValType = "";
            }
            else
            {
                // Fields set in this branch are copied without a null check, so a null Target on
                // the action object leaves StateTarget null; FinishLoad skips it in the same way
                // as "".
                Data.StateOp = stateActionObject.Op.ToString();
                Data.StateVal = stateActionObject.Value;
                Data.StateTarget = stateActionObject.Target;
                Data.StateInfo = stateActionObject.Info;
                Data.StateValType = stateActionObject.ValueType;
            }
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateFont(string fontfamily)
        {
            Data.FontFamily = fontfamily;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateFontSize(int fontSize)
        {
            Data.FontSize = fontSize;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        /// <summary>
        /// Shape, font and font size changes replace the value in Data directly, with no range or
        /// null check in these methods.
        /// </summary>
        private void UpdateShape(ApShapeMode mode)
        {
            Data.ShapeMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        /// <summary>
        /// Only the inactive half of Data.Background is replaced; the active gradient is kept.
        /// </summary>
        private void UpdateInactiveBackgroundGradient(ProPhotoGradient crGradient)
        {
            Data.Background.SetInactive(crGradient);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateActiveBackgroundGradient(ProPhotoGradient crGradient)
        {
            Data.Background.SetActive(crGradient);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateBorderColor(ProPhotoColor crColor)
        {
            Data.SetBorder(crColor);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdatePreview(ApPreviewMode mode)
        {
            Data.PreviewMode = mode;
            // send message to update button preview mode
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateVisible(bool visible)
        {
            Data.IsVisible = visible;
            // send message to update button visible
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateEnable(bool enable)
        {
            Data.IsEnabled = enable;
            // send message to update button enable
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        /// <summary>
        /// Builds a fresh ApMedia around the item on every call, including calls from Rebuilt.
        /// There is no null check here, so a null item is passed straight to the ApMedia
        /// constructor.
        /// </summary>
        private void UpdateActiveBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            Data.ActiveBackgroundMedia = new ApMedia(item);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateInactiveBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            Data.InactiveBackgroundMedia = new ApMedia(item);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateActiveBackgroundImageHAlign(ApHorizontalAlignmentMode mode)
        {
            Data.ActiveBackgroundImageHAlignMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateActiveBackgroundImageVAlign(ApVerticalAlignmentMode mode)
        {
            Data.ActiveBackgroundImageVAlignMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateActiveBackgroundImageStyle(ApArrangementMode mode)
        {
            Data.ActiveBackgroundImageStyleMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateInactiveBackgroundImageHAlign(ApHorizontalAlignmentMode mode)
        {
            Data.InactiveBackgroundImageHAlignMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateInactiveBackgroundImageVAlign(ApVerticalAlignmentMode mode)
        {
            Data.InactiveBackgroundImageVAlignMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateInactiveBackgroundImageStyle(ApArrangementMode mode)
        {
            Data.InactiveBackgroundImageStyleMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateBold(bool bold)
        {
            Data.BoldText = bold;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateItalic(bool italic)
        {
            Data.Italic = italic;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        /// <summary>
        /// Only the active half of Data.TextColor changes; UpdateInactiveTextColor handles the
        /// other half.
        /// </summary>
        private void UpdateActiveTextColor(ProPhotoColor crColor)
        {
            Data.TextColor.SetActive(crColor);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateInactiveTextColor(ProPhotoColor crColor)
        {
            Data.TextColor.SetInactive(crColor);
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
        private void UpdateLineFormat(ApLineFormatMode mode)
        {
            Data.TextLineFormatMode = mode;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateTextPadding(Thickness2D th)
        {
            Data.TextPadding = th;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        /// <summary>
        /// Unlike SetToolTipText, this keeps a null value as it is and leaves it to the serializer.
        /// </summary>
        private void UpdateToolTip(string text)
        {
            Data.ToolTip = text;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateEllipsis(bool ellipsis)
        {
            Data.IsEllipsis = ellipsis;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        /// <summary>
        /// Runs each time the show file manager raises FinishLoad. It checks whether the instance
        /// named in Data.StateTarget still exists once loading is done, and clears the state action
        /// if it does not.
        /// </summary>
        private void ShowFileManager_FinishLoad(object sender, EventArgs e)
        {
            // A null or empty target means no state action is set, so there is nothing to check.
            if (!string.IsNullOrEmpty(Data.StateTarget))
            {
                // The target is read as slash-separated segments, and segment 1 is taken as the
                // instance Guid. For "Name/<guid>/Prop" parts[1] is the Guid text; a target with
                // fewer than three segments is ignored.
                string[] parts = Data.StateTarget.Split('/');
                if (parts.Length >= 3)
                {
                    // Guid.Parse throws a FormatException if segment 1 is not a Guid, and that
                    // exception escapes the FinishLoad handler.
                    var target = Owner.GetInstance(Guid.Parse(parts[1]), true);
                    if (target == null)
                    {
                        // Blanks the same five fields that UpdateState(null) blanks, but only in
                        // Data; the stored PropertyState is not changed here.
                        Data.StateTarget = "";
                        Data.StateOp = "";
                        Data.StateVal = "";
                        Data.StateInfo = "";
                        Data.StateValType = "";
                        FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);

                        // Looks for every tab whose child items include this button and rebuilds
                        // it, so that each containing tab is refreshed after the target was
                        // cleared.
                        var tabs = Owner.GetAllInstances(ApTab.Class);
                        if (tabs != null)
                        {
                            foreach (var item in tabs)
                            {
                                var childs = item.GetPropertyValue(ApTab.PropertyChildItems);
                                bool found = false;
                                foreach (var child in childs)
                                {
                                    // Compares against this.ID, the object's Guid, not Data.ID,
                                    // which comes from a property.
                                    if (child.ID.Equals(this.ID))
                                    {
                                        found = true;
                                        // The break stops scanning the current tab's children, but
                                        // the outer loop goes on, so a button listed in several
                                        // tabs rebuilds all of them.
                                        break;
                                    }
                                }

                                if (found)
                                {
                                    // The direct cast throws an InvalidCastException if an
                                    // instance of the tab class is not an ApTabImpl.
                                    ApTabImpl tab = (ApTabImpl)item;
                                    tab.Rebuilt();
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
