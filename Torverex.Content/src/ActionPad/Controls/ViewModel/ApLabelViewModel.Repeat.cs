/*
 * Keeps a text label control's ApLabelData and the designer's property spec in step.
 * LoadDefaultProperty copies every spec value into Data, covering identity, layout and text
 * styling. OnPropertyChanged copies just the changed value and then publishes the resulting JSON.
 * UpdatePropertyFromJson goes the other way: it replaces Data from JSON and writes the
 * label-specific values back into the spec. Text color, background and border are stored in Data
 * through setter methods and read back out through their Color or Gradient members.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;
using System;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    internal class ApLabelViewModel : ApBaseViewModel<ApLabelData>
    {
        public ApLabelViewModel(DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : base(designTimeContentObject, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// Replaces Data wholesale from the JSON, then writes the label-specific values into the
        /// spec through SetPropertyValue.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);

            // Deserialization must produce TextColor, Background and Border objects, because their
            // members are read below with no null check; a payload without them throws
            // NullReferenceException.
            var data = JsonHelper.Deserialize<ApLabelData>(json);

            // Data now refers to the deserialized object. The fourteen spec writes that follow
            // copy only label properties (text, font, styling, colors, alignment, shape, padding,
            // border), not ID, parent, tag, position, size, z-order or visibility.
            Data = data;

            // Special
            Spec.SetPropertyValue(ApLabel.PropertyText, data.Text);
            Spec.SetPropertyValue(ApLabel.PropertyBold, data.BoldText);
            Spec.SetPropertyValue(ApLabel.PropertyItalic, data.Italic);
            Spec.SetPropertyValue(ApLabel.PropertyFont, data.FontFamily);
            // Colors and the background are unwrapped from their Data containers (TextColor.Color,
            // Background.Gradient, Border.Color) because the spec holds plain ProPhotoColor and
            // ProPhotoGradient values, matching the typed casts in OnPropertyChanged.
            Spec.SetPropertyValue(ApLabel.PropertyTextColor, data.TextColor.Color);
            Spec.SetPropertyValue(ApLabel.PropertyBackground, data.Background.Gradient);
            Spec.SetPropertyValue(ApLabel.PropertyFontSize, data.FontSize);
            Spec.SetPropertyValue(ApLabel.PropertyShape, data.ShapeMode);
            Spec.SetPropertyValue(ApLabel.PropertyTextHAlign, data.TextHAlignMode);
            Spec.SetPropertyValue(ApLabel.PropertyTextVAlign, data.TextVAlignMode);
            Spec.SetPropertyValue(ApLabel.PropertyLineFormat, data.TextLineFormatMode);
            Spec.SetPropertyValue(ApLabel.PropertyEllipsis, data.IsEllipsis);
            Spec.SetPropertyValue(ApLabel.PropertyTextPadding, data.TextPadding);
            Spec.SetPropertyValue(ApLabel.PropertyBorderColor, data.Border.Color);
        }

        /// <summary>
        /// Compares the changed descriptor against each known one in turn; the first match casts to
        /// that property's value type and writes the value into Data. A descriptor whose property
        /// has a different type than the cast makes the as-cast return null, and reading Value then
        /// throws.
        /// </summary>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Description == ApBasic.PropertyId)
            {
                UpdateId((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == ApBasic.PropertyParentId)
            {
                UpdateParentId((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == ApBasic.PropertyTag)
            {
                UpdateTag((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                UpdateActionPadId((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                UpdateActionPadDisplayName((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == ApRect.PropertyPosition)
            {
                UpdatePosition((property as DesignTimeProperty<Size2D>).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                UpdateSize((property as DesignTimeProperty<Size2D>).Value);
            }
            else if (property.Description == ApRect.PropertyZIndex)
            {
                UpdateZIndex((property as DesignTimeProperty<int>).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                UpdateVisible((property as DesignTimeProperty<bool>).Value);
            }
            else if (property.Description == ApLabel.PropertyText)
            {
                UpdateText((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == ApLabel.PropertyTextColor)
            {
                UpdateTextColor((property as DesignTimeProperty<ProPhotoColor>).Value);
            }
            else if (property.Description == ApLabel.PropertyFont)
            {
                UpdateFont((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == ApLabel.PropertyFontSize)
            {
                UpdateFontSize((property as DesignTimeProperty<int>).Value);
            }
            else if (property.Description == ApLabel.PropertyBold)
            {
                UpdateBold((property as DesignTimeProperty<bool>).Value);
            }
            else if (property.Description == ApLabel.PropertyItalic)
            {
                UpdateItalic((property as DesignTimeProperty<bool>).Value);
            }
            else if (property.Description == ApLabel.PropertyBackground)
            {
                UpdateBackground((property as DesignTimeProperty<ProPhotoGradient>).Value);
            }
            else if (property.Description == ApLabel.PropertyShape)
            {
                UpdateShape((property as DesignTimeProperty<ApShapeMode>).Value);
            }
            else if (property.Description == ApLabel.PropertyTextHAlign)
            {
                UpdateTextHAlign((property as DesignTimeProperty<ApHorizontalAlignmentMode>).Value);
            }
            else if (property.Description == ApLabel.PropertyTextVAlign)
            {
                UpdateTextVAlign((property as DesignTimeProperty<ApVerticalAlignmentMode>).Value);
            }
            else if (property.Description == ApLabel.PropertyLineFormat)
            {
                UpdateLineFormat((property as DesignTimeProperty<ApLineFormatMode>).Value);
            }
            else if (property.Description == ApLabel.PropertyEllipsis)
            {
                UpdateEllipsis((property as DesignTimeProperty<bool>).Value);
            }
            else if (property.Description == ApLabel.PropertyTextPadding)
            {
                UpdateTextPadding((property as DesignTimeProperty<Thickness2D>).Value);
            }
            else if (property.Description == ApLabel.PropertyBorderColor)
            {
                UpdateBorderColor((property as DesignTimeProperty<ProPhotoColor>).Value);
            }
            // Runs after every change, even one that matched no branch, publishing the full JSON
            // along with Data's ID and parent ID as they stand after the update.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }

        /// <summary>
        /// Base loading runs first, then each spec value is read with matching source and target
        /// types and written into Data. Adding a label property needs a line here and a branch in
        /// OnPropertyChanged, plus a write in UpdatePropertyFromJson if it should be restored from
        /// JSON.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            base.LoadDefaultProperty();

            UpdateId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyId));
            UpdateParentId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyParentId));
            UpdateTag(Spec.GetPropertyValue<string, string>(ApBasic.PropertyTag));
            UpdateActionPadId(Spec.GetPropertyValue<string, string>(BaseContentClass.PropertyIdentifier));
            UpdateActionPadDisplayName(Spec.GetPropertyValue<string, string>(BaseContentClass.PropertyDisplayName));
            UpdatePosition(Spec.GetPropertyValue<Size2D, Size2D>(ApRect.PropertyPosition));
            UpdateSize(Spec.GetPropertyValue<Size2D, Size2D>(ApRect.PropertySize));
            UpdateZIndex(Spec.GetPropertyValue<int, int>(ApRect.PropertyZIndex));
            UpdateVisible(Spec.GetPropertyValue<bool, bool>(ApRect.PropertyVisible));
            UpdateText(Spec.GetPropertyValue<string, string>(ApLabel.PropertyText));
            UpdateTextColor(Spec.GetPropertyValue<ProPhotoColor, ProPhotoColor>(ApLabel.PropertyTextColor));
            UpdateFont(Spec.GetPropertyValue<string, string>(ApLabel.PropertyFont));
            UpdateFontSize(Spec.GetPropertyValue<int, int>(ApLabel.PropertyFontSize));
            UpdateBold(Spec.GetPropertyValue<bool, bool>(ApLabel.PropertyBold));
            UpdateItalic(Spec.GetPropertyValue<bool, bool>(ApLabel.PropertyItalic));
            UpdateBackground(Spec.GetPropertyValue<ProPhotoGradient, ProPhotoGradient>(ApLabel.PropertyBackground));
            UpdateShape(Spec.GetPropertyValue<ApShapeMode, ApShapeMode>(ApLabel.PropertyShape));
            UpdateTextHAlign(Spec.GetPropertyValue<ApHorizontalAlignmentMode, ApHorizontalAlignmentMode>(ApLabel.PropertyTextHAlign));
            UpdateTextVAlign(Spec.GetPropertyValue<ApVerticalAlignmentMode, ApVerticalAlignmentMode>(ApLabel.PropertyTextVAlign));
            UpdateLineFormat(Spec.GetPropertyValue<ApLineFormatMode, ApLineFormatMode>(ApLabel.PropertyLineFormat));
            UpdateEllipsis(Spec.GetPropertyValue<bool, bool>(ApLabel.PropertyEllipsis));
            UpdateTextPadding(Spec.GetPropertyValue<Thickness2D, Thickness2D>(ApLabel.PropertyTextPadding));
            UpdateBorderColor(Spec.GetPropertyValue<ProPhotoColor, ProPhotoColor>(ApLabel.PropertyBorderColor));
        }

        private void UpdateId(string id)
        {
            this.Data.ID = id;
        }

        private void UpdateParentId(string id)
        {
            this.Data.ParentID = id;
        }

        private void UpdateTag(string tag)
        {
            this.Data.Tag = tag;
        }

        private void UpdateActionPadId(string id)
        {
            this.Data.ActionPadID = id;
        }

        private void UpdateActionPadDisplayName(string name)
        {
            this.Data.ActionPadDisplayName = name;
        }

        /// <summary>
        /// Z-order is copied as given, with no range check, so negative or duplicate values among
        /// controls reach Data unchanged.
        /// </summary>
        private void UpdateZIndex(int index)
        {
            this.Data.ZIndex = index;
        }

        private void UpdateVisible(bool visible)
        {
            this.Data.IsVisible = visible;
        }

        private void UpdatePosition(Size2D pos)
        {
            // Position is held as a Size2D in LeftTopPosition, and size uses the same type in
            // WidthHeightSize.
            this.Data.LeftTopPosition = pos;
        }

        private void UpdateSize(Size2D si)
        {
            this.Data.WidthHeightSize = si;
        }

        private void UpdateText(String text)
        {
            this.Data.Text = text;
        }

        /// <summary>
        /// Stored through SetTextColor rather than assigned; UpdatePropertyFromJson reads the value
        /// back as TextColor.Color.
        /// </summary>
        private void UpdateTextColor(ProPhotoColor crColor)
        {
            Data.SetTextColor(crColor);
        }

        private void UpdateBold(bool bBold)
        {
            this.Data.BoldText = bBold;
        }

        private void UpdateItalic(bool bItalic)
        {
            this.Data.Italic = bItalic;
        }

        /// <summary>
        /// SetBackground takes the gradient, and the JSON path reads it back from
        /// Background.Gradient.
        /// </summary>
        private void UpdateBackground(ProPhotoGradient crGradient)
        {
            Data.SetBackground(crGradient);
        }

        private void UpdateFont(String fontFamily)
        {
            this.Data.FontFamily = fontFamily;
        }

        /// <summary>
        /// The size is stored as given; no range check is made here, so zero or negative values
        /// reach Data unchanged.
        /// </summary>
        private void UpdateFontSize(int fontSize)
        {
            this.Data.FontSize = fontSize;
        }

        private void UpdateShape(ApShapeMode mode)
        {
            this.Data.ShapeMode = mode;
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

        private void UpdateEllipsis(bool ellipsis)
        {
            this.Data.IsEllipsis = ellipsis;
        }

        /// <summary>
        /// Padding is copied into TextPadding as one Thickness2D value, with no clamping of its
        /// sides here.
        /// </summary>
        private void UpdateTextPadding(Thickness2D th)
        {
            this.Data.TextPadding = th;
        }

        /// <summary>
        /// The border color goes through SetBorder, and UpdatePropertyFromJson reads it back from
        /// Border.Color.
        /// </summary>
        private void UpdateBorderColor(ProPhotoColor crColor)
        {
            Data.SetBorder(crColor);
        }
    }
}
