/*
 * Blends and copies RgbwColor channel values for a nested class of the partial EffectBridge.
 * Composit layers incoming values over an existing composite and writes the blend back into the
 * incoming array, and Render then copies the first length entries of that array into a result
 * buffer.
 */
using Torverex.Base.Utils;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine {

    partial class EffectBridge
    {

        internal sealed class QTD : XTD<RgbwColor>
        {
            public QTD() : base(new ValueBufferManager<RgbwColor>(32)) {
            }

            protected override void Composit(Contracts.Internal.Utils.IValueBuffer<RgbwColor> composite,
                                             ChannelsValues<RgbwColor> values, float lutOpacity) {
                // Pointer loops need an unsafe block, and fixed pins both arrays so the garbage
                // collector cannot move them while the pointers are in use.
                unsafe {
                    // The loop count comes from values alone, so composite.Data must hold at least
                    // as many entries.
                    int length = values.Values.Length;
                    fixed (RgbwColor* cp = composite.Data) {
                    fixed (RgbwColor* pcp = values.Values) {
                        for(int i = 0; i < length; ++i) {
                            // The value's own alpha is scaled by the lookup opacity; for example A
                            // 0.5 and lutOpacity 0.5 give an opacity of 0.25.
                            float opacity = pcp[i].A*lutOpacity;
                            float oppositeOpacity = 1 - opacity;
                            // With opacity 0.25, a value R of 1 over a composite R of 0 becomes
                            // 1*0.25 + 0.75*0 = 0.25.
                            pcp[i].R = pcp[i].R*opacity + oppositeOpacity*cp[i].R;
                            pcp[i].G = pcp[i].G*opacity + oppositeOpacity*cp[i].G;
                            pcp[i].B = pcp[i].B*opacity + oppositeOpacity*cp[i].B;
                            pcp[i].W = pcp[i].W*opacity + oppositeOpacity*cp[i].W;
                            // Alpha is combined as opacity plus the remaining share of the
                            // composite's alpha, so a composite A of 1 keeps the result at 0.25 +
                            // 0.75 = 1.
                            pcp[i].A = opacity + oppositeOpacity*cp[i].A;
                        }
                    }}
                }
            }
            
            protected override void Render(Contracts.Internal.Utils.IValueBuffer<RgbwColor> result,
                                           ChannelsValues<RgbwColor> values, int length) {
                unsafe {
                    fixed (RgbwColor* r = result.Data) {
                    fixed (RgbwColor* v = values.Values) {
                        for(int i = 0; i < length; ++i) {
                            r[i] = v[i];
                        }
                    }}
                }
            }
        }

    }
}
