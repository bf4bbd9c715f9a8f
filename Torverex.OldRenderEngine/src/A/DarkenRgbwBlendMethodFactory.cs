/*
 * Creates and runs a darken blend that merges a source RGBW buffer into a destination buffer in
 * place. As with the colour-only blend, a static factory builds the implementation. Blend checks
 * for null and equal lengths, pins both arrays and steps a pointer through each. R, G, B and W are
 * each handled on their own: only a source channel darker than the destination moves the result,
 * by the source alpha. Alpha itself is composited as source over destination.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwEffects.BlendMethods;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods;
using System;

namespace A
{
    internal sealed class DarkenRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal DarkenRgbwBlendMethodFactory() : base(DarkenRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new DarkenRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
    public sealed class DarkenRgbwBlendMethodImpl : Torverex.Content.Model.RuntimeContentObject, Torverex.OldRenderEngine.Effects.Engine.IContentBlendMethod<Torverex.Scripting.Compatibility.RgbwColor>, Torverex.Content.Model.IRuntimeContentObject
    {
        public DarkenRgbwBlendMethodImpl(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator) : base(owner, DarkenRgbwBlendMethod.Type, id, designTimeObjectIdentificator)
        {
        }

        public static readonly ContentObjectFactory Factory = new A.DarkenRgbwBlendMethodFactory();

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
            if (srcBuffer.Length != dstBuffer.Length)
            {
                throw new System.ArgumentException("Source buffer must have the same size as the destination buffer");
            }
            fixed (Torverex.Scripting.Compatibility.RgbwColor* array = srcBuffer.Data)
            {
                fixed (Torverex.Scripting.Compatibility.RgbwColor* array2 = dstBuffer.Data)
                {
                    Torverex.Scripting.Compatibility.RgbwColor* ptr = array;
                    Torverex.Scripting.Compatibility.RgbwColor* ptr2 = array2;
                    for (int i = 0; i < dstBuffer.Length; i++)
                    {
                        // When the source channel is not lower, both arms of the expression use
                        // the destination, so the channel stays as it was. Example with source
                        // alpha 0.5: source R 0.2 under destination R 0.8 gives 0.1 + 0.4 = 0.5,
                        // while source G 0.9 over destination G 0.3 gives 0.15 + 0.15 = 0.3. Alpha
                        // becomes 0.5 + 0.5 × destination alpha.
                        float num = (*ptr).A;
                        float num2 = 1f - num;
                        (*ptr2).R = ((*ptr).R < (*ptr2).R) ? ((*ptr).R * num + (*ptr2).R * num2) : ((*ptr2).R * num + (*ptr2).R * num2);
                        (*ptr2).G = ((*ptr).G < (*ptr2).G) ? ((*ptr).G * num + (*ptr2).G * num2) : ((*ptr2).G * num + (*ptr2).G * num2);
                        (*ptr2).B = ((*ptr).B < (*ptr2).B) ? ((*ptr).B * num + (*ptr2).B * num2) : ((*ptr2).B * num + (*ptr2).B * num2);
                        (*ptr2).W = ((*ptr).W < (*ptr2).W) ? ((*ptr).W * num + (*ptr2).W * num2) : ((*ptr2).W * num + (*ptr2).W * num2);
                        (*ptr2).A = num2 * (*ptr2).A + num;
                        ptr++;
                        ptr2++;
                    }
                }
            }
        }
    }
}
