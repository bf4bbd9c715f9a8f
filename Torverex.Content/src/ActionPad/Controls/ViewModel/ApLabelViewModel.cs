/*
 * Builds and keeps current the editor-side model for label controls. A factory, reached through
 * one shared static instance, creates a view model for each design-time content object, and that
 * view model holds an ApLabelData as Data. Three paths write into Data: LoadDefaultProperty copies
 * every value from the spec, OnPropertyChanged copies the one value that changed, and
 * UpdatePropertyFromJson replaces Data from the designer's JSON and then pushes the fields back
 * into the spec. That last step loops back through OnPropertyChanged. Every change it handles ends
 * with FireApScriptContentUpdated, which sends the control's ID, the current JSON and the parent
 * ID.
 */
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ContentModel;
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Content;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    /// <summary>
    /// Creates the editor-side models for label controls; registered under ApLabel.Type.
    /// </summary>
    public class ApLabelViewModelFactory : ApViewModelFactory
    {
        /// <summary>
        /// Shared by every caller in the process. GetInstance sets it once, and nothing here clears
        /// it, so the first factory stays in use for the process lifetime.
        /// </summary>
        private static ApLabelViewModelFactory _instance;

        /// <summary>
        /// The ApLabel.Type key and both services go to the base factory. CreateInstance reads the
        /// services back through ActionPadPropertyControl and MediaManager.
        /// </summary>
        public ApLabelViewModelFactory(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : base(ApLabel.Type, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// Returns one shared factory per process. Arguments passed after the first call are
        /// ignored, and the null check is not locked.
        /// </summary>
        public static ApLabelViewModelFactory GetInstance(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
        {
            // For example, a second call with a different MediaManager still gets the factory that
            // was built with the first call's MediaManager.
            if (_instance != null)
            {
                return _instance;
            }

            // Only reached on the first call, or while _instance is still null.
            _instance = new ApLabelViewModelFactory(actionPadPropertyControl, mediaManager);

            return _instance;
        }

        /// <summary>
        /// Builds a new view model on every call, and nothing caches the result. Two calls for the
        /// same content object give two independent view models, each with its own Data.
        /// </summary>
        public override ApViewModel CreateInstance(Model.DesignTimeContentObject designTimeContentObject)
        {
            return new ApLabelViewModel(designTimeContentObject, this.ActionPadPropertyControl, MediaManager);
        }
    }

    /// <summary>
    /// Keeps an ApLabelData in step with the spec's many text, style and layout properties, and
    /// reports each change onward as JSON.
    /// </summary>
    internal sealed class ApLabelViewModel : ApBaseViewModel<ApLabelData>
    {
        /// <summary>
        /// Everything is handed to the base. This class adds no fields of its own, so Spec and Data
        /// both come from ApBaseViewModel&lt;ApLabelData&gt;.
        /// </summary>
        public ApLabelViewModel(Model.DesignTimeContentObject instance, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : base(instance, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// Replaces Data with the label deserialized from the JSON, then writes each label field
        /// back into the spec so the property editor shows the new values.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            // The base handles its part of the JSON before Data is replaced below.
            base.UpdatePropertyFromJson(json);

            // The whole label is read in one pass. Fields the JSON leaves out take whatever
            // defaults ApLabelData gives them.
            var updatedApLabelData = JsonHelper.Deserialize<ApLabelData>(json);

            // From here on Data already holds the new values, but the spec still holds the old
            // ones until each SetPropertyValue below runs.
            Data = updatedApLabelData;

            // Each SetPropertyValue may raise OnPropertyChanged, which writes that value into Data
            // and fires an update. One JSON update can therefore produce up to fourteen
            // notifications, each built from a partly synced Data. TextColor, Background and
            // Border must not be null in the JSON, because their inner values are read directly.
            this.Spec.SetPropertyValue(ApLabel.PropertyText, updatedApLabelData.Text);
            // Bold and italic are plain bools, and the matching branches in OnPropertyChanged read
            // them back as DesignTimeProperty<bool>.
            this.Spec.SetPropertyValue(ApLabel.PropertyBold, updatedApLabelData.BoldText);
            this.Spec.SetPropertyValue(ApLabel.PropertyItalic, updatedApLabelData.Italic);
            // The font family is stored as a string name and passes through unchanged in both
            // directions.
            this.Spec.SetPropertyValue(ApLabel.PropertyFont, updatedApLabelData.FontFamily);
            // Only the inner Color and Gradient values are stored in the spec. On the way back,
            // SetTextColor, SetBackground and SetBorder rebuild the wrapper objects in Data from
            // those values.
            this.Spec.SetPropertyValue(ApLabel.PropertyTextColor, updatedApLabelData.TextColor.Color);
            this.Spec.SetPropertyValue(ApLabel.PropertyBackground, updatedApLabelData.Background.Gradient);
            // Font size is an int in both Data and the spec, so no rounding or conversion happens
            // either way.
            this.Spec.SetPropertyValue(ApLabel.PropertyFontSize, updatedApLabelData.FontSize);
            // The shape, alignment and line-format modes are enums. Each one is read back with a
            // cast to its own enum type, so the spec property must be declared with that same
            // type.
            this.Spec.SetPropertyValue(ApLabel.PropertyShape, updatedApLabelData.ShapeMode);
            this.Spec.SetPropertyValue(ApLabel.PropertyTextHAlign, updatedApLabelData.TextHAlignMode);
            this.Spec.SetPropertyValue(ApLabel.PropertyTextVAlign, updatedApLabelData.TextVAlignMode);
            this.Spec.SetPropertyValue(ApLabel.PropertyLineFormat, updatedApLabelData.TextLineFormatMode);
            this.Spec.SetPropertyValue(ApLabel.PropertyEllipsis, updatedApLabelData.IsEllipsis);
            // Padding is copied as a whole Thickness2D value rather than side by side.
            this.Spec.SetPropertyValue(ApLabel.PropertyTextPadding, updatedApLabelData.TextPadding);
            // The border is written last, so its notification is the final one fired for this JSON
            // update.
            this.Spec.SetPropertyValue(ApLabel.PropertyBorderColor, updatedApLabelData.Border.Color);
		}

        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            // The base sees the change before the label fields are matched, so its own handling
            // runs first.
            base.OnPropertyChanged(property);

            // No owner check is made here, so property changes from any owner are matched against
            // the label descriptors.
            if (property.Description == ApBasic.PropertyId)
            {
                // Each cast assumes the property's declared value type. If a descriptor were
                // declared with a different type, the cast would throw an InvalidCastException
                // before any update fires.
                this.UpdateId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyParentId)
            {
                // Descriptors are compared with ==, and the first match ends the chain, so each
                // change updates at most one field.
                this.UpdateParentId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyTag)
            {
                this.UpdateTag(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == Model.BaseContentClass.PropertyIdentifier)
            {
                // The identifier and display name come from the shared content base class and are
                // stored as ActionPadID and ActionPadDisplayName.
                this.UpdateActionPadId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == Model.BaseContentClass.PropertyDisplayName)
            {
                this.UpdateActionPadDisplayName(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApRect.PropertyPosition)
            {
                // Position and size are both Size2D. Position holds left and top, and size holds
                // width and height.
                this.UpdatePosition(((DesignTimeProperty<Scripting.Compatibility.Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                this.UpdateSize(((DesignTimeProperty<Scripting.Compatibility.Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertyZIndex)
            {
                this.UpdateZIndex(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                this.UpdateVisible(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyText)
            {
                // The text is stored as given, with no trimming or length check here.
                this.UpdateText(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyTextColor)
            {
                // Colors, background and border go through setter methods on Data rather than
                // plain assignment, because Data keeps them wrapped in their own objects.
                this.UpdateTextColor(((DesignTimeProperty<Scripting.Compatibility.ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyFont)
            {
                this.UpdateFontFamily(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyFontSize)
            {
                // The font size is copied as the int it arrives as, with no range check in this
                // method.
                this.UpdateFontSize(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyBold)
            {
                this.UpdateBoldText(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyItalic)
            {
                this.UpdateItalic(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyBackground)
            {
                // The gradient goes to SetBackground, which builds Data's background from it.
                this.UpdateBackground(((DesignTimeProperty<Scripting.Compatibility.ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyShape)
            {
                // An enum value outside the declared members would still be copied, since nothing
                // here checks it.
                this.UpdateShapeMode(((DesignTimeProperty<ApShapeMode>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyTextHAlign)
            {
                this.UpdateTextHAlign(((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyTextVAlign)
            {
                this.UpdateTextVAlign(((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyLineFormat)
            {
                this.UpdateLineFormat(((DesignTimeProperty<ApLineFormatMode>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyEllipsis)
            {
                // The ellipsis flag is set independently of the line format. Any interaction
                // between the two is left to whoever renders the label.
                this.UpdateEllipsis(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyTextPadding)
            {
                // The padding is copied as one Thickness2D value.
                this.UpdateTextPadding(((DesignTimeProperty<Scripting.Compatibility.Thickness2D>)property).Value);
            }
            else if (property.Description == ApLabel.PropertyBorderColor)
            {
                // The border color is stored as a ProPhotoColor, and SetBorder wraps it in Data's
                // border object.
                this.UpdateBorderColor(((DesignTimeProperty<Scripting.Compatibility.ProPhotoColor>)property).Value);
            }


            // Fires after every change, matched or not. Listeners identify the control by Data.ID
            // and its container by Data.ParentID.
            this.FireApScriptContentUpdated(Data.ID, this.Json, Data.ParentID);
        }

        /// <summary>
        /// Reads every label property from the spec into Data. The base loads first, so the values
        /// read here take precedence wherever both write the same field.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            base.LoadDefaultProperty();

            // The identity fields come first, followed by the rect fields, then the label's text
            // and style fields. Each call writes a separate field of Data.
            UpdateId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyId));
            UpdateParentId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyParentId));
            UpdateTag(Spec.GetPropertyValue<string, string>(ApBasic.PropertyTag));
            UpdateActionPadId(Spec.GetPropertyValue<string, string>(Model.BaseContentClass.PropertyIdentifier));
            UpdateActionPadDisplayName(Spec.GetPropertyValue<string, string>(Model.BaseContentClass.PropertyDisplayName));
            UpdatePosition(Spec.GetPropertyValue<Scripting.Compatibility.Size2D, Scripting.Compatibility.Size2D>(ApRect.PropertyPosition));
            UpdateSize(Spec.GetPropertyValue<Scripting.Compatibility.Size2D, Scripting.Compatibility.Size2D>(ApRect.PropertySize));
            UpdateZIndex(Spec.GetPropertyValue<int, int>(ApRect.PropertyZIndex));
            UpdateVisible(Spec.GetPropertyValue<bool, bool>(ApRect.PropertyVisible));
            // From here on the properties are specific to the label. Their order matches the
            // branches in OnPropertyChanged, though none depends on another.
            UpdateText(Spec.GetPropertyValue<string, string>(ApLabel.PropertyText));
            // Both colors and the background go through Data's setter methods here too, so loading
            // and live edits build the same wrapper objects.
            UpdateTextColor(Spec.GetPropertyValue<Scripting.Compatibility.ProPhotoColor, Scripting.Compatibility.ProPhotoColor>(ApLabel.PropertyTextColor));
            UpdateFontFamily(Spec.GetPropertyValue<string, string>(ApLabel.PropertyFont));
            UpdateFontSize(Spec.GetPropertyValue<int, int>(ApLabel.PropertyFontSize));
            UpdateBoldText(Spec.GetPropertyValue<bool, bool>(ApLabel.PropertyBold));
            UpdateItalic(Spec.GetPropertyValue<bool, bool>(ApLabel.PropertyItalic));
            UpdateBackground(Spec.GetPropertyValue<Scripting.Compatibility.ProPhotoGradient, Scripting.Compatibility.ProPhotoGradient>(ApLabel.PropertyBackground));
            UpdateShapeMode(Spec.GetPropertyValue<ApShapeMode, ApShapeMode>(ApLabel.PropertyShape));
            UpdateTextHAlign(Spec.GetPropertyValue<ApHorizontalAlignmentMode, ApHorizontalAlignmentMode>(ApLabel.PropertyTextHAlign));
            UpdateTextVAlign(Spec.GetPropertyValue<ApVerticalAlignmentMode, ApVerticalAlignmentMode>(ApLabel.PropertyTextVAlign));
            UpdateLineFormat(Spec.GetPropertyValue<ApLineFormatMode, ApLineFormatMode>(ApLabel.PropertyLineFormat));
            UpdateEllipsis(Spec.GetPropertyValue<bool, bool>(ApLabel.PropertyEllipsis));
            UpdateTextPadding(Spec.GetPropertyValue<Scripting.Compatibility.Thickness2D, Scripting.Compatibility.Thickness2D>(ApLabel.PropertyTextPadding));
            // This is the last value loaded, so once it is set Data holds every label property the
            // spec defines.
            UpdateBorderColor(Spec.GetPropertyValue<Scripting.Compatibility.ProPhotoColor, Scripting.Compatibility.ProPhotoColor>(ApLabel.PropertyBorderColor));
        }

        #region Update Property Methods
        private void UpdateId(string id)
        {
            // A plain assignment with no validation. A null or empty ID is stored as it is and
            // goes out unchanged in the next notification.
            Data.ID = id;
        }

        private void UpdateParentId(string parentID)
        {
            // The parent ID is sent alongside each update, so changing it changes which container
            // listeners attribute the control to.
            Data.ParentID = parentID;
        }

        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
        }

        private void UpdateActionPadId(string actionPadId)
        {
            Data.ActionPadID = actionPadId;
        }

        private void UpdateActionPadDisplayName(string displayName)
        {
            Data.ActionPadDisplayName = displayName;
        }

        private void UpdatePosition(Scripting.Compatibility.Size2D leftTopPosition)
        {
            Data.LeftTopPosition = leftTopPosition;
        }

        private void UpdateSize(Scripting.Compatibility.Size2D widthHeightSize)
        {
            Data.WidthHeightSize = widthHeightSize;
        }

        private void UpdateZIndex(int zIndex)
        {
            Data.ZIndex = zIndex;
        }

        private void UpdateVisible(bool visible)
        {
            Data.IsVisible = visible;
        }

        private void UpdateText(string text)
        {
            Data.Text = text;
        }

        private void UpdateTextColor(Scripting.Compatibility.ProPhotoColor textColor)
        {
            // SetTextColor takes the bare color and rebuilds Data's text color object, the reverse
            // of the .Color read in UpdatePropertyFromJson.
            Data.SetTextColor(textColor);
        }

        private void UpdateBoldText(bool boldText)
        {
            Data.BoldText = boldText;
        }

        private void UpdateItalic(bool italic)
        {
            Data.Italic = italic;
        }

        private void UpdateBackground(Scripting.Compatibility.ProPhotoGradient background)
        {
            // SetBackground is the counterpart of reading Background.Gradient, and rebuilds the
            // background from the gradient alone.
            Data.SetBackground(background);
        }

        private void UpdateFontFamily(string fontFamily)
        {
            Data.FontFamily = fontFamily;
        }

        private void UpdateFontSize(int fontSize)
        {
            // No range is enforced, so zero or a negative size reaches Data as it is.
            Data.FontSize = fontSize;
        }

        private void UpdateShapeMode(ApShapeMode mode)
        {
            Data.ShapeMode = mode;
        }

        private void UpdateTextHAlign(ApHorizontalAlignmentMode horizontal)
        {
            Data.TextHAlignMode = horizontal;
        }

        private void UpdateTextVAlign(ApVerticalAlignmentMode vertical)
        {
            Data.TextVAlignMode = vertical;
        }

        private void UpdateLineFormat(ApLineFormatMode lineFormat)
        {
            Data.TextLineFormatMode = lineFormat;
        }

        private void UpdateEllipsis(bool isEllipsis)
        {
            Data.IsEllipsis = isEllipsis;
        }

        private void UpdateTextPadding(Scripting.Compatibility.Thickness2D padding)
        {
            Data.TextPadding = padding;
        }

        private void UpdateBorderColor(Scripting.Compatibility.ProPhotoColor borderColor)
        {
            // SetBorder rebuilds the border from its color only, matching the Border.Color value
            // written into the spec.
            Data.SetBorder(borderColor);
        }

        #endregion

    }
}
