using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
    /// <summary>
    /// Mutex group Factory
    /// </summary>
    public sealed class MutexGroupFactory : ContentObjectFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MutexGroupFactory"/> class.
        /// </summary>
        public MutexGroupFactory() : base(MutexGroup.Type)
        {
        }

        /// <summary>
        /// Creates the runtime object instance
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            => new MutexGroupImpl(owner, id, designTimeObjectIdentificator);
    }
}
