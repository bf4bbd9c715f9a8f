/*
 * Keeps an action pad button's client-facing state in an ApButtonData object and republishes it.
 * On initialization every design-time property is copied into Data and pushed once. After that,
 * each property change updates one Data field and pushes the whole object again. Every push
 * serializes Data to JSON and passes it to FireApScriptContentUpdated with the button's ID and
 * ParentID. Script-facing methods either edit Data directly (text, tooltip) or go through property
 * setters (press state, visibility, page navigation). A FinishLoad subscription on the show file
 * manager reconciles the state target after a show loads, and OnDestroy removes that subscription.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;
using Torverex.Contracts.Internal.Content;
using Torverex.Content.ActionPad;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Content.ActionPad.Controls;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ContentModel;

namespace SympholightCore.ActionPad
{
    /// <summary>
    /// Runtime counterpart of a button, with ApButtonData as its serialized state. The base class
    /// owns Data, ID and Owner, and the push helper FireApScriptContentUpdated.
    /// </summary>
    internal class ApButtonImpl : ApBaseImpl<ApButtonData>
    {
        /// <summary>
        /// True only while SetPressState is setting the IsPressed property. The IsPressed branch of
        /// OnPropertyChanged reads it to decide whether to push Data; a press-state change from any
        /// other source updates Data.IsPressed without a push.
        /// </summary>
        private bool _isExternallyUpdating;
        /// <summary>
        /// Kept so that OnDestroy can detach the same FinishLoad handler that the constructor
        /// attaches.
        /// </summary>
        private readonly IShowFileManager _showFileManager;

        public ApButtonImpl(RuntimeContent owner, ContentObjectType type, Guid id, IActionPadHandler actionPadHandler, IShowFileManager showFileManager, Object designTimeObjectIdentificator)
            : base(owner, type, id, actionPadHandler, designTimeObjectIdentificator)
        {
            // The flag must start false, so IsPressed changes that arrive before any SetPressState
            // call do not push.
            this._isExternallyUpdating = false;
            this._showFileManager = showFileManager;
            // This subscription lets the manager reach this instance until OnDestroy removes it.
            // Without that removal, the handler would still run after the button is destroyed.
            this._showFileManager.FinishLoad += ShowFileManager_FinishLoad;
        }

        /// <summary>
        /// Runs when a show file finishes loading, and does nothing unless Data.StateTarget is
        /// non-empty. It first drops a state action whose target instance no longer exists. It then
        /// finds the tab holding this button and rebuilds it, so the tab's children pick up the
        /// loaded content.
        /// </summary>
        void ShowFileManager_FinishLoad(object sender, EventArgs e)
        {
            // look for StateTarget
            if (!String.IsNullOrEmpty(this.Data.StateTarget))
            {
                /*
                 * Try to resolve the relationship of the StateTarget and tabs/pages that may have changed
                 * There are 2 cases:
                 * 1) StateTarget item deleted: Clear StateTarget, StateOp, StateVal
                 * 2) StateTarget item being moved to different pages/tabs, get the new page/tab and change it
                 *    or make it null
                 */
                // 1) check if item exists
                string[] targetProps = this.Data.StateTarget.Split(new char[] { '/' });
                // StateTarget is treated as slash-separated, with the target instance GUID as the
                // second segment. For example "Class/<guid>/Prop" splits into 3 parts and part [1]
                // is parsed. A target with fewer than 3 segments skips the existence check
                // entirely.
                if (targetProps.Length >= 3)
                {
                    string instanceId = targetProps[1];
                    RuntimeContentObject runtimeObject = this.Owner.GetInstance(Guid.Parse(instanceId), true);
                    // A missing instance means the target was deleted. All five state fields are
                    // blanked, the same way UpdateState blanks them for a null state object, and
                    // the change is pushed. Only Data changes here; the PropertyState property
                    // itself is left as it is.
                    if (runtimeObject == null)
                    {
                        this.Data.StateTarget = "";
                        this.Data.StateOp = "";
                        this.Data.StateVal = "";
                        this.Data.StateInfo = "";
                        this.Data.StateValType = "";
                        FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
                    }                    
                }
                // 2) code to tackle item being moved to other tabs/pages
                List<RuntimeContentObject> lstTabs = this.Owner.GetAllInstances(ApTab.Class);
                // This step runs whether or not step 1 cleared the target. It scans every instance
                // of the ApTab class and stops at the first one whose child items contain this
                // button's ID.
                if (lstTabs != null)
                {
                    /* Check the tab to see if this button defined in it.
                     */ 
                    foreach (RuntimeContentObject rco in lstTabs)
                    {
                        // The child-items value is enumerated directly, so each tab is expected to
                        // return a list here rather than null.
                        IList<RuntimeContentObject> buttons = rco.GetPropertyValue(ApTab.PropertyChildItems);
                        bool bFound = false;
                        foreach (RuntimeContentObject button in buttons)
                        {
                            // Buttons are matched by ID, not by reference, so a different object
                            // with the same ID also counts as found.
                            if (button.ID.Equals(this.ID))
                            {
                                bFound = true;
                                break;
                            }
                        }
                        if (bFound)
                        {
                            // The cast requires that the tab instance found is an ApTabImpl; any
                            // other runtime type throws InvalidCastException.
                            ApTabImpl apTabImpl = (ApTabImpl)rco;
                            // this tab/page contains this button, rebuilt it
                            apTabImpl.Rebuilt();
                            // Only the first tab that contains the button is rebuilt. Any later
                            // tab holding the same ID is not visited.
                            break;  // we are done.
                        }
                    }
                }
            }
        }

        #region ApButton Specific API and contract events

        /// <summary>
        /// Raised from OnPropertyChanged when IsPressed changes: PressAction for true and
        /// ReleaseAction for false. The sender is this button and the args are EventArgs.Empty.
        /// </summary>
        public event EventHandler PressAction;
        public event EventHandler ReleaseAction;

        /// <summary>
        /// The four GoTo*Page methods write a keyword ("first", "previous", "next", "last") into
        /// the GoToSpecialPage property. OnPropertyChanged in this class has no branch for that
        /// property, so no push of Data comes from here.
        /// </summary>
        public void GoToFirstPage()
        {
            SetPropertyValueInternal(ApButton.PropertyGoToSpecialPage, "first");
        }

        public void GoToPreviousPage()
        {
            SetPropertyValueInternal(ApButton.PropertyGoToSpecialPage, "previous");
        }

        public void GoToNextPage()
        {
            SetPropertyValueInternal(ApButton.PropertyGoToSpecialPage, "next");
        }

        public void GoToLastPage()
        {
            SetPropertyValueInternal(ApButton.PropertyGoToSpecialPage, "last");
        }

        /// <summary>
        /// Writes "&lt;pageType&gt;:&lt;pageIndex&gt;" into the GoToPage property. For example
        /// pageType "tab" and pageIndex 3 give "tab:3". pageType is concatenated as given;
        /// String.Concat treats null as empty, so a null type gives ":3".
        /// </summary>
        public void GoToPage(string pageType, int pageIndex)
        {
            string pageInfo = String.Concat(pageType, ":", pageIndex.ToString());
            SetPropertyValueInternal(ApButton.PropertyGoToPage, pageInfo);
        }

        /// <summary>
        /// Changes only Data.Text, not the PropertyText property. The shown text can therefore
        /// differ from the configured value until ResetButtonText copies the property back. Null
        /// input is stored as "", so the pushed JSON carries an empty string rather than null.
        /// </summary>
        public void SetButtonText(string text)
        {
            string newText = text;
            if (String.IsNullOrEmpty(newText))
            {
                newText = "";
            }
            this.Data.Text = newText;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Same pattern as SetButtonText, applied to Data.ActiveText. The PropertyActiveText
        /// property stays untouched and ResetActiveButtonText can restore it.
        /// </summary>
        public void SetActiveButtonText(string text)
        {
            string newText = text;
            if (String.IsNullOrEmpty(newText))
            {
                newText = "";
            }
            this.Data.ActiveText = newText;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Same pattern, applied to Data.ToolTip. ResetToolTipText restores the value of
        /// ApTextSettings.PropertyToolTip.
        /// </summary>
        public void SetToolTipText(string text)
        {
            string newText = text;
            if (String.IsNullOrEmpty(newText))
            {
                newText = "";
            }
            this.Data.ToolTip = newText;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Undoes SetButtonText by reading the current PropertyText value back into Data and
        /// pushing. There is no null-to-"" step here, so a null property value reaches Data
        /// unchanged.
        /// </summary>
        public void ResetButtonText()
        {
            this.Data.Text = GetPropertyValue(ApButtonSettings.PropertyText);
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Undoes SetActiveButtonText from PropertyActiveText. OnInitializing has already replaced
        /// a null value for that property with "".
        /// </summary>
        public void ResetActiveButtonText()
        {
            this.Data.ActiveText = GetPropertyValue(ApButtonSettings.PropertyActiveText);
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Undoes SetToolTipText from the current ApTextSettings.PropertyToolTip value.
        /// </summary>
        public void ResetToolTipText()
        {
            this.Data.ToolTip = GetPropertyValue(ApTextSettings.PropertyToolTip);
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Sets the IsPressed property with the flag raised, so the IsPressed branch of
        /// OnPropertyChanged pushes Data. This relies on that property change reaching
        /// OnPropertyChanged before the flag is cleared again.
        /// </summary>
        public void SetPressState(bool isPressed)
        {
            _isExternallyUpdating = true;
            SetPropertyValue(ApButton.PropertyIsPressed, isPressed);
            _isExternallyUpdating = false;
        }

        /// <summary>
        /// Unlike SetButtonText, this changes the Visible property itself rather than Data.
        /// Data.IsVisible and the push follow from the Visible branch of OnPropertyChanged when the
        /// change is reported.
        /// </summary>
        public void SetVisible(bool visible)
        {
            SetPropertyValue(ApRect.PropertyVisible, visible);
        }
        #endregion

        /// <summary>
        /// Rebuilds both background media wrappers from the current image properties. Each call
        /// pushes on its own, so one Rebuilt sends two updates: active first, then inactive. The
        /// FinishLoad handler calls this on the ApTabImpl that contains a button.
        /// </summary>
        public override void Rebuilt()
        {
            this.UpdateActiveBackgroundImage(
                this.GetPropertyValue(ApBackgroundImage.PropertyActiveBackgroundImage));
            this.UpdateInactiveBackgroundImage(
                this.GetPropertyValue(ApBackgroundImage.PropertyInactiveBackgroundImage));
        }

        #region ApBaseImpl overrides

        protected override void OnDestroy()
        {
            // The base cleanup runs before the FinishLoad handler is removed, so the handler is
            // still attached while base.OnDestroy runs.
            base.OnDestroy();
            this._showFileManager.FinishLoad -= ShowFileManager_FinishLoad;
        }

        /// <summary>
        /// The base initialization runs first, then four request paths are built, then Data is
        /// filled from the specification. Each path has the form "&lt;class display
        /// name&gt;/&lt;button ID&gt;/&lt;property identifier&gt;". That is the same three-segment,
        /// ID-in-the-middle shape that the FinishLoad handler splits.
        /// </summary>
        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);

            // Request path for the IsPressed property, the same property that SetPressState
            // writes.
            this.Data.PressOrReleaseRequest = String.Concat(ApButton.Type.ContentClass.DisplayName,
                "/", this.ID.ToString(), "/", ApButton.PropertyIsPressed.Identifier);
            // Request path for GoToSpecialPage, the property the GoToFirst/Previous/Next/LastPage
            // methods write.
            this.Data.GotoSpecialPageRequest = String.Concat(ApButton.Type.ContentClass.DisplayName, 
                "/", this.ID.ToString(), "/", ApButton.PropertyGoToSpecialPage.Identifier);
            // Request path for GoToPage, the property GoToPage writes as "type:index".
            this.Data.GotoPageRequest = String.Concat(ApButton.Type.ContentClass.DisplayName,
                "/", this.ID.ToString(), "/", ApButton.PropertyGoToPage.Identifier);
            // Request path built on the LastUpdated property of ApBasic instead of a
            // button-specific property.
            this.Data.SettingsRequest = String.Concat(ApButton.Type.ContentClass.DisplayName,
                "/", this.ID.ToString(), "/", ApBasic.PropertyLastUpdated.Identifier);

            // From here on each field is read from the specification, not from runtime properties.
            // OnPropertyChanged later keeps these same fields current.
            this.Data.ID = specification.GetPropertyValue(ApBasic.PropertyId);
            this.Data.ParentID = specification.GetPropertyValue(ApBasic.PropertyParentId);
            // Tag is taken from the specification's type identifier, while UpdateTag later takes
            // it from the PropertyTag value.
            this.Data.Tag = specification.Type.Identifier;

            this.Data.ZIndex = specification.GetPropertyValue(ApRect.PropertyZIndex);
            this.Data.Text = specification.GetPropertyValue(ApButtonSettings.PropertyText);
            this.Data.ActiveText = specification.GetPropertyValue(ApButtonSettings.PropertyActiveText);
            // A null active text becomes "" in Data and is also written back to the specification,
            // so later reads of that property also return "".
            if (this.Data.ActiveText == null)
            {
                this.Data.ActiveText = "";
                specification.SetPropertyValue(ApButtonSettings.PropertyActiveText, this.Data.ActiveText);
            }
            // The state object goes through Data.SetState here, while later changes go through
            // UpdateState, which fills the five State* fields.
            this.Data.SetState(specification.GetPropertyValue(ApButtonSettings.PropertyState));
            this.Data.FontFamily = specification.GetPropertyValue(ApButtonSettings.PropertyFont);
            this.Data.FontSize = specification.GetPropertyValue(ApButtonSettings.PropertyFontSize);
            this.Data.ShapeMode = specification.GetPropertyValue(ApButtonSettings.PropertyShape);
            this.Data.Background.SetActive(specification.GetPropertyValue(ApButtonSettings.PropertyActiveBackground));
            this.Data.Background.SetInactive(specification.GetPropertyValue(ApButtonSettings.PropertyInactiveBackground));
            this.Data.SetBorder(specification.GetPropertyValue(ApButtonSettings.PropertyBorderColor));
            this.Data.PreviewMode = specification.GetPropertyValue(ApButtonSettings.PropertyPreview);
            this.Data.IsVisible = specification.GetPropertyValue(ApRect.PropertyVisible);
            this.Data.IsEnabled = specification.GetPropertyValue(ApButtonSettings.PropertyEnable);
            // The initial pressed state is copied without raising PressAction or ReleaseAction;
            // only later changes raise those events.
            this.Data.IsPressed = specification.GetPropertyValue(ApButton.PropertyIsPressed);
            this.Data.BoldText = specification.GetPropertyValue(ApTextSettings.PropertyBold);
            this.Data.Italic = specification.GetPropertyValue(ApTextSettings.PropertyItalic);
            this.Data.TextColor.SetActive(specification.GetPropertyValue(ApTextSettings.PropertyActiveTextColor));
            this.Data.TextColor.SetInactive(specification.GetPropertyValue(ApTextSettings.PropertyInactiveTextColor));
            this.Data.TextHAlignMode = specification.GetPropertyValue(ApTextSettings.PropertyTextHAlign);
            this.Data.TextVAlignMode = specification.GetPropertyValue(ApTextSettings.PropertyTextVAlign);
            this.Data.TextLineFormatMode = specification.GetPropertyValue(ApTextSettings.PropertyLineFormat);
            this.Data.TextPadding = specification.GetPropertyValue(ApTextSettings.PropertyTextPadding);
            this.Data.ToolTip = specification.GetPropertyValue(ApTextSettings.PropertyToolTip);
            this.Data.IsEllipsis = specification.GetPropertyValue(ApTextSettings.PropertyEllipsis);
            // Background images go through SetActive/SetInactiveBackgroundImage on Data here,
            // while later changes and Rebuilt wrap the item in a new ApMedia.
            this.Data.SetActiveBackgroundImage(
                specification.GetPropertyValue(ApBackgroundImage.PropertyActiveBackgroundImage));
            this.Data.SetInactiveBackgroundImage(
                specification.GetPropertyValue(ApBackgroundImage.PropertyInactiveBackgroundImage));
            this.Data.ActiveBackgroundImageHAlignMode = specification.GetPropertyValue(
                ApImageAlignment.PropertyActiveBackgroundImageHAlign);
            this.Data.ActiveBackgroundImageVAlignMode = specification.GetPropertyValue(
                ApImageAlignment.PropertyActiveBackgroundImageVAlign);
            this.Data.ActiveBackgroundImageStyleMode = specification.GetPropertyValue(
                ApImageAlignment.PropertyActiveBackgroundImageStyle);
            this.Data.InactiveBackgroundImageHAlignMode = specification.GetPropertyValue(
                ApImageAlignment.PropertyInactiveBackgroundImageHAlign);
            this.Data.InactiveBackgroundImageVAlignMode = specification.GetPropertyValue(
                ApImageAlignment.PropertyInactiveBackgroundImageVAlign);
            this.Data.InactiveBackgroundImageStyleMode = specification.GetPropertyValue(
                ApImageAlignment.PropertyInactiveBackgroundImageStyle);

            // All fields are filled first and then pushed once, so receivers never get a partly
            // initialized button.
            this.FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Calls the base first, then compares property.Description with each known descriptor and
        /// casts to RuntimeProperty&lt;T&gt; with that descriptor's value type. A cast to the wrong
        /// T throws InvalidCastException, so each branch's cast must match the descriptor. Any
        /// property that matches no branch gets only the base handling.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);
            // Base Properties (must invoke base class indicators)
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
            else if (property.Description == ApRect.PropertyZIndex)
            {
                this.UpdateZIndex(((RuntimeProperty<int>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                // The BaseContentClass identifier goes to Data.ActionPadID, a field separate from
                // Data.ID.
                this.UpdateActionPadId(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                this.UpdateActionPadDisplayName(((RuntimeProperty<String>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyText)
            {
                this.UpdateText(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyActiveText)
            {
                this.UpdateActiveText(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyState)
            {
                this.UpdateState(((RuntimeProperty<StateActionObject>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyFont)
            {
                this.UpdateFont(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyFontSize)
            {
                this.UpdateFontSize(((RuntimeProperty<int>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyShape)
            {
                this.UpdateShape(((RuntimeProperty<ApShapeMode>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyActiveBackground)
            {
                this.UpdateActiveBackgroundGradient(((RuntimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyInactiveBackground)
            {
                this.UpdateInactiveBackgroundGradient(((RuntimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyBorderColor)
            {
                this.UpdateBorderColor(((RuntimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyPreview)
            {
                this.UpdatePreview(((RuntimeProperty<ApPreviewMode>)property).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                this.UpdateVisible(((RuntimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyEnable)
            {
                this.UpdateEnable(((RuntimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApRect.PropertyPosition)
            {
                // Position and size both arrive as Size2D, and are stored as LeftTopPosition and
                // WidthHeightSize.
                this.UpdatePosition(((RuntimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                this.UpdateSize(((RuntimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApBackgroundImage.PropertyActiveBackgroundImage)
            {
                this.UpdateActiveBackgroundImage(((RuntimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            else if (property.Description == ApBackgroundImage.PropertyInactiveBackgroundImage)
            {
                this.UpdateInactiveBackgroundImage(((RuntimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageHAlign)
            {
                this.UpdateActiveBackgroundImageHAlign(
                    ((RuntimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageVAlign)
            {
                this.UpdateActiveBackgroundImageVAlign(((RuntimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageStyle)
            {
                this.UpdateActiveBackgroundImageStyle(((RuntimeProperty<ApArrangementMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyInactiveBackgroundImageHAlign)
            {
                this.UpdateInactiveBackgroundImageHAlign(
                    ((RuntimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyInactiveBackgroundImageVAlign)
            {
                this.UpdateInactiveBackgroundImageVAlign(((RuntimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyInactiveBackgroundImageStyle)
            {
                this.UpdateInactiveBackgroundImageStyle(((RuntimeProperty<ApArrangementMode>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyBold)
            {
                this.UpdateBold(((RuntimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyItalic)
            {
                this.UpdateItalic(((RuntimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyActiveTextColor)
            {
                this.UpdateActiveTextColor(((RuntimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyInactiveTextColor)
            {
                this.UpdateInactiveTextColor(((RuntimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyTextHAlign)
            {
                this.UpdateTextHAlign(((RuntimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyTextVAlign)
            {
                this.UpdateTextVAlign(((RuntimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyLineFormat)
            {
                this.UpdateLineFormat(((RuntimeProperty<ApLineFormatMode>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyTextPadding)
            {
                this.UpdateTextPadding(((RuntimeProperty<Thickness2D>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyToolTip)
            {
                this.UpdateToolTip(((RuntimeProperty<string>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyEllipsis)
            {
                this.UpdateEllipsis(((RuntimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApButton.PropertyIsPressed)
            {
                // The event goes out before Data.IsPressed is updated, so handlers that read Data
                // still see the previous value. After that, Data is pushed only while
                // SetPressState is running. For example, SetPressState(true) raises PressAction,
                // sets Data.IsPressed to true, and pushes.
                bool isPressed = ((RuntimeProperty<bool>)property).Value;
                if (isPressed)
                {
                    this.FirePressActionEvent();
                }
                else
                {
                    this.FireReleaseActionEvent();
                } 
                this.Data.IsPressed = ((RuntimeProperty<bool>)property).Value;
                if (this._isExternallyUpdating)
                    FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached. Handlers run synchronously in the order they
        /// were attached.
        /// </summary>
        private void FirePressActionEvent()
        {
            if (this.PressAction != null)
            {
                this.PressAction(this, EventArgs.Empty);
            }
        }

        private void FireReleaseActionEvent()
        {
            if (this.ReleaseAction != null)
            {
                this.ReleaseAction(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each Update* helper below sets one Data field and then pushes the whole serialized Data,
        /// not just the changed field. A change of ID is pushed under the new ID, because Data.ID
        /// is assigned before the call.
        /// </summary>
        private void UpdateId(string id)
        {
            this.Data.ID = id;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// The push passes the new ParentID, so receivers see the button under its new parent.
        /// </summary>
        private void UpdateParentId(string id)
        {
            this.Data.ParentID = id;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// The ZIndex value arrives as RuntimeProperty&lt;int&gt; and is stored unchanged.
        /// </summary>
        private void UpdateZIndex(int index)
        {
            this.Data.ZIndex = index;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Replaces the Tag that OnInitializing took from the specification's type identifier.
        /// </summary>
        private void UpdateTag(string tag)
        {
            this.Data.Tag = tag;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// A null text is stored as null here, unlike SetButtonText, which turns null into "".
        /// </summary>
        private void UpdateText(string text)
        {
            this.Data.Text = text;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateActiveText(string text)
        {
            this.Data.ActiveText = text;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateVisible(bool visible)
        {
            this.Data.IsVisible = visible;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateEnable(bool enable)
        {
            this.Data.IsEnabled = enable;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// The colour is stored through Data.SetBorder, the same setter OnInitializing uses.
        /// </summary>
        private void UpdateBorderColor(ProPhotoColor crColor)
        {
            this.Data.SetBorder(crColor);
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);

        }

        /// <summary>
        /// A null state object blanks all five State* fields to "". Otherwise Op is stored via
        /// ToString and Value, Target, Info and ValueType are copied as given. This also refills
        /// fields that the FinishLoad handler blanked, once a non-null state arrives again.
        /// </summary>
        private void UpdateState(StateActionObject stateActionObject)
        {
            if (stateActionObject == null)
            {
                this.Data.StateTarget = "";
                this.Data.StateOp = "";
                this.Data.StateVal = "";
                this.Data.StateInfo = "";
                this.Data.StateValType = "";
            }
            else
            {
                this.Data.StateOp = stateActionObject.Op.ToString();
                this.Data.StateVal = stateActionObject.Value;
                this.Data.StateTarget = stateActionObject.Target;
                this.Data.StateInfo = stateActionObject.Info;
                this.Data.StateValType = stateActionObject.ValueType;
            }
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateFont(string fontfamily)
        {
            this.Data.FontFamily = fontfamily;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateFontSize(int fontSize)
        {
            this.Data.FontSize = fontSize;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateShape(ApShapeMode mode)
        {
            this.Data.ShapeMode = mode;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Mirrors the BaseContentClass identifier, not ApBasic.PropertyId, which goes to Data.ID
        /// through UpdateId.
        /// </summary>
        private void UpdateActionPadId(string id)
        {
            this.Data.ActionPadID = id;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateActionPadDisplayName(string name)
        {
            this.Data.ActionPadDisplayName = name;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// The position is kept as a Size2D and pushed as is.
        /// </summary>
        private void UpdatePosition(Size2D pos)
        {
            this.Data.LeftTopPosition = pos;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateSize(Size2D si)
        {
            this.Data.WidthHeightSize = si;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Only the inactive half of Data.Background is replaced; the active gradient is kept.
        /// </summary>
        private void UpdateInactiveBackgroundGradient(ProPhotoGradient crGradient)
        {
            this.Data.Background.SetInactive(crGradient);
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Only the active half of Data.Background is replaced; the inactive gradient is kept.
        /// </summary>
        private void UpdateActiveBackgroundGradient(ProPhotoGradient crGradient)
        {
            this.Data.Background.SetActive(crGradient);
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdatePreview(ApPreviewMode mode)
        {
            this.Data.PreviewMode = mode;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// A new ApMedia is built from the item on every call, including calls from Rebuilt. The
        /// previous wrapper is replaced, not updated.
        /// </summary>
        private void UpdateActiveBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            this.Data.ActiveBackgroundMedia = new ApMedia(item);
            this.FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Same as the active image, for InactiveBackgroundMedia.
        /// </summary>
        private void UpdateInactiveBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            this.Data.InactiveBackgroundMedia = new ApMedia(item);
            this.FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// The six image-alignment helpers each set one mode on the active or inactive image and
        /// push.
        /// </summary>
        private void UpdateActiveBackgroundImageHAlign(ApHorizontalAlignmentMode mode)
        {
            this.Data.ActiveBackgroundImageHAlignMode = mode;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateActiveBackgroundImageVAlign(ApVerticalAlignmentMode mode)
        {
            this.Data.ActiveBackgroundImageVAlignMode = mode;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateActiveBackgroundImageStyle(ApArrangementMode mode)
        {
            this.Data.ActiveBackgroundImageStyleMode = mode;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateInactiveBackgroundImageHAlign(ApHorizontalAlignmentMode mode)
        {
            this.Data.InactiveBackgroundImageHAlignMode = mode;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateInactiveBackgroundImageVAlign(ApVerticalAlignmentMode mode)
        {
            this.Data.InactiveBackgroundImageVAlignMode = mode;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateInactiveBackgroundImageStyle(ApArrangementMode mode)
        {
            this.Data.InactiveBackgroundImageStyleMode = mode;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// The bold and italic flags are pushed separately, one update per property change.
        /// </summary>
        private void UpdateBold(bool bold)
        {
            this.Data.BoldText = bold;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateItalic(bool italic)
        {
            this.Data.Italic = italic;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Only the active text colour changes; TextColor keeps its inactive half.
        /// </summary>
        private void UpdateActiveTextColor(ProPhotoColor crColor)
        {
            this.Data.TextColor.SetActive(crColor);
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// Only the inactive text colour changes; TextColor keeps its active half.
        /// </summary>
        private void UpdateInactiveTextColor(ProPhotoColor crColor)
        {
            this.Data.TextColor.SetInactive(crColor);
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateTextHAlign(ApHorizontalAlignmentMode mode)
        {
            this.Data.TextHAlignMode = mode;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateTextVAlign(ApVerticalAlignmentMode mode)
        {
            this.Data.TextVAlignMode = mode;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        private void UpdateLineFormat(ApLineFormatMode mode)
        {
            this.Data.TextLineFormatMode = mode;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// The padding is stored as a Thickness2D and pushed.
        /// </summary>
        private void UpdateTextPadding(Thickness2D th)
        {
            this.Data.TextPadding = th;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }

        /// <summary>
        /// A null tooltip is stored as null here, unlike SetToolTipText, which turns null into "".
        /// </summary>
        private void UpdateToolTip(string text)
        {
            this.Data.ToolTip = text;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }
        
        /// <summary>
        /// Last helper of the set; like the others, it pushes the full Data after the single field
        /// changes.
        /// </summary>
        private void UpdateEllipsis(bool ellipsis)
        {
            this.Data.IsEllipsis = ellipsis;
            FireApScriptContentUpdated(this.Data.ID, JsonHelper.Serialize(this.Data), this.Data.ParentID);
        }
        #endregion
    }
}
