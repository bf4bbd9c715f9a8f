/*
 * Holds the serializable settings of a tab page: title text and colour, grid, work-area size,
 * background and page images, a background gradient and a list of item strings. The alignment and
 * style enums are not serialized themselves. Private string members carry them as enum names,
 * which are parsed back ignoring case. SetWorkArea and GetWorkAreaMode translate between
 * ApWorkAreaMode names of the form WorkArea, width, X, height and the stored Size2D. A size that
 * matches no member falls back to WorkAreaCustom. Ids is not a data member, so it is lost on
 * serialization, while Items is kept.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torverex.Content.ActionPad.Controls.Data
{
    /// <summary>
    /// Declares ObservableCollection&lt;string&gt; as a known type so the serializer can read and
    /// write the Items collection.
    /// </summary>
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<string>))]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ApTabData : ApBaseData
    {
        private string text;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        private ApColorGroup textColor;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApColorGroup TextColor
        {
            get { return this.textColor; }
            set { this.textColor = value; }
        }

        private ApGrid grid;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApGrid Grid
        {
            get { return this.grid; }
            set { this.grid = value; }
        }

        private Size2D workAreaPosition;

        /// <summary>
        /// Serialized under the key WorkArea rather than the property name, so stored data must use
        /// that key.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "WorkArea")]
        public Size2D WorkAreaPosition
        {
            get { return this.workAreaPosition; }
            set { this.workAreaPosition = value; }
        }

        private ApMedia backgroundMedia;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApMedia BackgroundMedia
        {
            get { return this.backgroundMedia; }
            set { this.backgroundMedia = value; }
        }

        private ApHorizontalAlignmentMode backgroundImageHAlignMode;

        public ApHorizontalAlignmentMode BackgroundImageHAlignMode
        {
            get { return this.backgroundImageHAlignMode; }
            set { this.backgroundImageHAlignMode = value; }
        }

        private ApVerticalAlignmentMode backgroundImageVAlignMode;

        public ApVerticalAlignmentMode BackgroundImageVAlignMode
        {
            get { return this.backgroundImageVAlignMode; }
            set { this.backgroundImageVAlignMode = value; }
        }

        private ApTabAlignmentMode backgroundImageStyleMode;

        public ApTabAlignmentMode BackgroundImageStyleMode
        {
            get { return this.backgroundImageStyleMode; }
            set { this.backgroundImageStyleMode = value; }
        }

        private ApColorGroup pageBackground;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApColorGroup PageBackground
        {
            get { return this.pageBackground; }
            set { this.pageBackground = value; }
        }

        private ApMedia pageMedia;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApMedia PageMedia
        {
            get { return this.pageMedia; }
            set { this.pageMedia = value; }
        }

        private ObservableCollection<string> items;

        /// <summary>
        /// Serialized under the lower-case key items.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "items")]
        public ObservableCollection<string> Items
        {
            get { return this.items; }
            set { this.items = value; }
        }

        /// <summary>
        /// Not a data member, so it is never written out; the constructor starts it as a new empty
        /// list.
        /// </summary>
        private List<string> ids;

        public List<string> Ids
        {
            get { return this.ids; }
            set { this.ids = value; }
        }

        /// <summary>
        /// Private data member carrying BackgroundImageHAlignMode as its enum name. The setter
        /// ignores case but throws on a null or unknown name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        private string BackgroundImageHAlign
        {
            get
            {
                return Enum.GetName(typeof(ApHorizontalAlignmentMode), this.BackgroundImageHAlignMode);
            }
            set
            {
                this.BackgroundImageHAlignMode = (ApHorizontalAlignmentMode)Enum.Parse(typeof(ApHorizontalAlignmentMode), value, true);
            }
        }

        /// <summary>
        /// Same name round trip for BackgroundImageVAlignMode.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        private string BackgroundImageVAlign
        {
            get
            {
                return Enum.GetName(typeof(ApVerticalAlignmentMode), this.BackgroundImageVAlignMode);
            }
            set
            {
                this.BackgroundImageVAlignMode = (ApVerticalAlignmentMode)Enum.Parse(typeof(ApVerticalAlignmentMode), value, true);
            }
        }

        /// <summary>
        /// Same name round trip for BackgroundImageStyleMode, using ApTabAlignmentMode names.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        private string BackgroundImageStyle
        {
            get
            {
                return Enum.GetName(typeof(ApTabAlignmentMode), this.BackgroundImageStyleMode);
            }
            set
            {
                this.BackgroundImageStyleMode = (ApTabAlignmentMode)Enum.Parse(typeof(ApTabAlignmentMode), value, true);
            }
        }

        public void SetWorkArea(ApWorkAreaMode waMode)
        {
            const string prefix = "WorkArea";

            // Strips the WorkArea prefix from the mode name and splits the rest on X. For example,
            // a member named WorkArea800X600 yields 800 and 600 for width and height.
            string[] areaXY = waMode.ToString().Replace(prefix, "").Split('X');

            // WorkAreaCustom leaves Custom, which has no X and so yields one part; in that case
            // WorkAreaPosition is left unchanged. A part that is not a number would make
            // Convert.ToInt32 throw.
            if(areaXY.Length > 1)
            {
                this.WorkAreaPosition = new Size2D(Convert.ToInt32(areaXY[0]), Convert.ToInt32(areaXY[1]));
            }
        }

        public ApWorkAreaMode GetWorkAreaMode()
        {
            Size2D workAreaPosition = this.WorkAreaPosition;

            // Rebuilds the mode name from the stored size. Convert.ToInt32 rounds fractional
            // dimensions to the nearest integer, so a width of 799.6 and a height of 600 give
            // WorkArea800X600.
            var comboKey = "WorkArea" + Convert.ToInt32(workAreaPosition.Width).ToString() + "X" + Convert.ToInt32(workAreaPosition.Height).ToString();

            // Enum.IsDefined matches the name exactly; any size without a matching member maps to
            // WorkAreaCustom.
            if(!Enum.IsDefined(typeof(ApWorkAreaMode), comboKey))
            {
                comboKey = ApWorkAreaMode.WorkAreaCustom.ToString();
            }

            return (ApWorkAreaMode)Enum.Parse(typeof(ApWorkAreaMode), comboKey, true);
        }

        public void SetBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            BackgroundMedia = new ApMedia(item);
        }

        public void SetPageIconPath(IMediaLibraryImageItemInternal item)
        {
            PageMedia = new ApMedia(item);
        }

        /// <summary>
        /// Unlike Grid and the colour groups, Background is not set by the constructor, so the
        /// first call creates its wrapper and later calls reuse it.
        /// </summary>
        public void SetBackground(ProPhotoGradient gradient)
        {
            if(Background == null)
            {
                Background = new ApGradient();
            }
            
            Background.Gradient = gradient;
        }

        private ApGradient background;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApGradient Background
        {
            get { return background; }
            set { background = value; }
        }

        /// <summary>
        /// Items, Ids, Grid and both colour groups start non-null; the media wrappers, Background
        /// and the work area keep their default values.
        /// </summary>
        public ApTabData() : base()
        {
            Items = new ObservableCollection<string>();
            this.Ids = new List<string>();
            Grid = new ApGrid();
            TextColor = new ApColorGroup();
            PageBackground = new ApColorGroup();
        }
    }
}
