/*
 * Keeps a button's data object (Data, an ApButtonData) and its design-time property set (Spec) in
 * step, in both directions. UpdatePropertyFromJson deserializes JSON into a new Data and pushes
 * its fields into the Spec properties, building a state object from the raw state fields on the
 * way. OnPropertyChanged takes one changed Spec property, finds the matching private setter by
 * comparing its description, and writes the value into Data. It then fires a content-updated
 * notification with the button's ID, JSON and parent ID. LoadDefaultProperty runs those same
 * setters for the Spec properties it lists, so Data and Spec end up in agreement.
 */
using System;
using System.Linq;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    /// <summary>
    /// View model of a button.
    /// </summary>
    internal class ApButtonViewModel : ApBaseViewModel<ApButtonData>
    {
        /// <summary>
        /// Initialize a instance of ApButtonViewModel class.
        /// </summary>
        /// <param name="designTimeContentObject"> DesignTimeContentObject class.</param>
        /// <param name="actionPadPropertyControl"> IActionPadPropertyControl interface.</param>
        /// <param name="mediaManager"> media manger.</param>
        public ApButtonViewModel(
            DesignTimeContentObject designTimeContentObject,
            IActionPadPropertyControl actionPadPropertyControl,
            MediaManager mediaManager)
            : base(designTimeContentObject, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// Update the property from json.
        /// </summary>
        /// <param name="json">content json.</param>
        public override void UpdatePropertyFromJson(string json)
        {
            // The base class handles the same JSON first. This override then deserializes it again
            // as ApButtonData and replaces Data as a whole, so no field of the previous Data
            // object survives a reload.
            base.UpdatePropertyFromJson(json);
            var apButtonData = JsonHelper.Deserialize<ApButtonData>(json);
            // Data is replaced before any Spec value is written. Anything that reads Data while
            // the values below are being set therefore already sees the freshly deserialized
            // object.
            this.Data = apButtonData;

            // Each Spec property takes its value from the matching JSON field. Nested values, such
            // as the border color and the two background gradients, are read through their
            // sub-objects, so those sub-objects must be present in the deserialized data.
            Spec.SetPropertyValue(ApButtonSettings.PropertyText, apButtonData.Text);
            Spec.SetPropertyValue(ApButtonSettings.PropertyActiveText, apButtonData.ActiveText);
            Spec.SetPropertyValue(ApButtonSettings.PropertyFont, apButtonData.FontFamily);
            Spec.SetPropertyValue(ApButtonSettings.PropertyBorderColor, apButtonData.Border.Color);
            Spec.SetPropertyValue(ApButtonSettings.PropertyInactiveBackground, apButtonData.Background.Inactive.Gradient);
            Spec.SetPropertyValue(ApButtonSettings.PropertyActiveBackground, apButtonData.Background.Active.Gradient);
            Spec.SetPropertyValue(ApButtonSettings.PropertyEnable, apButtonData.IsEnabled);
            // The pressed flag is written to Spec here, but OnPropertyChanged has no branch for it
            // and LoadDefaultProperty does not read it back. A change to it therefore only reaches
            // the notification at the end of OnPropertyChanged.
            Spec.SetPropertyValue(ApButton.PropertyIsPressed, apButtonData.IsPressed);
            Spec.SetPropertyValue(ApButtonSettings.PropertyFontSize, apButtonData.FontSize);
            Spec.SetPropertyValue(ApButtonSettings.PropertyShape, apButtonData.ShapeMode);
            Spec.SetPropertyValue(ApButtonSettings.PropertyPreview, apButtonData.PreviewMode);

            // The state stays null unless a target is named. The null is still written below,
            // which clears any state the Spec held before.
            StateActionObject state = null;
            if(!string.IsNullOrEmpty(apButtonData.StateTarget))
            {
                // Enum.IsDefined with a string matches member names exactly, including case. For
                // example, "Eq" passes unchanged, while "eq", "EQUAL" or a numeric string such as
                // "0" fails the check and is replaced by the name of OperatorModes.Eq.
                string opmode = apButtonData.StateOp;
                //Default Action Operator. Equal
                if( !Enum.IsDefined(typeof(OperatorModes), opmode) )
                {
                    // Falling back to Eq's own name guarantees that the Enum.Parse call below gets
                    // a defined name and does not throw.
                    opmode = OperatorModes.Eq.ToString();
                }

                // The state object combines the target, the parsed operator and the value, info
                // and value-type strings exactly as they came from the JSON. UpdateState later
                // hands such an object back to Data.SetState, so both directions must agree on
                // these five fields.
                state = new StateActionObject(
                    apButtonData.StateTarget, 
                    (OperatorModes)Enum.Parse(typeof(OperatorModes), opmode, true),
                    apButtonData.StateVal,
                    apButtonData.StateInfo,
                    apButtonData.StateValType);
            }

            // This is written unconditionally, so JSON without a state target leaves the button
            // with no state rather than keeping an older one.
            Spec.SetPropertyValue(ApButtonSettings.PropertyState, state);
            
            // The base helper receives the property object itself together with the media path and
            // ID taken from the JSON. The ActiveBackgroundMedia sub-object must therefore exist,
            // even if it holds no image.
            UpdateImageProperty(
                Spec.GetProperty(ApBackgroundImage.PropertyActiveBackgroundImage), 
                apButtonData.ActiveBackgroundMedia.Path, 
                apButtonData.ActiveBackgroundMedia.ID);

            // The inactive image goes through the same helper with its own property, path and ID.
            // This mirrors the active case, so the two images are set independently.
            UpdateImageProperty(
                Spec.GetProperty(ApBackgroundImage.PropertyInactiveBackgroundImage), 
                apButtonData.InactiveBackgroundMedia.Path, 
                apButtonData.InactiveBackgroundMedia.ID);
            
            // The text styling values are copied straight across. The two text colors are read
            // from the Inactive and Active sub-objects of TextColor, which UpdateActiveTextColor
            // and UpdateInactiveTextColor later fill through SetActive and SetInactive.
            Spec.SetPropertyValue(ApTextSettings.PropertyBold, apButtonData.BoldText);
            Spec.SetPropertyValue(ApTextSettings.PropertyItalic, apButtonData.Italic);
            Spec.SetPropertyValue(ApTextSettings.PropertyInactiveTextColor, apButtonData.TextColor.Inactive.Color);
            Spec.SetPropertyValue(ApTextSettings.PropertyActiveTextColor, apButtonData.TextColor.Active.Color);
            Spec.SetPropertyValue(ApTextSettings.PropertyTextHAlign, apButtonData.TextHAlignMode);
            Spec.SetPropertyValue(ApTextSettings.PropertyTextVAlign, apButtonData.TextVAlignMode);
            Spec.SetPropertyValue(ApTextSettings.PropertyLineFormat, apButtonData.TextLineFormatMode);
            Spec.SetPropertyValue(ApTextSettings.PropertyTextPadding, apButtonData.TextPadding);


            // The tooltip is the one value written only when present. An empty or missing tooltip
            // in the JSON leaves the tooltip already in Spec untouched, unlike the state, which is
            // cleared.
            if(!string.IsNullOrEmpty(apButtonData.ToolTip))
            {
                Spec.SetPropertyValue(ApTextSettings.PropertyToolTip, apButtonData.ToolTip);
            }
            // The ellipsis flag is written regardless of the tooltip branch above.
            Spec.SetPropertyValue(ApTextSettings.PropertyEllipsis, apButtonData.IsEllipsis);


            // Each image has three alignment values: horizontal, vertical and style. The active
            // and inactive sets are stored separately so that each background can be placed on its
            // own.
            Spec.SetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageHAlign, apButtonData.ActiveBackgroundImageHAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageVAlign, apButtonData.ActiveBackgroundImageVAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageStyle, apButtonData.ActiveBackgroundImageStyleMode);

            Spec.SetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageHAlign, apButtonData.InactiveBackgroundImageHAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageVAlign, apButtonData.InactiveBackgroundImageVAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageStyle, apButtonData.InactiveBackgroundImageStyleMode);
        }

        /// <summary>
        /// Update the property from design timepro property.
        /// </summary>
        /// <param name="property">DesignTimeProperty class.</param>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            // The base class sees the change first. Only afterwards does this class copy the new
            // value into Data and send the notification.
            base.OnPropertyChanged(property);

            // The branches compare the property's description with the static descriptors; only
            // the first match runs, and none may match. Each cast must name the value type the
            // descriptor was declared with. Casting, for example, a ZIndex property to
            // DesignTimeProperty of string would throw InvalidCastException here.
            if( property.Description == ApBasic.PropertyId )
            {
                UpdateId( ((DesignTimeProperty<string>)property).Value );
            }
            else if( property.Description == ApBasic.PropertyParentId )
            {
                UpdateParentId( ((DesignTimeProperty<string>)property).Value );
            }
            else if( property.Description == ApBasic.PropertyTag )
            {
                UpdateTag( ((DesignTimeProperty<string>)property).Value );
            }
            else if( property.Description == ApRect.PropertyZIndex )
            {
                UpdateZIndex( ((DesignTimeProperty<int>)property).Value );
            }
            else if( property.Description == BaseContentClass.PropertyIdentifier )
            {
                UpdateActionPadId( ((DesignTimeProperty<string>)property).Value );
            }
            else if( property.Description == BaseContentClass.PropertyDisplayName )
            {
                UpdateActionPadDisplayName( ((DesignTimeProperty<string>)property).Value );
            }
            else if (property.Description == ApRect.PropertyPosition)
            {
                // Position is carried as a Size2D and stored in Data as the left-top corner. The
                // size below uses the same type for width and height.
                UpdatePosition( ((DesignTimeProperty<Size2D>)property).Value );
            }
            else if (property.Description == ApRect.PropertySize)
            {
                UpdateSize( ((DesignTimeProperty<Size2D>)property).Value );
            }
            else if( property.Description == ApButtonSettings.PropertyText )
            {
                UpdateText( ((DesignTimeProperty<string>)property).Value );
            }
            else if( property.Description == ApButtonSettings.PropertyActiveText )
            {
                UpdateActiveText( ((DesignTimeProperty<string>)property).Value );
            }
            else if( property.Description == ApButtonSettings.PropertyState )
            {
                // The state arrives as an already built StateActionObject, not as the separate raw
                // fields that UpdatePropertyFromJson reads from JSON.
                UpdateState( ((DesignTimeProperty<StateActionObject>)property).Value );
            }
            else if( property.Description == ApButtonSettings.PropertyFont )//font family change
            {
                UpdateFont( ((DesignTimeProperty<string>)property).Value );
            }
            else if( property.Description == ApButtonSettings.PropertyFontSize )
            {
                UpdateFontSize( ((DesignTimeProperty<int>)property).Value );
            }
            else if (property.Description == ApButtonSettings.PropertyShape)
            {
                UpdateShape( ((DesignTimeProperty<ApShapeMode>)property).Value );
            }
            else if (property.Description == ApButtonSettings.PropertyActiveBackground)
            {
                // Gradients and colors are stored through the Background and TextColor sub-objects
                // and the SetBorder call, not by plain assignment.
                UpdateActiveBackgroundGradient( ((DesignTimeProperty<ProPhotoGradient>)property).Value );
            }
            else if (property.Description == ApButtonSettings.PropertyInactiveBackground)
            {
                UpdateInactiveBackgroundGradient( ((DesignTimeProperty<ProPhotoGradient>)property).Value );
            }
            else if (property.Description == ApButtonSettings.PropertyBorderColor)
            {
                UpdateBorderColor( ((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if( property.Description == ApButtonSettings.PropertyPreview )
            {
                UpdatePreview( ((DesignTimeProperty<ApPreviewMode>)property).Value );
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                UpdateVisible( ((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApButtonSettings.PropertyEnable)
            {
                UpdateEnable( ((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApBackgroundImage.PropertyActiveBackgroundImage)
            {
                // Images arrive as media library items. Data receives the item itself, whereas the
                // JSON path works from a media path and ID.
                UpdateActiveBackgroundImage( ((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value );
            }
            else if( property.Description == ApBackgroundImage.PropertyInactiveBackgroundImage )
            {
                UpdateInactiveBackgroundImage( ((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value );
            }
            else if (property.Description == ApImageAlignment.PropertyActiveBackgroundImageHAlign)
            {
                UpdateActiveBackgroundImageHAlign( ((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value );
            }
            else if( property.Description == ApImageAlignment.PropertyActiveBackgroundImageVAlign )
            {
                UpdateActiveBackgroundImageVAlign( ((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value );
            }
            else if( property.Description == ApImageAlignment.PropertyActiveBackgroundImageStyle )
            {
                UpdateActiveBackgroundImageStyle( ((DesignTimeProperty<ApArrangementMode>)property).Value );
            }
            else if( property.Description == ApImageAlignment.PropertyInactiveBackgroundImageHAlign )
            {
                UpdateInactiveBackgroundImageHAlign( ((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value );
            }
            else if( property.Description == ApImageAlignment.PropertyInactiveBackgroundImageVAlign )
            {
                UpdateInactiveBackgroundImageVAlign( ((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value );
            }
            else if( property.Description == ApImageAlignment.PropertyInactiveBackgroundImageStyle )
            {
                UpdateInactiveBackgroundImageStyle( ((DesignTimeProperty<ApArrangementMode>)property).Value );
            }
            else if (property.Description == ApTextSettings.PropertyBold)//Bold
            {
                UpdateBold( ((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyItalic)//Italic
            {
                UpdateItalic( ((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyActiveTextColor)
            {
                UpdateActiveTextColor( ((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApTextSettings.PropertyInactiveTextColor)
            {
                UpdateInactiveTextColor( ((DesignTimeProperty<ProPhotoColor>)property).Value);
            }
            else if( property.Description == ApTextSettings.PropertyTextHAlign )
            {
                UpdateTextHAlign( ((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value );
            }
            else if( property.Description == ApTextSettings.PropertyTextVAlign )
            {
                UpdateTextVAlign( ((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value );
            }
            else if( property.Description == ApTextSettings.PropertyLineFormat )
            {
                UpdateLineFormat( ((DesignTimeProperty<ApLineFormatMode>)property).Value );
            }
            else if(property.Description == ApTextSettings.PropertyTextPadding)
            {
                UpdateTextPadding( ((DesignTimeProperty<Thickness2D>)property).Value );
            }
            else if(property.Description == ApTextSettings.PropertyToolTip)
            {
                UpdateToolTip( ((DesignTimeProperty<string>)property).Value );
            }
            else if( property.Description == ApTextSettings.PropertyEllipsis )
            {
                UpdateEllipsis( ((DesignTimeProperty<bool>)property).Value );
            }

            // This runs after every change, including one whose description matched no branch. In
            // that case the notification still fires, with Data unchanged.
            FireApScriptContentUpdated(this.Data.ID, this.Json, this.Data.ParentID);
        }

        /// <summary>
        /// Load default property.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            // After the base defaults are loaded, every value below is read from Spec and passed
            // through the same setters OnPropertyChanged uses. The same Spec value therefore
            // shapes Data the same way on both paths. Each setter dereferences Data, so Data must
            // already exist when this runs.
            base.LoadDefaultProperty();
            // The identity fields come first, in the same order as the branches in
            // OnPropertyChanged. No setter here reads another field of Data, so the order does not
            // change the result.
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
            // A null state in Spec is passed on to Data.SetState unchanged. That is the same value
            // UpdatePropertyFromJson writes when the JSON names no state target.
            UpdateState(Spec.GetPropertyValue(ApButtonSettings.PropertyState));
            UpdateFont(Spec.GetPropertyValue(ApButtonSettings.PropertyFont));
            UpdateFontSize(Spec.GetPropertyValue(ApButtonSettings.PropertyFontSize));
            UpdateShape(Spec.GetPropertyValue(ApButtonSettings.PropertyShape));
            UpdateActiveBackgroundGradient(Spec.GetPropertyValue(ApButtonSettings.PropertyActiveBackground));
            UpdateInactiveBackgroundGradient(Spec.GetPropertyValue(ApButtonSettings.PropertyInactiveBackground));
            UpdateBorderColor(Spec.GetPropertyValue(ApButtonSettings.PropertyBorderColor));
            // Preview, visibility and enable are loaded like the rest. Visibility has no
            // counterpart in UpdatePropertyFromJson, so its value here comes from whatever Spec
            // already holds.
            UpdatePreview( (Spec.GetPropertyValue(ApButtonSettings.PropertyPreview)));
            UpdateVisible(Spec.GetPropertyValue(ApRect.PropertyVisible));
            UpdateEnable(Spec.GetPropertyValue(ApButtonSettings.PropertyEnable));
            // The image items are read as media library items from the two background image
            // properties that UpdatePropertyFromJson fills through UpdateImageProperty.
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
            UpdateToolTip(Spec.GetPropertyValue(ApTextSettings.PropertyToolTip));
            // The ellipsis flag is the last value copied. LoadDefaultProperty fires no
            // notification of its own, unlike OnPropertyChanged.
            UpdateEllipsis(Spec.GetPropertyValue(ApTextSettings.PropertyEllipsis));
        }

        /// <summary>
        /// Each of the setters below writes one value into the current Data object and does nothing
        /// else. They are shared by OnPropertyChanged and LoadDefaultProperty.
        /// </summary>
        private void UpdateId(string id)
        {
            this.Data.ID = id;
        }

        private void UpdateTag(string tag)
        {
            this.Data.Tag = tag;
        }

        private void UpdateParentId(string id)
        {
            this.Data.ParentID = id;
        }

        private void UpdateActionPadId(string id)
        {
            this.Data.ActionPadID = id;
        }

        private void UpdateActionPadDisplayName(string name)
        {
            this.Data.ActionPadDisplayName = name;
        }

        private void UpdateZIndex(int index)
        {
            this.Data.ZIndex = index;
        }

        /// <summary>
        /// The Size2D's two components become Data's left-top position, not a width and height.
        /// </summary>
        private void UpdatePosition(Size2D pos)
        {
            this.Data.LeftTopPosition = pos;
        }

        private void UpdateSize(Size2D si)
        {
            this.Data.WidthHeightSize = si;
        }

        private void UpdateText(string text)
        {
            this.Data.Text = text;
        }

        private void UpdateActiveText(string text)
        {
            this.Data.ActiveText = text;
        }

        /// <summary>
        /// The whole state object goes to Data.SetState. How it maps onto Data's StateTarget,
        /// StateOp, StateVal, StateInfo and StateValType fields is left to ApButtonData.
        /// </summary>
        private void UpdateState(StateActionObject stateActionObject)
        {
            this.Data.SetState(stateActionObject);
        }

        private void UpdateFont(string fontfamily)
        {
            this.Data.FontFamily = fontfamily;
        }

        private void UpdateFontSize(int fontSize)
        {
            this.Data.FontSize = fontSize;
        }

        private void UpdateShape(ApShapeMode mode)
        {
            this.Data.ShapeMode = mode;
        }

        /// <summary>
        /// This writes into the Background sub-object, which UpdatePropertyFromJson reads back as
        /// Background.Inactive.Gradient.
        /// </summary>
        private void UpdateInactiveBackgroundGradient(ProPhotoGradient crGradient)
        {
            this.Data.Background.SetInactive(crGradient);
        }

        private void UpdateActiveBackgroundGradient(ProPhotoGradient crGradient)
        {
            this.Data.Background.SetActive(crGradient);
        }

        /// <summary>
        /// The color goes to Data.SetBorder. In the JSON path it is read back through Border.Color.
        /// </summary>
        private void UpdateBorderColor(ProPhotoColor crColor)
        {
            this.Data.SetBorder(crColor);
        }

        private void UpdatePreview(ApPreviewMode mode)
        {
            this.Data.PreviewMode = mode;
        }

        private void UpdateVisible(bool visible)
        {
            this.Data.IsVisible = visible;
        }

        private void UpdateEnable(bool enable)
        {
            this.Data.IsEnabled = enable;
        }

        /// <summary>
        /// The media library item goes to Data, which itself keeps the active image separate from
        /// the inactive one.
        /// </summary>
        private void UpdateActiveBackgroundImage(IMediaLibraryImageItemInternal item) 
        {
            this.Data.SetActiveBackgroundImage(item);
        }

        private void UpdateInactiveBackgroundImage(IMediaLibraryImageItemInternal item) {
            this.Data.SetInactiveBackgroundImage(item);
        }
        
        private void UpdateActiveBackgroundImageHAlign(ApHorizontalAlignmentMode mode)
        {
            this.Data.ActiveBackgroundImageHAlignMode = mode;
        }

        private void UpdateActiveBackgroundImageVAlign(ApVerticalAlignmentMode mode)
        {
            this.Data.ActiveBackgroundImageVAlignMode = mode;
        }

        private void UpdateActiveBackgroundImageStyle(ApArrangementMode mode)
        {
            this.Data.ActiveBackgroundImageStyleMode = mode;
        }

        private void UpdateInactiveBackgroundImageHAlign(ApHorizontalAlignmentMode mode)
        {
            this.Data.InactiveBackgroundImageHAlignMode = mode;
        }

        private void UpdateInactiveBackgroundImageVAlign(ApVerticalAlignmentMode mode)
        {
            this.Data.InactiveBackgroundImageVAlignMode = mode;
        }

        private void UpdateInactiveBackgroundImageStyle(ApArrangementMode mode)
        {
            this.Data.InactiveBackgroundImageStyleMode = mode;
        }

        private void UpdateBold(bool bold)
        {
            this.Data.BoldText = bold;
        }

        private void UpdateItalic(bool italic)
        {
            this.Data.Italic = italic;
        }

        /// <summary>
        /// This writes into the TextColor sub-object, which UpdatePropertyFromJson reads back as
        /// TextColor.Active.Color.
        /// </summary>
        private void UpdateActiveTextColor(ProPhotoColor crColor)
        {
            this.Data.TextColor.SetActive(crColor);
        }

        private void UpdateInactiveTextColor(ProPhotoColor crColor)
        {
            this.Data.TextColor.SetInactive(crColor);
        }

        private void UpdateTextHAlign(ApHorizontalAlignmentMode mode)
        {
            this.Data.TextHAlignMode = mode;
        }

        private void UpdateTextVAlign(ApVerticalAlignmentMode mode)
        {
            this.Data.TextVAlignMode = mode;
        }

        private void UpdateLineFormat(ApLineFormatMode mode)
        {
            this.Data.TextLineFormatMode = mode;
        }

        /// <summary>
        /// The padding is stored as one Thickness2D value, with no check of its individual sides.
        /// </summary>
        private void UpdateTextPadding(Thickness2D th)
        {
            this.Data.TextPadding = th;
        }

        /// <summary>
        /// Unlike the JSON path, which skips an empty tooltip, this stores whatever string the
        /// property holds, including an empty or null one.
        /// </summary>
        private void UpdateToolTip(string text)
        {
            this.Data.ToolTip = text;
        }

        /// <summary>
        /// The ellipsis flag is stored without regard to the line format or text alignment set by
        /// the other setters.
        /// </summary>
        private void UpdateEllipsis(bool ellipsis)
        {
            this.Data.IsEllipsis = ellipsis;
        }
    }
}
