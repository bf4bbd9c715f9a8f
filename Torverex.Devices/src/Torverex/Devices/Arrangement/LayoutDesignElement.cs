/*
 * Abstract layout element with text, a comment and a width, height and depth. Each setter goes
 * through the base ChangeProperty, so its change event fires only when the stored value actually
 * changes. Width and height are clamped to the range 1 to int.MaxValue. A depth change is kept
 * only when the subclass reports CanResize3D. The constructor replaces an empty id with a new Guid
 * and sets the scale to 1 on every axis.
 */
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Serialization;
using System;

namespace Torverex.Devices.Arrangement {
    [DataContractInternal]
    public abstract class LayoutDesignElement : LayoutElement {
        /// <summary>
        /// Orders 6 and 7 sit between the base class's RotX (5) and ScaleX (8) in the serialized
        /// member order.
        /// </summary>
        [DataMemberInternal(Order = 6)]
        private string _text;

        [DataMemberInternal(Order = 7)]
        private string _comment;
        [DataMemberInternal(Order = 15)]
        protected double _width;
        [DataMemberInternal(Order = 16)]
        protected double _height;
        [DataMemberInternal(Order = 17)]
        protected double _depth;

        protected LayoutDesignElement(Layout layout, Guid id, string text, string comment, double posX = 0.0, double posY = 0.0, double posZ = 0.0, double rotZ = 0.0, double rotY = 0.0, double rotX = 0.0)
            : base(id == Guid.Empty ? Guid.NewGuid() : id, layout, posX, posY, posZ, rotZ, rotY, rotX) {
            this._text = text;
            this._comment = comment;
            // The base class leaves the scale fields at 0, so this sets them to 1 on every axis.
            this.ScaleX = 1;
            this.ScaleY = 1;
            this.ScaleZ = 1;
        }

        public event EventHandler<ValueChangedEventArgs<string>> TextChanged;

        public event EventHandler<ValueChangedEventArgs<string>> CommentChanged;

        public event EventHandler<ValueChangedEventArgs<double>> WidthChanged;

        public event EventHandler<ValueChangedEventArgs<double>> HeightChanged;

        public event EventHandler<ValueChangedEventArgs<double>> DepthChanged;

        public string Text {
            get {
                return this._text;
            }

            set {
                this.ChangeProperty(ref this._text, this.TextChanged, value);
            }
        }

        public string Comment {
            get {
                return this._comment;
            }

            set {
                this.ChangeProperty(ref this._comment, this.CommentChanged, value);
            }
        }

        /// <summary>
        /// Sealed as true, so no subclass can turn off 2D resizing.
        /// </summary>
        public sealed override bool CanResize2D {
            get {
                return true;
            }
        }

        public override double Width {
            get {
                return this._width;
            }

            set {
                // Example: 0.4 becomes 1 and 3e9 becomes 2147483647. Setting 0.5 while the width
                // is already 1 clamps to 1, so ChangeProperty sees no change and raises no event.
                double a = value;
                if (a < 1) {
                    a = 1;
                }
                else if (a > int.MaxValue) {
                    a = int.MaxValue;
                }

                this.ChangeProperty(ref this._width, this.WidthChanged, a);
            }
        }

        public override double Height {
            get {
                return this._height;
            }

            set {
                // Uses the same clamp as Width, and the event reports the clamped value rather
                // than the one the caller asked for.
                double a = value;
                if (a < 1) {
                    a = 1;
                }
                else if (a > int.MaxValue) {
                    a = int.MaxValue;
                }

                this.ChangeProperty(ref this._height, this.HeightChanged, a);
            }
        }

        public override double Depth {
            get {
                return this._depth;
            }

            set {
                // When the subclass cannot resize in 3D, the value is ignored without an error and
                // DepthChanged is not raised.
                if (this.CanResize3D) {
                    this.ChangeProperty(ref this._depth, this.DepthChanged, value);
                }
            }
        }

        protected override void Dispose(bool disposing) {
            // Writes the fields directly instead of going through the properties, so TextChanged
            // and CommentChanged are not raised during disposal.
            this._comment = string.Empty;
            this._text = string.Empty;
            base.Dispose(disposing);
        }
    }
}
