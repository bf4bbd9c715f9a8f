namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
	using System;
	using Torverex.Content.Model;
    using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;
	using A;

	/// <summary>
	/// Represents an intensity gradient effect.
	/// </summary>
	internal sealed class IntensityGradientEffect : RenderEffectImpl<double, HdrIntensity>
    {
			#region Fields
		/// <summary>
		/// Content property value holding the intensity gradient.
		/// </summary>
		private readonly RuntimeProperty<IntensityGradient> gradientProperty;
		/// <summary>
		/// Content property value holding the cycles per second.
		/// </summary>
		private readonly RuntimeProperty<Double> cyclesPerSecondProperty;
		/// <summary>
		/// Content property value holding the gradient width.
		/// </summary>
		private readonly RuntimeProperty<Double> gradientWidthProperty;
		/// <summary>
		/// Content property value holding the flag indicating whether the direction of the gradient shall be inverted or not.
		/// </summary>
		private readonly RuntimeProperty<Boolean> invertDirectionProperty;
		/// <summary>
		/// Buffer holding the mapped target positions given to the rendering function.
		/// </summary>
		private Double[] targetPositions;
		/// <summary>
		/// Property value holding the intensity gradient.
		/// </summary>
		private IntensityGradient gradient;
		/// <summary>
		/// Property value holding the cycles per second.
		/// </summary>
		private Double cyclesPerSecond;
		/// <summary>
		/// Property value holding the gradient width.
		/// </summary>
		private Double gradientWidth;
		/// <summary>
		/// Property value holding the flag indicating whether the direction of the gradient shall be inverted or not.
		/// </summary>
		private Boolean invertDirection;
			#endregion

		#region Construction
		/// <summary>
		/// Constructor.
		/// </summary>
		public IntensityGradientEffect(RuntimeContent owner, Guid id, IValueBufferManager<HdrIntensity> bufferManager, object designTimeObjectIdentificator)
			: base(owner, Torverex.Content.Model.IntensityEffects.Effects.IntensityGradientEffect.Type, id, bufferManager, designTimeObjectIdentificator)
		{
            // Property objects are held so Prepare can read their current values.
            this.gradientProperty = base.GetProperty<IntensityGradient, IntensityGradient>((ContentObjectPropertyDescriptor<IntensityGradient, IntensityGradient>)Torverex.Content.Model.IntensityEffects.Effects.IntensityGradientEffect.PropertyGradient);
            this.cyclesPerSecondProperty = base.GetProperty<Double, Double>((ContentObjectPropertyDescriptor<double, double>)Torverex.Content.Model.IntensityEffects.Effects.IntensityGradientEffect.PropertyCyclesPerSecond);
            this.gradientWidthProperty = base.GetProperty<Double, Double>((ContentObjectPropertyDescriptor<double, double>)Torverex.Content.Model.IntensityEffects.Effects.IntensityGradientEffect.PropertyGradientWidth);
            this.invertDirectionProperty = base.GetProperty<Boolean, Boolean>((ContentObjectPropertyDescriptor<bool, bool>)Torverex.Content.Model.IntensityEffects.Effects.IntensityGradientEffect.PropertyInvertDirection);
		}
        #endregion

        #region SpatialIntensityEffect

        /// <summary>
        /// Copies the property values once per pass so the whole render uses one snapshot.
        /// </summary>
        public override void Prepare(long time, long length)
        {
            this.gradient = this.gradientProperty.Value;
            this.cyclesPerSecond = this.cyclesPerSecondProperty.Value;
            this.gradientWidth = this.gradientWidthProperty.Value;
            this.invertDirection = this.invertDirectionProperty.Value;
        }

        protected override void DoUpdateTargetPositions(Double[] positions)
        {
            // The positions array is kept by reference, not copied.
            this.targetPositions = positions;
        }

        protected override unsafe bool DoRender(long time, long length, int startChannel, IValueBuffer<HdrIntensity> buffer)
        {
            // Returns false without a gradient, leaving the buffer untouched.
            if (this.gradient != null)
            {
                int num = buffer.Length;
                double num2;
                if (this.invertDirection)
                {
                    // Time is divided by 1,000,000 to get seconds; inverted direction runs
                    // backwards from 1, so 0.25 s at 1 cycle per second gives 0.75.
                    num2 = (double)(-(double)time / 1000000.0) * this.cyclesPerSecond % 1.0 + 1.0;
                }
                else
                {
                    // The forward offset is not wrapped here; the per-channel modulo below wraps
                    // it.
                    num2 = (double)time / 1000000.0 * this.cyclesPerSecond;
                }

                fixed (double* ptr = this.targetPositions)
                {
                    fixed (HdrIntensity* ptr2 = buffer.Data)
                    {
                        for (int i = 0; i < num; i++)
                        {
                            double num3 = 0.0;
                            // A zero width puts every channel at one end of the gradient: 0, or 1
                            // when inverted.
                            if (Math.Abs(this.gradientWidth) < Double.Epsilon)
                            {
                                if (this.invertDirection)
                                {
                                    num3 = 1.0;
                                }
                            }
                            else
                            {
                                // Positions are read from startChannel onwards; for example
                                // position 0.7 with width 0.5 and offset 0.2 gives 0.4.
                                num3 = (ptr[i + startChannel] % this.gradientWidth + num2) % 1.0;
                            }

                            ptr2[i] = this.gradient.GetIntensity((float)num3);
                        }
                    }
                }

                return true;
            }

            return false;
        }
        #endregion
    }
}
