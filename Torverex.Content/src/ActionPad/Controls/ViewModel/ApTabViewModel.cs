/*
 * Keeps an ActionPad tab's design-time property set (Spec) and its serializable ApTabData (Data)
 * in step in both directions. LoadDefaultProperty copies every Spec value into Data through the
 * private setters. OnPropertyChanged copies one changed property the same way, then raises a
 * script-content update carrying Data's ID, Json and Data's ParentID. UpdatePropertyFromJson goes
 * the other way: it replaces Data with the deserialized tab and writes its values back into Spec.
 * The private setters hold the Spec-to-Data mapping that both Spec-to-Data paths share.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Scripting.Compatibility;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    /// <summary>
    /// Tab view model built on ApBaseViewModel with ApTabData as its data type; Data, Spec, Json,
    /// UpdateImageProperty and FireApScriptContentUpdated are not declared here and come from the
    /// inherited members.
    /// </summary>
    internal sealed class ApTabViewModel : ApBaseViewModel<ApTabData>
    {
        /// <summary>
        /// Passes every argument straight to the base constructor and adds no state of its own;
        /// ApTabViewModelFactory.CreateInstance is the shown caller.
        /// </summary>
        public ApTabViewModel(Model.DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : base(designTimeContentObject, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// Applies a JSON snapshot of the whole tab: the base handler runs first, then the same
        /// JSON is deserialized as ApTabData, becomes Data, and its values are written into the
        /// matching Spec properties one by one.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);

            // Data is replaced by this object rather than merged into, so nothing from the
            // previous Data is carried over.
            ApTabData byteStream = JsonHelper.Deserialize<ApTabData>(json);
            Data = byteStream;
            // Only tab and grid values are written to Spec here; the id, parent id, tag and the
            // pad identifier and display name, which the other two paths copy into Data, are not
            // written back by this method.
            Spec.SetPropertyValue(ApTab.PropertyText, byteStream.Text);
            // Each colour group holds Active, Inactive and Hover entries; the plain text-colour
            // descriptor takes the Active one, while the page background has a separate descriptor
            // for each of the three states.
            Spec.SetPropertyValue(ApTab.PropertyTextColor, byteStream.TextColor.Active.Color);
            Spec.SetPropertyValue(ApTab.PropertyTextColorInactive, byteStream.TextColor.Inactive.Color);
            Spec.SetPropertyValue(ApTab.PropertyTextColorHover, byteStream.TextColor.Hover.Color);
            Spec.SetPropertyValue(ApTab.PropertyPageBackgroundColorActive, byteStream.PageBackground.Active.Color);
            Spec.SetPropertyValue(ApTab.PropertyPageBackgroundColorInactive, byteStream.PageBackground.Inactive.Color);
            Spec.SetPropertyValue(ApTab.PropertyPageBackgroundColorHover, byteStream.PageBackground.Hover.Color);
            // The work area is written as the mode returned by GetWorkAreaMode rather than a
            // stored field, and the custom position is written next to it whatever that mode is.
            Spec.SetPropertyValue(ApTab.PropertyWorkArea, byteStream.GetWorkAreaMode());
            Spec.SetPropertyValue(ApTab.PropertyWorkAreaCustom, byteStream.WorkAreaPosition);
            // Spec takes only the gradient part of Background, the same ProPhotoGradient type that
            // SetBackground receives in the other direction.
            Spec.SetPropertyValue(ApTab.PropertyBackground, byteStream.Background.Gradient);
            Spec.SetPropertyValue(ApTab.PropertyBackgroundImageHAlign, byteStream.BackgroundImageHAlignMode);
            Spec.SetPropertyValue(ApTab.PropertyBackgroundImageVAlign, byteStream.BackgroundImageVAlignMode);
            Spec.SetPropertyValue(ApTab.PropertyBackgroundImageStyle, byteStream.BackgroundImageStyleMode);
            // Image properties are not set with SetPropertyValue: the Spec property object is
            // fetched and handed, together with the media Path and ID from the JSON, to the
            // inherited UpdateImageProperty.
            UpdateImageProperty(Spec.GetProperty<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal>(ApTab.PropertyBackgroundImage), byteStream.BackgroundMedia.Path, byteStream.BackgroundMedia.ID);
            UpdateImageProperty(Spec.GetProperty<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal>(ApTab.PropertyPageIcon), byteStream.PageMedia.Path, byteStream.PageMedia.ID);
            // Grid values use ApGridSettings descriptors instead of ApTab ones, but live in the
            // same Spec and are read from Data.Grid.
            Spec.SetPropertyValue(ApGridSettings.PropertyShowGrid, byteStream.Grid.Show);
            Spec.SetPropertyValue(ApGridSettings.PropertySnapToGrid, byteStream.Grid.Snap);
            Spec.SetPropertyValue(ApGridSettings.PropertyGridWidth, byteStream.Grid.Width);
            Spec.SetPropertyValue(ApGridSettings.PropertyGridHeight, byteStream.Grid.Height);
        }

        /// <summary>
        /// Copies a single changed property into Data: the base handler runs first, then the
        /// property's Description is compared with each known descriptor in turn, and the first
        /// match casts the property to its typed form and calls the matching setter. A property
        /// that matches none changes nothing in Data, yet the update event at the end is still
        /// raised.
        /// </summary>
        protected override void OnPropertyChanged(Model.DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);
            // Every branch casts to DesignTimeProperty of the type its descriptor holds; a
            // property whose runtime type differs makes the cast throw InvalidCastException, so a
            // descriptor's value type and the cast used here must stay in agreement.
            if (property.Description == ApBasic.PropertyId)
            {
                // The id and parent id set here are the values read when the update event fires at
                // the end of this method, so the event already carries the new ones.
                SetId(((Model.DesignTimeProperty<string>)property).Value);
            }
            else
            {
                if (property.Description == ApBasic.PropertyParentId)
                {
                    SetParentId(((Model.DesignTimeProperty<string>)property).Value);
                }
                else
                {
                    if (property.Description == ApBasic.PropertyTag)
                    {
                        SetTag(((Model.DesignTimeProperty<string>)property).Value);
                    }
                    else
                    {
                        // Identifier and display name come from BaseContentClass descriptors
                        // rather than ApBasic or ApTab, and land in Data as ActionPadID and
                        // ActionPadDisplayName.
                        if (property.Description == Model.BaseContentClass.PropertyIdentifier)
                        {
                            SetActionPadId(((Model.DesignTimeProperty<string>)property).Value);
                        }
                        else
                        {
                            if (property.Description == Model.BaseContentClass.PropertyDisplayName)
                            {
                                SetActionPadDisplayName(((Model.DesignTimeProperty<string>)property).Value);
                            }
                            else
                            {
                                if (property.Description == ApTab.PropertyText)
                                {
                                    SetText(((Model.DesignTimeProperty<string>)property).Value);
                                }
                                else
                                {
                                    // The text-colour descriptor without a state suffix maps to
                                    // the Active colour, matching how UpdatePropertyFromJson
                                    // writes Active back to it.
                                    if (property.Description == ApTab.PropertyTextColor)
                                    {
                                        SetTextColorActive(((Model.DesignTimeProperty<ProPhotoColor>)property).Value);
                                    }
                                    else
                                    {
                                        if (property.Description == ApTab.PropertyTextColorHover)
                                        {
                                            SetTextColorHover(((Model.DesignTimeProperty<ProPhotoColor>)property).Value);
                                        }
                                        else
                                        {
                                            if (property.Description == ApTab.PropertyTextColorInactive)
                                            {
                                                SetTextColorInactive(((Model.DesignTimeProperty<ProPhotoColor>)property).Value);
                                            }
                                            else
                                            {
                                                if (property.Description == ApTab.PropertyPageBackgroundColorActive)
                                                {
                                                    SetPageBackgroundActive(((Model.DesignTimeProperty<ProPhotoColor>)property).Value);
                                                }
                                                else
                                                {
                                                    if (property.Description == ApTab.PropertyPageBackgroundColorInactive)
                                                    {
                                                        SetPageBackgroundInactive(((Model.DesignTimeProperty<ProPhotoColor>)property).Value);
                                                    }
                                                    else
                                                    {
                                                        if (property.Description == ApTab.PropertyPageBackgroundColorHover)
                                                        {
                                                            SetPageBackgroundHover(((Model.DesignTimeProperty<ProPhotoColor>)property).Value);
                                                        }
                                                        else
                                                        {
                                                            // Image-valued properties pass the media item itself
                                                            // on to Data rather than a path.
                                                            if (property.Description == ApTab.PropertyPageIcon)
                                                            {
                                                                SetPageIcon(((Model.DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
                                                            }
                                                            else
                                                            {
                                                                // Mode and custom size are separate descriptors;
                                                                // choosing a mode does not touch the stored size.
                                                                if (property.Description == ApTab.PropertyWorkArea)
                                                                {
                                                                    SetWorkArea(((Model.DesignTimeProperty<Torverex.Content.ActionPad.Controls.ContentModel.ApWorkAreaMode>)property).Value);
                                                                }
                                                                else
                                                                {
                                                                    if (property.Description == ApTab.PropertyWorkAreaCustom)
                                                                    {
                                                                        SetWorkAreaPosition(((Model.DesignTimeProperty<Size2D>)property).Value);
                                                                    }
                                                                    else
                                                                    {
                                                                        // The background descriptor holds a
                                                                        // ProPhotoGradient, the same type
                                                                        // Background.Gradient gives in
                                                                        // UpdatePropertyFromJson.
                                                                        if (property.Description == ApTab.PropertyBackground)
                                                                        {
                                                                            SetBackground(((Model.DesignTimeProperty<ProPhotoGradient>)property).Value);
                                                                        }
                                                                        else
                                                                        {
                                                                            if (property.Description == ApTab.PropertyBackgroundImage)
                                                                            {
                                                                                SetBackgroundImage(((Model.DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
                                                                            }
                                                                            else
                                                                            {
                                                                                if (property.Description == ApTab.PropertyBackgroundImageHAlign)
                                                                                {
                                                                                    SetBackgroundImageHAlign(((Model.DesignTimeProperty<Torverex.Content.ActionPad.Controls.ContentModel.ApHorizontalAlignmentMode>)property).Value);
                                                                                }
                                                                                else
                                                                                {
                                                                                    // The image style descriptor carries an
                                                                                    // ApTabAlignmentMode value, unlike the horizontal
                                                                                    // and vertical alignment descriptors tested beside
                                                                                    // it.
                                                                                    if (property.Description == ApTab.PropertyBackgroundImageStyle)
                                                                                    {
                                                                                        SetBackgroundImageStyle(((Model.DesignTimeProperty<Torverex.Content.ActionPad.Controls.ContentModel.ApTabAlignmentMode>)property).Value);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (property.Description == ApTab.PropertyBackgroundImageVAlign)
                                                                                        {
                                                                                            SetBackgroundImageVAlign(((Model.DesignTimeProperty<Torverex.Content.ActionPad.Controls.ContentModel.ApVerticalAlignmentMode>)property).Value);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // The four grid descriptors hold booleans for show
                                                                                            // and snap and integers for width and height.
                                                                                            if (property.Description == ApGridSettings.PropertyShowGrid)
                                                                                            {
                                                                                                SetShowGrid(((Model.DesignTimeProperty<bool>)property).Value);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (property.Description == ApGridSettings.PropertySnapToGrid)
                                                                                                {
                                                                                                    SetSnapToGrid(((Model.DesignTimeProperty<bool>)property).Value);
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    if (property.Description == ApGridSettings.PropertyGridWidth)
                                                                                                    {
                                                                                                        SetGridWidth(((Model.DesignTimeProperty<int>)property).Value);
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if (property.Description == ApGridSettings.PropertyGridHeight)
                                                                                                        {
                                                                                                            SetGridHeight(((Model.DesignTimeProperty<int>)property).Value);
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Raised after every property change, matched or not, with Data's current ID and
            // ParentID and the inherited Json.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }

        /// <summary>
        /// Fills Data from Spec's current values after the base default loading has run, reading
        /// each property and passing it to the same setter OnPropertyChanged uses. Unlike
        /// OnPropertyChanged, this method raises no update event itself.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            base.LoadDefaultProperty();
            // Each value is read with matching source and result types, the same types the casts
            // in OnPropertyChanged use for that descriptor.
            SetId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyId));
            SetParentId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyParentId));
            SetTag(Spec.GetPropertyValue<string, string>(ApBasic.PropertyTag));
            SetActionPadDisplayName(Spec.GetPropertyValue<string, string>(Model.BaseContentClass.PropertyDisplayName));
            SetActionPadId(Spec.GetPropertyValue<string, string>(Model.BaseContentClass.PropertyIdentifier));
            SetText(Spec.GetPropertyValue<string, string>(ApTab.PropertyText));
            SetTextColorActive(Spec.GetPropertyValue<ProPhotoColor, ProPhotoColor>(ApTab.PropertyTextColor));
            SetTextColorHover(Spec.GetPropertyValue<ProPhotoColor, ProPhotoColor>(ApTab.PropertyTextColorHover));
            SetTextColorInactive(Spec.GetPropertyValue<ProPhotoColor, ProPhotoColor>(ApTab.PropertyTextColorInactive));
            SetPageBackgroundActive(Spec.GetPropertyValue<ProPhotoColor, ProPhotoColor>(ApTab.PropertyPageBackgroundColorActive));
            SetPageBackgroundInactive(Spec.GetPropertyValue<ProPhotoColor, ProPhotoColor>(ApTab.PropertyPageBackgroundColorInactive));
            SetPageBackgroundHover(Spec.GetPropertyValue<ProPhotoColor, ProPhotoColor>(ApTab.PropertyPageBackgroundColorHover));
            // Image properties are read as media items and handed on as they are; the JSON path
            // and ID form used by UpdatePropertyFromJson does not appear here.
            SetPageIcon(Spec.GetPropertyValue<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal>(ApTab.PropertyPageIcon));
            SetWorkArea(Spec.GetPropertyValue<Torverex.Content.ActionPad.Controls.ContentModel.ApWorkAreaMode, Torverex.Content.ActionPad.Controls.ContentModel.ApWorkAreaMode>(ApTab.PropertyWorkArea));
            SetWorkAreaPosition(Spec.GetPropertyValue<Size2D, Size2D>(ApTab.PropertyWorkAreaCustom));
            SetBackground(Spec.GetPropertyValue<ProPhotoGradient, ProPhotoGradient>(ApTab.PropertyBackground));
            SetBackgroundImage(Spec.GetPropertyValue<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal>(ApTab.PropertyBackgroundImage));
            SetBackgroundImageHAlign(Spec.GetPropertyValue<Torverex.Content.ActionPad.Controls.ContentModel.ApHorizontalAlignmentMode, Torverex.Content.ActionPad.Controls.ContentModel.ApHorizontalAlignmentMode>(ApTab.PropertyBackgroundImageHAlign));
            SetBackgroundImageStyle(Spec.GetPropertyValue<Torverex.Content.ActionPad.Controls.ContentModel.ApTabAlignmentMode, Torverex.Content.ActionPad.Controls.ContentModel.ApTabAlignmentMode>(ApTab.PropertyBackgroundImageStyle));
            SetBackgroundImageVAlign(Spec.GetPropertyValue<Torverex.Content.ActionPad.Controls.ContentModel.ApVerticalAlignmentMode, Torverex.Content.ActionPad.Controls.ContentModel.ApVerticalAlignmentMode>(ApTab.PropertyBackgroundImageVAlign));
            SetShowGrid(Spec.GetPropertyValue<bool, bool>(ApGridSettings.PropertyShowGrid));
            SetSnapToGrid(Spec.GetPropertyValue<bool, bool>(ApGridSettings.PropertySnapToGrid));
            // Height is set before width here while OnPropertyChanged tests width first; the two
            // are independent fields, so the order has no effect.
            SetGridHeight(Spec.GetPropertyValue<int, int>(ApGridSettings.PropertyGridHeight));
            SetGridWidth(Spec.GetPropertyValue<int, int>(ApGridSettings.PropertyGridWidth));
        }

        /// <summary>
        /// Each setter below copies one value into Data; most assign a field directly, while
        /// colours, background, images and work area go through methods on Data or its colour
        /// groups.
        /// </summary>
        private void SetId(string id)
        {
            Data.ID = id;
        }

        private void SetTag(string tag)
        {
            Data.Tag = tag;
        }

        private void SetParentId(string parentId)
        {
            Data.ParentID = parentId;
        }

        private void SetActionPadId(string identifier)
        {
            Data.ActionPadID = identifier;
        }

        private void SetActionPadDisplayName(string displayName)
        {
            Data.ActionPadDisplayName = displayName;
        }

        /// <summary>
        /// Stored through Data.SetBackground; UpdatePropertyFromJson reads it back as
        /// Background.Gradient.
        /// </summary>
        private void SetBackground(ProPhotoGradient background)
        {
            Data.SetBackground(background);
        }

        private void SetBackgroundImageHAlign(Torverex.Content.ActionPad.Controls.ContentModel.ApHorizontalAlignmentMode alignmentMode)
        {
            Data.BackgroundImageHAlignMode = alignmentMode;
        }

        private void SetBackgroundImageStyle(Torverex.Content.ActionPad.Controls.ContentModel.ApTabAlignmentMode alignmentMode)
        {
            Data.BackgroundImageStyleMode = alignmentMode;
        }

        private void SetBackgroundImageVAlign(Torverex.Content.ActionPad.Controls.ContentModel.ApVerticalAlignmentMode alignmentMode)
        {
            Data.BackgroundImageVAlignMode = alignmentMode;
        }

        /// <summary>
        /// Receives the media item, not a path; in the JSON direction the same image arrives as
        /// BackgroundMedia Path and ID instead.
        /// </summary>
        private void SetBackgroundImage(IMediaLibraryImageItemInternal backgroundImage)
        {
            Data.SetBackgroundImage(backgroundImage);
        }

        private void SetText(string text)
        {
            Data.Text = text;
        }

        /// <summary>
        /// TextColor groups three state colours; SetActive, SetHover and SetInactive each replace
        /// one of them, and UpdatePropertyFromJson reads them back as Active.Color, Hover.Color and
        /// Inactive.Color.
        /// </summary>
        private void SetTextColorActive(ProPhotoColor color)
        {
            Data.TextColor.SetActive(color);
        }

        private void SetTextColorHover(ProPhotoColor color)
        {
            Data.TextColor.SetHover(color);
        }

        private void SetTextColorInactive(ProPhotoColor color)
        {
            Data.TextColor.SetInactive(color);
        }

        /// <summary>
        /// PageBackground has the same three-state layout as TextColor, with one setter per state.
        /// </summary>
        private void SetPageBackgroundActive(ProPhotoColor color)
        {
            Data.PageBackground.SetActive(color);
        }

        private void SetPageBackgroundInactive(ProPhotoColor color)
        {
            Data.PageBackground.SetInactive(color);
        }

        private void SetPageBackgroundHover(ProPhotoColor background)
        {
            Data.PageBackground.SetHover(background);
        }

        /// <summary>
        /// The media item goes to SetPageIconPath; in the JSON direction the icon comes back as
        /// PageMedia Path and ID.
        /// </summary>
        private void SetPageIcon(IMediaLibraryImageItemInternal pageIcon)
        {
            Data.SetPageIconPath(pageIcon);
        }

        /// <summary>
        /// Stored through SetWorkArea; UpdatePropertyFromJson reads it back through
        /// GetWorkAreaMode.
        /// </summary>
        private void SetWorkArea(Torverex.Content.ActionPad.Controls.ContentModel.ApWorkAreaMode workAreaMode)
        {
            Data.SetWorkArea(workAreaMode);
        }

        /// <summary>
        /// The custom work-area size is kept in WorkAreaPosition regardless of the selected mode.
        /// </summary>
        private void SetWorkAreaPosition(Size2D size)
        {
            Data.WorkAreaPosition = size;
        }

        /// <summary>
        /// Grid setters write into Data.Grid, the object UpdatePropertyFromJson reads Show, Snap,
        /// Width and Height from.
        /// </summary>
        private void SetShowGrid(bool show)
        {
            Data.Grid.Show = show;
        }

        private void SetSnapToGrid(bool snap)
        {
            Data.Grid.Snap = snap;
        }

        /// <summary>
        /// Width and height are stored as given; no range or sign is checked here.
        /// </summary>
        private void SetGridWidth(int width)
        {
            Data.Grid.Width = width;
        }

        private void SetGridHeight(int height)
        {
            Data.Grid.Height = height;
        }
    }
}
