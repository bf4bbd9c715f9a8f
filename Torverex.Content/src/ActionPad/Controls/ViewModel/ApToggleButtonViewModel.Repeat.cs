/*
 * Keeps a toggle button's data object (Data) and the design-time property spec (Spec), both
 * inherited from the base view model, in step with each other. UpdatePropertyFromJson deserializes
 * a JSON payload, replaces Data with the result and writes each of its values back into Spec.
 * OnPropertyChanged handles one changed spec property at a time: it picks the matching private
 * Update method by the property's Description, writes the value into Data, and then raises the
 * script content update. LoadDefaultProperty copies every current spec value into Data through the
 * same Update methods, without raising that update. The private Update methods only assign to Data
 * or call its setters.
 */
namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    using System;
    using Torverex.Content.ActionPad.Controls.ContentModel;
    using Torverex.Content.ActionPad.Controls.Data;
    using Torverex.Content.MediaLibrary;
    using Torverex.Content.Model;
    using Torverex.Contracts.Internal.Content;
    using Torverex.Scripting.Compatibility;



    /// <summary>
    /// The actionpad view model class.
    /// </summary>
    internal class ApToggleButtonViewModel : ApBaseViewModel<ApToggleButtonData>
    {
        #region Constructor


        /// <summary>
        /// Adds no state of its own: the content object, property control and media manager all go
        /// to the base view model, which owns Data and Spec.
        /// </summary>
        public ApToggleButtonViewModel(DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
            : base(designTimeContentObject, actionPadPropertyControl, mediaManager)
        {
        }

        #endregion Constructor

        #region Method; ApBaseViewModel<ApToggleButtonData>
        

        /// <summary>
        /// Updates the whole actionpad with the json string.
        /// </summary>
        /// <param name="json">The json code.</param>
        public override void UpdatePropertyFromJson(string json)
        {
            // Lets the base class handle the same JSON before this class replaces Data and writes
            // the button-specific spec values.
            base.UpdatePropertyFromJson(json);
            // Later lines read nested members such as Border.Color, Background.Inactive.Gradient,
            // TextColor.Active.Color and ActiveBackgroundMedia.Path, so the JSON must produce
            // non-null nested objects for each of these or the method stops with a
            // NullReferenceException partway through.
            var jsonData = JsonHelper.Deserialize<ApToggleButtonData>(json);
            // Data is replaced as a whole before any spec value is written, so the spec writes
            // below take their values from the freshly deserialized object, not from the previous
            // Data.
            Data = jsonData;            

            // Each spec property gets the matching field of the deserialized data so that the
            // property editor shows what the JSON described.
            Spec.SetPropertyValue(ApButtonSettings.PropertyText, jsonData.Text);
            Spec.SetPropertyValue(ApButtonSettings.PropertyActiveText, jsonData.ActiveText);
            Spec.SetPropertyValue(ApButtonSettings.PropertyFont, jsonData.FontFamily);
            Spec.SetPropertyValue(ApButtonSettings.PropertyBorderColor, jsonData.Border.Color);
            Spec.SetPropertyValue(ApButtonSettings.PropertyInactiveBackground, jsonData.Background.Inactive.Gradient);
            Spec.SetPropertyValue(ApButtonSettings.PropertyActiveBackground, jsonData.Background.Active.Gradient);
            Spec.SetPropertyValue(ApButtonSettings.PropertyEnable, jsonData.IsEnabled);
            Spec.SetPropertyValue(ApButtonSettings.PropertyFontSize, jsonData.FontSize);
            Spec.SetPropertyValue(ApButtonSettings.PropertyShape, jsonData.ShapeMode);
            Spec.SetPropertyValue(ApButtonSettings.PropertyPreview, jsonData.PreviewMode);
            StateActionObject so = null;
            if (!string.IsNullOrEmpty(jsonData.StateTarget))
            {
                // StateOp is the operator name as a string, copied so it can be replaced when
                // unusable.
                var optmp = jsonData.StateOp;
                // Enum.IsDefined with a string matches exact, case-sensitive member names only. A
                // defined name such as "Eq" passes unchanged. A lower-case "eq", a numeric string
                // such as "1", or null all fall back to "Eq", even though the ignoreCase
                // Enum.Parse below would have accepted "eq".
                if (optmp == null || !Enum.IsDefined(typeof(OperatorModes), optmp))
                    optmp = OperatorModes.Eq.ToString();
                // After the check optmp is always a defined member name, so Enum.Parse cannot
                // throw here. The target, the parsed operator, value, info and value type from the
                // JSON together form the button's state action.
                so = new StateActionObject(jsonData.StateTarget, (OperatorModes)Enum.Parse(typeof(OperatorModes), optmp, true), jsonData.StateVal, jsonData.StateInfo, jsonData.StateValType);
            }
            // Written on both branches, so the spec's state is either the new object or null,
            // never left over from an earlier payload.
            Spec.SetPropertyValue(ApButtonSettings.PropertyState, so);
            // Background images go through the base UpdateImageProperty with the media path and
            // ID, not through SetPropertyValue with a value. ActiveBackgroundMedia and
            // InactiveBackgroundMedia must therefore be non-null in the JSON.
            UpdateImageProperty(Spec.GetProperty(ApBackgroundImage.PropertyActiveBackgroundImage), jsonData.ActiveBackgroundMedia.Path, jsonData.ActiveBackgroundMedia.ID);
            UpdateImageProperty(Spec.GetProperty(ApBackgroundImage.PropertyInactiveBackgroundImage), jsonData.InactiveBackgroundMedia.Path, jsonData.InactiveBackgroundMedia.ID);
            // Text styling values come from the ApTextSettings group, while the values above come
            // from the ApButtonSettings group.
            Spec.SetPropertyValue(ApTextSettings.PropertyBold, jsonData.BoldText);
            Spec.SetPropertyValue(ApTextSettings.PropertyItalic, jsonData.Italic);
            // Inactive and active text colors are read from separate nested entries of TextColor,
            // each holding its own Color.
            Spec.SetPropertyValue(ApTextSettings.PropertyInactiveTextColor, jsonData.TextColor.Inactive.Color);
            Spec.SetPropertyValue(ApTextSettings.PropertyActiveTextColor, jsonData.TextColor.Active.Color);
            Spec.SetPropertyValue(ApTextSettings.PropertyTextHAlign, jsonData.TextHAlignMode);
            Spec.SetPropertyValue(ApTextSettings.PropertyTextVAlign, jsonData.TextVAlignMode);
            Spec.SetPropertyValue(ApTextSettings.PropertyLineFormat, jsonData.TextLineFormatMode);
            Spec.SetPropertyValue(ApTextSettings.PropertyTextPadding, jsonData.TextPadding);
            // A null or empty tooltip in the JSON leaves the spec's current tooltip unchanged,
            // unlike every other value here, which is written unconditionally.
            if (!string.IsNullOrEmpty(jsonData.ToolTip))
                Spec.SetPropertyValue(ApTextSettings.PropertyToolTip, jsonData.ToolTip);
            // The ellipsis flag is written unconditionally even when the tooltip above was
            // skipped.
            Spec.SetPropertyValue(ApTextSettings.PropertyEllipsis, jsonData.IsEllipsis);
            // Alignment and arrangement are held separately for the active and the inactive
            // background image, three values each.
            Spec.SetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageHAlign, jsonData.ActiveBackgroundImageHAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageVAlign, jsonData.ActiveBackgroundImageVAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageStyle, jsonData.ActiveBackgroundImageStyleMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageHAlign, jsonData.InactiveBackgroundImageHAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageVAlign, jsonData.InactiveBackgroundImageVAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageStyle, jsonData.InactiveBackgroundImageStyleMode);
        }


        /// <summary>
        /// Update property.
        /// </summary>
        /// <param name="property">The property to be updated.</param>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            // The base class sees the change first, and only then does this class update Data for
            // it.
            base.OnPropertyChanged(property);
            // Exactly one branch runs per call, chosen by comparing the property's Description
            // with each known descriptor. Each branch casts to the DesignTimeProperty<T> matching
            // that descriptor's value type, so a property whose runtime type differs would throw
            // an InvalidCastException. A Description matching no branch leaves Data unchanged, but
            // the update at the end still fires.
            if (property.Description== ApBasic.PropertyId)
            {
                // The new ID also becomes the first argument of the update raised at the end of
                // this method.
                UpdateId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description== ApBasic.PropertyParentId)
            {
                // The new parent ID is likewise passed on by the update raised at the end.
                UpdateParentId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description== ApBasic.PropertyTag)
            {
                UpdateTag(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApRect.PropertyZIndex)
            {
                // ZIndex is the int-typed entry of the ApRect group, so its cast differs from the
                // string casts above.
                UpdateZIndex(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                // The identifier and display name belong to the BaseContentClass group and
                // describe the action pad that contains the button.
                UpdateActionPadId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                UpdateActionPadDisplayName(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description== ApRect.PropertyPosition)
            {
                // Position and size are both Size2D values; position is stored as
                // Data.LeftTopPosition and size as Data.WidthHeightSize.
                UpdatePosition(((DesignTimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                UpdateSize(((DesignTimeProperty<Size2D>)property).Value);
            }
            else if (property.Description== ApButtonSettings.PropertyText)
            {
                UpdateText(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyActiveText)
            {
                UpdateActiveText(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyState)
            {
                // The state value may be null, for example after a JSON payload without a state
                // target, and is handed to Data.SetState as it is.
                UpdateState(((DesignTimeProperty<StateActionObject>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyFont)
            {
                UpdateFont(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyFontSize)
            {
                UpdateFontSize(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyShape)
            {
                UpdateShape(((DesignTimeProperty<ApShapeMode>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyActiveBackground)
            {
                // Active and inactive gradients go to separate parts of Data.Background, so
                // changing one leaves the other untouched.
                UpdateActiveBackgroundGradient(((DesignTimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyInactiveBackground)
            {
                UpdateInactiveBackgroundGradient(((DesignTimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyBorderColor)
            {
                // The border color goes through Data.SetBorder rather than direct assignment.
                UpdateBorderColor(((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyPreview)
            {
                UpdatePreview(((DesignTimeProperty<ApPreviewMode>)property).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                UpdateVisible(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyEnable)
            {
                UpdateEnable(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApBackgroundImage.PropertyActiveBackgroundImage)
            {
                // Background images arrive as media library items, not as paths; Data's own setter
                // for each image receives the item.
                UpdateActiveBackgroundImage(((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            else if (property.Description == ApBackgroundImage.PropertyInactiveBackgroundImage)
            {
                UpdateInactiveBackgroundImage(((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageHAlign)
            {
                UpdateActiveBackgroundImageHAlign(((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageVAlign)
            {
                UpdateActiveBackgroundImageVAlign(((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageStyle)
            {
                UpdateActiveBackgroundImageStyle(((DesignTimeProperty<ApArrangementMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyInactiveBackgroundImageHAlign)
            {
                UpdateInactiveBackgroundImageHAlign(((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyInactiveBackgroundImageVAlign)
            {
                UpdateInactiveBackgroundImageVAlign(((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyInactiveBackgroundImageStyle)
            {
                UpdateInactiveBackgroundImageStyle(((DesignTimeProperty<ApArrangementMode>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyBold)
            {
                UpdateBold(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyItalic)
            {
                UpdateItalic(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyActiveTextColor)
            {
                UpdateActiveTextColor(((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyInactiveTextColor)
            {
                UpdateInactiveTextColor(((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyTextHAlign)
            {
                UpdateTextHAlign(((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyTextVAlign)
            {
                UpdateTextVAlign(((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyLineFormat)
            {
                UpdateLineFormat(((DesignTimeProperty<ApLineFormatMode>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyTextPadding)
            {
                UpdateTextPadding(((DesignTimeProperty<Thickness2D>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyToolTip)
            {
                UpdateToolTip(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyEllipsis)
            {
                UpdateEllipsis(((DesignTimeProperty<bool>)property).Value);
            }

            // Fires on every call, including for properties no branch handled. It runs after Data
            // was updated, so a change to the ID or parent ID is already reflected in the values
            // passed here.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }


        /// <summary>
        /// Loads the current default properties.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            // Unlike OnPropertyChanged, this copies every spec value into Data and raises no
            // script content update. A property added to this control needs a line here and a
            // branch in OnPropertyChanged, plus a write in UpdatePropertyFromJson if it comes from
            // JSON.
            base.LoadDefaultProperty();

            // Each spec value is read by its descriptor and passed to the same Update method that
            // OnPropertyChanged uses for that property, so both paths store values in Data the
            // same way.
            UpdateId(Spec.GetPropertyValue(ApBasic.PropertyId));
            UpdateParentId(Spec.GetPropertyValue(ApBasic.PropertyParentId));
            UpdateTag(Spec.GetPropertyValue(ApBasic.PropertyTag));
            UpdateZIndex(Spec.GetPropertyValue(ApRect.PropertyZIndex));
            UpdateActionPadId(Spec.GetPropertyValue(BaseContentClass.PropertyIdentifier));
            UpdateActionPadDisplayName(Spec.GetPropertyValue(BaseContentClass.PropertyDisplayName));
            UpdatePosition(Spec.GetPropertyValue(ApRect.PropertyPosition));
            UpdateSize(Spec.GetPropertyValue(ApRect.PropertySize));
            UpdateText(Spec.GetPropertyValue(ApButtonSettings.PropertyText));
            UpdateActiveText(Spec.GetPropertyValue(ApButtonSettings.PropertyActiveText));
            // The stored state may be null, in which case null is passed to Data.SetState.
            UpdateState(Spec.GetPropertyValue(ApButtonSettings.PropertyState));
            UpdateFont(Spec.GetPropertyValue(ApButtonSettings.PropertyFont));
            UpdateFontSize(Spec.GetPropertyValue(ApButtonSettings.PropertyFontSize));
            UpdateShape(Spec.GetPropertyValue(ApButtonSettings.PropertyShape));
            // The active gradient is loaded before the inactive one here, the reverse of the order
            // in UpdatePropertyFromJson; each writes its own part of Data.Background, so the order
            // does not change the result.
            UpdateActiveBackgroundGradient(Spec.GetPropertyValue(ApButtonSettings.PropertyActiveBackground));
            UpdateInactiveBackgroundGradient(Spec.GetPropertyValue(ApButtonSettings.PropertyInactiveBackground));
            UpdateBorderColor(Spec.GetPropertyValue(ApButtonSettings.PropertyBorderColor));
            UpdatePreview(Spec.GetPropertyValue(ApButtonSettings.PropertyPreview));
            UpdateVisible(Spec.GetPropertyValue(ApRect.PropertyVisible));
            UpdateEnable(Spec.GetPropertyValue(ApButtonSettings.PropertyEnable));
            // The image items are read straight from the spec, whereas UpdatePropertyFromJson sets
            // these two properties by media path and ID.
            UpdateActiveBackgroundImage(Spec.GetPropertyValue(ApBackgroundImage.PropertyActiveBackgroundImage));
            UpdateInactiveBackgroundImage(Spec.GetPropertyValue(ApBackgroundImage.PropertyInactiveBackgroundImage));
            UpdateActiveBackgroundImageHAlign(Spec.GetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageHAlign));
            UpdateActiveBackgroundImageVAlign(Spec.GetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageVAlign));
            UpdateActiveBackgroundImageStyle(Spec.GetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageStyle));
            UpdateInactiveBackgroundImageHAlign(Spec.GetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageHAlign));
            UpdateInactiveBackgroundImageVAlign(Spec.GetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageVAlign));
            UpdateInactiveBackgroundImageStyle(Spec.GetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageStyle));
            UpdateBold(Spec.GetPropertyValue(ApTextSettings.PropertyBold));
            UpdateItalic(Spec.GetPropertyValue(ApTextSettings.PropertyItalic));
            UpdateActiveTextColor(Spec.GetPropertyValue(ApTextSettings.PropertyActiveTextColor));
            UpdateInactiveTextColor(Spec.GetPropertyValue(ApTextSettings.PropertyInactiveTextColor));
            UpdateTextHAlign(Spec.GetPropertyValue(ApTextSettings.PropertyTextHAlign));
            UpdateTextVAlign(Spec.GetPropertyValue(ApTextSettings.PropertyTextVAlign));
            UpdateLineFormat(Spec.GetPropertyValue(ApTextSettings.PropertyLineFormat));
            UpdateTextPadding(Spec.GetPropertyValue(ApTextSettings.PropertyTextPadding));
            // Here the tooltip is copied even when null or empty, unlike the skip in
            // UpdatePropertyFromJson.
            UpdateToolTip(Spec.GetPropertyValue(ApTextSettings.PropertyToolTip));
            UpdateEllipsis(Spec.GetPropertyValue(ApTextSettings.PropertyEllipsis));
        }

        #endregion  Method; ApBaseViewModel<ApToggleButtonData>

        #region Method

        /// <summary>
        /// Updates the Id of current actionpad.
        /// </summary>
        /// <param name="id">Actionpad ID.</param>
        private void UpdateId(string id)
        {
            // Data.ID is the first argument of the script content update fired by
            // OnPropertyChanged.
            Data.ID = id;
        }

        /// <summary>
        /// Updates the Tag of current actionpad.
        /// </summary>
        /// <param name="tag">Actionpad tag.</param>
        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
        }

        /// <summary>
        /// Updates the Parent Id of current actionpad.
        /// </summary>
        /// <param name="id">Actionpad ParentID.</param>
        private void UpdateParentId(string id)
        {
            // Data.ParentID is the third argument of that update.
            Data.ParentID = id;
        }

        /// <summary>
        /// Updates the ActionPad Id.
        /// </summary>
        /// <param name="id">Actionpad ID.</param>
        private void UpdateActionPadId(string id)
        {
            // Holds the containing action pad's identifier, distinct from the button's own ID
            // above.
            Data.ActionPadID = id;
        }

        /// <summary>
        /// Updates the ActionPad DisplayName.
        /// </summary>
        /// <param name="name">Actionpad DisplayName.</param>
        private void UpdateActionPadDisplayName(string name)
        {
            Data.ActionPadDisplayName = name;
        }

        /// <summary>
        /// Updates the Zindex of current actionpad.
        /// </summary>
        /// <param name="index">ZIndex of actionpad.</param>
        private void UpdateZIndex(int index)
        {
            // Stores the stacking order value from the ApRect group.
            Data.ZIndex = index;
        }

        /// <summary>
        /// Updates the top left position of current actionpad.
        /// </summary>
        /// <param name="pos">Position of current actionpad.</param>
        private void UpdatePosition(Size2D pos)
        {
            // The Size2D value here carries the left-top position, not a size.
            Data.LeftTopPosition = pos;
        }

        /// <summary>
        /// Updates the width and height of current actionpad.
        /// </summary>
        /// <param name="si">Size of actionpad.</param>
        private void UpdateSize(Size2D si)
        {
            // Stores the width and height from the ApRect size property.
            Data.WidthHeightSize = si;
        }

        /// <summary>
        /// Updates the text of the button.
        /// </summary>
        /// <param name="text">Text.</param>
        private void UpdateText(string text)
        {
            Data.Text = text;
        }

        /// <summary>
        /// Update the active text of the button.
        /// </summary>
        /// <param name="text">Active text.</param>
        private void UpdateActiveText(string text)
        {
            // The active text is stored next to Text; both are filled by the JSON path and the
            // spec paths.
            Data.ActiveText = text;
        }

        /// <summary>
        /// Updates the state of the button.
        /// </summary>
        /// <param name="stateActionObject">State.</param>
        private void UpdateState(StateActionObject stateActionObject)
        {
            // Delegates to Data.SetState, which receives the object as given, null included.
            Data.SetState(stateActionObject);
        }

        /// <summary>
        /// Updates the font of the button.
        /// </summary>
        /// <param name="fontfamily">Font family.</param>
        private void UpdateFont(string fontfamily)
        {
            Data.FontFamily = fontfamily;
        }

        /// <summary>
        /// Updates the font size of the button.
        /// </summary>
        /// <param name="fontSize">Font size.</param>
        private void UpdateFontSize(int fontSize)
        {
            Data.FontSize = fontSize;
        }

        /// <summary>
        /// Updates the mode of the shape of the actionpad.
        /// </summary>
        /// <param name="mode">The mode of the shape.</param>
        private void UpdateShape(ApShapeMode mode)
        {
            // Stores the shape mode chosen in the ApButtonSettings group.
            Data.ShapeMode = mode;
        }

        /// <summary>
        /// Updates the inactive background property.
        /// </summary>
        /// <param name="crGradient">The background.</param>
        private void UpdateInactiveBackgroundGradient(ProPhotoGradient crGradient)
        {
            // Changes only the inactive part of the background; the active gradient stays as it
            // was.
            Data.Background.SetInactive(crGradient);
        }

        
        /// <summary>
        /// Updates the active background property.
        /// </summary>
        /// <param name="crGradient">The background.</param>
        private void UpdateActiveBackgroundGradient(ProPhotoGradient crGradient)
        {
            // Changes only the active part of the background; the inactive gradient stays as it
            // was.
            Data.Background.SetActive(crGradient);
        }

        /// <summary>
        /// Updates the border colour.
        /// </summary>
        /// <param name="crColor">The border colour.</param>
        private void UpdateBorderColor(ProPhotoColor crColor)
        {
            // Uses Data.SetBorder instead of assigning Border directly; UpdatePropertyFromJson
            // reads the result back as Border.Color.
            Data.SetBorder(crColor);
        }

        /// <summary>
        /// Update the preview mode of the buttons.
        /// </summary>
        /// <param name="mode">The mode of the preview.</param>
        private void UpdatePreview(ApPreviewMode mode)
        {
            // Stores the preview mode from the ApButtonSettings group.
            Data.PreviewMode = mode;
        }

        /// <summary>
        /// Updates the visibility of the ActionPad.
        /// </summary>
        /// <param name="visible">true if visible.</param>
        private void UpdateVisible(bool visible)
        {
            // Visibility comes from the ApRect group; UpdatePropertyFromJson does not write it to
            // the spec.
            Data.IsVisible = visible;
        }

        /// <summary>
        /// Updates the enable of the button.
        /// </summary>
        /// <param name="enable">true if enabled.</param>
        private void UpdateEnable(bool enable)
        {
            // Stores the enabled flag that UpdatePropertyFromJson takes from IsEnabled.
            Data.IsEnabled = enable;
        }

        /// <summary>
        /// Updates the active background image property.
        /// </summary>
        /// <param name="item">The item.</param>
        private void UpdateActiveBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            // The media library item goes to Data's own setter, which keeps the active background
            // image.
            Data.SetActiveBackgroundImage(item);
        }

        /// <summary>
        /// Updates the inactive background image property.
        /// </summary>
        /// <param name="item">The item.</param>
        private void UpdateInactiveBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            // The inactive background image is set through its own Data setter, separate from the
            // active one.
            Data.SetInactiveBackgroundImage(item);
        }

        /// <summary>
        /// Updates the active background image Horizontal alignment property.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void UpdateActiveBackgroundImageHAlign(ApHorizontalAlignmentMode mode)
        {
            // Alignment of the active background image only; the inactive image has its own fields
            // below.
            Data.ActiveBackgroundImageHAlignMode = mode;
        }


        /// <summary>
        /// Updates the active background image vertical alignment property.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void UpdateActiveBackgroundImageVAlign(ApVerticalAlignmentMode mode)
        {
            Data.ActiveBackgroundImageVAlignMode = mode;
        }

        /// <summary>
        /// Updates the active background Image Style property.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void UpdateActiveBackgroundImageStyle(ApArrangementMode mode)
        {
            // Arrangement style of the active background image, stored as an ApArrangementMode.
            Data.ActiveBackgroundImageStyleMode = mode;
        }
        /// <summary>
        /// Updates the inactive background image Horizontal alignment property.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void UpdateInactiveBackgroundImageHAlign(ApHorizontalAlignmentMode mode)
        {
            // Alignment of the inactive background image, independent of the active image's
            // alignment.
            Data.InactiveBackgroundImageHAlignMode = mode;
        }


        /// <summary>
        /// Updates the inactive background image vertical alignment property.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void UpdateInactiveBackgroundImageVAlign(ApVerticalAlignmentMode mode)
        {
            Data.InactiveBackgroundImageVAlignMode = mode;
        }

        /// <summary>
        /// Updates the inactive background Image Style property.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void UpdateInactiveBackgroundImageStyle(ApArrangementMode mode)
        {
            // Arrangement style of the inactive background image.
            Data.InactiveBackgroundImageStyleMode = mode;
        }


        /// <summary>
        /// Updates bold text toggle.
        /// </summary>
        /// <param name="bold">true if bolded.</param>
        private void UpdateBold(bool bold)
        {
            // Stored as BoldText, the same field UpdatePropertyFromJson reads for the bold
            // property.
            Data.BoldText = bold;
        }

        /// <summary>
        /// Updates italic text toggle.
        /// </summary>
        /// <param name="italic">true if italic.</param>
        private void UpdateItalic(bool italic)
        {
            Data.Italic = italic;
        }

        /// <summary>
        /// Updates active text color.
        /// </summary>
        /// <param name="crColor">Color.</param>
        private void UpdateActiveTextColor(ProPhotoColor crColor)
        {
            // Changes only the active entry of Data.TextColor; the inactive color stays as it was.
            Data.TextColor.SetActive(crColor);
        }

        /// <summary>
        /// Updates inactive text color.
        /// </summary>
        /// <param name="crColor">Color.</param>
        private void UpdateInactiveTextColor(ProPhotoColor crColor)
        {
            // Changes only the inactive entry of Data.TextColor.
            Data.TextColor.SetInactive(crColor);
        }

        /// <summary>
        /// Updates the Horizontal alignment.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void UpdateTextHAlign(ApHorizontalAlignmentMode mode)
        {
            Data.TextHAlignMode = mode;
        }

        /// <summary>
        /// Updates the vertical alignment property.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void UpdateTextVAlign(ApVerticalAlignmentMode mode)
        {
            Data.TextVAlignMode = mode;
        }

        /// <summary>
        /// Updates the line format property.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void UpdateLineFormat(ApLineFormatMode mode)
        {
            // Stores the line format mode from the ApTextSettings group.
            Data.TextLineFormatMode = mode;
        }

        /// <summary>
        /// Updates the text padding property.
        /// </summary>
        /// <param name="th">The thickness.</param>
        private void UpdateTextPadding(Thickness2D th)
        {
            // Padding is a Thickness2D value stored as a whole.
            Data.TextPadding = th;
        }

        /// <summary>
        /// Updates the tooltip property.
        /// </summary>
        /// <param name="text">The tooltip.</param>
        private void UpdateToolTip(string text)
        {
            // Assigns whatever the spec holds, null or empty included; only the JSON path skips
            // empty tooltips.
            Data.ToolTip = text;
        }

        /// <summary>
        /// Updates the ellipsis property.
        /// </summary>
        /// <param name="ellipsis">The ellipsis.</param>
        private void UpdateEllipsis(bool ellipsis)
        {
            // Stores the ellipsis flag read back as IsEllipsis in UpdatePropertyFromJson.
            Data.IsEllipsis = ellipsis;
        }

        #endregion Method
    }
}
