/*
 * Fills each channel with an intensity sampled from a gradient. The sample point is a 0..1
 * coordinate built from the channel's target position, the gradient width and an offset that moves
 * with time. Prepare copies the four properties into plain fields and DoUpdateTargetPositions
 * stores the position array. DoRender reads both, so it relies on positions having been set and on
 * Prepare having run for the current values.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    /// <summary>
    /// Implements the effect for the realization of an intensity gradient.
    /// </summary>
    internal sealed class IntensityGradientEffectImpl : RenderEffectImpl<double, HdrIntensity>
    {
        /// <summary>
        /// Property handles are looked up once in the constructor; Prepare copies their current
        /// values into the plain fields below.
        /// </summary>
        private readonly RuntimeProperty<IntensityGradient> _gradientProperty;
        private readonly RuntimeProperty<double> _cyclesPerSecondProperty;
        private readonly RuntimeProperty<double> _gradientWidthProperty;
        private readonly RuntimeProperty<bool> _invertDirectionProperty;
        /// <summary>
        /// DoRender indexes this by absolute channel, so it must cover startChannel plus the result
        /// buffer's length.
        /// </summary>
        private double[] _positions;
        private IntensityGradient _gradient;
        private double _cyclesPerSecond;
        private double _gradientWidth;
        private bool _invertDirection;

        public IntensityGradientEffectImpl(RuntimeContent owner, System.Guid id, IValueBufferManager<HdrIntensity> manager, object designTimeObjectIdentificator)
            : base(owner, global::Torverex.Content.Model.IntensityEffects.Effects.IntensityGradientEffect.Type, id, manager, designTimeObjectIdentificator)
        {
            _gradientProperty = GetProperty<IntensityGradient,IntensityGradient>(global::Torverex.Content.Model.IntensityEffects.Effects.IntensityGradientEffect.PropertyGradient);
            _cyclesPerSecondProperty = GetProperty<double, double>(global::Torverex.Content.Model.IntensityEffects.Effects.IntensityGradientEffect.PropertyCyclesPerSecond);
            _gradientWidthProperty = GetProperty<double, double>(global::Torverex.Content.Model.IntensityEffects.Effects.IntensityGradientEffect.PropertyGradientWidth);
            _invertDirectionProperty = GetProperty<bool, bool>(global::Torverex.Content.Model.IntensityEffects.Effects.IntensityGradientEffect.PropertyInvertDirection);
        }

        /// <summary>
        /// Property values are copied once per Prepare, so a change made mid-render applies from
        /// the next Prepare.
        /// </summary>
        public override void Prepare(long time, long length)
        {
            _gradient = _gradientProperty.Value;
            _cyclesPerSecond = _cyclesPerSecondProperty.Value;
            _gradientWidth = _gradientWidthProperty.Value;
            _invertDirection = _invertDirectionProperty.Value;
        }

        protected override void DoUpdateTargetPositions(double[] positions)
        {
            _positions = positions;
        }

        protected override unsafe bool DoRender(long position, long length, int startChannel, IValueBuffer<HdrIntensity> resultBuffer)
        {
            // With no gradient set, nothing is rendered and false is returned.
            if (_gradient == null)
                return false;
            // The result buffer's length sets the loop count, so the number of channels comes from
            // the buffer and not from a parameter.
            var numChannels = resultBuffer.Length;
            double offset;
            if (_invertDirection)
            {
                // Position is in microseconds. The inverted offset lies in (0, 1]; the forward
                // offset is unbounded and is wrapped by the % 1.0 below.
                offset = (-position / 1000000.0 * _cyclesPerSecond) % 1 + 1;
            }
            else
            {
                // For example, at 500000 microseconds with 0.5 cycles per second the offset is
                // 0.25; with the direction inverted the same inputs give 0.75.
                offset = position / 1000000.0 * _cyclesPerSecond;
            }

            fixed (double* positionsF = _positions)
            {
                fixed (HdrIntensity* resultF = resultBuffer.Data)
                {
                    for (int i = 0; i < numChannels; ++i)
                    {
                        // For example, a channel position of 0.7 with width 0.5 and offset 0.25
                        // gives (0.2 + 0.25) % 1.0 = 0.45.
                        double position1;
                        // A zero width would make % return NaN, so every channel takes one end of
                        // the gradient instead.
                        if (System.Math.Abs(_gradientWidth) < double.Epsilon)
                        {
                            if (!_invertDirection)
                                position1 = 0.0;
                            else
                                position1 = 1.0;
                        }
                        else 
                            position1 = ((positionsF[i + startChannel] % _gradientWidth) + offset) % 1.0;
                    // The double coordinate is narrowed to float for the lookup, and one sample is
                    // written for each channel of the buffer.
                    resultF[i] = _gradient.GetIntensity((float)position1);
                    }
                }
            } 
            // True means the buffer was filled; the only path that returns false is a missing
            // gradient.
            return true;
        }
    }
}
