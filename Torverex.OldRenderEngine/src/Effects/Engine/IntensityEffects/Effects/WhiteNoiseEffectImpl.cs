/*
 * Fills intensity channels with pseudo-random values in [0, 1) at full alpha.
 * DoUpdateTargetPositions builds a table of random floats that is at least 1024 entries long, or
 * one entry per position if there are more, and keeps the table while the needed length stays the
 * same. DoRender picks a start offset in the table from the render position and the start channel
 * and copies values out, wrapping to the beginning of the table. While the table is kept, the same
 * position and start channel give the same pattern.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    internal sealed unsafe class WhiteNoiseEffectImpl<TPositionType> : RenderEffectImpl<TPositionType, HdrIntensity>
    {
        private const int MinimumRandomCount = 1024;

        #region Fields

        /// <summary>
        /// Empty until DoUpdateTargetPositions runs; DoRender takes a remainder by this length,
        /// which throws on zero, so positions must be set first.
        /// </summary>
        private float[] _randoms = new float[0];

        #endregion Fields

        #region Construction

        public WhiteNoiseEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<HdrIntensity> manager, object designTimeObjectIdentificator)
            : base(owner, type, id, manager, designTimeObjectIdentificator)
        {
        }

        #endregion Construction

        #region Overrides of RenderEffectImpl<HdrIntensity>

        protected override bool DoRender(long position, long length, int start, IValueBuffer<HdrIntensity> valuesBuffer)
        {
            int randomsCount = _randoms.Length;
            // For example, with a 1024-entry table, start 10 and a position-derived start of 1020,
            // the offset is 1030 % 1024 = 6.
            int randomOffset = (start + GetCurrentStart(position)) % _randoms.Length;
            // The first copy runs to the end of the table and the second continues from index 0;
            // for example 50 values from offset 1000 of 1024 take 24 from the tail, then 26 from
            // the head.
            int fillLength = Math.Min(randomsCount - randomOffset, valuesBuffer.Length);
            FillBuffer(valuesBuffer.Data, 0, randomOffset, fillLength);
            FillBuffer(valuesBuffer.Data, fillLength, 0, valuesBuffer.Length - fillLength);
            return true;
        }

        protected override void DoUpdateSize(TPositionType size)
        {
        }

        protected override void DoUpdateTargetPositions(TPositionType[] positions)
        {
            int randomsCount = Math.Max(positions.Length, MinimumRandomCount);
            // The table is rebuilt only when the required length changes, so the noise stays
            // stable across position updates of the same size.
            if (_randoms.Length != randomsCount)
            {
                _randoms = new float[randomsCount];
                // Time-seeded, so each rebuild draws new values.
                var random = new Random();
                for (int i = 0; i < randomsCount; i++)
                {
                    _randoms[i] = (float) random.NextDouble();
                }
            }
        }

        #endregion Overrides of RenderEffectImpl<HdrIntensity>

        #region Private methods

        private int GetCurrentStart(long position)
        {
            // Seeding from the position makes the start offset repeatable for a given position;
            // the cast to int keeps only the low 32 bits of the long.
            var random = new Random((int) position);
            return random.Next(_randoms.Length);
        }

        private void FillBuffer(HdrIntensity[] valueBuffer, int valueStart, int randomStart, int count)
        {
            fixed (HdrIntensity* ptr1 = &valueBuffer[0])
            fixed (float* ptr2 = &_randoms[0])
            {
                HdrIntensity* hdrIntensityPtr = &ptr1[valueStart];
                float* numPtr1 = &ptr2[randomStart];
                for (int index = 0; index < count; ++index)
                {
                    float num = numPtr1[index];
                    hdrIntensityPtr[index].I = num;
                    hdrIntensityPtr[index].A = 1f;
                }
            }
        }

        #endregion Private methods
    }
}
