/*
 * Keeps a button's design-time property set (Spec) and its serializable ApButtonData record (Data)
 * in step with each other. UpdatePropertyFromJson takes JSON in, replaces Data with the
 * deserialized record and writes each button field into Spec. OnPropertyChanged copies one changed
 * Spec property back into the matching Data field and then raises a script content update.
 * LoadDefaultProperty copies every tracked Spec value into Data in one pass. Each override calls
 * its base version before doing its own work.
 */
using System;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ViewModel;
using Torverex.Content.Model;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ActionObject
{
    /// <summary>
    /// Binds the generic base to ApButtonData, so Data is typed as the button record; this class
    /// holds no fields of its own and keeps all state in the base's Data and Spec.
    /// </summary>
    internal sealed class ApButtonViewModel : ApBaseViewModel<ApButtonData>
    {
        /// <summary>
        /// Forwards the content object, property control and media manager to the base unchanged;
        /// no button-specific setup happens here.
        /// </summary>
        public ApButtonViewModel(DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadControl, MediaManager mediaManager)
            : base(designTimeContentObject, actionPadControl, mediaManager)
        {

        }

        /// <summary>
        /// Applies a full JSON snapshot of the button: the base runs first, then the same string is
        /// deserialized into ApButtonData and spread across Spec. This override never writes the
        /// ID, parent ID, tag, z-index, identifier, display name, position, size or visibility
        /// properties.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);
            // Every nested object the code below dereferences must be present in the JSON: Border,
            // Background with Active and Inactive, TextColor with Active and Inactive, and both
            // background media objects. If any of them is missing, the read of its member throws.
            var jsonData = JsonHelper.Deserialize<ApButtonData>(json);

            // Data is replaced before any Spec value is written, so from here on Data holds the
            // incoming record rather than the previous one.
            Data = jsonData;

            //Text
            Spec.SetPropertyValue(ApButtonSettings.PropertyText, jsonData.Text);
            Spec.SetPropertyValue(ApButtonSettings.PropertyActiveText, jsonData.ActiveText);
            Spec.SetPropertyValue(ApButtonSettings.PropertyFont, jsonData.FontFamily);
            Spec.SetPropertyValue(ApButtonSettings.PropertyBorderColor, jsonData.Border.Color);
            Spec.SetPropertyValue(ApButtonSettings.PropertyInactiveBackground, jsonData.Background.Inactive.Gradient);
            Spec.SetPropertyValue(ApButtonSettings.PropertyActiveBackground, jsonData.Background.Active.Gradient);
            Spec.SetPropertyValue(ApButtonSettings.PropertyEnable, jsonData.IsEnabled);
            Spec.SetPropertyValue(ApButton.PropertyIsPressed, jsonData.IsPressed);
            Spec.SetPropertyValue(ApButtonSettings.PropertyFontSize, jsonData.FontSize);
            Spec.SetPropertyValue(ApButtonSettings.PropertyShape, jsonData.ShapeMode);
            Spec.SetPropertyValue(ApButtonSettings.PropertyPreview, jsonData.PreviewMode);

            // An empty or null StateTarget yields no state object. Otherwise StateOp must name an
            // OperatorModes member exactly, because Enum.IsDefined compares names
            // case-sensitively; anything else falls back to "Eq". For example, "Eq" passes and
            // parses to Eq, while "eq" or an unknown name takes the fallback and also becomes Eq.
            // StateVal, StateInfo and StateValType are passed through unchanged.
            var so = (string.IsNullOrEmpty(jsonData.StateTarget)) ? (null) : (new StateActionObject(jsonData.StateTarget, (OperatorModes)Enum.Parse(typeof(OperatorModes), (Enum.IsDefined(typeof(OperatorModes), jsonData.StateOp)) ? (jsonData.StateOp) : (OperatorModes.Eq.ToString()), true), jsonData.StateVal, jsonData.StateInfo, jsonData.StateValType));
            // A null value here clears any state previously held in Spec when the JSON names no
            // target.
            Spec.SetPropertyValue(ApButtonSettings.PropertyState, so);

            //Background Image
            UpdateImageProperty(Spec.GetProperty(ApBackgroundImage.PropertyActiveBackgroundImage), jsonData.ActiveBackgroundMedia.Path, jsonData.ActiveBackgroundMedia.ID);
            // The two background image properties hold IMediaLibraryImageItemInternal values (see
            // OnPropertyChanged), so the JSON's media path and ID are handed to the base
            // UpdateImageProperty rather than being set directly.
            UpdateImageProperty(Spec.GetProperty(ApBackgroundImage.PropertyInactiveBackgroundImage), jsonData.InactiveBackgroundMedia.Path, jsonData.InactiveBackgroundMedia.ID);

            //Text
            Spec.SetPropertyValue(ApTextSettings.PropertyBold, jsonData.BoldText);
            Spec.SetPropertyValue(ApTextSettings.PropertyItalic, jsonData.Italic);
            Spec.SetPropertyValue(ApTextSettings.PropertyInactiveTextColor, jsonData.TextColor.Inactive.Color);
            Spec.SetPropertyValue(ApTextSettings.PropertyActiveTextColor, jsonData.TextColor.Active.Color);
            Spec.SetPropertyValue(ApTextSettings.PropertyTextHAlign, jsonData.TextHAlignMode);
            Spec.SetPropertyValue(ApTextSettings.PropertyTextVAlign, jsonData.TextVAlignMode);
            Spec.SetPropertyValue(ApTextSettings.PropertyLineFormat, jsonData.TextLineFormatMode);
            Spec.SetPropertyValue(ApTextSettings.PropertyTextPadding, jsonData.TextPadding);

            // An empty or missing tooltip leaves the tooltip already in Spec untouched, while Data
            // keeps the empty value from the JSON.
            if (!string.IsNullOrEmpty(jsonData.ToolTip))
                Spec.SetPropertyValue(ApTextSettings.PropertyToolTip, jsonData.ToolTip);
            
            Spec.SetPropertyValue(ApTextSettings.PropertyEllipsis, jsonData.IsEllipsis);

            // Each background image has its own horizontal alignment, vertical alignment and
            // arrangement style: the active image's three are written first, then the inactive
            // image's three.
            Spec.SetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageHAlign, jsonData.ActiveBackgroundImageHAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageVAlign, jsonData.ActiveBackgroundImageVAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageStyle, jsonData.ActiveBackgroundImageStyleMode);

            Spec.SetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageHAlign, jsonData.InactiveBackgroundImageHAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageVAlign, jsonData.InactiveBackgroundImageVAlignMode);
            Spec.SetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageStyle, jsonData.InactiveBackgroundImageStyleMode);
        }

        /// <summary>
        /// Mirrors a single Spec change into Data. The branches are tested in order on
        /// property.Description and at most one runs. Each cast must match the property's value
        /// type, for example int for z-index and font size, and Size2D for position and size.
        /// Background and TextColor on Data must already exist, because their setters are called on
        /// them directly. A description that no branch matches leaves Data unchanged.
        /// </summary>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Description == ApBasic.PropertyId)
                Data.ID = ((DesignTimeProperty<string>)property).Value;
            else if (property.Description == ApBasic.PropertyParentId)
                Data.ParentID = ((DesignTimeProperty<string>)property).Value;
            else if (property.Description == ApBasic.PropertyTag)
                Data.Tag = ((DesignTimeProperty<string>)property).Value;
            else if (property.Description == ApRect.PropertyZIndex)
                Data.ZIndex = ((DesignTimeProperty<int>)property).Value;
            else if (property.Description == BaseContentClass.PropertyIdentifier)
                Data.ActionPadID = ((DesignTimeProperty<string>)property).Value;
            else if (property.Description == BaseContentClass.PropertyDisplayName)
                Data.ActionPadDisplayName = ((DesignTimeProperty<string>)property).Value;
            else if (property.Description == ApRect.PropertyPosition)
                Data.LeftTopPosition = ((DesignTimeProperty<Size2D>)property).Value;
            else if (property.Description == ApRect.PropertySize)
                Data.WidthHeightSize = ((DesignTimeProperty<Size2D>)property).Value;
            else if (property.Description == ApButtonSettings.PropertyText)
                Data.Text = ((DesignTimeProperty<string>)property).Value;
            else if (property.Description == ApButtonSettings.PropertyActiveText)
                Data.ActiveText = ((DesignTimeProperty<string>)property).Value;
            else if (property.Description == ApButtonSettings.PropertyState)
                Data.SetState(((DesignTimeProperty<StateActionObject>)property).Value);
            else if (property.Description == ApButtonSettings.PropertyFont)
                Data.FontFamily = ((DesignTimeProperty<string>)property).Value;
            else if (property.Description == ApButtonSettings.PropertyFontSize)
                Data.FontSize = ((DesignTimeProperty<int>)property).Value;
            else if (property.Description == ApButtonSettings.PropertyShape)
                Data.ShapeMode = ((DesignTimeProperty<ApShapeMode>)property).Value;
            else if (property.Description == ApButtonSettings.PropertyInactiveBackground)
                Data.Background.SetInactive(((DesignTimeProperty<ProPhotoGradient>)property).Value);
            else if (property.Description == ApButtonSettings.PropertyActiveBackground)
                Data.Background.SetActive(((DesignTimeProperty<ProPhotoGradient>)property).Value);
            else if (property.Description == ApButtonSettings.PropertyBorderColor)
                Data.SetBorder(((DesignTimeProperty<ProPhotoColor>)property).Value);
            else if (property.Description == ApButtonSettings.PropertyPreview)
                Data.PreviewMode = ((DesignTimeProperty<ApPreviewMode>)property).Value;
            else if (property.Description == ApRect.PropertyVisible)
                Data.IsVisible = ((DesignTimeProperty<bool>)property).Value;
            else if (property.Description == ApButtonSettings.PropertyEnable)
                Data.IsEnabled = ((DesignTimeProperty<bool>)property).Value;
            else if (property.Description == ApBackgroundImage.PropertyActiveBackgroundImage)
                Data.SetActiveBackgroundImage(((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            else if (property.Description == ApBackgroundImage.PropertyInactiveBackgroundImage)
                Data.SetInactiveBackgroundImage(((DesignTimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            else if(property.Description == ApImageAlignment.PropertyActiveBackgroundImageHAlign)
                Data.ActiveBackgroundImageHAlignMode = ((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value;
            else if(property.Description == ApImageAlignment.PropertyActiveBackgroundImageVAlign)
                Data.ActiveBackgroundImageVAlignMode = ((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value;
            else if(property.Description == ApImageAlignment.PropertyActiveBackgroundImageStyle)
                Data.ActiveBackgroundImageStyleMode = ((DesignTimeProperty<ApArrangementMode>)property).Value;
            else if(property.Description == ApImageAlignment.PropertyInactiveBackgroundImageHAlign)
                Data.InactiveBackgroundImageHAlignMode = ((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value;
            else if(property.Description == ApImageAlignment.PropertyInactiveBackgroundImageVAlign)
                Data.InactiveBackgroundImageVAlignMode = ((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value;
            else if(property.Description == ApImageAlignment.PropertyInactiveBackgroundImageStyle)
                Data.InactiveBackgroundImageStyleMode = ((DesignTimeProperty<ApArrangementMode>)property).Value;
            else if (property.Description == ApTextSettings.PropertyBold)
                Data.BoldText = ((DesignTimeProperty<bool>)property).Value;
            else if (property.Description == ApTextSettings.PropertyItalic)
                Data.Italic = ((DesignTimeProperty<bool>)property).Value;
            else if (property.Description == ApTextSettings.PropertyActiveTextColor)
                Data.TextColor.SetActive(((DesignTimeProperty<ProPhotoColor>)property).Value);
            else if (property.Description == ApTextSettings.PropertyInactiveTextColor)
                Data.TextColor.SetInactive(((DesignTimeProperty<ProPhotoColor>)property).Value);
            else if (property.Description == ApTextSettings.PropertyTextHAlign)
                Data.TextHAlignMode = ((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value;
            else if (property.Description == ApTextSettings.PropertyTextVAlign)
                Data.TextVAlignMode = ((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value;
            else if (property.Description == ApTextSettings.PropertyLineFormat)
                Data.TextLineFormatMode = ((DesignTimeProperty<ApLineFormatMode>)property).Value;
            else if (property.Description == ApTextSettings.PropertyTextPadding)
                Data.TextPadding = ((DesignTimeProperty<Thickness2D>)property).Value;
            else if (property.Description == ApTextSettings.PropertyToolTip)
                Data.ToolTip = ((DesignTimeProperty<string>)property).Value;
            else if (property.Description == ApTextSettings.PropertyEllipsis)
                Data.IsEllipsis = ((DesignTimeProperty<bool>)property).Value;

            // Runs after every change, including one that matched no branch. It reads the ID and
            // parent ID from Data after the branch above, so a change to either is already
            // reflected in the values sent.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }

        /// <summary>
        /// Runs the base first and then pulls each tracked value out of Spec into Data. It covers
        /// the same 38 properties that OnPropertyChanged handles, so adding a property means
        /// updating both lists to keep Data complete.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            base.LoadDefaultProperty();

            Data.ID = Spec.GetPropertyValue(ApBasic.PropertyId);
            Data.ParentID = Spec.GetPropertyValue(ApBasic.PropertyParentId);
            Data.Tag = Spec.GetPropertyValue(ApBasic.PropertyTag);
            Data.ZIndex = Spec.GetPropertyValue(ApRect.PropertyZIndex);
            Data.ActionPadID = Spec.GetPropertyValue(BaseContentClass.PropertyIdentifier);
            Data.ActionPadDisplayName = Spec.GetPropertyValue(BaseContentClass.PropertyDisplayName);
            Data.LeftTopPosition = Spec.GetPropertyValue(ApRect.PropertyPosition);
            Data.WidthHeightSize = Spec.GetPropertyValue(ApRect.PropertySize);
            Data.Text = Spec.GetPropertyValue(ApButtonSettings.PropertyText);
            Data.ActiveText = Spec.GetPropertyValue(ApButtonSettings.PropertyActiveText);
            // Spec's state can be null, because UpdatePropertyFromJson stores null when the JSON
            // has no state target, and in that case SetState receives null.
            Data.SetState(Spec.GetPropertyValue(ApButtonSettings.PropertyState));
            Data.FontFamily = Spec.GetPropertyValue(ApButtonSettings.PropertyFont);
            Data.FontSize = Spec.GetPropertyValue(ApButtonSettings.PropertyFontSize);
            Data.ShapeMode = Spec.GetPropertyValue(ApButtonSettings.PropertyShape);
            // The gradients and, further down, the text colors go through setter methods on Data's
            // nested Background and TextColor objects, so those objects must exist before this
            // method runs.
            Data.Background.SetActive(Spec.GetPropertyValue(ApButtonSettings.PropertyActiveBackground));
            Data.Background.SetInactive(Spec.GetPropertyValue(ApButtonSettings.PropertyInactiveBackground));
            Data.SetBorder(Spec.GetPropertyValue(ApButtonSettings.PropertyBorderColor));
            Data.PreviewMode = Spec.GetPropertyValue(ApButtonSettings.PropertyPreview);
            Data.IsVisible = Spec.GetPropertyValue(ApRect.PropertyVisible);
            Data.IsEnabled = Spec.GetPropertyValue(ApButtonSettings.PropertyEnable);
            // The media items are passed as Spec holds them; the path-and-ID lookup happens only
            // on the JSON path through UpdateImageProperty.
            Data.SetActiveBackgroundImage(Spec.GetPropertyValue(ApBackgroundImage.PropertyActiveBackgroundImage));
            Data.SetInactiveBackgroundImage(Spec.GetPropertyValue(ApBackgroundImage.PropertyInactiveBackgroundImage));
            Data.ActiveBackgroundImageHAlignMode = Spec.GetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageHAlign);
            Data.ActiveBackgroundImageVAlignMode = Spec.GetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageVAlign);
            Data.ActiveBackgroundImageStyleMode = Spec.GetPropertyValue(ApImageAlignment.PropertyActiveBackgroundImageStyle);
            Data.InactiveBackgroundImageHAlignMode = Spec.GetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageHAlign);
            Data.InactiveBackgroundImageVAlignMode = Spec.GetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageVAlign);
            Data.InactiveBackgroundImageStyleMode = Spec.GetPropertyValue(ApImageAlignment.PropertyInactiveBackgroundImageStyle);
            Data.BoldText = Spec.GetPropertyValue(ApTextSettings.PropertyBold);
            Data.Italic = Spec.GetPropertyValue(ApTextSettings.PropertyItalic);
            Data.TextColor.SetActive(Spec.GetPropertyValue(ApTextSettings.PropertyActiveTextColor));
            Data.TextColor.SetInactive(Spec.GetPropertyValue(ApTextSettings.PropertyInactiveTextColor));
            Data.TextHAlignMode = Spec.GetPropertyValue(ApTextSettings.PropertyTextHAlign);
            Data.TextVAlignMode = Spec.GetPropertyValue(ApTextSettings.PropertyTextVAlign);
            Data.TextLineFormatMode = Spec.GetPropertyValue(ApTextSettings.PropertyLineFormat);
            Data.TextPadding = Spec.GetPropertyValue(ApTextSettings.PropertyTextPadding);
            // The tooltip is copied here without the non-empty check used in
            // UpdatePropertyFromJson, so an empty Spec tooltip empties Data's value as well.
            Data.ToolTip = Spec.GetPropertyValue(ApTextSettings.PropertyToolTip);
            Data.IsEllipsis = Spec.GetPropertyValue(ApTextSettings.PropertyEllipsis);
        }
    }
}
