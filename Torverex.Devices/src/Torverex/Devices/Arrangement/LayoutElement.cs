/*
 * Abstract base for items placed on a layout. It holds position, rotation, scale, lock and
 * visibility state, a fixed id and the owning Layout, and leaves size and resize ability to
 * subclasses. ChangeProperty is the shared helper that assigns a backing field and raises a
 * ValueChangedEventArgs only when the value changes. Dispose uses the standard pattern, with the
 * virtual Dispose(bool) as the hook for subclasses.
 */
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Serialization;
using System;

namespace Torverex.Devices.Arrangement {
    [DataContractInternal]
    public abstract class LayoutElement : IDisposable {
        /// <summary>
        /// Position, rotation, scale and lock are public fields, so writing them raises no change
        /// event.
        /// </summary>
        [DataMemberInternal(Order = 0)]
        public double PosX;
        [DataMemberInternal(Order = 1)]
        public double PosY;
        [DataMemberInternal(Order = 2)]
        public double PosZ;
        [DataMemberInternal(Order = 3)]
        public double RotZ;
        [DataMemberInternal(Order = 4)]
        public double RotY;
        [DataMemberInternal(Order = 5)]
        public double RotX;
        [DataMemberInternal(Order = 8)]
        public double ScaleX;
        [DataMemberInternal(Order = 9)]
        public double ScaleY;
        [DataMemberInternal(Order = 10)]
        public double ScaleZ;
        [DataMemberInternal(Order = 18)]
        public bool IsLocked;

        [DataMemberInternal(Order = 11)]
        private readonly Guid _id;
        [DataMemberInternal(Order = 12)]
        private readonly Layout _layout;
        [DataMemberInternal(Order = 13)]
        private bool _isVisible;
        [DataMemberInternal(Order = 14)]
        public abstract double Width { get; set; }
        [DataMemberInternal(Order = 15)]
        public abstract double Height { get; set; }
        [DataMemberInternal(Order = 16)]
        public abstract double Depth { get; set; }
        [DataMemberInternal(Order = 17)]
        public abstract bool CanResize2D { get; }


        /// <summary>
        /// A null layout throws before any field is set. The id is stored exactly as given.
        /// </summary>
        protected LayoutElement(Guid id, Layout layout, double posX = 0, double posY = 0, double posZ = 0, double rotZ = 0, double rotY = 0, double rotX = 0) {
            if (layout == null) {
                throw new ArgumentNullException(nameof(layout));
            }

            this._id = id;
            this._layout = layout;
            this.PosX = posX;
            this.PosY = posY;
            this.PosZ = posZ;
            this.RotZ = rotZ;
            this.RotY = rotY;
            this.RotX = rotX;
            // New elements start visible. The scale fields are not set here.
            this.IsVisible = true;
        }

        public bool IsVisible {
            get {
                return this._isVisible;
            }

            set
            {
                this._isVisible = value;
            }
        }
        public Guid Id {
            get {
                return this._id;
            }
        }
        public Layout Layout {
            get {
                return this._layout;
            }
        }

        [DataMemberInternal(Order = 20)]
        public abstract bool CanResize3D { get; }

        protected void ChangeProperty<TValueType>(ref TValueType target, EventHandler<ValueChangedEventArgs<TValueType>> handler,
            TValueType newValue) {
            var oldValue = target;

            // For reference types, a null new value always counts as a change and raises the
            // event, even when the field is already null. Non-null values are compared with
            // Equals, so setting "a" over "a" raises nothing.
            if (newValue == null || !newValue.Equals(target)) {
                target = newValue;
                // The handler arrives as a parameter, so the null check and the call use the same
                // delegate.
                if (handler != null) {
                    handler(this, new ValueChangedEventArgs<TValueType>(oldValue, newValue));
                }
            }
        }

        /// <summary>
        /// Does nothing here. LayoutDesignElement overrides it to clear its strings before calling
        /// this method.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
