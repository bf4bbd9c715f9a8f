/*
 * Creates a FadeIntensityEffect for a given position type on each call, passing the factory's
 * manufactured type and value buffer manager to the new effect along with the owner, id and
 * design-time identifier.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
	using System;
	using Torverex.Content.Model;
	using Torverex.Scripting.Compatibility;
    using Torverex.Contracts.Internal.Utils;

    public sealed class FadeIntensityEffectFactory<TPositionType> : EffectFactory<HdrIntensity>
    {
        public FadeIntensityEffectFactory(ContentObjectType type, IValueBufferManager<HdrIntensity> manager)
            : base(type, manager)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new FadeIntensityEffect<TPositionType>(owner, ManufacturedType, id, BufferManager, designTimeObjectIdentificator);
        }
    }
}
