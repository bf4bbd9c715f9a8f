/*
 * Three sealed buffer types close the generic BufferedValue over ProPhotoColor, HdrIntensity and
 * RgbwColor values. Each adds nothing beyond a constructor that forwards every argument unchanged
 * to the base. This gives each value format a concrete non-generic type, while all behaviour comes
 * from BufferedValue.
 */
namespace RenderBuffers
{
    using System;
    using System.Runtime.CompilerServices;

    using Torverex.Scripting.Compatibility;
    using Torverex.Base.Utils;
    using Torverex.Content.Model;
    using Torverex.OldRenderEngine.Engine.Core;

    internal sealed class ProPhotoColorBuffer : BufferedValue<ProPhotoColor>
    {
        /// <summary>
        /// The ValueBufferManager must be typed for the same element type as the buffer, so a
        /// manager for one colour format cannot be passed to another format's buffer.
        /// </summary>
        public ProPhotoColorBuffer(RuntimeContent content, ContentObjectType type, Guid id, ValueBufferManager<ProPhotoColor> bufferManager, TaskPool taskPool, bool enabled, int width, int height, object userState)
            : base(content, type, id, bufferManager, taskPool, enabled, width, height, userState)
        {
        }
    }

    internal sealed class HdrIntensityBuffer : BufferedValue<HdrIntensity>
    {
        public HdrIntensityBuffer(RuntimeContent content, ContentObjectType type, Guid id, ValueBufferManager<HdrIntensity> bufferManager, TaskPool taskPool, bool enabled, int width, int height, object userState)
            : base(content, type, id, bufferManager, taskPool, enabled, width, height, userState)
        {
        }
    }

    internal sealed class RgbwColorBuffer : BufferedValue<RgbwColor>
    {
        public RgbwColorBuffer(RuntimeContent content, ContentObjectType type, Guid id, ValueBufferManager<RgbwColor> bufferManager, TaskPool taskPool, bool enabled, int width, int height, object userState)
            : base(content, type, id, bufferManager, taskPool, enabled, width, height, userState)
        {
        }
    }
}
