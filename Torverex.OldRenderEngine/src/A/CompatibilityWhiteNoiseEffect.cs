/*
 * Fills an intensity buffer with white noise by copying from a pool of random values instead of
 * drawing new ones each frame. DoUpdateTargetPositions sizes the pool to the position count, with
 * a minimum of 1024, and refills it only when that size changes. DoRender picks a start from the
 * render index plus a time-derived offset, then copies a window that wraps around the pool's end,
 * always writing alpha 1.
 */
using System;

using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;

using Torverex.Scripting.Compatibility;
using Torverex.OldRenderEngine.Effects.Engine;

namespace A
{
    internal sealed class CompatibilityWhiteNoiseEffect<TPositionType> : RenderEffectImpl<TPositionType, HdrIntensity>
    {
        #region Fields

        /// <summary>
        /// Starts empty, so DoUpdateTargetPositions must run before DoRender; with a length of 0
        /// the modulo throws DivideByZeroException.
        /// </summary>
        private float[] randomValues = new float[0];

        #endregion

        #region Construction

        public CompatibilityWhiteNoiseEffect(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<HdrIntensity> manager, object designTimeObjectIdentificator)
            : base(owner, type, id, manager, designTimeObjectIdentificator)
        {
        }

        #endregion

        #region Methods

        protected override bool DoRender(long time, long length, int index, IValueBuffer<HdrIntensity> buffer)
        {
            var randomLength = this.randomValues.Length;
            // Example: with a pool of 1024, index 10 and offset 1000 give a start of 1010. A
            // 50-slot buffer then copies 14 values from 1010 and 36 from the pool's start. This
            // wrap requires the buffer to be no longer than the pool.
            var preffix = (index + this.GetRandomOffset(time)) % this.randomValues.Length;
            var cnt = Math.Min(randomLength - preffix, buffer.Length);

            this.CopyValues(buffer.Data, 0, preffix, cnt);
            this.CopyValues(buffer.Data, cnt, 0, buffer.Length - cnt);
            return true;
        }

        protected override void DoUpdateSize(TPositionType bounds)
        {
        }

        protected override void DoUpdateTargetPositions(TPositionType[] positions)
        {
            // Only the number of positions matters; the positions themselves are not read.
            var count = Math.Max(positions.Length, 1024);

            if (this.randomValues.Length != count)
            {
                this.randomValues = new float[count];
                var rand = new Random();
                for (int i = 0; i < count; i++)
                {
                    this.randomValues[i] = (float)rand.NextDouble();
                }
            }
        }

        private int GetRandomOffset(long time)
        {
            // Seeding with the time truncated to int makes the offset repeat for equal times, so
            // re-rendering a frame gives the same noise.
            var rand = new Random(unchecked((int)time));
            return rand.Next(this.randomValues.Length);
        }

        unsafe void CopyValues(HdrIntensity[] dest, int destIdx, int sourceIdx, int length)
        {
            fixed (HdrIntensity* destPtr = &dest[0])
            fixed (float* sourcePtr = &this.randomValues[0])
            {
                HdrIntensity* d = destPtr + destIdx;
                float* s = sourcePtr + sourceIdx;

                for (int i = 0; i < length; i++)
                {
                    d[i].I = s[i];
                    d[i].A = 1.0f;
                }
            }
        }

        #endregion
    }
}
