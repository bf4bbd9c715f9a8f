/*
 * Models a text label placed in a layout, extending LayoutDesignElement with typography, color and
 * alignment settings. Both constructors pass position and rotation to the base, then set the same
 * defaults and store width and height with zero depth. Each property setter routes its backing
 * field, the new value and a dedicated change event through the base class ChangeProperty method,
 * so listeners subscribe per property. FontSize also clamps its input before that call, and
 * CanResize3D reports false to keep the label flat.
 */
using System;
using Torverex.Base.Data.Arrangement;
using Torverex.Contracts;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Scripting.Compatibility;

namespace Torverex.Devices.Arrangement
{
    public class LayoutLabel : LayoutDesignElement
    {
        private ProPhotoColor backgroundColor;
        private string font;
        private double fontSize;
        private FontStretch fontStretch;
        private FontStyle fontStyle;
        private FontWeight fontWeight;
        private ProPhotoColor foregroundColor;
        private HorizontalAlignment horizontalAlignment;
        private VerticalAlignment verticalAlignment;

        #region Ctor

        /// <summary>
        /// Creates a label with a newly generated Guid as its id; position and rotation default to
        /// zero, so a label built from only its size sits at the origin, unrotated.
        /// </summary>
        public LayoutLabel(Layout layout, string text, string comment, double width, double height,
            double posX = 0.0,
            double posY = 0.0,
            double posZ = 0.0,
            double rotZ = 0.0,
            double rotY = 0.0,
            double rotX = 0.0)

            : base(layout, System.Guid.NewGuid(), text, comment, posX, posY, posZ, rotZ, rotY, rotX)
        {
            // These defaults are repeated in the other constructor, so a change here has to be
            // made there as well for both ways of creating a label to start out the same.
            this.font = A.LFD.K(88143);
            this.fontStyle = FontStyle.Normal;
            this.fontWeight = FontWeight.Normal;
            this.fontStretch = FontStretch.Medium;
            this.foregroundColor = ProPhotoColors.Black;
            this.backgroundColor = ProPhotoColors.White;
            // An alpha of 0 makes the default white background fully transparent, so only the
            // black text shows until BackgroundColor is set.
            this.backgroundColor.A = 0.0f;

            this._width = width;
            this._height = height;
            // Depth stays 0 because a label is flat, which matches CanResize3D returning false.
            this._depth = 0;
        }

        /// <summary>
        /// Same as the other constructor, except the id comes from the caller instead of
        /// Guid.NewGuid, so the element can keep a known identity.
        /// </summary>
        public LayoutLabel(Layout layout, string text, string comment, double width, double height, Guid id,
            double posX = 0.0,
            double posY = 0.0,
            double posZ = 0.0,
            double rotZ = 0.0,
            double rotY = 0.0,
            double rotX = 0.0)
            : base(layout, id, text, comment, posX, posY, posZ, rotZ, rotY, rotX)
        {
            this.font = A.LFD.K(88143);
            this.fontStyle = FontStyle.Normal;
            this.fontWeight = FontWeight.Normal;
            this.fontStretch = FontStretch.Medium;
            this.foregroundColor = ProPhotoColors.Black;
            this.backgroundColor = ProPhotoColors.White;
            this.backgroundColor.A = 0.0f;

            this._width = width;
            this._height = height;
            this._depth = 0;
        }

        #endregion

        #region Events

        /// <summary>
        /// Each event below carries ValueChangedEventArgs typed to its property and is passed to
        /// ChangeProperty by the matching setter.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<double>> FontSizeChanged;

        public event EventHandler<ValueChangedEventArgs<HorizontalAlignment>> HorizontalAlignmentChanged;

        public event EventHandler<ValueChangedEventArgs<VerticalAlignment>> VerticalAlignmentChanged;

        public event EventHandler<ValueChangedEventArgs<ProPhotoColor>> ForegroundColorChanged;

        public event EventHandler<ValueChangedEventArgs<ProPhotoColor>> BackgroundColorChanged;

        public event EventHandler<ValueChangedEventArgs<string>> FontChanged;

        public event EventHandler<ValueChangedEventArgs<FontStretch>> FontStretchChanged;

        public event EventHandler<ValueChangedEventArgs<FontStyle>> FontStyleChanged;

        public event EventHandler<ValueChangedEventArgs<FontWeight>> FontWeightChanged;

        #endregion

        #region Properties

        public double FontSize
        {
            get
            {
                return this.fontSize;
            }
            set
            {
                // Clamps the value to the range 1 to 32767 before storing it: setting 0.5 stores
                // 1, setting 40000 stores 32767, and values inside the range pass unchanged.
                if (value < 1)
                    value = 1;
                if (value > 32767)
                    value = 32767;
                // The field is passed by ref so that ChangeProperty can write the clamped value
                // and involve FontSizeChanged with it.
                this.ChangeProperty(ref this.fontSize, this.FontSizeChanged, value);
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                return this.horizontalAlignment;
            }
            set
            {
                // Like the other setters without clamping, any value of the type is handed on as
                // given; only FontSize limits its input.
                this.ChangeProperty(ref this.horizontalAlignment, this.HorizontalAlignmentChanged, value);
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get
            {
                return this.verticalAlignment;
            }
            set
            {
                this.ChangeProperty(ref this.verticalAlignment, this.VerticalAlignmentChanged, value);
            }
        }

        public ProPhotoColor ForegroundColor
        {
            get
            {
                return this.foregroundColor;
            }
            set
            {
                this.ChangeProperty(ref this.foregroundColor, this.ForegroundColorChanged, value);
            }
        }

        public ProPhotoColor BackgroundColor
        {
            get
            {
                return this.backgroundColor;
            }
            set
            {
                this.ChangeProperty(ref this.backgroundColor, this.BackgroundColorChanged, value);
            }
        }

        public string Font
        {
            get
            {
                return this.font;
            }
            set
            {
                // The font is a plain string, so no check here ties it to an installed font
                // family; whatever is assigned is stored.
                this.ChangeProperty(ref this.font, this.FontChanged, value);
            }
        }

        public FontStretch FontStretch
        {
            get
            {
                return this.fontStretch;
            }
            set
            {
                this.ChangeProperty(ref this.fontStretch, this.FontStretchChanged, value);
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                return this.fontStyle;
            }
            set
            {
                this.ChangeProperty(ref this.fontStyle, this.FontStyleChanged, value);
            }
        }

        public FontWeight FontWeight
        {
            get
            {
                return this.fontWeight;
            }
            set
            {
                this.ChangeProperty(ref this.fontWeight, this.FontWeightChanged, value);
            }
        }

        #endregion

        #region IDesignElement<ILayoutElement> Members

        /// <summary>
        /// Overrides the base answer so that anything querying this element sees it as not
        /// resizable in three dimensions, which keeps _depth at the 0 set by the constructors.
        /// </summary>
        public override bool CanResize3D
        {
            get
            {
                // Do not allow resizing in Z-dimension
                return (false);
            }
        }

        #endregion
    }
}
