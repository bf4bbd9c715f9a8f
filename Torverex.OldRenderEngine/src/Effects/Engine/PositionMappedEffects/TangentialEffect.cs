namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
    using System;
    using System.Collections.Generic;
    using A;
    using Torverex.Content.Model;
    using Torverex.Contracts.Internal.Utils;
    using Torverex.Content.Model.PositionMappedEffects;
    using Torverex.OldRenderEngine.Effects.Engine;
    using Torverex.Scripting.Compatibility;

    /// <summary>
    /// Represents a tangential effect.
    /// </summary>
    /// <typeparam name="TValueType">The type of the values to effect.</typeparam>
    internal sealed class TangentialEffect<TValueType> : RenderEffectImpl<Vector2D, TValueType>
    {
        #region Fields

        /// <summary>
        /// Locker object.
        /// </summary>
		private readonly object syncRoot;

        /// <summary>
        /// Last value of the cycles property.
        /// </summary>
        private double cycles;

        /// <summary>
        /// Current nested effect.
        /// </summary>
        private IRenderEffect<double, TValueType> nestedEffect;

        /// <summary>
        /// Indicates whether the outer part of the circle will filled or not.
        /// </summary>
        private bool fillExterior;

        /// <summary>
        /// The positions mapped from target space to runtime space.
        /// </summary>
        private double[] mappedPositions;

        /// <summary>
        /// Indicates whether the position mapping is valid.
        /// </summary>
        private bool isMappingValid;

        /// <summary>
        /// The positions last given for mapping.
        /// </summary>
		private Vector2D[] positions;

        /// <summary>
        /// Buffer holding the mapped target positions given to the wrapped effect.
        /// </summary>
        private double[] targetPositions;

        /// <summary>
        /// Nested effect prepared for the current render pass.
        /// </summary>
        private IRenderEffect<double, TValueType> preparedEffect;

        /// <summary>
        /// Current size ratio used for the mapping.
        /// </summary>
        private double sizeRatio;

        #endregion

        #region Constructor

		/// <summary>
		/// Constructor. (used during construction of this effect instance)
		/// </summary>
		/// <param name="owner">Reference of the content instance that owns the content.</param>
		/// <param name="type">Specifies the type of the content object.</param>
		/// <param name="id">Globally unique id.</param>
        /// <param name="bufferManager">Manager of the value buffers.</param>
        /// <param name="designTimeObjectIdentificator">Design time object identifier.</param>
        public TangentialEffect(RuntimeContent owner, ContentObjectType type, System.Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {
            // The lock guards the mapping arrays and nested effect between property changes and
            // preparation.
            this.syncRoot = new object();
            // Cycles and fill mode are read from their initial property values so the first
            // mapping uses them.
            this.cycles = this.GetPropertyValue<double, double>((ContentObjectPropertyDescriptor<double, double>)TangentialEffect.PropertyCycles);
            this.fillExterior = this.GetPropertyValue<bool, bool>((ContentObjectPropertyDescriptor<bool, bool>)TangentialEffect.PropertyFillExterior);
        }
        #endregion

        #region Effect
        /// <summary>
        /// Prepares the effect for rendering.
		/// Updates the target positions of the nested effect and calls 'Prepare' on it.
		/// </summary>
		/// <param name="time">Specifies the playback time.</param>
		/// <param name="length">Specifies the duration of the playback.</param>
		public override unsafe void Prepare(long time, long length)
        {
            // State is read under the same lock that property changes use.
            lock (this.syncRoot)
            {
                // Fill and ratio changes only mark the mapping stale; it is rebuilt here.
                if (!this.isMappingValid)
                {
                    this.UpdateMapping(this.positions);
                    this.isMappingValid = true;
                }

                // The nested effect is snapshotted so Render and AfterUpdate use the same
                // instance.
                this.preparedEffect = this.nestedEffect;
                if (this.preparedEffect != null)
                {
                    // Released in AfterUpdate; the two calls must stay paired.
                    this.preparedEffect.AddReference();

                    int num = this.mappedPositions.Length;
                    if (this.targetPositions == null || this.targetPositions.Length != num)
                    {
                        this.targetPositions = new double[num];
                    }

                    // With zero cycles the offset stays 0 and there is no rotation.
                    double num2 = 0.0;
                    double num3 = this.cycles;
                    int num4 = Math.Sign(num3);
                    if (num4 != -1)
                    {
                        if (num4 == 1)
                        {
                            // For example 2 cycles at time 1 of length 4 gives an offset of 0.5.
                            num2 = num3 * (double)time / (double)length % 1.0;
                        }
                    }
                    else
                    {
                        // Negative cycles reverse the direction, counting down from 1.
                        num2 = 1.0 - -num3 * (double)time / (double)length % 1.0;
                    }

                    fixed (double* ptr = this.targetPositions)
                    {
                        fixed (double* ptr2 = this.mappedPositions)
                        {
                            for (int i = 0; i < num; i++)
                            {
                                // NaN marks a position outside the circle; its target slot is left
                                // unchanged, and Render blanks that channel.
                                if (!Double.IsNaN(ptr2[i]))
                                {
                                    ptr[i] = (ptr2[i] + num2) % 1.0;
                                }
                            }
                        }
                    }

                    // Target positions must be updated before the nested Prepare.
                    this.preparedEffect.UpdateTargetPositions(this.targetPositions);
                    this.preparedEffect.Prepare(time, length);
                }
            }
        }

        /// <summary>
        /// Releases any resources used.
		/// </summary>
        public override void AfterUpdate()
        {
            // Balances the AddReference taken in Prepare.
            RuntimeContentObject.SafeRelease(this.preparedEffect);
            base.AfterUpdate();
        }

        /// <summary>
		/// Renders an effect into this effect's channel range.
		/// </summary>
		/// <param name="time">Specifies the playback time.</param>
		/// <param name="length">Specifies the duration of the playback.</param>
        /// <param name="startChannel">The channel in which to stick the first channel of the rendered effect, does not affect the storage location.</param>
        /// <param name="channelCount">The count of channels to render into this effect.</param>
        public override IValueBuffer<TValueType> Render(long time, long length, int startChannel, int channelCount)
        {
            // With no nested effect, nothing is rendered.
            if (this.preparedEffect == null)
            {
                return null;
            }

            IValueBuffer<TValueType> result = this.preparedEffect.Render(time, length, startChannel, channelCount);
            int i = 0;
            // mappedPositions is indexed from startChannel, so startChannel plus channelCount must
            // stay within the position count.
            int num = startChannel;
            while (i < channelCount)
            {
                if (Double.IsNaN(this.mappedPositions[num]))
                {
                    // Channels outside the circle are forced to the default value, whatever the
                    // nested effect produced.
                    result.Data[i] = default(TValueType);
                }

                i++;
                num++;
            }

            return result;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Called when a contained property has changed, to facilitate updates on the runtime
        /// content model that need to occur on any changed values.
        /// </summary>
        /// <param name="property">The contained render pte value that was changed.</param>
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);
            lock (this.syncRoot)
            {
                if (property.Description.Identifier == TangentialEffect.PropertyNameEffect)
                {
                    // The property holds the nested effect; reading it adds a reference only when
                    // ManageReferenceCounterOnValueAccess is set, and only that one is released at
                    // once. Prepare holds one for each pass.
                    this.nestedEffect = (IRenderEffect<double, TValueType>)(object)((Torverex.Content.Model.RuntimeProperty<RuntimeContentObject>)(object)property).Value;
                    if (RuntimeContentObject.ManageReferenceCounterOnValueAccess)
                    {
                        RuntimeContentObject.SafeRelease(this.nestedEffect);
                    }
                    return;
                }

                if (ReferenceEquals(property.Description, TangentialEffect.PropertyFillExterior))
                {
                    this.fillExterior = ((Torverex.Content.Model.RuntimeProperty<Boolean>)(object)property).Value;
                    // Fill mode decides which positions become NaN, so the mapping has to be
                    // rebuilt.
                    this.isMappingValid = false;
                    return;
                }

                if (ReferenceEquals(property.Description, TangentialEffect.PropertyCycles))
                {
                    // Cycles only affect the per-frame offset.
                    this.cycles = ((Torverex.Content.Model.RuntimeProperty<Double>)(object)property).Value;
                    return;
                }

                if (!ReferenceEquals(property.Description, RatioAdaptable.PropertyRatio))
                {
                    return;
                }

                // A ratio change alters the scaling, so the mapping is rebuilt on the next
                // Prepare.
                this.isMappingValid = false;
            }
        }
        #endregion

        #region PositionMapping

        /// <summary>
        /// Stores and remaps the positions at once; the array is reallocated only when the count
        /// changes.
        /// </summary>
        protected override void DoUpdateTargetPositions(Vector2D[] positions)
        {
            lock (this.syncRoot)
            {
                this.positions = positions;
                int num = positions.Length;
                if (this.mappedPositions == null || this.mappedPositions.Length != num)
                {
                    this.mappedPositions = new double[num];
                }

                this.UpdateMapping(positions);
                this.isMappingValid = true;
            }
        }

        /// <summary>
		/// Updates the mapping size.
		/// </summary>
		/// <param name="size">The size to update the effect to.</param>
        protected override void DoUpdateSize(Vector2D size)
        {
            // The aspect ratio is stored for the next mapping; a zero height gives an infinite
            // or NaN ratio.
            double num = size.X / size.Y;
            lock (this.syncRoot)
            {
                this.sizeRatio = num;
                this.isMappingValid = false;
            }

            if (this.nestedEffect != null)
            {
                // The size handed to the nested effect is the diagonal times 2π.
                double positionSize = Math.Sqrt((size.X * size.X) + (size.Y * size.Y)) * 2.0 * Math.PI;
                this.nestedEffect.UpdateSize(positionSize);
            }
        }

        /// <summary>
        /// Maps each position to its angle around the centre as a fraction of a turn; points beyond
        /// the circle become NaN unless the exterior is filled.
        /// </summary>
        private unsafe void UpdateMapping(ICollection<Vector2D> positions)
        {
            double num = 1.0;
            double num2 = 1.0;
            VQD.K(this, this.sizeRatio, ref num, ref num2);
            fixed (double* ptr = this.mappedPositions)
            {
                for (int i = 0; i < positions.Count; i++)
                {
                    double num3 = (this.positions[i].X - 0.5) * num;
                    double num4 = (this.positions[i].Y - 0.5) * num2;
                    // The distance is doubled so that the inscribed circle edge lands at 1.
                    double num5 = Math.Sqrt(Math.Abs(num3 * num3) + Math.Abs(num4 * num4)) * 2.0;
                    double num7;
                    // Near-zero x takes a fixed right angle, which avoids dividing by zero.
                    if (-Double.Epsilon < num3 && num3 < Double.Epsilon)
                    {
                        num3 = 0.0;
                        num7 = 1.5707963267948966;
                    }
                    else
                    {
                        num7 = Math.Atan(Math.Abs(num4 / num3));
                    }

                    // Folds the angle into 0..2π according to the signs of x and y.
                    if (0.0 > num4)
                    {
                        if (0.0 > num3)
                        {
                            num7 += 3.141592653589793;
                        }
                        else
                        {
                            num7 = 6.283185307179586 - num7;
                        }
                    }
                    else if (0.0 > num3)
                    {
                        num7 = 3.141592653589793 - num7;
                    }

                    // Converts the angle to turns, so for example π becomes 0.5.
                    double num8 = num7 * 0.15915494309189535;
                    while (0.0 > num8)
                    {
                        num8 += 1.0;
                    }

                    while (1.0 < num8)
                    {
                        num8 -= 1.0;
                    }

                    // NaN here is the marker that Prepare skips and Render blanks.
                    if (!(num5 <= 1.0) && !this.fillExterior)
                    {
                        ptr[i] = Double.NaN;
                    }
                    else
                    {
                        ptr[i] = num8;
                    }
                }
            }
        }
        #endregion
    }
}
