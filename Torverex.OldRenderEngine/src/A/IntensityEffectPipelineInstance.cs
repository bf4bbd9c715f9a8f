namespace A
{
    using System;
    using Torverex.Scripting.Compatibility;
    using Torverex.Base.Utils;
    using Torverex.Content.Model;
    using Torverex.OldRenderEngine.Engine.Core;

    /// <summary>
    /// A single dimensional intensity effect pipeline.
    /// </summary>
    internal sealed class IntensityEffectPipelineInstance : fc<HdrIntensity>
    {
        #region Constructors and Destructor
        /// <summary>
        /// Initializes a new instance of the <see cref="IntensityEffectPipelineInstance"/> class.
        /// </summary>
        /// <param name="content">
        /// The content that defines the render tree.
        /// </param>
        /// <param name="objectType">
        /// The object type.
        /// </param>
        /// <param name="objectID">
        /// The object identifier.
        /// </param>
        /// <param name="valueBufferManager">
        /// The value buffer manager.
        /// </param>
        /// <param name="defaultTaskPool">
        /// The default task pool.
        /// </param>
        /// <param name="enableTaskProcessing">
        /// True to enable task processing.
        /// </param>
        /// <param name="instanceDimension">
        /// The instance dimension.
        /// </param>
        /// <param name="instanceDepth">
        /// The instance depth.
        /// </param>
        /// <param name="backingObject">
        /// The backing object.
        /// </param>
        public IntensityEffectPipelineInstance(RuntimeContent content, ContentObjectType objectType, Guid objectID, ValueBufferManager<HdrIntensity> valueBufferManager, TaskPool defaultTaskPool, bool enableTaskProcessing, int instanceDimension, int instanceDepth, object backingObject)
            : base(content, objectType, objectID, valueBufferManager, defaultTaskPool, enableTaskProcessing, instanceDimension, instanceDepth, backingObject)
        {
        }
        #endregion
    }
}
