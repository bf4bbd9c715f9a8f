/*
 * Keeps an ApPasswordTextData record and the design-time Spec properties of a password text
 * control in step, in both directions. UpdatePropertyFromJson replaces Data with a deserialized
 * record and copies its ten control-specific fields into the Spec. OnPropertyChanged copies one
 * changed Spec property back into Data, then reports the control to script content.
 * LoadDefaultProperty fills Data from every Spec property this class maps. OnPropertyChanged and
 * LoadDefaultProperty write Data only through the one-line private setters at the end, so each
 * pairing of a Spec property with a Data field is spelled out once in each method.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    /// <summary>
    /// Handles the password text control kind; the Data it reads and writes is the
    /// ApPasswordTextData record named in the base type.
    /// </summary>
    internal class ApPasswordTextViewModel : ApBaseViewModel<ApPasswordTextData>
    {
        #region Constructor
        public ApPasswordTextViewModel(DesignTimeContentObject designTimeContentObject
            , IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
            : base(designTimeContentObject, actionPadPropertyControl, mediaManager)
        {
        }
        #endregion

        #region Public Function
        /// <summary>
        /// Takes a full serialized record of the control and makes both Data and the Spec match it;
        /// the shared fields such as ID, position and size are left to the base call and are not
        /// written to the Spec here.
        /// </summary>
        public override void UpdatePropertyFromJson(string json)
        {
            base.UpdatePropertyFromJson(json);
            // The same JSON text is read again as the control's own record type, so the
            // password-specific fields below can be reached.
            ApPasswordTextData data = JsonHelper.Deserialize<ApPasswordTextData>(json);
            // Data is replaced as a whole before any Spec write starts, so Data already holds the
            // complete new record while the Spec is being updated; nothing from the old record is
            // merged in.
            Data = data;

            // The names differ between the two sides: GetTextTriggerCount carries
            // PasswordTriggerCount, and further down PropertyFill carries Required.
            // OnPropertyChanged and LoadDefaultProperty use the same pairs in the other direction.
            Spec.SetPropertyValue(ApPasswordText.PropertyClearTextTriggerCount, data.ClearTriggerCount);
            Spec.SetPropertyValue(ApPasswordText.PropertyGetTextTriggerCount, data.PasswordTriggerCount);
            Spec.SetPropertyValue(ApPasswordText.PropertyAcceptEnterKeyTextUpdate, data.CanUpdateByEnterKey);
            Spec.SetPropertyValue(ApPasswordText.PropertyShowEyeIcon, data.ShowEyeIcon);
            Spec.SetPropertyValue(ApPasswordText.PropertyPattern, data.Pattern);
            Spec.SetPropertyValue(ApPasswordText.PropertyPatternWarning, data.PatternWarning);
            Spec.SetPropertyValue(ApPasswordText.PropertyPlaceholder, data.Placeholder);
            Spec.SetPropertyValue(ApPasswordText.PropertyFill, data.Required);
            Spec.SetPropertyValue(ApPasswordText.PropertyMinLength, data.MinLength);
            Spec.SetPropertyValue(ApPasswordText.PropertyMaxLength, data.MaxLength);
        }

        /// <summary>
        /// Called with one changed Spec property. At most one branch below matches; a property with
        /// no branch leaves Data unchanged but still reaches the notification at the end.
        /// </summary>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            base.OnPropertyChanged(property);
            // Each branch casts to the DesignTimeProperty<T> whose T is the value type of that
            // descriptor; casting to any other T throws InvalidCastException. A new property needs
            // its descriptor, its value type and a setter added here and in LoadDefaultProperty.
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
                // Position and size both arrive as Size2D: position fills the left-top point and
                // size fills the width and height.
                UpdatePosition(((DesignTimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertySize)
            {
                UpdateSize(((DesignTimeProperty<Size2D>)property).Value);
            }
            else if (property.Description == ApRect.PropertyVisible)
            {
                UpdateVisible(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyClearTextTriggerCount)
            {
                UpdateClearTriggerCount(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyGetTextTriggerCount)
            {
                UpdatePasswordTriggerCount(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyAcceptEnterKeyTextUpdate)
            {
                UpdateTextByEnterKey(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyShowEyeIcon)
            {
                UpdateShowEyeIcon(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyPattern)
            {
                UpdatePattern(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyPatternWarning)
            {
                UpdatePatternWarning(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyPlaceholder)
            {
                UpdatePlaceholder(((DesignTimeProperty<string>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyFill)
            {
                UpdateRequired(((DesignTimeProperty<bool>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyMinLength)
            {
                UpdateMinLength(((DesignTimeProperty<int>)property).Value);
            }
            else if (property.Description == ApPasswordText.PropertyMaxLength)
            {
                UpdateMaxLength(((DesignTimeProperty<int>)property).Value);
            }
            // Runs after every call, whether or not a branch matched. Data.ID and Data.ParentID
            // are read after the branch above, so a change of ID from "a" to "b" is reported under
            // "b".
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }

        /// <summary>
        /// Copies the Spec's current value into Data for all nineteen properties that
        /// OnPropertyChanged handles, so Data mirrors the Spec field by field.
        /// </summary>
        protected override void LoadDefaultProperty() 
        {
            base.LoadDefaultProperty();
            // The shared properties are read first, then the ten password-specific ones. Each
            // setter only assigns, so this order has no effect on the result.
            UpdateId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyId));
            UpdateParentId(Spec.GetPropertyValue<string, string>(ApBasic.PropertyParentId));
            UpdateTag(Spec.GetPropertyValue<string, string>(ApBasic.PropertyTag));
            UpdateZIndex(Spec.GetPropertyValue<int, int>(ApRect.PropertyZIndex));
            UpdateVisible(Spec.GetPropertyValue<bool, bool>(ApRect.PropertyVisible));
            UpdateActionPadId(Spec.GetPropertyValue<string, string>(BaseContentClass.PropertyIdentifier));
            UpdateActionPadDisplayName(Spec.GetPropertyValue<string, string>(BaseContentClass.PropertyDisplayName));
            UpdatePosition(Spec.GetPropertyValue<Size2D, Size2D>(ApRect.PropertyPosition));
            UpdateSize(Spec.GetPropertyValue<Size2D, Size2D>(ApRect.PropertySize));
            UpdateClearTriggerCount(Spec.GetPropertyValue<int, int>(ApPasswordText.PropertyClearTextTriggerCount));
            UpdatePasswordTriggerCount(Spec.GetPropertyValue<int, int>(ApPasswordText.PropertyGetTextTriggerCount));
            UpdateTextByEnterKey(Spec.GetPropertyValue<bool, bool>(ApPasswordText.PropertyAcceptEnterKeyTextUpdate));
            UpdateShowEyeIcon(Spec.GetPropertyValue<bool, bool>(ApPasswordText.PropertyShowEyeIcon));
            UpdatePattern(Spec.GetPropertyValue<string, string>(ApPasswordText.PropertyPattern));
            UpdatePatternWarning(Spec.GetPropertyValue<string, string>(ApPasswordText.PropertyPatternWarning));
            UpdatePlaceholder(Spec.GetPropertyValue<string, string>(ApPasswordText.PropertyPlaceholder));
            // PropertyFill supplies the Required flag, the same pairing used in the other two
            // methods.
            UpdateRequired(Spec.GetPropertyValue<bool, bool>(ApPasswordText.PropertyFill));
            UpdateMinLength(Spec.GetPropertyValue<int, int>(ApPasswordText.PropertyMinLength));
            UpdateMaxLength(Spec.GetPropertyValue<int, int>(ApPasswordText.PropertyMaxLength));
        }
        #endregion

        #region Private Function
        /// <summary>
        /// Each setter assigns exactly one Data field and does no checking. A MinLength above
        /// MaxLength, a negative trigger count or a null pattern is stored unchanged.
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

        private void UpdatePosition(Size2D pos)
        {
            Data.LeftTopPosition = pos;
        }

        private void UpdateSize(Size2D si)
        {
            Data.WidthHeightSize = si;
        }

        private void UpdateClearTriggerCount(int count)
        {
            Data.ClearTriggerCount = count;
        }

        /// <summary>
        /// Receives the value of ApPasswordText.PropertyGetTextTriggerCount in both callers.
        /// </summary>
        private void UpdatePasswordTriggerCount(int count)
        {
            Data.PasswordTriggerCount = count;
        }
        /// <summary>
        /// Receives the value of ApPasswordText.PropertyAcceptEnterKeyTextUpdate and stores it as
        /// CanUpdateByEnterKey.
        /// </summary>
        private void UpdateTextByEnterKey(bool accept)
        {
            Data.CanUpdateByEnterKey = accept;
        }

        private void UpdateShowEyeIcon(bool show)
        {
            Data.ShowEyeIcon = show;
        }

        private void UpdatePattern(string pattern)
        {
            Data.Pattern = pattern;
        }

        private void UpdatePatternWarning(string warning)
        {
            Data.PatternWarning = warning;
        }

        private void UpdatePlaceholder(string placeholder)
        {
            Data.Placeholder = placeholder;
        }

        /// <summary>
        /// Receives the value of ApPasswordText.PropertyFill in both callers.
        /// </summary>
        private void UpdateRequired(bool required)
        {
            Data.Required = required;
        }

        private void UpdateMinLength(int length)
        {
            Data.MinLength = length;
        }

        private void UpdateMaxLength(int length)
        {
            Data.MaxLength = length;
        }
        #endregion
    }
}
