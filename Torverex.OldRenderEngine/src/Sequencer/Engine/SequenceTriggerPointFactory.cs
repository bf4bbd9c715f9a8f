/*
 * Creates SequenceTriggerPointImpl runtime objects for the SequenceTriggerPoint content type,
 * passing the owner, id and design-time identifier through unchanged.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Sequencer.Engine {

    public sealed class SequenceTriggerPointFactory : ContentObjectFactory {
        public SequenceTriggerPointFactory()
            : base(SequenceTriggerPoint.Type) {            
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, System.Guid id,
            object designTimeObjectIdentificator) {
            return new SequenceTriggerPointImpl(owner, id, designTimeObjectIdentificator);
        }
    }

}
