/*
 * Keeps a toggle button's data object (Data, an ApToggleButtonData) and its design-time property
 * set (Spec) in step, in both directions. UpdatePropertyFromJson parses JSON, stores the result as
 * Data and copies each field into Spec. OnPropertyChanged matches a changed Spec property by its
 * Description and hands the typed value to a small handler that writes it into Data, then raises
 * FireApScriptContentUpdated. LoadDefaultProperty passes every current Spec value through the same
 * handlers to fill Data. A new property therefore needs a Spec write, a dispatch branch and a
 * default-load call.
 */
using System;
using Torverex.Content.ActionPad.Controls;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    /// <summary>
    /// View model for the action pad toggle button
    /// </summary>
    internal sealed class ApToggleButtonViewModel : ApBaseViewModel<ApToggleButtonData>
    {
        /// <summary>
        /// Holds no state of its own; the content object, property control and media manager all go
        /// to the base, which provides Data and Spec.
        /// </summary>
        public ApToggleButtonViewModel(DesignTimeContentObject contentObject, IActionPadPropertyControl propertyControl, MediaManager mediaManager)
            : base(contentObject, propertyControl, mediaManager)
        {
        }

        /// <summary>
        /// The base runs first with the same JSON. The JSON is then parsed as ApToggleButtonData,
        /// and Data is replaced before any Spec write, so during those writes Data already refers
        /// to the newly parsed object.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);

            ApToggleButtonData data = JsonHelper.Deserialize<ApToggleButtonData>(json);
            Data = data;

            // ApButtonSettings
            Spec.SetPropertyValue(ApButtonSettings.PropertyText, data.Text);
            Spec.SetPropertyValue(ApButtonSettings.PropertyActiveText, data.ActiveText);
            Spec.SetPropertyValue(ApButtonSettings.PropertyFont, data.FontFamily);
            // Border, Background, Background.Inactive and Background.Active must all be non-null
            // after parsing, or these reads throw NullReferenceException before the remaining
            // properties are written.
            Spec.SetPropertyValue(ApButtonSettings.PropertyBorderColor, data.Border.Color);
            Spec.SetPropertyValue(ApButtonSettings.PropertyInactiveBackground, data.Background.Inactive.Gradient);
            Spec.SetPropertyValue(ApButtonSettings.PropertyActiveBackground, data.Background.Active.Gradient);
            Spec.SetPropertyValue(ApButtonSettings.PropertyEnable, data.IsEnabled);
            Spec.SetPropertyValue(ApButtonSettings.PropertyFontSize, data.FontSize);
            Spec.SetPropertyValue(ApButtonSettings.PropertyShape, data.ShapeMode);
            Spec.SetPropertyValue(ApButtonSettings.PropertyPreview, data.PreviewMode);

            // Stays null when StateTarget is null or empty, and that null is still written to
            // PropertyState below, which clears any earlier state action.
            StateActionObject action = null;
            if (!string.IsNullOrEmpty(data.StateTarget))
            {
                string op = data.StateOp;
                // Enum.IsDefined with a string matches only the exact, case-sensitive member name.
                // For example, a StateOp of "xyz" is not defined, so op becomes "Eq". A null
                // StateOp makes IsDefined throw ArgumentNullException, so StateOp must be set
                // whenever StateTarget is.
                if (!Enum.IsDefined(typeof(OperatorModes), op))
                {
                    op = OperatorModes.Eq.ToString();
                }

                // By this point op is always an exact member name, so the ignoreCase flag does not
                // change the result. For example, "Eq" parses to OperatorModes.Eq. The target,
                // value, info and value type are passed through unchanged.
                action = new StateActionObject(data.StateTarget, (OperatorModes)Enum.Parse(typeof(OperatorModes), op, true), data.StateVal, data.StateInfo, data.StateValType);
            }

            // Written unconditionally, unlike the tooltip below, so an empty StateTarget in the
            // JSON removes the state from Spec.
            Spec.SetPropertyValue(ApButtonSettings.PropertyState, action);

            // ApBackgroundImage
            UpdateImageProperty(Spec.GetProperty(ApBackgroundImage.PropertyActiveBackgroundImage), data.ActiveBackgroundMedia.Path, data.ActiveBackgroundMedia.ID);
            UpdateImageProperty(Spec.GetProperty(ApBackgroundImage.PropertyInactiveBackgroundImage), data.InactiveBackgroundMedia.Path, data.InactiveBackgroundMedia.ID);

            // ApTextSettings
            Spec.SetPropertyValue(ApTextSettings.PropertyBold, data.BoldText);
            Spec.SetPropertyValue(ApTextSettings.PropertyItalic, data.Italic);
            // TextColor and its Inactive and Active members must be non-null; these mirror the
            // TextColor.SetActive and SetInactive calls in the handlers below.
            Spec.SetPropertyValue(ApTextSettings.PropertyInactiveTextColor, data.TextColor.Inactive.Color);
            Spec.SetPropertyValue(ApTextSettings.PropertyActiveTextColor, data.TextColor.Active.Color);
            Spec.SetPropertyValue(ApTextSettings.PropertyTextHAlign, data.TextHAlignMode);
            Spec.SetPropertyValue(ApTextSettings.PropertyTextVAlign, data.TextVAlignMode);
            Spec.SetPropertyValue(ApTextSettings.PropertyLineFormat, data.TextLineFormatMode);
            Spec.SetPropertyValue(ApTextSettings.PropertyTextPadding, data.TextPadding);

            // The tooltip is written only when it is non-empty, so JSON with an empty or missing
            // tooltip leaves Spec's previous tooltip in place. Every other field here overwrites
            // its Spec value.
            if (!string.IsNullOrEmpty(data.ToolTip))
            {
                Spec.SetPropertyValue(ApTextSettings.PropertyToolTip, data.ToolTip);
            }

            Spec.SetPropertyValue(ApTextSettings.PropertyEllipsis, data.IsEllipsis);

            // ApImageAlignment
            Spec.SetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageHAlign, data.ActiveBackgroundImageHAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageVAlign, data.ActiveBackgroundImageVAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageStyle, data.ActiveBackgroundImageStyleMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageHAlign, data.InactiveBackgroundImageHAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageVAlign, data.InactiveBackgroundImageVAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageStyle, data.InactiveBackgroundImageStyleMode);
        }


        /// <summary>
        /// The base handles the change first. Only the first branch whose Description matches runs.
        /// Each branch casts to DesignTimeProperty&lt;T&gt;, where T must match the property's real
        /// value type or the cast throws InvalidCastException. A property that matches no branch
        /// still reaches the notification at the end.
        /// </summary>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);

            // ApBasic

            if (property.Description == ApBasic.PropertyId)
            {
                OnIDChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyParentId)
            {
                OnParentIDChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyTag)
            {
                OnTagChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApRect.PropertyZIndex)
            {
                OnZIndexChanged(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                // The content-class identifier and display name go to ActionPadID and
                // ActionPadDisplayName, not to the control's own ID.
                OnActionPadIDChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                OnActionPadDisplayNameChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApRect.PropertyPosition)
            {
                OnPositionChanged(((DesignTimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                OnSizeChanged(((DesignTimeProperty<Size2D>)property).Value);
            }

            // ApButtonSettings
            else if (property.Description == ApButtonSettings.PropertyText)
            {
                OnTextChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyActiveText)
            {
                OnActiveTextChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyState)
            {
                // The value may be null when the JSON had no StateTarget; OnStateChanged passes it
                // on as is.
                OnStateChanged(((DesignTimeProperty<StateActionObject>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyFont)
            {
                OnFontNameChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyFontSize)
            {
                OnFontSizeChanged(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyShape)
            {
                OnShapeChanged(((DesignTimeProperty<ApShapeMode>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyActiveBackground)
            {
                OnActiveBackgroundChanged(((DesignTimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyInactiveBackground)
            {
                OnInactiveBackgroundChanged(((DesignTimeProperty<ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyBorderColor)
            {
                OnBorderColorChanged(((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyPreview)
            {
                OnPreviewChanged(((DesignTimeProperty<ApPreviewMode>)property).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                OnVisibleChanged(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyEnable)
            {
                OnEnableChanged(((DesignTimeProperty<bool>)property).Value);
            }

            // ApBackgroundImage
            else if (property.Description == ApBackgroundImage.PropertyActiveBackgroundImage)
            {
                // The value is a media library image item, not the path and ID pair that
                // UpdatePropertyFromJson reads from the JSON.
                OnActiveBackgroundImageChanged(((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            else if (property.Description == ApBackgroundImage.PropertyInactiveBackgroundImage)
            {
                OnInactiveBackgroundImageChanged(((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }

            // ApImageAlignment
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageHAlign)
            {
                OnActiveBackgroundImageHAlignChanged(((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageVAlign)
            {
                OnActiveBackgroundImageVAlignChanged(((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageStyle)
            {
                OnActiveBackgroundImageStyleChanged(((DesignTimeProperty<ApArrangementMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyInactiveBackgroundImageHAlign)
            {
                OnInactiveBackgroundImageHAlignChanged(((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyInactiveBackgroundImageVAlign)
            {
                OnInactiveBackgroundImageVAlignChanged(((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApImageAlignment.PropertyInactiveBackgroundImageStyle)
            {
                OnInactiveBackgroundImageStyleChanged(((DesignTimeProperty<ApArrangementMode>)property).Value);
            }

            // ApTextSettings
            else if (property.Description == ApTextSettings.PropertyBold)
            {
                OnBoldChanged(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyItalic)
            {
                OnItalicChanged(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyActiveTextColor)
            {
                OnActiveTextColorChanged(((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyInactiveTextColor)
            {
                OnInactiveTextColorChanged(((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyTextHAlign)
            {
                OnTextHAlignChanged(((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyTextVAlign)
            {
                OnTextVAlignChanged(((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyLineFormat)
            {
                OnLineFormatChanged(((DesignTimeProperty<ApLineFormatMode>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyTextPadding)
            {
                OnTextPaddingChanged(((DesignTimeProperty<Thickness2D>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyToolTip)
            {
                OnToolTipChanged(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyEllipsis)
            {
                OnEllipsisChanged(((DesignTimeProperty<bool>)property).Value);
            }

            // Runs after the handler, so the notification carries the updated Data. For example,
            // when the ID changes from "a" to "b", OnIDChanged has already set Data.ID to "b" and
            // the event reports "b". It fires for every property change, including ones that
            // matched no branch.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }


        /// <summary>
        /// The base runs first, then each handler receives Spec's current value in the same group
        /// order as the dispatch chain. Every handler writes through Data, so Data must be non-null
        /// here. Unlike OnPropertyChanged, no content-updated notification is raised.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            base.LoadDefaultProperty();

            // ApBasic
            OnIDChanged(Spec.GetPropertyValue(ApBasic.PropertyId));
            OnParentIDChanged(Spec.GetPropertyValue(ApBasic.PropertyParentId));
            OnTagChanged(Spec.GetPropertyValue(ApBasic.PropertyTag));
            OnZIndexChanged(Spec.GetPropertyValue(ApRect.PropertyZIndex));

            // Each GetPropertyValue result must convert to the handler's parameter type, the same
            // type that OnPropertyChanged casts to for that description.
            OnActionPadIDChanged(Spec.GetPropertyValue(BaseContentClass.PropertyIdentifier));
            OnActionPadDisplayNameChanged(Spec.GetPropertyValue(BaseContentClass.PropertyDisplayName));
            OnPositionChanged(Spec.GetPropertyValue(ApRect.PropertyPosition));
            OnSizeChanged(Spec.GetPropertyValue(ApRect.PropertySize));

            // ApButtonSettings
            OnTextChanged(Spec.GetPropertyValue(ApButtonSettings.PropertyText));
            OnActiveTextChanged((Spec.GetPropertyValue(ApButtonSettings.PropertyActiveText)));
            // The state may be null, in which case Data.SetState receives null.
            OnStateChanged(Spec.GetPropertyValue(ApButtonSettings.PropertyState));
            OnFontNameChanged(Spec.GetPropertyValue(ApButtonSettings.PropertyFont));
            OnFontSizeChanged(Spec.GetPropertyValue(ApButtonSettings.PropertyFontSize));
            OnShapeChanged(Spec.GetPropertyValue(ApButtonSettings.PropertyShape));
            OnActiveBackgroundChanged(Spec.GetPropertyValue(ApButtonSettings.PropertyActiveBackground));
            OnInactiveBackgroundChanged(Spec.GetPropertyValue(ApButtonSettings.PropertyInactiveBackground));
            OnBorderColorChanged(Spec.GetPropertyValue(ApButtonSettings.PropertyBorderColor));
            OnPreviewChanged(Spec.GetPropertyValue(ApButtonSettings.PropertyPreview));
            OnVisibleChanged(Spec.GetPropertyValue(ApRect.PropertyVisible));
            OnEnableChanged(Spec.GetPropertyValue(ApButtonSettings.PropertyEnable));

            // ApBackgroundImage
            OnActiveBackgroundImageChanged(Spec.GetPropertyValue(ApBackgroundImage.PropertyActiveBackgroundImage));
            OnInactiveBackgroundImageChanged(Spec.GetPropertyValue(ApBackgroundImage.PropertyInactiveBackgroundImage));

            // ApImageAlignment
            OnActiveBackgroundImageHAlignChanged(Spec.GetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageHAlign));
            OnActiveBackgroundImageVAlignChanged(Spec.GetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageVAlign));
            OnActiveBackgroundImageStyleChanged(Spec.GetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageStyle));
            OnInactiveBackgroundImageHAlignChanged(Spec.GetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageHAlign));
            OnInactiveBackgroundImageVAlignChanged(Spec.GetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageVAlign));
            OnInactiveBackgroundImageStyleChanged(Spec.GetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageStyle));

            // ApTextSettings
            OnBoldChanged(Spec.GetPropertyValue(ApTextSettings.PropertyBold));
            OnItalicChanged(Spec.GetPropertyValue(ApTextSettings.PropertyItalic));
            OnActiveTextColorChanged(Spec.GetPropertyValue(ApTextSettings.PropertyActiveTextColor));
            OnInactiveTextColorChanged(Spec.GetPropertyValue(ApTextSettings.PropertyInactiveTextColor));
            OnTextHAlignChanged(Spec.GetPropertyValue(ApTextSettings.PropertyTextHAlign));
            OnTextVAlignChanged(Spec.GetPropertyValue(ApTextSettings.PropertyTextVAlign));
            OnLineFormatChanged(Spec.GetPropertyValue(ApTextSettings.PropertyLineFormat));
            OnTextPaddingChanged(Spec.GetPropertyValue(ApTextSettings.PropertyTextPadding));
            // Unlike the JSON path, this passes the tooltip through even when it is empty or null.
            OnToolTipChanged(Spec.GetPropertyValue(ApTextSettings.PropertyToolTip));
            OnEllipsisChanged(Spec.GetPropertyValue(ApTextSettings.PropertyEllipsis));
        }


        #region ApBasic

        /// <summary>
        /// Each handler copies one value into Data. Plain values are assigned directly, while
        /// composite ones (state, border, backgrounds, images, text colors) go through Data's
        /// setter methods. Both OnPropertyChanged and LoadDefaultProperty share these handlers.
        /// </summary>
        private void OnIDChanged(string value)
        {
            Data.ID = value;
        }

        private void OnTagChanged(string value)
        {
            Data.Tag = value;
        }

        private void OnParentIDChanged(string value)
        {
            Data.ParentID = value;
        }

        /// <summary>
        /// Fed from BaseContentClass.PropertyIdentifier, which is separate from ApBasic.PropertyId
        /// handled by OnIDChanged.
        /// </summary>
        private void OnActionPadIDChanged(string value)
        {
            Data.ActionPadID = value;
        }

        private void OnActionPadDisplayNameChanged(string value)
        {
            Data.ActionPadDisplayName = value;
        }

        private void OnZIndexChanged(int value)
        {
            Data.ZIndex = value;
        }
        #endregion

        #region ApRect

        private void OnPositionChanged(Size2D value)
        {
            // The position uses the same Size2D type as the size and is stored as the left-top
            // point.
            Data.LeftTopPosition = value;
        }

        private void OnSizeChanged(Size2D value)
        {
            // Width and height share the Size2D type with the position but go to a separate Data
            // field.
            Data.WidthHeightSize = value;
        }
        #endregion

        #region ApButtonSettings

        private void OnTextChanged(string value)
        {
            Data.Text = value;
        }

        private void OnActiveTextChanged(string value)
        {
            Data.ActiveText = value;
        }

        private void OnStateChanged(StateActionObject value)
        {
            // Data.SetState takes the whole StateActionObject (target, operator, value, info and
            // value type), as built in UpdatePropertyFromJson.
            Data.SetState(value);
        }

        private void OnFontNameChanged(string value)
        {
            Data.FontFamily = value;
        }

        private void OnFontSizeChanged(int value)
        {
            Data.FontSize = value;
        }

        private void OnShapeChanged(ApShapeMode value)
        {
            Data.ShapeMode = value;
        }

        private void OnInactiveBackgroundChanged(ProPhotoGradient value)
        {
            // The reverse of reading data.Background.Inactive.Gradient in UpdatePropertyFromJson:
            // the gradient is written back through the Background object rather than assigned to a
            // field.
            Data.Background.SetInactive(value);
        }

        private void OnActiveBackgroundChanged(ProPhotoGradient value)
        {
            Data.Background.SetActive(value);
        }

        private void OnBorderColorChanged(ProPhotoColor value)
        {
            // The reverse of reading data.Border.Color: only a color is passed, and Data.SetBorder
            // applies it to the border.
            Data.SetBorder(value);
        }

        private void OnPreviewChanged(ApPreviewMode value)
        {
            Data.PreviewMode = value;
        }

        private void OnVisibleChanged(bool value)
        {
            // Visible has no write in UpdatePropertyFromJson. It reaches Data only through this
            // handler, from a property change or the default load.
            Data.IsVisible = value;
        }

        private void OnEnableChanged(bool value)
        {
            Data.IsEnabled = value;
        }
        #endregion

        #region ApBackgroundImage

        private void OnActiveBackgroundImageChanged(IMediaLibraryImageItemInternal value)
        {
            // Receives a media item rather than the ActiveBackgroundMedia path and ID that the
            // JSON path reads; Data.SetActiveBackgroundImage stores it on Data.
            Data.SetActiveBackgroundImage(value);
        }

        private void OnInactiveBackgroundImageChanged(IMediaLibraryImageItemInternal value)
        {
            Data.SetInactiveBackgroundImage(value);
        }
        #endregion

        #region ApImageAlignment

        private void OnActiveBackgroundImageHAlignChanged(ApHorizontalAlignmentMode value)
        {
            Data.ActiveBackgroundImageHAlignMode = value;
        }

        private void OnActiveBackgroundImageVAlignChanged(ApVerticalAlignmentMode value)
        {
            Data.ActiveBackgroundImageVAlignMode = value;
        }

        private void OnActiveBackgroundImageStyleChanged(ApArrangementMode value)
        {
            Data.ActiveBackgroundImageStyleMode = value;
        }

        private void OnInactiveBackgroundImageHAlignChanged(ApHorizontalAlignmentMode value)
        {
            Data.InactiveBackgroundImageHAlignMode = value;
        }

        private void OnInactiveBackgroundImageVAlignChanged(ApVerticalAlignmentMode value)
        {
            Data.InactiveBackgroundImageVAlignMode = value;
        }

        private void OnInactiveBackgroundImageStyleChanged(ApArrangementMode value)
        {
            Data.InactiveBackgroundImageStyleMode = value;
        }
        #endregion

        #region ApTextSettings

        private void OnBoldChanged(bool value)
        {
            Data.BoldText = value;
        }

        private void OnItalicChanged(bool value)
        {
            Data.Italic = value;
        }

        private void OnActiveTextColorChanged(ProPhotoColor value)
        {
            // The reverse of reading data.TextColor.Active.Color; the active and inactive text
            // colors are set separately on the same TextColor object.
            Data.TextColor.SetActive(value);
        }

        private void OnInactiveTextColorChanged(ProPhotoColor value)
        {
            Data.TextColor.SetInactive(value);
        }

        private void OnTextHAlignChanged(ApHorizontalAlignmentMode value)
        {
            Data.TextHAlignMode = value;
        }

        private void OnTextVAlignChanged(ApVerticalAlignmentMode value)
        {
            Data.TextVAlignMode = value;
        }

        private void OnLineFormatChanged(ApLineFormatMode value)
        {
            Data.TextLineFormatMode = value;
        }

        /// <summary>
        /// Thickness2D padding is assigned whole, with no clamping of its sides.
        /// </summary>
        private void OnTextPaddingChanged(Thickness2D value)
        {
            Data.TextPadding = value;
        }

        private void OnToolTipChanged(string value)
        {
            // May store an empty or null tooltip, which the JSON path never writes into Spec.
            Data.ToolTip = value;
        }

        private void OnEllipsisChanged(bool value)
        {
            // Ellipsis is always written into Data, from both the JSON path and the property
            // change path.
            Data.IsEllipsis = value;
        }
        #endregion
    }
}
