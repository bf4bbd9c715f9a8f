/*
 * Fills a color buffer by sampling a gradient at each position and shifting the sample point over
 * time, so the gradient appears to cycle. Prepare copies the property values into plain fields
 * once per call. The base class supplies the position array through SetPositionBuffer.
 * ProcessValues then maps the positions from positionStart onward to colors. Prepare must run
 * before ProcessValues, because ProcessValues reads only the copied fields and never the
 * properties.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal sealed class ColorGradientEffectImpl : BaseFixedPositionGenerator<double, ProPhotoColor>
    {
        public ColorGradientEffectImpl(RuntimeContent owner, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, object designTimeObjectIdentificator)
            : base(owner, ColorGradientEffect.Type, id, bufferManager, designTimeObjectIdentificator)
        {
            PropertyColorGradient =
                GetProperty<ProPhotoGradient, ProPhotoGradient>(ColorGradientEffect.PropertyGradient);
            PropertyCyclesPerSecond = GetProperty<double, double>(ColorGradientEffect.PropertyCyclesPerSecond);
            PropertyGradientWidth = GetProperty<double, double>(ColorGradientEffect.PropertyGradientWidth);
            PropertyInvertDirection = GetProperty<bool, bool>(ColorGradientEffect.PropertyInvertDirection);
        }

        public override void Prepare(long time, long length)
        {
            gradient = PropertyColorGradient.Value;
            cyclesPerSecond = PropertyCyclesPerSecond.Value;
            gradientFactor = PropertyGradientWidth.Value;
            invertDirection = PropertyInvertDirection.Value;
        }

        protected override void SetPositionBuffer(double[] positions)
        {
            this.positions = positions;
        }

        /// <summary>
        /// Returns false without writing anything when no gradient is set. Otherwise it writes
        /// values.Length colors, reading positions from positionStart onward.
        /// </summary>
        protected override unsafe bool ProcessValues(long time, long length, int positionStart,
                                                     IValueBuffer<ProPhotoColor> values)
        {
            var gradient = this.gradient;
            if (gradient == null)
                return false;

            var count = values.Length;
            double offset;
            // The C# remainder keeps the sign of the dividend, so the inverted value lies in (-1,
            // 0] and adding 1 moves it into (0, 1]. For example, time 2,500,000 at 0.3 cycles
            // gives -0.75, which becomes 0.25. The forward offset is left unreduced here because
            // the final % 1 in the loop wraps it.
            if (invertDirection)
                offset = (-time / 1000000.0 * cyclesPerSecond) % 1.0 + 1;
            else
                offset = time / 1000000.0 * cyclesPerSecond;

            fixed (double* per = positions)
            fixed (ProPhotoColor* dataPtr = values.Data)
            {
                for (int i = 0; i < count; i++)
                {
                    double factor = 0;
                    // A remainder by a zero width would give NaN, so a fixed factor is used
                    // instead: 0 for forward and 1 for inverted.
                    if (Math.Abs(gradientFactor) < double.Epsilon)
                    {
                        if (invertDirection)
                            factor = 1;
                    }
                    else
                        factor = (per[i + positionStart] % gradientFactor + offset) % 1;
                    dataPtr[i] = gradient.GetColor((float) factor);
                }
                return true;
            }
        }

        /// <summary>
        /// Assigned by the base class through SetPositionBuffer. It is indexed with positionStart
        /// added, so it must cover positionStart plus the buffer length.
        /// </summary>
        private double[] positions;
        private double cyclesPerSecond, gradientFactor;
        private ProPhotoGradient gradient;
        private bool invertDirection;

        private readonly
            RuntimeProperty<ProPhotoGradient> PropertyColorGradient;

        private readonly
            RuntimeProperty<double> PropertyCyclesPerSecond;

        private readonly
            RuntimeProperty<double> PropertyGradientWidth;

        private readonly
            RuntimeProperty<bool> PropertyInvertDirection;
    }
}
