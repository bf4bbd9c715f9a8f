/*
 * Declares internal render engine contracts: a struct pairing a task host with an active flag, a
 * DMX universe segment with variants exposing raw byte or mergeable channels, a value blender, and
 * a buffer-filling position-dependent effect.
 */
using Torverex.Contracts.Dmx;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;
using Torverex.Devices.Contracts;
using Torverex.OldRenderEngine.Effects.Engine;
using System;
using Torverex.OldRenderEngine.Rendering;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Effects;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.OldRenderEngine.Internal
{
    internal struct TaskHostState
    {
        public bool IsActive;
        public TaskHost Host;
    }
    internal interface IDmxByteSegment : IDmxUniverseSegment
    {
        byte[] DmxChannels { get; }
    }
    internal interface IDmxMergeableSegment : IDmxUniverseSegment
    {
        DmxMergeableChannel[] DmxChannels { get; }
    }
    internal interface IDmxUniverseSegment
    {
        Guid UniverseId { get; }
        /// <summary>
        /// The first channel of the device in the universe.
        /// </summary>
        byte StartByte { get; }
        /// <summary>
        /// Both parameters are passed by ref, so an implementation can replace the caller's array
        /// and change its start position.
        /// </summary>
        void MergeToDestination(ref byte[] dmxData, ref byte startByte);
    }
    internal interface IValueBlender<T> : IRuntimeContentObject
    {
        void Blend(IValueBuffer<T> src, IValueBuffer<T> dst);
    }
    /// <summary>
    /// TPosition is contravariant, so an effect over a base position type can stand in where a
    /// derived one is expected.
    /// </summary>
    internal interface IPositionDependentBufferEffect<in TPosition, TValue> : IPositionDependentEffect<TPosition>, IEffect, IRuntimeContentObject
    {
        IValueBuffer<TValue> GetValues(long start, long end, int count, IValueBuffer<TValue> buffer);
    }
}
