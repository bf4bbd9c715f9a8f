/*
 * Animates and renders lighting data, then hands it to DMX output. Two animators write a double
 * into one component of a 2D or 3D vector: one blends between two values by position and length,
 * and the other holds the latest keyframe value. KeyframingRuntimeObject pushes an animation's
 * result into a named property of a target object. ColorConversionState fills a float buffer laid
 * out in blocks from per-channel input. DmxOutputSetup pairs renderers with universes and
 * DmxFrameBuffers holds one byte buffer per universe, which DmxFrameSender schedules and then
 * finalizes on every interface and processor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Dmx.LiveModel;
using Torverex.OldRenderEngine.Effects.Engine.Animation;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.Scripting.Compatibility;

namespace A
{
    /// <summary>
    /// Writes one double into one component of a vector property, selected by the component and
    /// dimensions properties. Both settings are read once in the constructor and kept current
    /// through OnPropertyChanged.
    /// </summary>
    internal sealed class VectorLinearAnimator : GZX<double>
    {
        private VectorAnimationComponent component;
        private int dimensions;
        public VectorLinearAnimator(RuntimeContent content, Guid id, object context) : base(content, AnimationType, id, context)
        {
            component = base.GetPropertyValue<VectorAnimationComponent, VectorAnimationComponent>(VectorAnimation.PropertyComponent);
            dimensions = base.GetPropertyValue<int, int>(VectorAnimation.PropertyDimensions);
        }
        public static readonly ContentObjectType AnimationType = KeyFrameAnimationTypes.VectorLinearAnimation;
        /// <summary>
        /// Blends linearly from 'from' to 'to' by position over length, then writes the result into
        /// the chosen component. For example, from 0, to 10, position 25 and length 100 give a
        /// fraction of 0.25 and a value of 2.5. The other components are copied from 'current'.
        /// </summary>
        protected override object OM(object current, double from, double to, long position, long length)
        {
            double fraction = (double)position / length;
            double value = from * (1 - fraction) + to * fraction;
            switch (dimensions)
            {
                case 2:
                    // A current value that is not a Vector2D starts from Vector2D.Empty, so the
                    // other component comes from the empty vector. For 2D, every component other
                    // than X writes Y.
                    Vector2D vector2 = current is Vector2D ? (Vector2D)current : Vector2D.Empty;
                    return component == VectorAnimationComponent.X ? new Vector2D(value, vector2.Y) : new Vector2D(vector2.X, value);
                // For 3D, X and Y are matched explicitly and any other component value writes Z.
                case 3:
                    Vector3D vector3 = current is Vector3D ? (Vector3D)current : Vector3D.Empty;
                    switch (component)
                    {
                        case VectorAnimationComponent.X:
                            return new Vector3D(value, vector3.Y, vector3.Z);
                        case VectorAnimationComponent.Y:
                            return new Vector3D(vector3.X, value, vector3.Z);
                        default:
                            return new Vector3D(vector3.X, vector3.Y, value);
                    }
                // Only 2 and 3 dimensions are handled; any other count yields null.
                default:
                    return null;
            }
        }
        /// <summary>
        /// Sets the chosen component to the value as given, with the same 2D/3D rules as OM but
        /// without interpolation.
        /// </summary>
        protected override object WM(object current, double value)
        {
            switch (dimensions)
            {
                case 2:
                    Vector2D vector2 = current is Vector2D ? (Vector2D)current : Vector2D.Empty;
                    return component == VectorAnimationComponent.X ? new Vector2D(value, vector2.Y) : new Vector2D(vector2.X, value);
                case 3:
                    Vector3D vector3 = current is Vector3D ? (Vector3D)current : Vector3D.Empty;
                    switch (component)
                    {
                        case VectorAnimationComponent.X:
                            return new Vector3D(value, vector3.Y, vector3.Z);
                        case VectorAnimationComponent.Y:
                            return new Vector3D(vector3.X, value, vector3.Z);
                        default:
                            return new Vector3D(vector3.X, vector3.Y, value);
                    }
                default:
                    return null;
            }
        }
        /// <summary>
        /// The base handler runs first. Only the component and dimension properties are mirrored
        /// into fields, because only those drive the vector writes.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);
            if (property.Description == VectorAnimation.PropertyComponent)
            {
                component = ((RuntimeProperty<VectorAnimationComponent>)property).Value;
            }
            if (property.Description == VectorAnimation.PropertyDimensions)
            {
                dimensions = ((RuntimeProperty<int>)property).Value;
            }
        }
    }
    /// <summary>
    /// Links an animation description to one property of a target object. The target is found by
    /// identifier on each Apply.
    /// </summary>
    internal sealed class KeyframingRuntimeObject : RuntimeContentObject
    {
        private AnimationDescImpl animation;
        private RuntimeContentObject target;
        private string targetPropertyId;
        public KeyframingRuntimeObject(RuntimeContent content, Guid id, object context) : base(content, PropertyKeyframing.Type, id, context)
        {
            target = base.GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(PropertyKeyframing.PropertyTarget);
            targetPropertyId = base.GetPropertyValue<string, string>(PropertyKeyframing.PropertyTargetPropertyId);
            animation = (AnimationDescImpl)base.GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(PropertyKeyframing.PropertyAnimationSpec);
        }
        public static readonly KeyframingRuntimeObject[] NoKeyframings = new KeyframingRuntimeObject[0];
        /// <summary>
        /// Does nothing while the enabled property is false. Otherwise it reads the target,
        /// property identifier and animation again, so edits to them take effect on the next call.
        /// It then feeds the property's current value through the animation and stores the result
        /// back.
        /// </summary>
        public void Apply(long time)
        {
            if (base.GetPropertyValue<bool, bool>(PropertyKeyframing.PropertyIsEnabled))
            {
                target = base.GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(PropertyKeyframing.PropertyTarget);
                targetPropertyId = base.GetPropertyValue<string, string>(PropertyKeyframing.PropertyTargetPropertyId);
                animation = (AnimationDescImpl)base.GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(PropertyKeyframing.PropertyAnimationSpec);
                // A null target or an unknown identifier leaves property null, and nothing is
                // written.
                RuntimeProperty property = target?.FindPropertyByIdentifier(targetPropertyId);
                if (property != null)
                {
                    property.Value = animation.Animate(time, property.Value);
                }
            }
        }
    }
    /// <summary>
    /// Step animator: between keyframes the value stays at the latest keyframe at or before the
    /// given time. The value is written into one vector component like VectorLinearAnimator does.
    /// </summary>
    internal sealed class VectorStepAnimator : AnimationDescImpl
    {
        /// <summary>
        /// Found by identifier on the object type, and used to recognise keyframe-collection
        /// changes in OnPropertyChanged.
        /// </summary>
        private readonly CollectionPropertyDescriptor<KeyValuePair<long, double>> keyFramesDescriptor;
        private VectorAnimationComponent component;
        private int dimensions;
        /// <summary>
        /// Null until OnInitialized runs. It holds the keyframes ordered by time, so Animate can
        /// stop at the first future keyframe.
        /// </summary>
        private IList<KeyValuePair<long, double>> keyFrames;
        public VectorStepAnimator(RuntimeContent content, ContentObjectType type, Guid id, object context) :
        base(content, type, id, context)
        {
            keyFramesDescriptor = type.ContentClass.GetPropertyDescriptionByIdentifier(KeyFrameAnimationDescription.PropertyNameKeyFrames) as CollectionPropertyDescriptor<KeyValuePair<long, double>>;
            component = base.GetPropertyValue<VectorAnimationComponent, VectorAnimationComponent>(VectorAnimation.PropertyComponent);
            dimensions = base.GetPropertyValue<int, int>(VectorAnimation.PropertyDimensions);
        }
        /// <summary>
        /// With keyframes at (0, 1), (100, 5) and (200, 9), time 150 yields 5 and time 300 yields
        /// 9. A time before the first keyframe, such as -10, yields the first value, 1.
        /// </summary>
        public override object Animate(long time, object previousValue)
        {
            // Without keyframes the incoming value is passed through unchanged rather than reset.
            if (keyFrames == null || keyFrames.Count == 0)
            {
                return previousValue;
            }
            double value = keyFrames[0].Value;
            foreach (KeyValuePair<long, double> keyFrame in keyFrames)
            {
                // Keyframes are sorted by time when they are read; the loop stops at the first one
                // lying in the future.
                if (keyFrame.Key > time)
                {
                    break;
                }
                value = keyFrame.Value;
            }
            // The component write matches VectorLinearAnimator: a non-vector previous value starts
            // from Empty, and a dimension count other than 2 or 3 yields null.
            switch (dimensions)
            {
                case 2:
                    Vector2D vector2 = previousValue is Vector2D ? (Vector2D)previousValue : Vector2D.Empty;
                    return component == VectorAnimationComponent.X ? new Vector2D(value, vector2.Y) : new Vector2D(vector2.X, value);
                case 3:
                    Vector3D vector3 = previousValue is Vector3D ? (Vector3D)previousValue : Vector3D.Empty;
                    switch (component)
                    {
                        case VectorAnimationComponent.X:
                            return new Vector3D(value, vector3.Y, vector3.Z);
                        case VectorAnimationComponent.Y:
                            return new Vector3D(vector3.X, value, vector3.Z);
                        default:
                            return new Vector3D(vector3.X, vector3.Y, value);
                    }
                default:
                    return null;
            }
        }
        protected override void OnInitialized(DesignTimeContentObject specification)
        {
            base.OnInitialized(specification);
            // Sorts a copy of the collection's elements by time. A missing collection value leaves
            // keyFrames null, so Animate passes values through.
            keyFrames = specification.GetPropertyValue<
            CollectionPropertyValue<KeyValuePair<long, double>>, CollectionPropertyValue<KeyValuePair<long, double>>>(keyFramesDescriptor)?.Elements.OrderBy(keyFrame => keyFrame.Key).ToList();
        }
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);
            if (property.Description == keyFramesDescriptor)
            {
                // A changed keyframe collection is sorted again, keeping the ordered-list rule
                // that Animate depends on.
                keyFrames = ((RuntimeProperty<CollectionPropertyValue<KeyValuePair<long, double>>>)property).Value.Elements.OrderBy(keyFrame => keyFrame.Key).ToList();
            }
            if (property.Description == VectorAnimation.PropertyComponent)
            {
                component = ((RuntimeProperty<VectorAnimationComponent>)property).Value;
            }
            if (property.Description == VectorAnimation.PropertyDimensions)
            {
                dimensions = ((RuntimeProperty<int>)property).Value;
            }
        }
    }
    /// <summary>
    /// Groups three parallel arrays under an index. Entry i of Channels, BaseAddresses and
    /// ChannelOffsets describes the same item.
    /// </summary>
    internal sealed class ChannelBlockMapping
    {
        public readonly int[] Channels;
        public readonly int[] BaseAddresses;
        public readonly int[] ChannelOffsets;
        public readonly int Index;
        public ChannelBlockMapping(int index, int[] channels, int[] baseAddresses, int[] channelOffsets)
        {
            Index = index;
            Channels = channels;
            BaseAddresses = baseAddresses;
            ChannelOffsets = channelOffsets;
        }
    }
    /// <summary>
    /// Holds one conversion slot per mapping and a shared float buffer in which each mapping owns a
    /// block. Convert fills the buffer from typed channel values.
    /// </summary>
    internal abstract class ColorConversionState<T> : StageStateDetail
    {
        protected readonly ConversionSlot<T>[] slots;
        private readonly float[] channelData;
        protected ColorConversionState(ColorConversionConfigUpdater<T> config, object key) : base(key)
        {
            List<ConversionSlot<T>> list = new List<ConversionSlot<T>>();
            foreach (ColorConversionMapping<T> mapping in config.GetMappings())
            {
                // Each slot writes from the start of its block. With a block size of 4, block id 2
                // gives offset 8.
                ConversionSlot<T> slot = new ConversionSlot<T>(mapping.Converter, mapping.ChannelIds.ToArray(), mapping.BlockId * config.ChannelBlockSize);
                list.Add(slot);
            }
            slots = list.ToArray();
            // The buffer covers every block, so its length is BlockCount times ChannelBlockSize.
            channelData = new float[config.BlockCount * config.ChannelBlockSize];
        }
        public float[] ChannelData
        {
            get
            {
                return channelData;
            }
        }
        /// <summary>
        /// Returns true when at least one slot received input and was converted. An empty values
        /// array returns false and leaves ChannelData untouched.
        /// </summary>
        public bool Convert(T[] values)
        {
            int valueCount = values.Length;
            if (valueCount > 0)
            {
                int converted = 0;
                for (int i = 0; i < slots.Length; i++)
                {
                    ConversionSlot<T> slot = slots[i];
                    int channelCount = slot.ChannelIds.Length;
                    bool hasInput = false;
                    for (int c = 0; c < channelCount; c++)
                    {
                        int channelId = slot.ChannelIds[c];
                        // Channel ids at or beyond the number of values are skipped. Their Input
                        // entries keep whatever the slot held before.
                        if (channelId < valueCount)
                        {
                            slot.Input[c] = values[channelId];
                            hasInput = true;
                        }
                    }
                    if (hasInput)
                    {
                        // The converter reads channelCount inputs and writes into ChannelData
                        // starting at the slot's block offset.
                        slot.Converter.Convert(slot.Input, 0, ChannelData, slot.Offset, channelCount);
                        converted++;
                    }
                }
                return converted > 0;
            }
            return false;
        }
    }
    /// <summary>
    /// Per-mapping conversion data. Input is allocated once with one entry per channel id and
    /// reused on every Convert call.
    /// </summary>
    internal sealed class ConversionSlot<T>
    {
        public readonly int[] ChannelIds;
        public readonly IConverter<T> Converter;
        public readonly int Offset;
        public readonly T[] Input;
        public ConversionSlot(IConverter<T> converter, int[] channelIds, int offset)
        {
            Converter = converter;
            ChannelIds = channelIds;
            Input = new T[channelIds.Length];
            Offset = offset;
        }
    }
    /// <summary>
    /// Tracks which output universe is bound to each port of one DMX interface. It has one array
    /// entry per port the interface reports.
    /// </summary>
    internal sealed class DmxInterfacePorts
    {
        private readonly DmxDispatcher dispatcher;
        private readonly IDmxInterface dmxInterface;
        private readonly DmxOutputUniverse[] universes;
        internal DmxInterfacePorts(DmxDispatcher dispatcher, IDmxInterface dmxInterface)
        {
            this.dispatcher = dispatcher;
            this.dmxInterface = dmxInterface;
            universes = new DmxOutputUniverse[Interface.NumPorts];
        }
        public IDmxInterface Interface
        {
            get
            {
                return dmxInterface;
            }
        }
        internal DmxOutputUniverse[] Universes
        {
            get
            {
                return universes;
            }
        }
        /// <summary>
        /// Ports outside 0 to NumPorts-1 are ignored without error. Valid requests go to the
        /// dispatcher together with this object.
        /// </summary>
        public void Assign(int port, DmxOutputUniverse universe)
        {
            if (0 <= port && port < Universes.Length)
            {
                dispatcher.O(this, port, universe);
            }
        }
        public void Release(int port)
        {
            if (0 <= port && port < Universes.Length)
            {
                dispatcher.O(this, port);
            }
        }
        public void ReleaseAll()
        {
            for (int port = 0; port < Universes.Length; port++)
            {
                dispatcher.O(this, port);
            }
        }
        /// <summary>
        /// Writes the port entry directly with no range check, so an invalid port throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal void SetUniverse(int port, DmxOutputUniverse universe)
        {
            Universes[port] = universe;
        }
        internal void ClearUniverse(int port)
        {
            Universes[port] = null;
        }
    }
    /// <summary>
    /// Pushes one frame of universe buffers to every DMX interface and processor, tagging each
    /// frame with a running counter.
    /// </summary>
    internal sealed class DmxFrameSender
    {
        private const int MinimumOutputLicenseLevel = 17;
        private readonly IDmxInterface[] interfaces;
        private readonly eDMX.IDmxProcessor[] processors;
        /// <summary>
        /// One array per interface, indexed in the same order as interfaces and passed to that
        /// interface on every send.
        /// </summary>
        private readonly int[][] portUniverseIndices;
        private uint frameCounter;
        private readonly AM licensing = IoC.Get<AM>();
        internal DmxFrameSender(IDmxInterface[] interfaces, eDMX.IDmxProcessor[] processors, int[][] portUniverseIndices)
        {
            this.portUniverseIndices = portUniverseIndices;
            this.interfaces = interfaces;
            this.processors = processors;
            frameCounter = 0;
        }
        private static readonly byte[] NoStartBytes = new byte[0];
        /// <summary>
        /// Below the minimum license level, the frame's buffers are zeroed in place before sending.
        /// All interfaces and processors then get the same counter and timestamp, are finalized,
        /// and only after that is the counter advanced.
        /// </summary>
        public void Send(DmxFrameBuffers frame, long timestamp)
        {
            byte[][] buffers = frame.Buffers;
            if (buffers != null && (int)licensing.LicenseLevel < MinimumOutputLicenseLevel)
            {
                for (int i = 0; i < buffers.Length; i++)
                {
                    if (buffers[i] != null)
                    {
                        Array.Clear(buffers[i], 0, buffers[i].Length);
                    }
                }
            }
            // Interfaces that report no ports are skipped, both here and in FinalizeUpdates.
            for (int i = 0; i < interfaces.Length; i++)
            {
                IDmxInterface dmxInterface = interfaces[i];
                if (dmxInterface.NumPorts > 0)
                {
                    // Null start bytes are replaced with an empty array, so receivers never get
                    // null.
                    dmxInterface.ScheduleUpdate(buffers, frame.StartBytes ?? NoStartBytes, timestamp, frameCounter, portUniverseIndices[i]);
                }
            }
            for (int i = 0; i < processors.Length; i++)
            {
                // Processors receive the frame's universe ids instead of the per-interface port
                // index arrays.
                processors[i].ScheduleUpdate(buffers, frame.StartBytes ?? NoStartBytes, timestamp, frameCounter, frame.UniverseIds);
            }
            // Finalizing must happen before the increment, so each receiver finalizes with the
            // same counter value it was scheduled with.
            FinalizeUpdates(timestamp);
            frameCounter++;
        }
        /// <summary>
        /// Only interfaces that implement ITorverexDmxRdmInterface are asked; the others are
        /// skipped.
        /// </summary>
        public void TakeScreenshot(int index)
        {
            for (int i = 0; i < interfaces.Length; i++)
            {
                ITorverexDmxRdmInterface rdmInterface = interfaces[i] as ITorverexDmxRdmInterface;
                if (rdmInterface != null)
                {
                    rdmInterface.TakeScreenshot(index);
                }
            }
        }
        private void FinalizeUpdates(long timestamp)
        {
            for (int i = 0; i < interfaces.Length; i++)
            {
                IDmxInterface dmxInterface = interfaces[i];
                if (dmxInterface.NumPorts > 0)
                {
                    dmxInterface.FinalizeUpdates(timestamp, frameCounter);
                }
            }
            for (int i = 0; i < processors.Length; i++)
            {
                processors[i].FinalizeUpdates(timestamp, frameCounter);
            }
        }
    }
    /// <summary>
    /// Holds a universe id, its start byte and a channel byte array. Stored by universe id in
    /// UniverseDataRegistry.
    /// </summary>
    internal sealed class UniverseDmxSnapshot : POX, UOX
    {
        private readonly Guid universeId;
        private readonly byte startByte;
        private readonly byte[] dmxChannels;
        public UniverseDmxSnapshot(Guid universeId, byte[] dmxChannels, byte startByte = 0)
        {
            this.universeId = universeId;
            this.startByte = startByte;
            this.dmxChannels = dmxChannels;
        }
        public Guid UniverseId
        {
            get
            {
                return universeId;
            }
        }
        public byte StartByte
        {
            get
            {
                return startByte;
            }
        }
        public byte[] DmxChannels
        {
            get
            {
                return dmxChannels;
            }
        }
        /// <summary>
        /// Copies as many channels as both arrays hold, from index 0, and overwrites the caller's
        /// start byte. For example, 512 channels into a 256-byte destination copies 256. A null
        /// destination leaves both arguments unchanged.
        /// </summary>
        public void MergeToDestination(ref byte[] dmxData, ref byte startByte)
        {
            if (dmxData == null)
            {
                return;
            }
            int length = DmxChannels.Length < dmxData.Length ? DmxChannels.Length : dmxData.Length;
            startByte = StartByte;
            Buffer.BlockCopy(DmxChannels, 0, dmxData, 0, length);
        }
    }
    /// <summary>
    /// Maps universe ids to data sources, with every dictionary access done under syncRoot.
    /// </summary>
    internal sealed class UniverseDataRegistry : IDisposable
    {
        private readonly Dictionary<Guid, UOX> sources;
        private readonly object syncRoot = new object();
        public UniverseDataRegistry()
        {
            sources = new Dictionary<Guid, UOX>();
        }
        public void Dispose()
        {
        }
        public int Count
        {
            get
            {
                if (sources != null)
                {
                    lock (syncRoot)
                    {
                        return sources.Count;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Null sources are ignored. A second source for the same universe id replaces the first.
        /// </summary>
        public void Set(UOX source)
        {
            if (source == null)
            {
                return;
            }
            lock (syncRoot)
            {
                sources[source.UniverseId] = source;
            }
        }
        public bool TryGet(Guid universeId, out UOX source)
        {
            lock (syncRoot)
            {
                return sources.TryGetValue(universeId, out source);
            }
        }
        public void Remove(Guid universeId)
        {
            lock (syncRoot)
            {
                sources.Remove(universeId);
            }
        }
    }
    /// <summary>
    /// Pairs the universe list with the renderers that fill their buffers, and is stored under the
    /// shared DetailKey.
    /// </summary>
    internal sealed class DmxOutputSetup : StageStateDetail
    {
        private readonly ChannelDataRenderer[] renderers;
        private readonly DmxOutputUniverse[] universes;
        private readonly Guid[] universeIds;
        public DmxOutputSetup(ChannelDataRenderer[] renderers, DmxOutputUniverse[] universes) : base(DetailKey)
        {
            this.renderers = renderers;
            this.universes = universes;
            // universeIds is parallel to universes: entry i is the id of universe i.
            universeIds = new Guid[universes.Length];
            for (int i = 0; i < universes.Length; i++)
            {
                UniverseIds[i] = universes[i].Id;
            }
        }
        /// <summary>
        /// A single object instance whose identity serves as the lookup key for this detail.
        /// </summary>
        public static readonly object DetailKey = new object();
        public DmxOutputUniverse[] Universes
        {
            get
            {
                return universes;
            }
        }
        public Guid[] UniverseIds
        {
            get
            {
                return universeIds;
            }
        }
        /// <summary>
        /// Renderers run in array order against the same buffers.
        /// </summary>
        public void Render(DmxFrameBuffers buffers, IStageState state)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].E(state, buffers);
            }
        }
    }
    /// <summary>
    /// Immutable result of UniverseRendererBinding.GetMapping. Entry i of the three arrays
    /// describes one placement for the renderer.
    /// </summary>
    internal sealed class ChannelRenderMapping
    {
        private readonly IDmxDataRenderer renderer;
        private readonly int[] channels;
        private readonly int[] baseAddresses;
        private readonly int[] channelOffsets;
        public ChannelRenderMapping(IDmxDataRenderer renderer, int[] channels, int[] baseAddresses, int[] channelOffsets)
        {
            this.renderer = renderer;
            this.channels = channels;
            this.baseAddresses = baseAddresses;
            this.channelOffsets = channelOffsets;
        }
        public IDmxDataRenderer Renderer
        {
            get
            {
                return renderer;
            }
        }
        public int[] Channels
        {
            get
            {
                return channels;
            }
        }
        public int[] DmxBaseAddresses
        {
            get
            {
                return baseAddresses;
            }
        }
        public int[] DmxChannelOffsets
        {
            get
            {
                return channelOffsets;
            }
        }
    }
    /// <summary>
    /// Holds one byte buffer and one start byte per universe, in the order of the setup's universe
    /// list.
    /// </summary>
    internal sealed class DmxFrameBuffers : StageStateDetail
    {
        private readonly byte[][] buffers;
        private readonly byte[] startBytes;
        private readonly Guid[] universeIds;
        public DmxFrameBuffers(DmxOutputSetup setup) : base(DetailKey)
        {
            // The setup's id array is stored by reference, not copied.
            universeIds = setup.UniverseIds;
            DmxOutputUniverse[] universes = setup.Universes;
            int count = universes.Length;
            // With no universes, Buffers and StartBytes stay null. Clear and DmxFrameSender.Send
            // check for null buffers.
            if (count > 0)
            {
                buffers = new byte[count][];
                startBytes = new byte[count];
                for (int i = 0; i < count; i++)
                {
                    // Each buffer is as long as its universe, and start bytes begin at 0.
                    Buffers[i] = new byte[universes[i].Length];
                    StartBytes[i] = 0;
                }
            }
        }
        public static readonly object DetailKey = new object();
        public byte[][] Buffers
        {
            get
            {
                return buffers;
            }
        }
        public byte[] StartBytes
        {
            get
            {
                return startBytes;
            }
        }
        public Guid[] UniverseIds
        {
            get
            {
                return universeIds;
            }
        }
        /// <summary>
        /// Zeroes every buffer and start byte so the next frame starts from zeros.
        /// </summary>
        public void Clear()
        {
            if (Buffers != null)
            {
                for (int i = 0; i < Buffers.Length; i++)
                {
                    byte[] buffer = Buffers[i];
                    Array.Clear(buffer, 0, buffer.Length);
                    StartBytes[i] = 0;
                }
            }
        }
    }
    /// <summary>
    /// Immutable address of one channel placement. It compares and tests equality by its base
    /// address, channel and channel offset.
    /// </summary>
    internal sealed class ChannelAddress : IComparable<ChannelAddress>
    {
        private readonly int channel;
        private readonly int baseAddress;
        private readonly int channelOffset;
        public ChannelAddress(int channel, int baseAddress, int channelOffset)
        {
            this.channel = channel;
            this.baseAddress = baseAddress;
            this.channelOffset = channelOffset;
        }
        public int Channel
        {
            get
            {
                return channel;
            }
        }
        public int BaseAddress
        {
            get
            {
                return baseAddress;
            }
        }
        public int ChannelOffset
        {
            get
            {
                return channelOffset;
            }
        }
        /// <summary>
        /// Orders by base address first, channel second and channel offset last, the fields that
        /// AreEqual compares.
        /// </summary>
        public int CompareTo(ChannelAddress other)
        {
            // The comparison subtracts fields. Two addresses with base addresses 10 and 4 compare
            // as 6, which puts the second first.
            int difference = BaseAddress - other.BaseAddress;
            if (difference != 0)
            {
                return difference;
            }
            difference = Channel - other.Channel;
            if (difference != 0)
            {
                return difference;
            }
            return ChannelOffset - other.ChannelOffset;
        }
        public static bool AreEqual(ChannelAddress left, ChannelAddress right)
        {
            if (left == null && right == null)
            {
                return true;
            }
            if (left == null)
            {
                return false;
            }
            if (right == null)
            {
                return false;
            }
            return left.Channel == right.Channel && left.BaseAddress == right.BaseAddress && left.ChannelOffset == right.ChannelOffset;
        }
        public static bool AreNotEqual(ChannelAddress left, ChannelAddress right)
        {
            if (left == null && right == null)
            {
                return false;
            }
            if (left == null)
            {
                return true;
            }
            if (right == null)
            {
                return true;
            }
            return left.Channel != right.Channel || left.BaseAddress != right.BaseAddress || left.ChannelOffset != right.ChannelOffset;
        }
        /// <summary>
        /// A non-null ChannelAddress is compared field by field; any other argument falls back to
        /// reference equality with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            ChannelAddress other = obj as ChannelAddress;
            if (AreNotEqual(other, null))
            {
                return AreEqual(this, other);
            }
            return (object)this == obj;
        }
        public bool Equals(ChannelAddress other)
        {
            return AreEqual(this, other);
        }
        public override int GetHashCode()
        {
            // Equal addresses share channel and base address, so they always produce the same
            // hash.
            return Channel << 11 & BaseAddress;
        }
    }
    /// <summary>
    /// Collects the channel addresses at which one renderer writes into one universe, and caches
    /// the resulting ChannelRenderMapping until the addresses change.
    /// </summary>
    internal sealed class UniverseRendererBinding
    {
        private readonly DmxOutputUniverse universe;
        private volatile bool mappingDirty;
        private volatile ChannelRenderMapping mapping;
        private readonly IDmxDataRenderer renderer;
        /// <summary>
        /// Kept in ChannelAddress order only while sorted is true. Add clears the flag, and sorting
        /// is deferred until Remove or GetMapping needs it.
        /// </summary>
        private volatile List<ChannelAddress> addresses = new List<ChannelAddress>();
        private volatile bool sorted = true;
        public UniverseRendererBinding(DmxOutputUniverse universe, IDmxDataRenderer renderer)
        {
            this.renderer = renderer;
            this.universe = universe;
        }
        public IDmxDataRenderer Renderer
        {
            get
            {
                return renderer;
            }
        }
        /// <summary>
        /// The three arrays are parallel and read at the same index, so they must have the same
        /// length.
        /// </summary>
        public void Add(int[] channels, int[] baseAddresses, int[] channelOffsets)
        {
            for (int i = 0; i < channels.Length; i++)
            {
                ChannelAddress address = new ChannelAddress(channels[i], baseAddresses[i], channelOffsets[i]);
                addresses.Add(address);
            }
            sorted = false;
            Invalidate();
        }
        /// <summary>
        /// Invalidates the cached mapping only when something was actually removed, and returns
        /// whether it did.
        /// </summary>
        public bool Clear()
        {
            if (addresses.Count > 0)
            {
                addresses.Clear();
                Invalidate();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds a sorted list of targets and walks it alongside the sorted addresses, keeping
        /// every address that does not match. The stored list and mapping change only if the count
        /// dropped.
        /// </summary>
        public void Remove(int[] channels, int[] baseAddresses, int[] channelOffsets)
        {
            int removeCount = channels.Length;
            if (removeCount > 0)
            {
                List<ChannelAddress> toRemove = new List<ChannelAddress>(removeCount);
                int count;
                List<ChannelAddress> remaining;
                int index, nextToRemove;
                ChannelAddress target;
                for (int i = 0; i < removeCount; i++)
                {
                    toRemove.Add(new ChannelAddress(channels[i], baseAddresses[i], channelOffsets[i]));
                }
                toRemove.Sort();
                EnsureSorted();
                count = addresses.Count;
                remaining = new List<ChannelAddress>(count);
                index = 0;
                nextToRemove = 0;
                // Both lists are sorted by the same comparison (base address, channel, then channel
                // offset), so a single forward pass can match each removal target in turn instead
                // of searching the whole list; targets that are not in the list are passed over.
                target = toRemove[nextToRemove++];
                // Addresses A, B and C with base addresses 1, 2 and 3, with B to remove: A is
                // kept, B matches the only target, and C is then copied, leaving A and C.
                while (index < count)
                {
                    ChannelAddress existing = addresses[index++];
                    // Skips targets that sort before the current address, because no later address
                    // can match them.
                    while (nextToRemove < removeCount && target.CompareTo(existing) < 0)
                    {
                        target = toRemove[nextToRemove++];
                    }
                    if (ChannelAddress.AreEqual(existing, target))
                    {
                        if (nextToRemove < removeCount)
                        {
                            target = toRemove[nextToRemove++];
                            continue;
                        }
                        // Once the final target has matched, every remaining address is copied
                        // without further comparison.
                        while (index < count)
                        {
                            remaining.Add(addresses[index++]);
                        }
                    }
                    else
                    {
                        remaining.Add(existing);
                    }
                }
                if (remaining.Count != count)
                {
                    addresses = remaining;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Rebuilds the mapping only after Invalidate has run, and otherwise returns the cached
        /// one. It is null when no address fits the universe.
        /// </summary>
        public ChannelRenderMapping GetMapping()
        {
            if (mappingDirty)
            {
                EnsureSorted();
                int capacity = addresses.Count;
                List<int> channels = new List<int>(capacity);
                List<int> baseAddresses = new List<int>(capacity);
                List<int> channelOffsets = new List<int>(capacity);
                long universeLength = universe.Length;
                long footPrint = Renderer.FootPrint;
                for (int i = 0; i < addresses.Count; i++)
                {
                    ChannelAddress address = addresses[i];
                    int baseAddress = address.BaseAddress;
                    // Keeps only placements whose footprint ends inside the universe. With a
                    // length of 512 and a footprint of 3, base 509 fits (512 ≤ 512) but base 510
                    // is dropped.
                    if (baseAddress + footPrint <= universeLength)
                    {
                        channels.Add(address.Channel);
                        baseAddresses.Add(baseAddress);
                        channelOffsets.Add(address.ChannelOffset);
                    }
                }
                ChannelRenderMapping built = channels.Count > 0 ? new ChannelRenderMapping(Renderer, channels.ToArray(), baseAddresses.ToArray(), channelOffsets.ToArray()) : null;
                mapping = built;
                mappingDirty = false;
            }
            return mapping;
        }
        /// <summary>
        /// Clearing the mapping together with setting the dirty flag makes the next GetMapping
        /// rebuild from the current addresses.
        /// </summary>
        internal void Invalidate()
        {
            mapping = null;
            mappingDirty = true;
        }
        private void EnsureSorted()
        {
            if (!sorted)
            {
                addresses.Sort();
                sorted = true;
            }
        }
    }
    /// <summary>
    /// Supplies the stage state's channel values stored under the given detail key.
    /// </summary>
    internal sealed class ChannelValuesRenderer<T> : ChannelDataRenderer
    {
        public object DetailKey;
        public ChannelValuesRenderer(IList<DmxOutputUniverse> universes, object detailKey, DeviceFunctionClass functionClass) : base(functionClass, universes)
        {
            DetailKey = detailKey;
        }
        protected override object GetChannelValues(IStageState state)
        {
            // Gives null when no detail is stored under the key or the detail is not a
            // ChannelsValues of T.
            return (state.FindDetail(DetailKey) as Torverex.OldRenderEngine.Engine.Channels.ChannelsValues<T>)?.Values;
        }
    }
}
