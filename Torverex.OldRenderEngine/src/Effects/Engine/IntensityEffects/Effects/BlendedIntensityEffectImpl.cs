/*
 * Blends an intensity layer onto the one below it. Merge cross-fades the top buffer into the
 * bottom buffer in place, value by value. The intensity and the A component are both weighted by
 * the given opacity.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using log4net;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    internal sealed class BlendedIntensityEffectImpl<TPositionType> : BlendedEffect<TPositionType, HdrIntensity>
    {
        public BlendedIntensityEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<HdrIntensity> bufferManager, object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {
        }

        /// <summary>
        /// The result is written into bottom, and top is only read. Top must hold at least
        /// bottom.Length values. Example: top I 1.0, bottom I 0.2 and opacity 0.25 give 0.25 + 0.15
        /// = 0.4.
        /// </summary>
        protected override unsafe void Merge(IValueBuffer<HdrIntensity> bottom, IValueBuffer<HdrIntensity> top, float opacity)
        {
            var invOpacity = 1 - opacity;
            var bottomLength = bottom.Length;
            fixed (HdrIntensity* topDataF = top.Data)
            {
                fixed (HdrIntensity* bottomDataF = bottom.Data)
                {
                    for (int i = 0; i < bottomLength; ++i)
                    {
                        bottomDataF[i].I = topDataF[i].I * opacity + bottomDataF[i].I * invOpacity;
                        bottomDataF[i].A = topDataF[i].A * opacity + bottomDataF[i].A * invOpacity;
                    }
                }
            }
        }
    }
}
