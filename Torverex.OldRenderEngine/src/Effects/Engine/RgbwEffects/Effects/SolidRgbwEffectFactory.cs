/*
 * Fills every RGBW channel with one fixed colour taken from a property. The factory passes its
 * type and buffer manager to each instance. The instance looks the property up once at
 * construction and copies its value at Prepare. DoRender writes that copy into every element of
 * the buffer's data array and reports success.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwEffects;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects
{
    public sealed class SolidRgbwEffectFactory<TPositionType> : EffectFactory<RgbwColor>
    {
        public SolidRgbwEffectFactory(
            ContentObjectType type,
            IValueBufferManager<RgbwColor> bufferManager)
            : base(type, bufferManager)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new A.SolidRgbwEffectImpl<TPositionType>(owner, base.ManufacturedType, id, base.BufferManager, designTimeObjectIdentificator);
        }
    }
}

namespace A
{
    internal sealed class SolidRgbwEffectImpl<TPositionType> : RenderEffectImpl<TPositionType, RgbwColor>
    {
        private readonly RuntimeProperty<RgbwColor> valueProperty;
        /// <summary>
        /// This snapshot is taken at Prepare, so a property change shows up only after the next
        /// Prepare.
        /// </summary>
        private RgbwColor value;

        public SolidRgbwEffectImpl(
            RuntimeContent owner,
            ContentObjectType type,
            Guid id,
            IValueBufferManager<RgbwColor> bufferManager,
            object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {
            // The property is found by SolidChannelValueEffect's identifier and cast to an
            // RgbwColor property; a property of another type makes the constructor throw.
            this.valueProperty = (RuntimeProperty<RgbwColor>)base.FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue);
        }

        public override void Prepare(long time, long length)
        {
            base.Prepare(time, length);
            this.value = this.valueProperty.Value;
        }

        protected override bool DoRender(long position, long length, int startChannel, IValueBuffer<RgbwColor> buffer)
        {
            RgbwColor[] data = buffer.Data;
            // Bounded by the data array's length rather than buffer.Length, so all entries of the
            // array are written.
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = this.value;
            }
            return true;
        }
    }
}
