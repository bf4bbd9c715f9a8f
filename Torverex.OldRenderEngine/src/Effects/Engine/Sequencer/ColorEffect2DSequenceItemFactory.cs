using System;

using Torverex.Content.Model;
using Torverex.Content.Model.Sequencer;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
    /// <summary>
    /// Creates a SequenceItem for Colour Effect 2D. 
    /// </summary>
    public sealed class ColorEffect2DSequenceItemFactory : ContentObjectFactory
    {
        /// <summary>
        /// Shared by every instance this factory creates. Each instance is passed the same pool,
        /// buffer manager and block-size limits.
        /// </summary>
        private readonly IValueBufferManager<ProPhotoColor> _bufferManager;
        private readonly TaskPool _taskPool;
        private readonly bool _extendedMultiThreading;
        private readonly int _minBufferSize;
        private readonly int _maxBufferSize;

        /// <summary>
        /// Creates a SequenceItem for Color Effect 2D. Any colour Effect can use this factory.
        /// </summary>
        /// <param name="pool">Pool of Threads</param>
        /// <param name="bufferManager">ThreadManager</param>
        /// <param name="extendedMultiThreading">Is ExtendedMultiThreading to be used</param>
        /// <param name="minBufferSize">Min BufferSize</param>
        /// <param name="maxBufferSize">Max BufferSize</param>
        public ColorEffect2DSequenceItemFactory(TaskPool pool,
            IValueBufferManager<ProPhotoColor> bufferManager, bool extendedMultiThreading,
                int minBufferSize, int maxBufferSize)
            : base(ColorEffect2DSequenceItem.Type)
        {
            // The arguments are stored without null checks. A null buffer manager is rejected only
            // when an instance is created, by the base effect constructor.
            _bufferManager = bufferManager;
            _extendedMultiThreading = extendedMultiThreading;
            _minBufferSize = minBufferSize;
            _maxBufferSize = maxBufferSize;

            _taskPool = pool;
        }

        /// <summary>
        /// Create an Instance of a SequenceItem with a ColorEffect2D Section
        /// </summary>
        /// <param name="owner">Parent</param>
        /// <param name="id">ID of SequenceItemType</param>
        /// <param name="designTimeObjectIdentificator">DesignTimeObjectIdentificator</param>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id,
            object designTimeObjectIdentificator)
        {
            // Every instance gets the fixed 2D colour type, whatever type the caller has in mind.
            return new ColorEffect2DSequenceItemImpl(owner, ColorEffect2DSequenceItem.Type, id,
                _bufferManager, _taskPool, _extendedMultiThreading, _minBufferSize, _maxBufferSize,
                designTimeObjectIdentificator);
        }
    }
}
