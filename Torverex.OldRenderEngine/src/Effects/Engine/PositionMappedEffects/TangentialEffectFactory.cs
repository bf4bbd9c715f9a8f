/*
 * Creates a TangentialEffectImpl for a value type on each call, built from the factory's
 * manufactured type and buffer manager plus the caller's owner, id and design-time identifier.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
    using Torverex.Contracts.Internal.Utils;
    using Torverex.Content.Model;

    public sealed class TangentialEffectFactory<TValueType> : EffectFactory<TValueType>
    {
        public TangentialEffectFactory(ContentObjectType type, IValueBufferManager<TValueType> bufferManager)
            : base(type, bufferManager)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, System.Guid id, object designTimeObjectIdentificator)
        {
            return new Effects.Engine.PositionMappedEffects.TangentialEffectImpl<TValueType>(owner, ManufacturedType, id, BufferManager, designTimeObjectIdentificator);
        }
    }
}
