using System;
using Torverex.Scripting.Compatibility;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Engine.Core;

namespace App.Rendering
{
    /// <summary>
    /// This class renders a RuntimeContent instance using a ProPhotoColor as its RenderingObjectType
    /// </summary>
    internal sealed class ProPhotoColorRenderTask : BufferedRenderTask<ProPhotoColor>
    {
        /// <summary>
        /// Constructs a render task that renders a RuntimeContent instance using a ProPhotoColor 
        /// </summary>
        /// <param name="content">The RuntimeContent instance to render</param>
        /// <param name="contentObjectType">The content type this RuntimeContent instance should be rendered at</param>
        /// <param name="layerId">The layer id that the resulting rendered values of the content should be rendered on</param>
        /// <param name="renderBufferManager">The ValueBufferManager to render values to</param>
        /// <param name="taskPool">The TaskPool that should execute the render task</param>
        /// <param name="overlay">An indication of if the resulted rendered content should be overlayed over any existing rendered values</param>
        /// <param name="fixtureWidth">The width (in pixels) of the fixture it is to be rendered on</param>
        /// <param name="fixtureHeight">The height (in pixels) of the fixture it is to be rendered on</param>
        /// <param name="renderingId">The rendering id of the render action</param>
        public ProPhotoColorRenderTask(RuntimeContent content, ContentObjectType contentObjectType, Guid layerId, ValueBufferManager<ProPhotoColor> renderBufferManager, TaskPool taskPool, bool overlay, int fixtureWidth, int fixtureHeight, object renderingId)
            : base(content, contentObjectType, layerId, renderBufferManager, taskPool, overlay, fixtureWidth, fixtureHeight, renderingId)
        {
        }
    }
}
