/*
 * Keeps a tab's ApTabData in step with its design-time property grid, in both directions.
 * UpdatePropertyFromJson replaces Data with a deserialized object and pushes each of its fields
 * back into Spec. OnPropertyChanged sends a single edited property to a private Update method that
 * writes into Data, then fires a content-updated notification with the tab's ID, Json and parent
 * ID. LoadDefaultProperty runs every Update method once, using Spec's current values. Data must
 * already exist before either of the last two runs, because every Update method writes through it.
 */
using System.Linq;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    /// <summary>
    /// View model for one action pad tab; the generic base argument ties Data to ApTabData, which
    /// the private Update methods below modify in place.
    /// </summary>
    class ApTabViewModel : ApBaseViewModel<ApTabData>
    {
        /// <summary>
        /// ApTabViewModel constructor
        /// </summary>
        /// <param name="designTimeContentObject">DesignTimeContentObject</param>
        /// <param name="actionPadPropertyControl">IactionPadPropertyControl</param>
        /// <param name="mediaManager">MediaManager</param>
        public ApTabViewModel(DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
            : base(designTimeContentObject, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// Update JSON representation of ApTabData object. This JSON is being written to the PXML during save.
        /// If the properties are valid. This function also updates the ApTabData object from JSON.
        /// </summary>
        /// <param name="json">The JSON representation of ApTabData object</param>
        public override void UpdatePropertyFromJson(string json)
        {
            // Base handling runs before Data is swapped, so the base still sees the old data
            // object.
            base.UpdatePropertyFromJson(json);

            // update data object from json
            ApTabData tabData = JsonHelper.Deserialize<ApTabData>(json);
            // Data is replaced as a whole, not merged. Any field absent from the JSON takes
            // whatever value deserialization gives it, and later Update calls write into this new
            // instance.
            Data = tabData;
            // Each field is copied into Spec so the grid shows the loaded values. Each color state
            // contributes only its Color member, for example TextColor.Active.Color for the active
            // text color.
            Spec.SetPropertyValue(ApTab.PropertyText, tabData.Text);
            Spec.SetPropertyValue(ApTab.PropertyTextColor, tabData.TextColor.Active.Color);
            Spec.SetPropertyValue(ApTab.PropertyTextColorInactive, tabData.TextColor.Inactive.Color);
            Spec.SetPropertyValue(ApTab.PropertyTextColorHover, tabData.TextColor.Hover.Color);
            Spec.SetPropertyValue(ApTab.PropertyPageBackgroundColorActive, tabData.PageBackground.Active.Color);
            Spec.SetPropertyValue(ApTab.PropertyPageBackgroundColorInactive, tabData.PageBackground.Inactive.Color);
            Spec.SetPropertyValue(ApTab.PropertyPageBackgroundColorHover, tabData.PageBackground.Hover.Color);
            // The work area mode is read through GetWorkAreaMode rather than a stored field,
            // mirroring SetWorkArea in UpdateWorkarea, while the custom size is copied straight
            // from WorkAreaPosition.
            Spec.SetPropertyValue(ApTab.PropertyWorkArea, tabData.GetWorkAreaMode());
            Spec.SetPropertyValue(ApTab.PropertyWorkAreaCustom, tabData.WorkAreaPosition);
            Spec.SetPropertyValue(ApTab.PropertyBackground, tabData.Background.Gradient);
            Spec.SetPropertyValue(ApTab.PropertyBackgroundImageHAlign, tabData.BackgroundImageHAlignMode);
            Spec.SetPropertyValue(ApTab.PropertyBackgroundImageVAlign, tabData.BackgroundImageVAlignMode);
            Spec.SetPropertyValue(ApTab.PropertyBackgroundImageStyle, tabData.BackgroundImageStyleMode);
            // Image properties go through UpdateImageProperty with the media's path and ID instead
            // of SetPropertyValue; the grid reads them back as IMediaLibraryImageItemInternal
            // values.
            UpdateImageProperty(Spec.GetProperty(ApTab.PropertyBackgroundImage), tabData.BackgroundMedia.Path, tabData.BackgroundMedia.ID);
            UpdateImageProperty(Spec.GetProperty(ApTab.PropertyPageIcon), tabData.PageMedia.Path, tabData.PageMedia.ID);
            // Grid settings use ApGridSettings keys but live on the same Spec as the tab keys.
            Spec.SetPropertyValue(ApGridSettings.PropertyShowGrid, tabData.Grid.Show);
            Spec.SetPropertyValue(ApGridSettings.PropertySnapToGrid, tabData.Grid.Snap);
            Spec.SetPropertyValue(ApGridSettings.PropertyGridWidth, tabData.Grid.Width);
            Spec.SetPropertyValue(ApGridSettings.PropertyGridHeight, tabData.Grid.Height);
        }

        /// <summary>
        /// OnPropertyChanged event handler
        /// </summary>
        /// <param name="property">DesignTimeProperty</param>
        protected override void OnPropertyChanged(DesignTimeProperty property)
        {
            // Base handling runs first, then at most one branch below matches.
            base.OnPropertyChanged(property);
            // Each branch compares Description with a static property key and casts to the
            // DesignTimeProperty type holding that key's value. If the cast type differs from the
            // property's real value type, the as cast gives null and reading Value throws.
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
                // The content identifier feeds ActionPadID, which is separate from the tab's own
                // ID set by the ApBasic.PropertyId branch.
                UpdateActionPadId((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == BaseContentClass.PropertyDisplayName)
            {
                UpdateActionPadDisplayName((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == ApTab.PropertyText)
            {
                UpdateText((property as DesignTimeProperty<string>).Value);
            }
            else if (property.Description == ApTab.PropertyTextColor)
            {
                UpdateTextColor((property as DesignTimeProperty<ProPhotoColor>).Value);
            }
            else if (property.Description == ApTab.PropertyTextColorHover)
            {
                UpdateTextColorHover((property as DesignTimeProperty<ProPhotoColor>).Value);
            }
            else if (property.Description == ApTab.PropertyTextColorInactive)
            {
                UpdateTextColorInactive((property as DesignTimeProperty<ProPhotoColor>).Value);
            }
            else if (property.Description == ApTab.PropertyPageBackgroundColorActive)
            {
                UpdatePageBackgroundColorActive((property as DesignTimeProperty<ProPhotoColor>).Value);
            }
            else if (property.Description == ApTab.PropertyPageBackgroundColorInactive)
            {
                UpdatePageBackgroundColorInactive((property as DesignTimeProperty<ProPhotoColor>).Value);
            }
            else if (property.Description == ApTab.PropertyPageBackgroundColorHover)
            {
                UpdatePageBackgroundColorHover((property as DesignTimeProperty<ProPhotoColor>).Value);
            }
            else if (property.Description == ApTab.PropertyPageIcon)
            {
                // The page icon arrives as a media library item and goes to Data.SetPageIconPath,
                // not to a plain path field.
                UpdatePageIconPath((property as DesignTimeProperty<IMediaLibraryImageItemInternal>).Value);
            }
            else if (property.Description == ApTab.PropertyWorkArea)
            {
                UpdateWorkarea((property as DesignTimeProperty<ApWorkAreaMode>).Value);
            }
            else if (property.Description == ApTab.PropertyWorkAreaCustom)
            {
                // The custom work area is a Size2D and is stored as is in WorkAreaPosition.
                UpdateWorkareaCustom((property as DesignTimeProperty<Size2D>).Value);
            }
            else if (property.Description == ApTab.PropertyBackground)
            {
                UpdateBackground((property as DesignTimeProperty<ProPhotoGradient>).Value);
            }
            else if (property.Description == ApTab.PropertyBackgroundImage)
            {
                UpdateBackgroundImage((property as DesignTimeProperty<IMediaLibraryImageItemInternal>).Value);
            }
            else if (property.Description == ApTab.PropertyBackgroundImageHAlign)
            {
                UpdateBackgroundImageHAlign((property as DesignTimeProperty<ApHorizontalAlignmentMode>).Value);
            }
            else if (property.Description == ApTab.PropertyBackgroundImageStyle)
            {
                // The image style property carries an ApTabAlignmentMode, unlike the horizontal
                // and vertical branches, which use their own alignment enums.
                UpdateBackgroundImageStyle((property as DesignTimeProperty<ApTabAlignmentMode>).Value);
            }
            else if (property.Description == ApTab.PropertyBackgroundImageVAlign)
            {
                UpdateBackgroundImageVAlign((property as DesignTimeProperty<ApVerticalAlignmentMode>).Value);
            }
            else if (property.Description == ApGridSettings.PropertyShowGrid)
            {
                UpdateShowGrid((property as DesignTimeProperty<bool>).Value);
            }
            else if (property.Description == ApGridSettings.PropertySnapToGrid)
            {
                UpdateSnapToGrid((property as DesignTimeProperty<bool>).Value);
            }
            else if (property.Description == ApGridSettings.PropertyGridWidth)
            {
                UpdateGridWidth((property as DesignTimeProperty<int>).Value);
            }
            else if (property.Description == ApGridSettings.PropertyGridHeight)
            {
                UpdateGridHeight((property as DesignTimeProperty<int>).Value);
            }

            // This runs after every change, including properties that match no branch, so
            // listeners always get the current Json together with Data.ID and Data.ParentID.
            FireApScriptContentUpdated(Data.ID, Json, Data.ParentID);
        }

        /// <summary>
        /// Function to set default value on the PropertyGrid that will be used in this ApTabViewModel object.
        /// </summary>
        protected override void LoadDefaultProperty()
        {
            // Base defaults load first, so Spec holds its values before they are read below.
            base.LoadDefaultProperty();

            // Each call copies one Spec value into Data through the same Update method
            // OnPropertyChanged uses. The calls write separate members of Data, so grid height
            // coming before width has no effect on the result.
            UpdateId(Spec.GetPropertyValue(ApBasic.PropertyId));
            UpdateParentId(Spec.GetPropertyValue(ApBasic.PropertyParentId));
            UpdateTag(Spec.GetPropertyValue(ApBasic.PropertyTag));
            UpdateActionPadDisplayName(Spec.GetPropertyValue(BaseContentClass.PropertyDisplayName));
            UpdateActionPadId(Spec.GetPropertyValue(BaseContentClass.PropertyIdentifier));
            UpdateText(Spec.GetPropertyValue(ApTab.PropertyText));
            UpdateTextColor(Spec.GetPropertyValue(ApTab.PropertyTextColor));
            UpdateTextColorHover(Spec.GetPropertyValue(ApTab.PropertyTextColorHover));
            UpdateTextColorInactive(Spec.GetPropertyValue(ApTab.PropertyTextColorInactive));
            UpdatePageBackgroundColorActive(Spec.GetPropertyValue(ApTab.PropertyPageBackgroundColorActive));
            UpdatePageBackgroundColorInactive(Spec.GetPropertyValue(ApTab.PropertyPageBackgroundColorInactive));
            UpdatePageBackgroundColorHover(Spec.GetPropertyValue(ApTab.PropertyPageBackgroundColorHover));
            UpdatePageIconPath(Spec.GetPropertyValue(ApTab.PropertyPageIcon));
            UpdateWorkarea(Spec.GetPropertyValue(ApTab.PropertyWorkArea));
            UpdateWorkareaCustom(Spec.GetPropertyValue(ApTab.PropertyWorkAreaCustom));
            UpdateBackground(Spec.GetPropertyValue(ApTab.PropertyBackground));
            UpdateBackgroundImage(Spec.GetPropertyValue(ApTab.PropertyBackgroundImage));
            UpdateBackgroundImageHAlign(Spec.GetPropertyValue(ApTab.PropertyBackgroundImageHAlign));
            UpdateBackgroundImageStyle(Spec.GetPropertyValue(ApTab.PropertyBackgroundImageStyle));
            UpdateBackgroundImageVAlign(Spec.GetPropertyValue(ApTab.PropertyBackgroundImageVAlign));
            UpdateShowGrid(Spec.GetPropertyValue(ApGridSettings.PropertyShowGrid));
            UpdateSnapToGrid(Spec.GetPropertyValue(ApGridSettings.PropertySnapToGrid));
            UpdateGridHeight(Spec.GetPropertyValue(ApGridSettings.PropertyGridHeight));
            UpdateGridWidth(Spec.GetPropertyValue(ApGridSettings.PropertyGridWidth));
        }

        private void UpdateId(string id)
        {
            // ID is one of the three values passed to FireApScriptContentUpdated after each
            // change.
            Data.ID = id;
        }

        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
        }

        private void UpdateParentId(string id)
        {
            // ParentID is also passed on each content-updated notification.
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

        private void UpdateBackground(ProPhotoGradient crGradient)
        {
            // The gradient goes through SetBackground, and UpdatePropertyFromJson reads it back as
            // Background.Gradient.
            Data.SetBackground(crGradient);
        }

        private void UpdateBackgroundImageHAlign(ApHorizontalAlignmentMode mode)
        {
            // The three image layout values are plain enum fields, copied back into Spec one to
            // one.
            Data.BackgroundImageHAlignMode = mode;
        }

        private void UpdateBackgroundImageStyle(ApTabAlignmentMode mode)
        {
            Data.BackgroundImageStyleMode = mode;
        }

        private void UpdateBackgroundImageVAlign(ApVerticalAlignmentMode mode)
        {
            Data.BackgroundImageVAlignMode = mode;
        }

        private void UpdateBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            // SetBackgroundImage takes the whole media item, and the JSON side exposes it again as
            // BackgroundMedia.Path and ID.
            Data.SetBackgroundImage(item);
        }

        private void UpdateText(string text)
        {
            Data.Text = text;
        }

        private void UpdateTextColor(ProPhotoColor crColor)
        {
            // TextColor keeps separate active, hover and inactive states; these three methods each
            // set one state, and UpdatePropertyFromJson reads each back through its Color member.
            Data.TextColor.SetActive(crColor);
        }

        private void UpdateTextColorHover(ProPhotoColor crColor)
        {
            Data.TextColor.SetHover(crColor);
        }

        private void UpdateTextColorInactive(ProPhotoColor crColor)
        {
            Data.TextColor.SetInactive(crColor);
        }

        private void UpdatePageBackgroundColorActive(ProPhotoColor crColor)
        {
            // PageBackground keeps the same three states as TextColor, each set by its own method.
            Data.PageBackground.SetActive(crColor);
        }

        private void UpdatePageBackgroundColorInactive(ProPhotoColor crColor)
        {
            Data.PageBackground.SetInactive(crColor);
        }

        private void UpdatePageBackgroundColorHover(ProPhotoColor crColor)
        {
            Data.PageBackground.SetHover(crColor);
        }

        private void UpdatePageIconPath(IMediaLibraryImageItemInternal item)
        {
            Data.SetPageIconPath(item);
        }

        private void UpdateWorkarea(ApWorkAreaMode waMode)
        {
            // The mode goes through SetWorkArea, and GetWorkAreaMode reads it back when JSON is
            // loaded.
            Data.SetWorkArea(waMode);
        }

        private void UpdateWorkareaCustom(Size2D si)
        {
            // WorkAreaPosition holds the custom work area size and has no link to the mode here.
            Data.WorkAreaPosition = si;
        }

        private void UpdateShowGrid(bool bShow)
        {
            // Grid show and snap flags are stored directly on Data.Grid.
            Data.Grid.Show = bShow;
        }

        private void UpdateSnapToGrid(bool bSnap)
        {
            Data.Grid.Snap = bSnap;
        }

        private void UpdateGridWidth(int width)
        {
            // The width is stored as given, with no range check in this method.
            Data.Grid.Width = width;
        }

        private void UpdateGridHeight(int height)
        {
            // The height is stored as given, like the width.
            Data.Grid.Height = height;
        }
    }
}
