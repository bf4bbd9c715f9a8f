/*
 * Creates ColorEffect3DSequenceItemImpl runtime objects for the ColorEffect3DSequenceItem content
 * type. The constructor stores the buffer manager, task pool, multithreading flag and the two
 * buffer-size limits. Each CreateInstance call passes these same stored objects to a new instance,
 * so all items made by one factory share one buffer manager and one task pool.
 */
using System;

using Torverex.Base.Data;
using Torverex.Base.Data.Arrangement;
using Torverex.Content.Model;
using Torverex.Content.Model.Sequencer;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
    /// <summary>
    /// Factory for ColorEffect3D Sequence Item
    /// </summary>
    public sealed class ColorEffect3DSequenceItemFactory : ContentObjectFactory
    {
        private readonly IValueBufferManager<ProPhotoColor> _bufferManager;
        private readonly bool _extendedMultiThreading;
        private readonly int _minBufferSize;
        private readonly int _maxBufferSize;
        private readonly TaskPool _taskPool;

        /// <summary>
        /// Creates the factory for the ColorEffect3D SequenceItem
        /// </summary>
        /// <param name="pool">Task Pool</param>
        /// <param name="bufferManager">BufferManager</param>
        /// <param name="extendedMultiThreading">Is extended Multi Threading to be used</param>
        /// <param name="minBufferSize">Min BufferSize</param>
        /// <param name="maxBufferSize">Max BufferSIze</param>
        public ColorEffect3DSequenceItemFactory(TaskPool pool,
            IValueBufferManager<ProPhotoColor> bufferManager, bool extendedMultiThreading, 
                int minBufferSize, int maxBufferSize)
            : base(ColorEffect3DSequenceItem.Type)
        {
            // The values are stored as given, with no null or range checks. Min and max are not
            // compared with each other here.
            _bufferManager = bufferManager;
            _extendedMultiThreading = extendedMultiThreading;
            _minBufferSize = minBufferSize;
            _maxBufferSize = maxBufferSize;
            _taskPool = pool;
        }

        /// <summary>
        /// Builds a new instance on every call from the caller's owner, id and design-time
        /// identifier. The content type is always ColorEffect3DSequenceItem.Type, and nothing is
        /// cached between calls.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id,
            object designTimeObjectIdentificator)
        {
            return new ColorEffect3DSequenceItemImpl(owner, ColorEffect3DSequenceItem.Type, id,
                _bufferManager, _taskPool, _extendedMultiThreading, _minBufferSize, _maxBufferSize,
                designTimeObjectIdentificator);
        }
    }
}
