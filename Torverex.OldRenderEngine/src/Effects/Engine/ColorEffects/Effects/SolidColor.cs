/*
 * Provides a factory and an effect that fills every element of the output buffer with one color
 * property value. The factory passes its own type and buffer manager to each new effect. The
 * effect samples the property in Prepare and reuses that cached value for each evaluation, so a
 * property change shows only after the next Prepare.
 */
using System;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    public sealed class SolidColorEffectFactory<TPositionType> : EffectFactory<ProPhotoColor>
    {
        public SolidColorEffectFactory(ContentObjectType type, IValueBufferManager<ProPhotoColor> bufferManager)
            : base(type, bufferManager)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new SolidColorEffect<TPositionType>(owner, ManufacturedType, id, BufferManager, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// A simple evolved engine-level solid channel effect.
    /// </summary>
    internal sealed class SolidColorEffect<TPositionType> : SimpleEvaluatedEffect<TPositionType, ProPhotoColor>
    {
        /// <summary>
        /// Looked up once in the constructor; the cast throws InvalidCastException if the property
        /// found is not a color property.
        /// </summary>
        private readonly RuntimeProperty<ProPhotoColor> valueProperty;

        private ProPhotoColor value; // cached property value

        public SolidColorEffect(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {
            valueProperty = (RuntimeProperty<ProPhotoColor>)FindPropertyByIdentifier(Torverex.Content.Model.SolidChannelValueEffect.PropertyNameValue);
        }

        public override void Prepare(long time, long length)
        {
            // Base preparation runs first, then the property is sampled once for this time step.
            base.Prepare(time, length);
            value = valueProperty.Value;
        }

        protected override bool EvaluateNextColorBuffer(long time, long length, int color, IValueBuffer<ProPhotoColor> output)
        {
            var buffer = output.Data;
            // Same value for every element, whatever its position or the color argument.
            for (var i = 0; i < buffer.Length; i++)
            {
                buffer[i] = value;
            }
            return true;
        }
    }
}
