/*
 * Creates a TilingEffect on each call from the manufactured type and the caller's owner, id and
 * design-time identifier. The effect is built without a buffer manager, and its Render hands off
 * to the nested effect.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
    using Torverex.Contracts.Internal.Utils;
    using Torverex.Content.Model;

    public sealed class TilingEffectFactory<TValueType> : EffectFactory<TValueType>
    {
        public TilingEffectFactory(ContentObjectType type, IValueBufferManager<TValueType> bufferManager)
            : base(type, bufferManager)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, System.Guid id, object designTimeObjectIdentificator)
        {
            return new Effects.Engine.PositionMappedEffects.TilingEffect<TValueType>(owner, ManufacturedType, id, designTimeObjectIdentificator);
        }
    }
}
