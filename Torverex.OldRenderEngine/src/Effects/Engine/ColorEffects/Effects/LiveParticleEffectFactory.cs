/*
 * Creates live particle effect objects and hands each new instance three buffer managers. The
 * color buffer manager is the one held by the base class. The integer and double managers are the
 * ones this factory was constructed with.
 */
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Scripting.Compatibility;
using System;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    public sealed class LiveParticleEffectFactory : EffectFactory<ProPhotoColor>
    {
        public LiveParticleEffectFactory(IValueBufferManager<ProPhotoColor> colorBufferManager, 
                                     IValueBufferManager<int> intBufferManager,
                                     IValueBufferManager<double> doubleBufferManager)
            : base(LiveParticleEffect.Type, colorBufferManager)

        {
            // The base constructor has already received colorBufferManager by the time this check
            // runs. doubleBufferManager gets no null check and is stored and passed on exactly as
            // given.
            if (colorBufferManager == null)
                throw new ArgumentNullException("colorBufferManager");

            if (intBufferManager == null)
                throw new ArgumentNullException("intBufferManager");
            
            this.intBufferManager = intBufferManager;
            this.doubleBufferManager = doubleBufferManager;
        }

        /// <summary>
        /// Every call yields a new instance that receives the same three managers this factory
        /// holds.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, System.Guid id, object designTimeObjectIdentifier)
        {
            return new LiveParticleEffectImpl(owner, id, BufferManager, intBufferManager, doubleBufferManager, 
                                              designTimeObjectIdentifier);
        }

        

        private readonly IValueBufferManager<double> doubleBufferManager;
        private readonly IValueBufferManager<int> intBufferManager;
    }
}
