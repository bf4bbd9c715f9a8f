using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
    /// <summary>
    /// Sequence Factory
    /// </summary>
    public sealed class SequenceFactory : ContentObjectFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SequenceFactory"/> class.
        /// </summary>
        public SequenceFactory() : base(Sequence.Type)
        {
        }

        /// <summary>
        /// Creates the runtime object instance
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            => new SequenceImpl(owner, id, designTimeObjectIdentificator);
    }
}
