/*
 * Three sealed classes each fix the generic BufferRenderTask to one value type: ProPhotoColor,
 * HdrIntensity or RgbwColor. None adds fields or behavior. Each constructor forwards its nine
 * arguments to the base constructor in the same order.
 */
namespace App.Rendering
{
    internal sealed class ProPhotoColorRenderTask : BufferRenderTask<global::Torverex.Base.Data.Rendering.ProPhotoColor>
    {
        /// <summary>
        /// The bufferManager parameter is typed for ProPhotoColor, so a manager of any other value
        /// type fails to compile here.
        /// </summary>
        public ProPhotoColorRenderTask(global::Torverex.Content.Model.RuntimeContent content, global::Torverex.Content.Model.ContentObjectType objectType, global::System.Guid objectId, global::Torverex.Base.Utils.ValueBufferManager<global::Torverex.Base.Data.Rendering.ProPhotoColor> bufferManager, global::Torverex.OldRenderEngine.Engine.Core.TaskPool taskPool, bool enabled, int first, int second, object state)
            : base(content, objectType, objectId, bufferManager, taskPool, enabled, first, second, state)
        {
        }
    }

    internal sealed class HdrIntensityRenderTask : BufferRenderTask<global::Torverex.Base.Data.Rendering.HdrIntensity>
    {
        /// <summary>
        /// As with the ProPhotoColor task, first, second and state reach the base unchanged and
        /// unchecked.
        /// </summary>
        public HdrIntensityRenderTask(global::Torverex.Content.Model.RuntimeContent content, global::Torverex.Content.Model.ContentObjectType objectType, global::System.Guid objectId, global::Torverex.Base.Utils.ValueBufferManager<global::Torverex.Base.Data.Rendering.HdrIntensity> bufferManager, global::Torverex.OldRenderEngine.Engine.Core.TaskPool taskPool, bool enabled, int first, int second, object state)
            : base(content, objectType, objectId, bufferManager, taskPool, enabled, first, second, state)
        {
        }
    }

    internal sealed class RgbwColorRenderTask : BufferRenderTask<global::Torverex.Base.Data.Rendering.RgbwColor>
    {
        /// <summary>
        /// Adding another value type follows this same pattern: a sealed subclass with a
        /// pass-through constructor whose manager type matches the type argument.
        /// </summary>
        public RgbwColorRenderTask(global::Torverex.Content.Model.RuntimeContent content, global::Torverex.Content.Model.ContentObjectType objectType, global::System.Guid objectId, global::Torverex.Base.Utils.ValueBufferManager<global::Torverex.Base.Data.Rendering.RgbwColor> bufferManager, global::Torverex.OldRenderEngine.Engine.Core.TaskPool taskPool, bool enabled, int first, int second, object state)
            : base(content, objectType, objectId, bufferManager, taskPool, enabled, first, second, state)
        {
        }
    }
}
