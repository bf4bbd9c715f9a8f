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
    /// Represents a spiral effect.
    /// </summary>
    /// <typeparam name="TValueType">The type of the values to effect.</typeparam>
	internal sealed class SpiralEffect<TValueType> : RenderEffectImpl<Vector2D, TValueType>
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
        /// Last value of the radius property.
        /// </summary>
        private double radius;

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
        public SpiralEffect(RuntimeContent owner, ContentObjectType type, System.Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {
            // The lock guards the mapping arrays and nested effect, since property changes and
            // preparation may run on different threads.
            this.syncRoot = new object();
            // Starts at 1 so the spiral twist has a non-zero default before any radius property
            // arrives.
            this.radius = 1.0;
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
            // Mapping, nested effect and buffers are read under the same lock that property
            // changes take, so a pass sees one consistent state.
            lock (this.syncRoot)
            {
                // A radius or ratio change only marks the mapping stale, and the recalculation is
                // deferred to here.
                if (!this.isMappingValid)
                {
                    this.UpdateMapping(this.positions);
                    this.isMappingValid = true;
                }

                // The nested effect is snapshotted for the pass so Render and AfterUpdate use the
                // same instance even if the property changes meanwhile.
                this.preparedEffect = this.nestedEffect;
                if (this.preparedEffect != null)
                {
                    // This reference is released again in AfterUpdate, so Prepare and AfterUpdate
                    // must stay paired.
                    this.preparedEffect.AddReference();

                    int num = this.mappedPositions.Length;
                    if (this.targetPositions == null || this.targetPositions.Length != num)
                    {
                        this.targetPositions = new double[num];
                    }

                    // With zero cycles the offset stays 0 and the pattern does not rotate.
                    double num2 = 0.0;
                    double num3 = this.cycles;
                    int num4 = Math.Sign(num3);
                    if (num4 != -1)
                    {
                        if (num4 == 1)
                        {
                            // The offset is the fraction of cycles elapsed, wrapped to [0,1); for
                            // example 2 cycles at time 3 of length 4 gives 1.5, which wraps to
                            // 0.5.
                            num2 = num3 * (double)time / (double)length % 1.0;
                        }
                    }
                    else
                    {
                        // Negative cycles run the offset downward from 1, so the rotation
                        // reverses; for -2 cycles at 3 of 4 the offset is 1 - 0.5 = 0.5.
                        num2 = 1.0 - -num3 * (double)time / (double)length % 1.0;
                    }

                    fixed (double* ptr = this.targetPositions)
                    {
                        fixed (double* ptr2 = this.mappedPositions)
                        {
                            for (int i = 0; i < num; i++)
                            {
                                // Each position is shifted by the offset and wrapped back into
                                // [0,1).
                                ptr[i] = (ptr2[i] + num2) % 1.0;
                            }
                        }
                    }

                    // Target positions must be set before Prepare is called on the nested effect.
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
            IValueBuffer<TValueType> result = null;
            // A local copy is taken so the null check and the call use the same reference.
            IRenderEffect<double, TValueType> renderEffect = this.preparedEffect;
            if (renderEffect != null)
            {
                // With no nested effect, null is returned instead of a buffer.
                result = renderEffect.Render(time, length, startChannel, channelCount);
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
                if (property.Description.Identifier == UWD.K(7598))
                {
                    // The reference from the property is released straight away, so this field
                    // does not keep its own count; only Prepare adds one for each pass.
                    this.nestedEffect = (IRenderEffect<double, TValueType>)(object)((Torverex.Content.Model.RuntimeProperty<RuntimeContentObject>)(object)property).Value;
                    RuntimeContentObject.SafeRelease(this.nestedEffect);
                    return;
                }

                if (ReferenceEquals(property.Description, SpiralEffect.PropertyRadius))
                {
                    this.radius = ((Torverex.Content.Model.RuntimeProperty<Double>)(object)property).Value;
                    // The radius feeds the spiral twist, so the mapping has to be rebuilt.
                    this.isMappingValid = false;
                    return;
                }

                if (ReferenceEquals(property.Description, SpiralEffect.PropertyCycles))
                {
                    // Cycles only affect the per-frame offset, so the mapping stays valid.
                    this.cycles = ((Torverex.Content.Model.RuntimeProperty<Double>)(object)property).Value;
                    return;
                }

                if (!ReferenceEquals(property.Description, RatioAdaptable.PropertyRatio))
                {
                    return;
                }

                // A ratio change alters the axis scaling, so the mapping is rebuilt on the next
                // Prepare.
                this.isMappingValid = false;
            }
        }
        #endregion

        #region PositionMapping

        /// <summary>
        /// Stores the positions and remaps them at once; the mapped array is resized only when the
        /// count changes.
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
            // The aspect ratio is stored for later mappings; a zero height gives an infinite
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
        /// Maps each position to a phase in [0,1]: its angle as a fraction of a turn minus its
        /// scaled distance from the centre, which yields a spiral.
        /// </summary>
        private unsafe void UpdateMapping(ICollection<Vector2D> positions)
        {
            // Distance is scaled by radius times √2; a radius of 1 gives a twist of about 1.414
            // per unit of distance.
            double num = this.radius * Math.Sqrt(2.0);
            double num2 = 1.0;
            double num3 = 1.0;
            VQD.K(this, this.sizeRatio, ref num2, ref num3);
            fixed (double* ptr = this.mappedPositions)
            {
                for (int i = 0; i < positions.Count; i++)
                {
                    // Positions are centred on 0.5 and scaled by the factors filled in just above.
                    double num4 = (this.positions[i].X - 0.5) * num2;
                    double num5 = (this.positions[i].Y - 0.5) * num3;
                    // The distance is doubled so that an edge midpoint, 0.5 from the centre, lands
                    // at 1.
                    double num6 = Math.Sqrt((num4 * num4) + (num5 * num5)) * 2.0;
                    double num8;
                    // Near-zero x takes a fixed right angle, which avoids dividing by zero in the
                    // arctangent.
                    if (-Double.Epsilon < num4 && num4 < Double.Epsilon)
                    {
                        num4 = 0.0;
                        num8 = 1.5707963267948966;
                    }
                    else
                    {
                        num8 = Math.Atan(Math.Abs(num5 / num4));
                    }

                    // Folds the first-quadrant angle into the full 0..2π range according to the
                    // signs of x and y.
                    if (0.0 > num5)
                    {
                        if (0.0 > num4)
                        {
                            num8 += 3.141592653589793;
                        }
                        else
                        {
                            num8 = 6.283185307179586 - num8;
                        }
                    }
                    else if (0.0 > num4)
                    {
                        num8 = 3.141592653589793 - num8;
                    }

                    // Multiplying by 1/(2π) turns the angle into turns before the distance term is
                    // subtracted.
                    double num9 = (num8 * 0.15915494309189535) - (num6 * num);
                    // Wraps the phase into [0,1]; exactly 1 is left as it is.
                    while (0.0 > num9)
                    {
                        num9 += 1.0;
                    }

                    while (1.0 < num9)
                    {
                        num9 -= 1.0;
                    }

                    ptr[i] = num9;
                }
            }
        }
        #endregion
    }
}
