/*
 * Lets an intensity effect reshape one chosen channel of an RGBW buffer. The factory passes its
 * intensity buffer manager, not the RGBW one, to each instance. The instance reads the channel to
 * work on at OnPrepared. T copies that channel of every colour into an intensity buffer with alpha
 * 1 and runs the prepared intensity child's T on it. It writes the child's intensity times alpha
 * back into the same channel of the input buffer and returns the input buffer with one more
 * reference. Other channels of the input are never changed.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwEffects;
using Torverex.Content.Model.RgbwIntensityMapping;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.OldRenderEngine.Effects.Engine.RgbwIntensityMapping;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwIntensityMapping
{
    public class RgbwaChannelTransformEffectFactory<TPositionType> : EffectFactory<RgbwColor>
    {
        private readonly IValueBufferManager<HdrIntensity> intensityBufferManager;

        public RgbwaChannelTransformEffectFactory(ContentObjectType manufacturedType, IValueBufferManager<RgbwColor> rgbwBufferManager, IValueBufferManager<HdrIntensity> intensityBufferManager)
            : base(manufacturedType, rgbwBufferManager)
        {
            this.intensityBufferManager = intensityBufferManager;
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new RgbwaChannelTransformEffectImpl<TPositionType>(owner, base.ManufacturedType, id, this.intensityBufferManager, designTimeObjectIdentificator);
        }
    }
}

namespace A
{
    internal sealed class RgbwaChannelTransformEffectImpl<TPositionType> : NestedPositionDependentEffectImpl<TPositionType>, 
        CHD<TPositionType, RgbwColor>, 
        Torverex.OldRenderEngine.Effects.Engine.IPositionDependentEffect<TPositionType>, 
        Torverex.OldRenderEngine.Effects.Engine.IEffect, 
        Torverex.Content.Model.IRuntimeContentObject
    {
        /// <summary>
        /// Supplies the scratch intensity buffer that T fills and releases on each call.
        /// </summary>
        private readonly IValueBufferManager<HdrIntensity> intensityBufferManager;
        /// <summary>
        /// Set at OnPrepared; T uses whatever value the last preparation read.
        /// </summary>
        private RgbwaChannel channel;

        public RgbwaChannelTransformEffectImpl(
            RuntimeContent owner,
            ContentObjectType type,
            Guid id,
            IValueBufferManager<HdrIntensity> bufferManager,
            object designTimeObjectIdentificator)
            : base(owner, type, id, RgbwaChannelEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            this.intensityBufferManager = bufferManager;
        }

        public IValueBuffer<RgbwColor> T(long position, long length, int startChannel, IValueBuffer<RgbwColor> buffer)
        {
            // A prepared child of another type makes this cast throw. With no child, the input
            // buffer passes through untouched.
            CHD<TPositionType, HdrIntensity> intensityEffect = (CHD<TPositionType, HdrIntensity>)this.PreparedEffect;
            if (intensityEffect != null)
            {
                // The buffer's Length, not its data array's, bounds every loop here.
                int num = buffer.Length;
                IValueBuffer<HdrIntensity> valueBuffer = this.intensityBufferManager.AllocateBuffer(num);
                HdrIntensity[] data = valueBuffer.Data;
                RgbwColor[] data2 = buffer.Data;
                // For a channel value matching none of the cases, neither this switch nor the
                // write-back below touches the colours.
                switch (this.channel)
                {
                    case RgbwaChannel.Alpha:
                        for (int i = 0; i < num; i++)
                        {
                            data[i].I = data2[i].A;
                        }
                        break;
                    case RgbwaChannel.Red:
                        for (int j = 0; j < num; j++)
                        {
                            data[j].I = data2[j].R;
                        }
                        break;
                    case RgbwaChannel.Green:
                        for (int k = 0; k < num; k++)
                        {
                            data[k].I = data2[k].G;
                        }
                        break;
                    case RgbwaChannel.Blue:
                        for (int l = 0; l < num; l++)
                        {
                            data[l].I = data2[l].B;
                        }
                        break;
                    case RgbwaChannel.White:
                        for (int m = 0; m < num; m++)
                        {
                            data[m].I = data2[m].W;
                        }
                        break;
                }
                // Alpha is forced to 1 so that the write-back, which multiplies by alpha, scales
                // only by what the child does to it.
                for (int n = 0; n < num; n++)
                {
                    data[n].A = 1f;
                }
                IValueBuffer<HdrIntensity> valueBuffer2 = intensityEffect.T(position, length, startChannel, valueBuffer);
                data = valueBuffer2.Data;
                // The input buffer is released before the write-back below. The write-back
                // reads the returned buffer's data array, so it works whether or not the effect
                // worked in place.
                valueBuffer.Release();
                // Example for Red: R 0.6 goes out as I 0.6, A 1. If the child returns I 0.8, A
                // 0.5, R becomes 0.8 × 0.5 = 0.4.
                switch (this.channel)
                {
                    case RgbwaChannel.Alpha:
                        for (int num2 = 0; num2 < num; num2++)
                        {
                            data2[num2].A = data[num2].I * data[num2].A;
                        }
                        break;
                    case RgbwaChannel.Red:
                        for (int num3 = 0; num3 < num; num3++)
                        {
                            data2[num3].R = data[num3].I * data[num3].A;
                        }
                        break;
                    case RgbwaChannel.Green:
                        for (int num4 = 0; num4 < num; num4++)
                        {
                            data2[num4].G = data[num4].I * data[num4].A;
                        }
                        break;
                    case RgbwaChannel.Blue:
                        for (int num5 = 0; num5 < num; num5++)
                        {
                            data2[num5].B = data[num5].I * data[num5].A;
                        }
                        break;
                    case RgbwaChannel.White:
                        for (int num6 = 0; num6 < num; num6++)
                        {
                            data2[num6].W = data[num6].I * data[num6].A;
                        }
                        break;
                }
                // The child's result is released once its values are copied into the input buffer.
                valueBuffer2.Release();
            }
            // The returned buffer is the input itself, so a reference is added for the caller. The
            // caller can then release the input and the result separately, as
            // ColorAndIntensityAsRgbwEffectImpl.Render does with the results of T.
            buffer.AddReference();
            return buffer;
        }

        protected override void OnPrepared(long time, long length)
        {
            base.OnPrepared(time, length);
            // Read after the base has finished its own preparation.
            this.channel = base.GetPropertyValue<RgbwaChannel, RgbwaChannel>(RgbwaChannelEffect.PropertyChannel);
        }
        Torverex.Content.Model.ContentObjectType Torverex.OldRenderEngine.Effects.Engine.IEffect.Type
        {
            get
            {
                return base.Type;
            }
        }
    }
}
