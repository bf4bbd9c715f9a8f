/*
 * Creates and runs a blend method that lays a source RGBW buffer over a destination buffer in
 * place, weighting by each source entry's alpha. ColorOnlyBlendMethodImpl exposes a static factory
 * instance that builds it from an owner, id and design-time identificator. Blend checks both
 * buffers, pins their arrays and walks them with a pair of pointers. It writes R, G, B and A of
 * the destination and never touches W.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwEffects.BlendMethods;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods;
using Torverex.Scripting.Compatibility;
using System;


namespace A
{
    internal sealed class ColorOnlyBlendMethodFactory : ContentObjectFactory
    {
        internal ColorOnlyBlendMethodFactory() : base(ColorOnlyBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ColorOnlyBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
    public class ColorOnlyBlendMethodImpl : Torverex.Content.Model.RuntimeContentObject, Torverex.OldRenderEngine.Effects.Engine.IContentBlendMethod<Torverex.Scripting.Compatibility.RgbwColor>, Torverex.Content.Model.IRuntimeContentObject
    {
        public ColorOnlyBlendMethodImpl(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, ColorOnlyBlendMethod.Type, id, designTimeObjectIdentificator)
        {
        }

        /// <summary>
        /// Shared factory that builds instances of this class for the ColorOnlyBlendMethod content
        /// type.
        /// </summary>
        public static readonly ContentObjectFactory Factory = new A.ColorOnlyBlendMethodFactory();

        public unsafe void Blend(Torverex.Contracts.Internal.Utils.IValueBuffer<Torverex.Scripting.Compatibility.RgbwColor> srcBuffer, Torverex.Contracts.Internal.Utils.IValueBuffer<Torverex.Scripting.Compatibility.RgbwColor> dstBuffer)
        {
            if (srcBuffer == null)
            {
                throw new System.ArgumentNullException("srcBuffer");
            }
            if (dstBuffer == null)
            {
                throw new System.ArgumentNullException("dstBuffer");
            }
            // The pointer loop below advances both pointers the same number of steps, so unequal
            // lengths are rejected before any memory is touched.
            if (srcBuffer.Length != dstBuffer.Length)
            {
                throw new System.ArgumentException("Source buffer must have the same size as the destination buffer");
            }
            fixed (RgbwColor* array = srcBuffer.Data)
            {
                fixed (RgbwColor* array2 = dstBuffer.Data)
                {
                    RgbwColor* ptr = array;
                    RgbwColor* ptr2 = array2;
                    for (int i = 0; i < dstBuffer.Length; i++)
                    {
                        // Source alpha weights the source and its complement keeps the
                        // destination. Example: source R 1.0, A 0.25 over destination R 0.2, A 0.5
                        // gives R = 0.25 + 0.75 × 0.2 = 0.4 and A = 0.25 + 0.75 × 0.5 = 0.625.
                        float num = (*ptr).A;
                        float num2 = 1f - num;
                        (*ptr2).R = (*ptr).R * num + num2 * (*ptr2).R;
                        (*ptr2).G = (*ptr).G * num + num2 * (*ptr2).G;
                        (*ptr2).B = (*ptr).B * num + num2 * (*ptr2).B;
                        (*ptr2).A = num + num2 * (*ptr2).A;
                        ptr++;
                        ptr2++;
                    }
                }
            }
        }
    }
}
