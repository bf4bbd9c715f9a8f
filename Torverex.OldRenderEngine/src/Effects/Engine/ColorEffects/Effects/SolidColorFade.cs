/*
 * Provides a factory and an effect that fill the whole output buffer with one color taken from a
 * gradient, cycling through the gradient over time. Prepare caches the gradient and the
 * cycles-per-second rate. EvaluateNextColorBuffer turns the time into a fraction of a cycle and
 * writes the gradient color at that point into every element. When there is no gradient,
 * evaluation returns false without writing anything.
 */
using System;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    public sealed class SolidColorFadeEffectFactory<TPositionType> : EffectFactory<ProPhotoColor>
    {
        public SolidColorFadeEffectFactory(ContentObjectType type, IValueBufferManager<ProPhotoColor> bufferManager)
            : base(type, bufferManager)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new SolidColorFadeEffect<TPositionType>(owner, ManufacturedType, id, BufferManager, designTimeObjectIdentificator);
        }
    }

    internal sealed class SolidColorFadeEffect<TPositionType> : SimpleEvaluatedEffect<TPositionType, ProPhotoColor>
    {
        private readonly RuntimeProperty<ProPhotoGradient> colorsProperty;
        private readonly RuntimeProperty<double> cyclesPerSecondProperty;

        private ProPhotoGradient colors;
        private double cyclesPerSecond;

        public SolidColorFadeEffect(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {
            colorsProperty = GetProperty(Torverex.Content.Model.ColorEffects.Effects.SolidColorFadeEffect.PropertyColors);
            cyclesPerSecondProperty = GetProperty(Torverex.Content.Model.ColorEffects.Effects.SolidColorFadeEffect.PropertyCyclesPerSecond);
        }

        /// <summary>
        /// Caches both property values; they are used by every evaluation until the next Prepare.
        /// </summary>
        public override void Prepare(long time, long length)
        {
            colors = colorsProperty.Value;
            cyclesPerSecond = cyclesPerSecondProperty.Value;
        }

        protected override unsafe bool EvaluateNextColorBuffer(long time, long length, int color, IValueBuffer<ProPhotoColor> output)
        {
            if (colors == null)
            {
                return false;
            }

            var count = output.Length;
            // Time is divided by 1e6 to get seconds and multiplied by the rate, then the whole
            // cycles are dropped. For example, 2,500,000 at 0.5 cycles per second gives 1.25, then
            // 0.25. Because the int cast truncates toward zero, negative times keep a negative
            // fraction: -1.25 becomes -0.25.
            var pointerOfTime = time * 1e-6 * cyclesPerSecond;
            pointerOfTime -= (int)pointerOfTime;

            fixed (ProPhotoColor* valuesPointer = output.Data)
            {
                for (var i = 0; i < count; i++)
                {
                    // The cursor does not depend on i, so every element gets the same color; it is
                    // narrowed to float for GetColor.
                    double currentCursor = (float)pointerOfTime;
                    var outPointer = valuesPointer + i;
                    *outPointer = colors.GetColor((float)currentCursor);
                }
            }

            return true;
        }
    }
}
