/*
 * Keeps an edit-text control's design-time property set (Spec) and its serializable data object
 * (Data) in step, in both directions. UpdatePropertyFromJson replaces Data with a deserialized
 * copy and pushes the edit-text fields into Spec. OnPropertyChanged uses the descriptor of a
 * single changed property to pick a setter on Data, then announces the updated content.
 * LoadDefaultProperty copies every handled property from Spec into Data in one pass. Apart from
 * the JSON swap, the private Update methods are the only code here that writes to Data, and a
 * factory with a lazily created shared instance builds these view models.
 */
using System;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using Torverex.Content.MediaLibrary;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    /// <summary>
    /// View model for an edit-text control, where Data holds an ApEditTextData whose members mirror
    /// the Spec properties handled below.
    /// </summary>
    class ApEditTextViewModel : ApBaseViewModel<ApEditTextData>
    {
        public ApEditTextViewModel(DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
            : base(designTimeContentObject, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// Rebuilds state from a JSON snapshot: the base does its part first, then Data is replaced
        /// wholesale rather than merged with the previous object.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);

            // The JSON must describe an ApEditTextData, and the result becomes the object that
            // every later Update call writes into.
            var d = JsonHelper.Deserialize<ApEditTextData>(json);
            Data = d;

            // Only the edit-text fields are copied into Spec here; ID, tag, parent ID, z-index,
            // visibility, position, size, identifier and display name are not set by this method.
            Spec.SetPropertyValue(ApEditText.PropertyText, d.Text);
            Spec.SetPropertyValue(ApEditText.PropertyGetTextTriggerCount, d.TextTriggerCount);
            Spec.SetPropertyValue(ApEditText.PropertyClearTextTriggerCount, d.ClearTriggerCount);
            // Text color, background and border live in wrapper objects, so their inner Color and
            // Gradient values are read out here; the JSON must supply TextColor, Background and
            // Border, because reading a member through a null wrapper throws.
            Spec.SetPropertyValue(ApEditText.PropertyTextColor, d.TextColor.Color);
            Spec.SetPropertyValue(ApEditText.PropertyBackground, d.Background.Gradient);
            Spec.SetPropertyValue(ApEditText.PropertyBorderColor, d.Border.Color);
            Spec.SetPropertyValue(ApEditText.PropertyBold, d.BoldText);
            Spec.SetPropertyValue(ApEditText.PropertyItalic, d.Italic);
            Spec.SetPropertyValue(ApEditText.PropertyFont, d.FontFamily);
            Spec.SetPropertyValue(ApEditText.PropertyFontSize, d.FontSize);
            Spec.SetPropertyValue(ApEditText.PropertyTextHAlign, d.TextHAlignMode);
            Spec.SetPropertyValue(ApEditText.PropertyTextVAlign, d.TextVAlignMode);
            Spec.SetPropertyValue(ApEditText.PropertyMultiLine, d.IsMultiLine);
            Spec.SetPropertyValue(ApEditText.PropertyAcceptEnterKeyTextUpdate, d.CanUpdateByEnterKey);
        }

        /// <summary>
        /// Receives one changed property and compares its Description with == against each known
        /// descriptor to pick a setter. The cast to DesignTimeProperty&lt;T&gt; must match that
        /// descriptor's value type, or an InvalidCastException is thrown. For example, a font size
        /// change to 14 matches PropertyFontSize, is cast to DesignTimeProperty&lt;int&gt;, and
        /// sets Data.FontSize to 14 before the notification below.
        /// </summary>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Description == ApBasic.PropertyId)
            {
                UpdateId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyTag)
            {
                UpdateTag(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApBasic.PropertyParentId)
            {
                UpdateParentId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyIdentifier)
            {
                UpdateActionPadId(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                UpdateActionPadDisplayName(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApRect.PropertyZIndex)
            {
                UpdateZIndex(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApRect.PropertyPosition)
            {
                UpdatePosition(((DesignTimeProperty<Scripting.Compatibility.Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                UpdateSize(((DesignTimeProperty<Scripting.Compatibility.Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                UpdateVisible(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyText)
            {
                UpdateText(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyGetTextTriggerCount)
            {
                UpdateTextTriggerCount(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyClearTextTriggerCount)
            {
                UpdateClearTriggerCount(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyTextColor)
            {
                UpdateTextColor(((DesignTimeProperty<Scripting.Compatibility.ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyBackground)
            {
                UpdateBackground(((DesignTimeProperty<Scripting.Compatibility.ProPhotoGradient>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyBorderColor)
            {
                UpdateBorderColor(((DesignTimeProperty<Scripting.Compatibility.ProPhotoColor>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyBold)
            {
                UpdateBold(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyItalic)
            {
                UpdateItalic(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyFont)
            {
                UpdateFont(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyFontSize)
            {
                UpdateFontSize(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyTextHAlign)
            {
                UpdateTextHAlign(((DesignTimeProperty<ApHorizontalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyTextVAlign)
            {
                UpdateTextVAlign(((DesignTimeProperty<ApVerticalAlignmentMode>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyMultiLine)
            {
                UpdateMultiLine(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApEditText.PropertyAcceptEnterKeyTextUpdate)
            {
                UpdateTextByEnterKey(((DesignTimeProperty<bool>)property).Value);
            }

            // This runs after the if-chain for every property, including ones that match no
            // branch. It has no owner check, so listeners receive Data.ID, the current Json and
            // Data.ParentID on every change.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }

        /// <summary>
        /// Fills Data from the current Spec values by calling each Update setter once, after the
        /// base has run. Data must already refer to an object, because every setter dereferences
        /// it.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            base.LoadDefaultProperty();

            // The order here differs from OnPropertyChanged; each call targets a different member
            // of Data.
            UpdateId(Spec.GetPropertyValue(ApBasic.PropertyId));
            UpdateParentId(Spec.GetPropertyValue(ApBasic.PropertyParentId));
            UpdateTag(Spec.GetPropertyValue(ApBasic.PropertyTag));
            UpdateZIndex(Spec.GetPropertyValue(ApRect.PropertyZIndex));
            UpdateVisible(Spec.GetPropertyValue(ApRect.PropertyVisible));
            UpdateActionPadId(Spec.GetPropertyValue(BaseContentClass.PropertyIdentifier));
            UpdateActionPadDisplayName(Spec.GetPropertyValue(BaseContentClass.PropertyDisplayName));
            UpdatePosition(Spec.GetPropertyValue(ApRect.PropertyPosition));
            UpdateSize(Spec.GetPropertyValue(ApRect.PropertySize));
            UpdateText(Spec.GetPropertyValue(ApEditText.PropertyText));
            UpdateTextTriggerCount(Spec.GetPropertyValue(ApEditText.PropertyGetTextTriggerCount));
            UpdateClearTriggerCount(Spec.GetPropertyValue(ApEditText.PropertyClearTextTriggerCount));
            UpdateTextColor(Spec.GetPropertyValue(ApEditText.PropertyTextColor));
            UpdateBackground(Spec.GetPropertyValue(ApEditText.PropertyBackground));
            UpdateBorderColor(Spec.GetPropertyValue(ApEditText.PropertyBorderColor));
            UpdateBold(Spec.GetPropertyValue(ApEditText.PropertyBold));
            UpdateItalic(Spec.GetPropertyValue(ApEditText.PropertyItalic));
            UpdateFont(Spec.GetPropertyValue(ApEditText.PropertyFont));
            UpdateFontSize(Spec.GetPropertyValue(ApEditText.PropertyFontSize));
            UpdateTextHAlign(Spec.GetPropertyValue(ApEditText.PropertyTextHAlign));
            UpdateTextVAlign(Spec.GetPropertyValue(ApEditText.PropertyTextVAlign));
            UpdateMultiLine(Spec.GetPropertyValue(ApEditText.PropertyMultiLine));
            UpdateTextByEnterKey(Spec.GetPropertyValue(ApEditText.PropertyAcceptEnterKeyTextUpdate));
        }

        /// <summary>
        /// Each Update method writes one value into the current Data object, so once
        /// UpdatePropertyFromJson has swapped Data, these write into the deserialized instance.
        /// </summary>
        private void UpdateId(string id)
        {
            Data.ID = id;
        }

        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
        }

        private void UpdateParentId(string id)
        {
            Data.ParentID = id;
        }

        private void UpdateActionPadId(string id)
        {
            Data.ActionPadID = id;
        }

        private void UpdateActionPadDisplayName(string name)
        {
            Data.ActionPadDisplayName = name;
        }

        private void UpdateZIndex(int index)
        {
            Data.ZIndex = index;
        }

        private void UpdateVisible(bool visible)
        {
            Data.IsVisible = visible;
        }

        /// <summary>
        /// The left-top position is carried in a Size2D value, the same type used for width and
        /// height below.
        /// </summary>
        private void UpdatePosition(Scripting.Compatibility.Size2D pos)
        {
            Data.LeftTopPosition = pos;
        }

        private void UpdateSize(Scripting.Compatibility.Size2D si)
        {
            Data.WidthHeightSize = si;
        }

        private void UpdateText(string text)
        {
            Data.Text = text;
        }

        private void UpdateTextTriggerCount(int count)
        {
            Data.TextTriggerCount = count;
        }

        private void UpdateClearTriggerCount(int count)
        {
            Data.ClearTriggerCount = count;
        }

        /// <summary>
        /// Text color, background and border go through Set methods on Data rather than plain
        /// assignment, unlike the other fields, and are read back through their wrappers in
        /// UpdatePropertyFromJson.
        /// </summary>
        private void UpdateTextColor(Scripting.Compatibility.ProPhotoColor crColor)
        {
            Data.SetTextColor(crColor);
        }

        private void UpdateBackground(Scripting.Compatibility.ProPhotoGradient crGradient)
        {
            Data.SetBackground(crGradient);
        }

        private void UpdateBorderColor(Scripting.Compatibility.ProPhotoColor crColor)
        {
            Data.SetBorder(crColor);
        }

        private void UpdateBold(bool bBold)
        {
            Data.BoldText = bBold;
        }

        private void UpdateItalic(bool bItalic)
        {
            Data.Italic = bItalic;
        }

        private void UpdateFont(string fontFamily)
        {
            Data.FontFamily = fontFamily;
        }

        private void UpdateFontSize(int fontSize)
        {
            Data.FontSize = fontSize;
        }

        private void UpdateTextHAlign(ApHorizontalAlignmentMode mode)
        {
            Data.TextHAlignMode = mode;
        }

        private void UpdateTextVAlign(ApVerticalAlignmentMode mode)
        {
            Data.TextVAlignMode = mode;
        }

        private void UpdateMultiLine(bool bMultiLine)
        {
            Data.IsMultiLine = bMultiLine;
        }

        private void UpdateTextByEnterKey(bool accept)
        {
            Data.CanUpdateByEnterKey = accept;
        }
    }

    /// <summary>
    /// Builds ApEditTextViewModel instances for the ApEditText.Type content type and gives each one
    /// the property control and media manager this factory was constructed with.
    /// </summary>
    public class ApEditTextViewModelFactory : ApViewModelFactory
    {
        /// <summary>
        /// Cached instance returned by GetInstance; the public constructor can still create
        /// separate factories.
        /// </summary>
        private static ApEditTextViewModelFactory _instance;

        public ApEditTextViewModelFactory(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
            : base(ApEditText.Type, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// Creates the shared factory on the first call and returns it on every later call,
        /// ignoring the later arguments. The services passed first are therefore the ones every
        /// view model from the shared instance receives.
        /// </summary>
        public static ApEditTextViewModelFactory GetInstance(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
        {
            if (_instance != null)
            {
                return _instance;
            }

            _instance = new ApEditTextViewModelFactory(actionPadPropertyControl, mediaManager);
            return _instance;
        }

        /// <summary>
        /// Declared to return the base ApViewModel type while building the internal edit-text view
        /// model, so callers work through the base type.
        /// </summary>
        public override ApViewModel CreateInstance(DesignTimeContentObject designTimeContentObject)
        {
            return new ApEditTextViewModel(designTimeContentObject, ActionPadPropertyControl, MediaManager);
        }
    }
}
