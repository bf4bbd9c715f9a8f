/*
 * Renders a fade by computing one HdrIntensity, linearly interpolated from a start property to a
 * stop property by playback progress, and writing it to every channel of the buffer. Because every
 * channel gets the same value, size and position updates have nothing to change.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    using System;
    using Torverex.Content.Model;
    using Torverex.Contracts.Internal.Utils;
    using Torverex.Scripting.Compatibility;
    using Torverex.Content.Model.IntensityEffects.Effects;
    using A;

    /// <summary>
    /// Represents a fade effect.
    /// </summary>
    internal sealed class FadeIntensityEffect<TPositionType> : RenderEffectImpl<TPositionType, HdrIntensity>
    {
        internal FadeIntensityEffect(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<HdrIntensity> bufferManager, object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {

        }

        protected override unsafe bool DoRender(long time, long length, int startChannel, IValueBuffer<HdrIntensity> buffer)
        {
            HdrIntensity propertyValue = this.GetPropertyValue<HdrIntensity, HdrIntensity>(FadeIntensityEffect.PropertyStartintensity);
            HdrIntensity propertyValue2 = this.GetPropertyValue<HdrIntensity, HdrIntensity>(FadeIntensityEffect.PropertyStopintensity);
            // Progress is time / length with no clamping, so times past length go beyond the stop
            // value. Example: start I 0.2, stop I 1.0, time 250 and length 1000 give 0.2 + 0.25 *
            // 0.8 = 0.4.
            HdrIntensity hdrIntensity = new HdrIntensity(propertyValue.I + (float)(time / (double)length * (double)(propertyValue2.I - propertyValue.I)), propertyValue.A + (float)(time / (double)length * (double)(propertyValue2.A - propertyValue.A)));
            fixed (HdrIntensity* ptr = buffer.Data)
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    ptr[i] = hdrIntensity;
                }
            }

            return true;
        }

        /// <summary>
        /// The output depends on neither size nor positions.
        /// </summary>
        protected override void DoUpdateSize(TPositionType size)
        {
            
        }

        protected override void DoUpdateTargetPositions(TPositionType[] positions)
        {
            
        }
    }
}
