/*
 * Renders a moving color gradient across channels whose target positions are doubles. Prepare
 * copies the gradient, speed, width and direction property values into fields, and
 * DoUpdateTargetPositions keeps the position array. DoRender then maps each channel's position,
 * plus an offset that grows with the render position, to a coordinate between 0 and 1 and samples
 * the gradient there. DoRender reads only these cached fields, so Prepare and
 * DoUpdateTargetPositions must have run before it.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal sealed unsafe class ColorGradientEffectImpl : RenderEffectImpl<double, ProPhotoColor>
    {
        #region Fields

        private ProPhotoGradient _gradient;
        
        private double _cyclesPerSecond;
        private readonly RuntimeProperty<ProPhotoGradient> _gradientProperty;
        private readonly RuntimeProperty<double> _cyclesPerSecondProperty;
        private readonly RuntimeProperty<double> _gradientWidthProperty;
        private readonly RuntimeProperty<bool> _invertDirectionProperty;
        
        private double _gradientWidth;
        private bool _invertDirection;
        /// <summary>
        /// Shared with the caller rather than copied, and indexed from startChannel in DoRender.
        /// </summary>
        private double[] _positions;

        #endregion Fields

        #region Construction

        public ColorGradientEffectImpl(RuntimeContent owner, Guid id, IValueBufferManager<ProPhotoColor> manager, object designTimeObjectIdentificator)
            : base(owner, ColorGradientEffect.Type, id, manager, designTimeObjectIdentificator)
        {
            _gradientProperty = GetProperty(ColorGradientEffect.PropertyGradient);
            _cyclesPerSecondProperty = GetProperty(ColorGradientEffect.PropertyCyclesPerSecond);
            _gradientWidthProperty = GetProperty(ColorGradientEffect.PropertyGradientWidth);
            _invertDirectionProperty = GetProperty(ColorGradientEffect.PropertyInvertDirection);
        }

        #endregion Construction

        #region Overrides of RenderEffectImpl<PixelColor>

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

        protected override bool DoRender(long position, long length, int startChannel, IValueBuffer<ProPhotoColor> resultBuffer)
        {
            if (_gradient != null)
            {
                int channelCount = resultBuffer.Length;

                double offset ;
                if (_invertDirection)
                {
                    // The C# remainder keeps the sign of its left operand, so the negative product
                    // reduced by % 1 falls in (-1, 0] and adding 1 brings it into (0, 1]; for
                    // example a position of 2,500,000 with 1 cycle per second gives -2.5 % 1 =
                    // -0.5, then 0.5.
                    offset = (-position / 1000000.0) * _cyclesPerSecond % 1 + 1;
                }
                else
                {
                    // Not reduced here; the % 1 in the loop wraps the sum into range.
                    offset = (position / 1000000.0) * _cyclesPerSecond;
                }

                // Channel i reads _positions[i + startChannel], so the array must hold at least
                // startChannel + channelCount entries.
                fixed (double* ppositions = _positions)
                fixed (ProPhotoColor* ptargets = resultBuffer.Data)
                {
                    for (int i = 0; i < channelCount; i++)
                    {
                        double relativePosition;
                        // A width of zero would make the remainder undefined, so every channel
                        // takes the gradient end instead: 1 when inverted, otherwise 0.
                        if (Math.Abs(_gradientWidth) < double.Epsilon)
                        {
                            relativePosition = _invertDirection ? 1 : 0;
                        }
                        else
                        {
                            // The position is folded into one gradient width and then shifted by
                            // the time offset; for example a position of 0.35 with width 0.25
                            // gives 0.1, and with an offset of 0.5 the coordinate is 0.6.
                            relativePosition = ((ppositions[i + startChannel] % _gradientWidth) + offset) % 1;
                        }
                        ptargets[i] = _gradient.GetColor((float) relativePosition);
                    }
                }
                return true;
            }
            // Without a gradient nothing is written to the buffer and false is returned.
            return false;
        }

        #endregion Overrides of RenderEffectImpl<PixelColor>
    }
}
