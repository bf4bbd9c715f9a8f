/*
 * Fills every channel of the result buffer with a single RGBW color taken from the effect's value
 * property.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;

#pragma warning disable SA1402 // File may only contain a single type
namespace Torverex.OldRenderEngine.Engine.Channels
{
    internal sealed class SolidRgbwChannelValueEffectImpl<TPosition> : BBE<TPosition, RgbwColor>
    {
        private readonly RuntimeProperty<RgbwColor> _valueProperty;
        private RgbwColor _value;

        public SolidRgbwChannelValueEffectImpl(
            RuntimeContent owner,
            ContentObjectType type,
            Guid id,
            ValueBufferManager<RgbwColor> bufferManager,
            object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {
            _valueProperty =
                (RuntimeProperty<RgbwColor>)FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue);
        }

        public override void Prepare(long time, long length)
        {
            base.Prepare(time, length);
            // The color is read once per Prepare, so a change to the property reaches rendering
            // only at the next Prepare.
            _value = _valueProperty.Value;
        }

        protected override bool RenderToBuffer(
            long position,
            long length,
            int startChannel,
            ValueBuffer<RgbwColor> result)
        {
            var data = result.Data;
            // Writes the whole Data array regardless of startChannel, and always reports that it
            // rendered.
            for (var index = 0; index < data.Length; index++)
            {
                data[index] = _value;
            }

            return true;
        }
    }
}
#pragma warning restore SA1402 // File may only contain a single type
