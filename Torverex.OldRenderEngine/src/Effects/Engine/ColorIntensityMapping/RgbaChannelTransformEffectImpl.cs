/*
 * Runs a nested intensity transform on a single RGBA channel of a color buffer and writes the
 * outcome back into that buffer. Transform copies the chosen channel into a scratch intensity
 * buffer with alpha 1, passes it through the nested transform, and stores intensity times alpha
 * back into the same channel. Both intermediate buffers are released, and the input buffer itself
 * is returned with an extra reference. OnPrepared reads which channel to use.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model.ColorIntensityMapping;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorIntensityMapping
{
    internal sealed class RgbaChannelTransformEffectImpl<TPositionType> : NestedPositionDependentEffectImpl<TPositionType>, ITransformEffect<TPositionType, ProPhotoColor>
    {
        /// <summary>
        /// Supplies the scratch intensity buffer that carries one channel into the nested
        /// transform.
        /// </summary>
        private readonly IValueBufferManager<HdrIntensity> _bufferManager;
        private RgbaChannel _channel;

        public RgbaChannelTransformEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<HdrIntensity> bufferManager, object designTimeObjectIdentificator)
            : base(owner, type, id, RgbaChannelEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            _bufferManager = bufferManager;
        }

        public IValueBuffer<ProPhotoColor> Transform(long position, long length, int startChannel, IValueBuffer<ProPhotoColor> transformBuffer)
        {
            var effect = PreparedEffect as ITransformEffect<TPositionType, HdrIntensity>;
            // If the nested effect is not an intensity transform, the colors pass through
            // unchanged.
            if (effect != null)
            {
                int colorCount = transformBuffer.Length;

                var buffer = _bufferManager.AllocateBuffer(colorCount);
                HdrIntensity[] pixelValues = buffer.Data;
                ProPhotoColor[] pixels = transformBuffer.Data;
                switch (_channel)
                {
                    case RgbaChannel.Alpha:
                        for (int i = 0; i < colorCount; i++) pixelValues[i].I = pixels[i].A;
                        break;
                    case RgbaChannel.Red:
                        for (int i = 0; i < colorCount; i++) pixelValues[i].I = pixels[i].R;
                        break;
                    case RgbaChannel.Green:
                        for (int i = 0; i < colorCount; i++) pixelValues[i].I = pixels[i].G;
                        break;
                    case RgbaChannel.Blue:
                        for (int i = 0; i < colorCount; i++) pixelValues[i].I = pixels[i].B;
                        break;
                }
                for (int i = 0; i < colorCount; i++) pixelValues[i].A = 1;

                var result = effect.Transform(position, length, startChannel, buffer);
                pixelValues = result.Data;
                // The scratch buffer is released right after the nested call, while its output
                // stays readable through result.
                buffer.Release();
                // The write-back reads pixelValues, the data of the buffer returned by the
                // nested transform.
                switch (_channel)
                {
                    case RgbaChannel.Alpha:
                        for (int i = 0; i < colorCount; i++) pixels[i].A = (pixelValues[i].I * pixelValues[i].A);
                        break;
                    case RgbaChannel.Red:
                        for (int i = 0; i < colorCount; i++) pixels[i].R = (pixelValues[i].I * pixelValues[i].A);
                        break;
                    case RgbaChannel.Green:
                        for (int i = 0; i < colorCount; i++) pixels[i].G = (pixelValues[i].I * pixelValues[i].A);
                        break;
                    case RgbaChannel.Blue:
                        for (int i = 0; i < colorCount; i++) pixels[i].B = (pixelValues[i].I * pixelValues[i].A);
                        break;
                }
                // Released only after its values have been written back into the color buffer.
                result.Release();
            }
            // Both branches hand back the caller's own buffer as the result, so it gets an extra
            // reference to match the one the result carries.
            transformBuffer.AddReference();
            return transformBuffer;
        }

        protected override void OnPrepared(long time, long length)
        {
            base.OnPrepared(time, length);
            // The channel is fixed at prepare time and used by both switches in Transform.
            _channel = GetPropertyValue(RgbaChannelEffect.PropertyChannel);
        }
    }

}
