/*
 * Holds the serializable settings of a slider control: value range, step, default and external
 * value, track and thumb looks, and background and thumb images. As a data contract, only members
 * marked as data members are serialized. The public OrientationMode and ShapeMode enums are not
 * marked. They travel through the private Orientation and Shape string members instead, which
 * write the enum name and parse it back ignoring case. The constructor creates both trackbar
 * gradients. The Set methods wrap media-library items, gradients and colors in the Ap wrapper
 * types, and create a missing wrapper first.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;
using System;

namespace Torverex.Content.ActionPad.Controls.Data
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ApSliderData : ApRectData
    {
        /// <summary>
        /// Not serialized itself; it is persisted through the Orientation string member.
        /// </summary>
        private ApSliderOrientationMode orientationMode;

        public ApSliderOrientationMode OrientationMode
        {
            get { return this.orientationMode; }
            set { this.orientationMode = value; }
        }

        private ApGradient trackbarBackground;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApGradient TrackbarBackground
        {
            get { return this.trackbarBackground; }
            set { this.trackbarBackground = value; }
        }

        private ApGradient trackbarHighlight;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApGradient TrackbarHighlight
        {
            get { return this.trackbarHighlight; }
            set { this.trackbarHighlight = value; }
        }

        private string actionKey;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ActionKey
        {
            get { return this.actionKey; }
            set { this.actionKey = value; }
        }

        private double defaultValue;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double DefaultValue
        {
            get { return this.defaultValue; }
            set { this.defaultValue = value; }
        }

        private double externalValue;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double ExternalValue
        {
            get { return this.externalValue; }
            set { this.externalValue = value; }
        }

        private bool lastValueFromExternal;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool LastValueFromExternal
        {
            get { return this.lastValueFromExternal; }
            set { this.lastValueFromExternal = value; }
        }

        /// <summary>
        /// Nothing here keeps MinValue below MaxValue or StepValue above zero; each value is stored
        /// exactly as given.
        /// </summary>
        private double minValue;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double MinValue
        {
            get { return this.minValue; }
            set { this.minValue = value; }
        }

        private double maxValue;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double MaxValue
        {
            get { return this.maxValue; }
            set { this.maxValue = value; }
        }

        private double stepValue;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double StepValue
        {
            get { return this.stepValue; }
            set { this.stepValue = value; }
        }

        private ApMedia backgroundMedia;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApMedia BackgroundMedia
        {
            get { return this.backgroundMedia; }
            set { this.backgroundMedia = value; }
        }

        private ApMedia thumbMedia;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApMedia ThumbMedia
        {
            get { return this.thumbMedia; }
            set { this.thumbMedia = value; }
        }

        private bool isTrackBarVisible;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsTrackBarVisible
        {
            get { return this.isTrackBarVisible; }
            set { this.isTrackBarVisible = value; }
        }

        private ApColor thumbColor;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApColor ThumbColor
        {
            get { return this.thumbColor; }
            set { this.thumbColor = value; }
        }

        private int trackWidth;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TrackWidth
        {
            get { return this.trackWidth; }
            set { this.trackWidth = value; }
        }

        /// <summary>
        /// Private data member that carries OrientationMode as its enum member name. Enum.GetName
        /// returns null for a value that matches no defined member. Enum.Parse ignores case but
        /// throws on a null or unknown name, so stored data must hold a name of
        /// ApSliderOrientationMode.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        private string Orientation
        {
            get
            {
                return Enum.GetName(typeof(ApSliderOrientationMode), this.OrientationMode);
            }
            set
            {
                this.OrientationMode = (ApSliderOrientationMode)Enum.Parse(typeof(ApSliderOrientationMode), value, true);
            }
        }

        /// <summary>
        /// Like OrientationMode, it is not serialized itself but is carried by the Shape string
        /// member.
        /// </summary>
        private ApSliderShapeMode shapeMode;
        public ApSliderShapeMode ShapeMode
        {
            get { return this.shapeMode; }
            set { this.shapeMode = value; }
        }

        /// <summary>
        /// Same name round trip as Orientation, applied to ShapeMode, with the same exception on a
        /// null or unknown name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        private string Shape
        {
            get
            {
                return Enum.GetName(typeof(ApSliderShapeMode), this.ShapeMode);
            }
            set
            {
                this.ShapeMode = (ApSliderShapeMode)Enum.Parse(typeof(ApSliderShapeMode), value, true);
            }
        }

        /// <summary>
        /// Both trackbar gradients start non-null, while ThumbColor and both media wrappers start
        /// null. DataContract deserialization does not run this constructor, so the null checks in
        /// the Set methods still matter for objects read back from data.
        /// </summary>
        public ApSliderData() :
                base()
        {
            TrackbarBackground = new ApGradient();
            TrackbarHighlight = new ApGradient();
        }

        /// <summary>
        /// Each call replaces any earlier background media with a new wrapper around the given
        /// item.
        /// </summary>
        public void SetBackgroundImage(IMediaLibraryImageItemInternal item)
        {
            BackgroundMedia = new ApMedia(item);
        }

        public void SetThumbImage(IMediaLibraryImageItemInternal item)
        {
            ThumbMedia = new ApMedia(item);
        }

        /// <summary>
        /// Creates the gradient wrapper only if it is missing and then assigns the gradient. Later
        /// calls reuse the same ApGradient instance, so it holds the latest gradient.
        /// </summary>
        public void SetTrackbarBackground(ProPhotoGradient gradient)
        {
            if (this.TrackbarBackground == null)
            {
                this.TrackbarBackground = new ApGradient();
            }

            this.TrackbarBackground.Gradient = gradient;
        }

        public void SetTrackbarHighlight(ProPhotoGradient gradient)
        {
            if (this.TrackbarHighlight == null)
            {
                this.TrackbarHighlight = new ApGradient();
            }

            this.TrackbarHighlight.Gradient = gradient;
        }

        /// <summary>
        /// ThumbColor starts null, so the first call creates its ApColor wrapper; later calls only
        /// replace the color inside it.
        /// </summary>
        public void SetThumbColor(ProPhotoColor color)
        {
            if (this.ThumbColor == null)
            {
                this.ThumbColor = new ApColor();
            }

            this.ThumbColor.Color = color;
        }
    }
}
