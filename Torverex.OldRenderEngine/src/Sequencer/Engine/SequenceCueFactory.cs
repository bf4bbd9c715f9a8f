/*
 * Registers SequenceCue as its type and creates a SequenceCueImpl for each request, passing the
 * owner, id and design-time identifier through.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
    public sealed class SequenceCueFactory : ContentObjectFactory
    {
        public SequenceCueFactory()
            : base(SequenceCue.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new SequenceCueImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
