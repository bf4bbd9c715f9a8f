/*
 * Applies a held effect to positioned channels, either through wrappers that convert sphere size
 * and positions or through sequence items that select the channels inside a rotated 2D rectangle
 * or 3D box. HHD stores the incoming size and positions, converts them through YY and DY, and
 * pushes them to the held effect only during Prepare; THD is the case with no conversion. XHD and
 * QHD render by allocating a buffer of channelCount values and letting MY fill it. On each stage
 * update, LHD and PHD re-select channels when the geometry or group data changed, then run a
 * PrepareTask and block-sized TransformTasks on the task pool. They wait for every block before
 * AfterUpdate and Release.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torverex.Base.Data.Arrangement;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.Sequencer;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.OldRenderEngine.Sequencer.Engine.Design;
using Torverex.OldRenderEngine.Effects.Engine.Sequencer;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine
{
    /// <summary>
    /// Position dependent effect that passes sphere positions and size on unchanged
    /// </summary>
    /// <typeparam name="T">dataType used in sphere</typeparam>
    internal abstract class THD<T> : HHD<T, T>
    {
        protected THD(RuntimeContent owner, ContentObjectType type, Guid id, string propertyName, Object dosomething)
            : base(owner, type, id, propertyName, dosomething)
        {
        }

        /// <summary>
        /// The size passes through unconverted, so a THD holds an effect of the same data type as
        /// its own.
        /// </summary>
        protected sealed override T YY(T data)
        {
            return data;
        }

        /// <summary>
        /// Returns the same array instance, not a copy.
        /// </summary>
        protected sealed override T[] DY(T[] data)
        {
            return data;
        }

    }

    /// <summary>
    /// Base class for position dependent effects that map sphere positions and size
    /// to the data type of the effect they hold
    /// </summary>
    /// <typeparam name="T">dataType used in sphere</typeparam>
    /// <typeparam name="_">dataType used by the held effect</typeparam>
    internal abstract class HHD<T, _> : RuntimeContentObject, IPositionDependentEffect<T>, IEffect, IRuntimeContentObject
    {
        /// <summary>
        /// Identifier of the property whose value is the held effect. OnPropertyChanged compares
        /// against it to tell an effect swap from any other property change.
        /// </summary>
        private readonly string _effectPropertyName;
        /// <summary>
        /// Serialises the update calls, Prepare, the BY and EY hooks and OnPropertyChanged over the
        /// cached inputs, mapped values and flags.
        /// </summary>
        private readonly object _lock;

        private IPositionDependentEffect<_> _effect;
        /// <summary>
        /// _hasPositions means the held effect has already received the current mapped positions.
        /// It is cleared whenever the positions are remapped or the effect is replaced.
        /// </summary>
        private bool _hasPositions;
        /// <summary>
        /// _hasMappedPositions means MappedPositions matches the last stored input, so DY does not
        /// need to run again.
        /// </summary>
        private bool _hasMappedPositions;

        /// <summary>
        /// Same pair of flags as for positions: _hasSize means the effect has received the current
        /// mapped size, and _hasMappedSize means the mapped size is current.
        /// </summary>
        private bool _hasSize;
        private bool _hasMappedSize;

        /// <summary>
        /// Raw inputs as received from UpdateTargetPositions and UpdateSize, kept until Prepare
        /// converts them.
        /// </summary>
        private T[] _positions;
        private T _size;

        /// <summary>
        /// Effect captured by the last Prepare, holding the reference that Prepare added.
        /// AfterUpdate releases this one even if the property has since swapped _effect for another
        /// effect.
        /// </summary>
        private IPositionDependentEffect<_> _preparedEffect;
        private _[] _mappedPositions;
        private _ _mappedSize;

        /// <summary>
        /// Converts the sphere size into the held effect's type. It runs only from ApplySize, once
        /// after each size change or reset.
        /// </summary>
        protected abstract _ YY(T sphereSize);

        /// <summary>
        /// Converts the sphere positions into the held effect's type. It runs only from
        /// ApplyPositions, once after each positions change or reset.
        /// </summary>
        protected abstract _[] DY(T[] spherePositions);

        protected HHD(RuntimeContent owner, ContentObjectType type, Guid id,
            string propertyName, object designTimeObjectIdentificator)
            : base(owner, type, id, designTimeObjectIdentificator)
        {
            _lock = new object();
            _effectPropertyName = propertyName;
        }

        public IPositionDependentEffect<_> PreparedEffect { get => _preparedEffect; private set => _preparedEffect = value; }

        public _[] MappedPositions { get => _mappedPositions; private set => _mappedPositions = value; }

        public _ MappedSize { get => _mappedSize; private set => _mappedSize = value; }

        /// <summary>
        /// Only stores the positions and invalidates the mapping. The conversion and the push to
        /// the held effect wait for the next Prepare, so several updates between two Prepare calls
        /// cost one DY call.
        /// </summary>
        public void UpdateTargetPositions(T[] positions)
        {
            lock (_lock)
            {
                _positions = positions;
                ResetMappedPositions();
            }
        }

        /// <summary>
        /// Only stores the size and invalidates the mapping. The conversion and the push wait for
        /// the next Prepare.
        /// </summary>
        public void UpdateSize(T size)
        {
            lock (_lock)
            {
                _size = size;
                ResetMappedSize();
            }
        }

        /// <summary>
        /// Each Prepare must be paired with an AfterUpdate. Prepare maps and pushes the size first,
        /// then the positions, prepares the held effect and adds a reference that AfterUpdate
        /// releases. With no effect set, PreparedEffect becomes null and the following AfterUpdate
        /// does nothing.
        /// </summary>
        public void Prepare(long time, long length)
        {
            lock (_lock)
            {
                ApplySize();
                ApplyPositions();

                if (_effect != null)
                {
                    _effect.Prepare(time, length);
                    _effect.AddReference();
                }

                // Captured under the lock, so AfterUpdate acts on exactly the effect that was
                // prepared and referenced here.
                PreparedEffect = _effect;
                // The subclass hook runs last, still under the lock, whether or not an effect is
                // held.
                W(time, length);
            }
        }

        /// <summary>
        /// Undoes the reference taken in Prepare. Clearing PreparedEffect turns a second call
        /// without a new Prepare into a no-op.
        /// </summary>
        public void AfterUpdate()
        {
            IPositionDependentEffect<_> effect = PreparedEffect;

            if (effect != null)
            {
                effect.AfterUpdate();
                effect.Release();
            }

            PreparedEffect = null;
        }

        /// <summary>
        /// Lets a subclass drop the cached mapped positions, so DY runs again on the next Prepare
        /// even though the input positions did not change.
        /// </summary>
        protected void BY()
        {
            lock (_lock)
            {
                ResetMappedPositions();
            }
        }

        /// <summary>
        /// Lets a subclass drop the cached mapped size, so YY runs again on the next Prepare.
        /// </summary>
        protected void EY()
        {
            lock (_lock)
            {
                ResetMappedSize();
            }
        }

        /// <summary>
        /// A change to the effect property replaces the held effect and clears _hasSize and
        /// _hasPositions. The next Prepare then pushes the already mapped size and positions to the
        /// new effect without calling YY or DY again. Every other property goes to H, still under
        /// the lock.
        /// </summary>
        protected sealed override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            lock (_lock)
            {
                if (property.Description.Identifier == _effectPropertyName)
                {
                    _effect = (IPositionDependentEffect<_>)property.Value;
                    SafeRelease(_effect);

                    _hasSize = false;
                    _hasPositions = false;
                }
                else
                {
                    H(property);
                }
            }
        }

        /// <summary>
        /// Hook for properties other than the effect property; it is called while _lock is held.
        /// </summary>
        protected virtual void H(RuntimeProperty property)
        {
        }

        /// <summary>
        /// Hook run at the end of Prepare with the same time and length, under the lock.
        /// </summary>
        protected virtual void W(long time, long length)
        {
        }

        protected virtual void KY()
        {
        }

        /// <summary>
        /// Called right after the size has been remapped and before the new mapped size is pushed
        /// to the held effect.
        /// </summary>
        protected virtual void P()
        {
        }

        /// <summary>
        /// Called right after the positions have been remapped and before they are pushed to the
        /// held effect.
        /// </summary>
        protected virtual void I()
        {
        }

        private void ResetMappedPositions()
        {
            // The old mapped array is dropped, so MappedPositions reads null until the next
            // Prepare remaps.
            MappedPositions = null;
            _hasMappedPositions = false;
        }

        private void ResetMappedSize()
        {
            // MappedSize keeps its old value; only this flag forces YY to run on the next Prepare.
            _hasMappedSize = false;
        }

        /// <summary>
        /// Works in two stages: remap if the input changed, then push if the held effect lacks the
        /// current mapped size. Example: UpdateSize followed by Prepare with an effect set runs YY,
        /// P and effect.UpdateSize. A second Prepare with no change in between runs none of them.
        /// </summary>
        private void ApplySize()
        {
            if (!_hasMappedSize)
            {
                MappedSize = YY(_size);
                _hasMappedSize = true;
                // The size was remapped, so the effect must receive it again even if it had the
                // previous value.
                _hasSize = false;
                P();
            }

            // With no effect set, _hasSize stays false, so the size is pushed on the first Prepare
            // after an effect is assigned.
            if (!_hasSize && _effect != null)
            {
                _effect.UpdateSize(MappedSize);
                _hasSize = true;
            }
        }

        /// <summary>
        /// Same two stages as ApplySize. If Prepare runs before any UpdateTargetPositions call, DY
        /// receives a null array.
        /// </summary>
        private void ApplyPositions()
        {
            if (!_hasMappedPositions)
            {
                MappedPositions = DY(_positions);
                _hasMappedPositions = true;
                _hasPositions = false;
                I();
            }

            // With no effect set, _hasPositions stays false, so the positions are pushed once an
            // effect is assigned.
            if (!_hasPositions && _effect != null)
            {
                _effect.UpdateTargetPositions(MappedPositions);
                _hasPositions = true;
            }
        }

        /// <summary>
        /// Exposes this object's content type through IEffect.
        /// </summary>
        ContentObjectType IEffect.Type => Type;
    }

    /// <summary>
    /// OldWay Base class for expression effects
    /// </summary>
    /// <typeparam name="T">dataType used in sphere</typeparam>
    /// <typeparam name="_">internal DataType</typeparam>
    internal abstract class XHD<T, _> : THD<T>, IRenderEffect<T, _>, IPositionDependentEffect<T>, IEffect, IRuntimeContentObject
    {
        private readonly ValueBufferManager<_> _bufferManager;

        /// <summary>
        /// Old Way for expresssion to Albedoo Color
        /// </summary>
        protected XHD(RuntimeContent owner, ContentObjectType type, Guid id,
            ValueBufferManager<_> bufferManager, string propertyName, object dosomething)
            : base(owner, type, id, propertyName, dosomething)
        {
            // Checked at construction, so Render never runs with a null buffer manager.
            if (bufferManager == null)
            {
                throw new ArgumentNullException(nameof(bufferManager));
            }

            _bufferManager = bufferManager;
        }

        /// <summary>
        /// Allocates a buffer of channelCount values and lets the subclass fill it through MY,
        /// starting at startChannel. It returns null when MY reports that nothing was rendered, so
        /// callers must check for null.
        /// </summary>
        public IValueBuffer<_> Render(long position, long length, int startChannel, int channelCount)
        {
            IValueBuffer<_> result = _bufferManager.AllocateBuffer(channelCount);

            if (MY(position, length, startChannel, result))
            {
                return result;
            }

            return null;
        }

        ContentObjectType IEffect.Type => Type;

        /// <summary>
        /// Fills the buffer for the given time window and channel range. Returning false makes
        /// Render return null.
        /// </summary>
        protected abstract bool MY(long position, long length, int startChannel, IValueBuffer<_> buffer);
    }

    /// <summary>
    /// Base class of Albedoo Color Effects
    /// </summary>
    /// <typeparam name="T">dataType used in sphere</typeparam>
    /// <typeparam name="_">internal DataType</typeparam>
    internal abstract class QHD<T, _> : EffectImpl, IRenderEffect<T, _>, IPositionDependentEffect<T>, IEffect, IRuntimeContentObject
    {
        private readonly IValueBufferManager<_> _bufferManager;

        /// <summary>
        /// _storedSize is false until the first UpdateSize, so the first size always reaches OY,
        /// even when it equals default(T).
        /// </summary>
        private bool _storedSize;
        private T _size;

        protected static int ld;

        /// <summary>
        /// Albedoo Colour Base Effect, to be used with a Color Sequence Item
        /// </summary>
        protected QHD(RuntimeContent owner, ContentObjectType type, Guid id,
            IValueBufferManager<_> bufferManager, object dosomething)
            : base(owner, type, id, dosomething)
        {
            if (bufferManager == null)
            {
                throw new ArgumentNullException(nameof(bufferManager));
            }

            _bufferManager = bufferManager;
        }

        /// <summary>
        /// Every positions update goes straight to SY with no caching or comparison, unlike
        /// UpdateSize.
        /// </summary>
        public void UpdateTargetPositions(T[] positions)
        {
            SY(positions);
        }

        public void UpdateSize(T size)
        {
            // OY runs only for the first size or when Equals reports a different size; repeated
            // equal sizes are dropped here.
            if (!_storedSize || !_size.Equals(size))
            {
                _storedSize = true;
                _size = size;

                OY(size);
            }
        }

        /// <summary>
        /// Same contract as XHD.Render: the buffer is sized channelCount, and the method returns
        /// null when MY returns false.
        /// </summary>
        public virtual IValueBuffer<_> Render(long position, long length, int startChannel,
            int channelCount)
        {
            IValueBuffer<_> buffer = _bufferManager.AllocateBuffer(channelCount);

            if (!MY(position, length, startChannel, buffer))
            {
                return null;
            }

            return buffer;
        }

        /// <summary>
        /// The default renders nothing, so a subclass that does not override MY always gets null
        /// from Render.
        /// </summary>
        protected virtual bool MY(long position, long length, int startChannel, IValueBuffer<_> buffer)
        {
            return false;
        }

        protected virtual void SY(T[] positions)
        {
        }

        protected virtual void OY(T size)
        {
        }

        /// <summary>
        /// Builds a lookup table of index raised to power for index 0 to steps - 1, then scales it
        /// so the largest entry becomes 1. Example: power 2 and steps 4 give 0, 1, 4, 9; dividing
        /// by 9 gives 0, 0.111, 0.444, 1.
        /// </summary>
        protected static float[] BY(double power, int steps)
        {
            Array temp = Array.CreateInstance(typeof(float), steps);

            for (int index = 0; index < temp.Length; index++)
            {
                double res = Math.Pow(index, power);
                temp.SetValue((float)res, index);
            }

            // Holds the largest table entry, which is the divisor used to normalise the table.
            double max = 0;
            for (int index = 0; index < temp.Length; index++)
            {
                if (max < (float)temp.GetValue(index))
                {
                    max = (float)temp.GetValue(index);
                }
            }

            //normalise
            for (int index = 0; index < temp.Length; index++)
            {
                temp.SetValue((float)((float)temp.GetValue(index) / max), index);
            }

            return (float[])temp;
        }

        /// <summary>
        /// Reads multiply as a fraction from 0 to 1 and turns it into a table index by dividing by
        /// the step width 1 / Length. Out-of-range indexes are clamped to the first or last entry.
        /// Example: with Length 4, multiply 0.6 gives 0.6 / 0.25 = 2.4, so index 2; multiply 1.0
        /// gives index 4, which clamps to entry 3.
        /// </summary>
        public static float BY(ref float[] exponentialFunction, float multiply)
        {
            double stepDistance = 1d / exponentialFunction.Length;
            // The int cast truncates toward zero. For example, multiply -0.1 with Length 4 gives
            // -0.4 and lands on index 0; only values of minus one step or less make the index
            // negative.
            int index = (int)(multiply / stepDistance);
            if (index < 0)
            {
                return exponentialFunction[0];
            }

            if (index >= exponentialFunction.Length)
            {
                return exponentialFunction[exponentialFunction.Length - 1];
            }

            return exponentialFunction[index];
        }

        public float BY(ref float[] exponentialFunction, float multiply, double geometricFallOff)
        {
            // A fall-off within 0.001 of 1 is treated as linear and returns multiply unchanged.
            // Any other fall-off goes through the table lookup.
            if (!(Math.Abs(geometricFallOff - 1) < 0.001))
            {
                return BY(ref exponentialFunction, multiply);
            }
            else
            {
                return multiply;
            }
        }

        ContentObjectType IEffect.Type => Type;
    }

    /// <summary>
    /// Base Class for a 2D color effect on a sphere
    /// </summary>
    /// <typeparam name="T">renderdata to be blended</typeparam>
    internal abstract class LHD<T> : SequenceItemImpl<T>
    {
        /// <summary>
        /// Serialises OnInitializing with OnUpdateStage over the target, geometry and channel
        /// selection state.
        /// </summary>
        private readonly object _lock;
        private readonly TaskPool _taskPool;

        private readonly bool _extendedMultiThreading;
        private readonly int _minBufferSize;
        private readonly int _maxBufferSize;
        /// <summary>
        /// Number of channels per transform task. It is recomputed only when the channel selection
        /// is rebuilt.
        /// </summary>
        private int _bufferSize;

        private double _angle;
        /// <summary>
        /// _channelIds and _channelPositions are parallel arrays: the channels inside the rectangle
        /// and their positions normalised to it.
        /// </summary>
        private int[] _channelIds;
        private Vector2D[] _channelPositions;
        /// <summary>
        /// Group data the current selection was built from. MapDataFrom2D compares against it to
        /// decide whether to rebuild.
        /// </summary>
        private ChannelGroupData<Vector2D> _data;

        private Vector2D _targetPosition;
        /// <summary>
        /// Cleared by any geometry change, which forces MapDataFrom2D to rebuild even when the
        /// group data is unchanged.
        /// </summary>
        private bool _processed;
        private Vector2D _targetSize;
        /// <summary>
        /// Channel group to read. It is Guid.Empty when the target property is blank.
        /// </summary>
        private Guid _target;

        /// <summary>
        /// Base class for an 2D color effect on a sphere
        /// </summary>
        /// <param name="owner">Owner of Recipient</param>
        /// <param name="type">type of Recipient</param>
        /// <param name="id">Recipient ID</param>
        /// <param name="bufferManager">BufferManager</param>
        /// <param name="taskPool">TaskPool</param>
        /// <param name="extendedMultiThreading">true if multi-threading has to beused</param>
        /// <param name="minBufferSize">Min Buffer Size multi-threadingS</param>
        /// <param name="maxBufferSize">Max Buffer Size multi-threading</param>
        /// <param name="designTimeObjectIdentificator">DesignTimeObjectID</param>
        protected LHD(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<T> bufferManager,
            TaskPool taskPool, bool extendedMultiThreading, int minBufferSize, int maxBufferSize, object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {
            _lock = new object();
            _taskPool = taskPool;

            _extendedMultiThreading = extendedMultiThreading;
            _minBufferSize = minBufferSize;
            _maxBufferSize = maxBufferSize;
        }

        /// <summary>
        /// Loads the rectangle geometry and the target group from the design-time spec. Guid.Parse
        /// throws on a non-blank string that is not a valid guid.
        /// </summary>
        protected override void OnInitializing(DesignTimeContentObject spec)
        {
            base.OnInitializing(spec);

            lock (_lock)
            {
                string targetGuidString =
                    spec.GetPropertyValue<string, string>(ChannelGroupEffectSequenceItem.PropertyTarget);

                _targetPosition = spec.GetPropertyValue<Vector2D, Vector2D>
                    (ChannelGroupEffect2DSequenceItem.PropertyPosition);
                _targetSize = spec.GetPropertyValue<Vector2D, Vector2D>(ChannelGroupEffect2DSequenceItem.PropertySize);
                _angle = spec.GetPropertyValue<double, double>(ChannelGroupEffect2DSequenceItem.PropertyAngle);

                _target = string.IsNullOrWhiteSpace(targetGuidString) ? Guid.Empty : Guid.Parse(targetGuidString);

                // Forces the channel selection to be rebuilt at the next stage update.
                _processed = false;
            }
        }

        /// <summary>
        /// Only position, size and angle are handled here. Each change clears _processed so the
        /// next OnUpdateStage re-selects channels. The target group is read only in OnInitializing.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Description == ChannelGroupEffect2DSequenceItem.PropertyPosition)
            {
                _targetPosition = ((RuntimeProperty<Vector2D>)property).Value;
                _processed = false;
            }
            else if (property.Description == ChannelGroupEffect2DSequenceItem.PropertySize)
            {
                _targetSize = ((RuntimeProperty<Vector2D>)property).Value;
                _processed = false;
            }
            else if (property.Description == ChannelGroupEffect2DSequenceItem.PropertyAngle)
            {
                _angle = ((RuntimeProperty<double>)property).Value;
                _processed = false;
            }
        }

        /// <summary>
        /// For each stage: find the channel values for T, get the effect property as a 2D transform
        /// effect, and rebuild the selection if needed. It then runs a PrepareTask plus one
        /// TransformTask per block of selected channels and waits for all of them before
        /// AfterUpdate. It returns without doing anything when there are no channel values or the
        /// effect property holds no matching effect.
        /// </summary>
        protected override void OnUpdateStage(Torverex.OldRenderEngine.Sequencer.Engine.Sequencer sequencer, IStageState stageState, long time, float blend)
        {
            lock (_lock)
            {
                GenericChannelsManager<T> channelsManager = sequencer.GetChannelManager<T>();
                ChannelsValues<T> channelValues =
                    stageState.FindDetail(channelsManager.Key) as ChannelsValues<T>;

                if (channelValues == null)
                {
                    return;
                }

                // The cast with as yields null for a missing value or an effect of another kind,
                // and that leads to the early return below.
                ITransformEffect<Vector2D, T> effect =
                    FindPropertyByIdentifier(ChannelGroupEffectSequenceItem.PropertyEffect).Value as
                        ITransformEffect<Vector2D, T>;

                if (effect == null)
                {
                    return;
                }

                if (MapDataFrom2D(channelsManager, channelValues))
                {
                    // Size and the normalised positions go to the effect only after a rebuild;
                    // otherwise the effect keeps the values from the last rebuild.
                    effect.UpdateSize(_targetSize);
                    effect.UpdateTargetPositions(_channelPositions);

                    if (_channelIds != null && _channelIds.Length != 0 && _extendedMultiThreading)
                    {
                        // Aims for about _cpuCount blocks, rounded up, clamped to the min and max
                        // block size. Example: 1000 channels with K = 8 gives (1000 + 8) / 8 = 126
                        // per block.
                        _bufferSize = (_channelIds.Length + _cpuCount) / _cpuCount;

                        if (_bufferSize < _minBufferSize)
                        {
                            _bufferSize = _minBufferSize;
                        }
                        else if (_bufferSize > _maxBufferSize)
                        {
                            _bufferSize = _maxBufferSize;
                        }
                    }
                    else
                    {
                        // Without extended multithreading, or with no selected channels, blocks
                        // use the maximum size, so a selection up to that size runs as a single
                        // task.
                        _bufferSize = _maxBufferSize;
                    }
                }

                // With an empty selection, no tasks are created, but the effect is still released
                // below.
                if (_channelIds != null && _channelIds.Length != 0)
                {
                    // The effect is evaluated at the stage time shifted by this item's Offset.
                    long position = time + Offset;

                    // The prepare task is created first and passed as parent to every block task.
                    // The using statement disposes it only after all blocks have been waited on.
                    using (TaskHost parentTaskHost = _taskPool.CreateTask(new PrepareTask(
                        effect, position, Length), null))
                    {
                        TaskHost[] parent = { parentTaskHost };
                        List<TaskHost> taskHosts = new List<TaskHost>();

                        int copyIndex = 0;
                        int amount = _channelIds.Length;
                        int step = _bufferSize;

                        // Splits the selection into consecutive blocks of at most step channels,
                        // with the remainder in the last block. Example: 300 channels with step
                        // 126 give blocks starting at 0 (126), 126 (126) and 252 (48).
                        while (copyIndex < amount)
                        {
                            int delta = amount - copyIndex;
                            int count = (delta > step) ? step : delta;

                            // Each task receives the shared channelValues.Values and _channelIds
                            // plus its own start index and count, so each task covers a separate
                            // range of _channelIds.
                            taskHosts.Add(_taskPool.CreateTask(new TransformTask<Vector2D, T>(this, effect,
                                position, Length, copyIndex, count, channelValues.Values,
                                _channelIds, blend), parent));

                            copyIndex += count;
                        }

                        // Every block is waited on before AfterUpdate, so the effect is not
                        // finished while a block is still running.
                        foreach (TaskHost taskHost in taskHosts)
                        {
                            taskHost.WaitFor();
                            taskHost.Dispose();
                        }

                        effect.AfterUpdate();
                    }
                }

                // Runs for every update that got past the early returns, including when the
                // rectangle selects no channels.
                effect.Release();
            }
        }

        /// <summary>
        /// Calculate which Channel Positions lay in the defined recipient square
        /// </summary>
        /// <param name="ids">Channel IDs</param>
        /// <param name="allPositions">All Channel Positions</param>
        /// <param name="square">Recipient Square</param>
        protected virtual Tuple<int[], Vector2D[]> ZY(int[] ids, Vector2D[] allPositions, RotatedRect square)
        {
            // Ids and positions are paired by index, and only up to the shorter of the two arrays.
            int count = Math.Min(allPositions.Length, ids.Length);

            List<Vector2D> positionsList = new List<Vector2D>(count);
            List<int> idsList = new List<int>(count);

            for (int index = 0; index < count; index++)
            {
                Vector2D relativePosition = square.NormalizePosition(allPositions[index]);

                // Both axes must fall in [0,1], edges included. Example: a normalised (0.5, 1.0)
                // is kept and (1.01, 0.2) is dropped. The kept positions are the normalised ones,
                // in input order.
                if ((0.0 <= relativePosition.X && relativePosition.X <= 1.0) &&
                    (0.0 <= relativePosition.Y && relativePosition.Y <= 1.0))
                {
                    positionsList.Add(relativePosition);
                    idsList.Add(ids[index]);
                }
            }

            return Tuple.Create(idsList.ToArray(), positionsList.ToArray());
        }

        /// <summary>
        /// Returns false and leaves the selection as it is when the target group's data is the same
        /// as last time and no geometry changed. Otherwise it rebuilds the selection and returns
        /// true.
        /// </summary>
        private bool MapDataFrom2D(GenericChannelsManager<T> manager, ChannelsValues<T> values)
        {
            ChannelGroupData<Vector2D> settings = values.FindGroupData2D(manager.FindGroup2D(_target));

            if (settings == _data && _processed)
            {
                return false;
            }

            _data = settings;

            Tuple<int[], Vector2D[]> mapped =
                Tuple.Create(new int[0], new Vector2D[0]);

            // Missing group data or missing arrays give an empty selection. This still counts as a
            // change, so the effect receives an empty position array.
            if (settings?.Positions != null && settings.ChannelIDs != null)
            {
                RotatedRect square = new RotatedRect(_targetPosition, _targetSize, _angle);

                mapped = ZY(settings.ChannelIDs, settings.Positions, square);
            }

            _channelIds = mapped.Item1;
            _channelPositions = mapped.Item2;
            _processed = true;

            return true;
        }
    }

    /// <summary>
    /// Base Class for a 3D color effect on a sphere
    /// </summary>
    /// <typeparam name="T">renderdata to be blended</typeparam>
    internal abstract class PHD<T> : SequenceItemImpl<T>
    {
        private readonly object _lock;
        private readonly TaskPool _taskPool;

        private readonly bool _extendedMultiThreading;
        private readonly int _minBufferSize;
        private readonly int _maxBufferSize;
        private int _bufferSize;

        /// <summary>
        /// Rotation angles of the box, combined with its position and size into a RotatedCube when
        /// the selection is rebuilt.
        /// </summary>
        private double _pan;
        private double _tilt;
        private double _roll;

        /// <summary>
        /// Parallel arrays of the channels inside the box and their positions normalised to it.
        /// </summary>
        private int[] _channelIds;
        private Vector3D[] _channelPositions;
        /// <summary>
        /// Group data the current selection was built from, compared in MapDataFrom3D to decide
        /// whether to rebuild.
        /// </summary>
        private ChannelGroupData<Vector3D> _data;

        private Vector3D _targetPosition;
        /// <summary>
        /// Cleared by any geometry change, which forces a rebuild even when the group data is
        /// unchanged.
        /// </summary>
        private bool _processed;
        private Vector3D _targetSize;
        private Guid _target;

        protected PHD(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<T> bufferManager,
            TaskPool taskPool, bool extendedMultiThreading, int minBufferSize, int maxBufferSize,
            object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {
            _lock = new object();
            _taskPool = taskPool;

            _extendedMultiThreading = extendedMultiThreading;
            _minBufferSize = minBufferSize;
            _maxBufferSize = maxBufferSize;
        }

        /// <summary>
        /// Loads the box geometry, its three angles and the target group from the spec. A blank
        /// target becomes Guid.Empty, and a malformed one makes Guid.Parse throw.
        /// </summary>
        protected override void OnInitializing(DesignTimeContentObject spec)
        {
            base.OnInitializing(spec);

            lock (_lock)
            {
                string targetGuidString =
                    spec.GetPropertyValue<string, string>(ChannelGroupEffectSequenceItem.PropertyTarget);

                _targetPosition = spec.GetPropertyValue<Vector3D, Vector3D>
                    (ChannelGroupEffect3DSequenceItem.PropertyPosition);
                _targetSize = spec.GetPropertyValue<Vector3D, Vector3D>(ChannelGroupEffect3DSequenceItem.PropertySize);

                _pan = spec.GetPropertyValue<double, double>
                    (ChannelGroupEffect3DSequenceItem.PropertyPan);
                _tilt = spec.GetPropertyValue<double, double>
                    (ChannelGroupEffect3DSequenceItem.PropertyTilt);
                _roll = spec.GetPropertyValue<double, double>
                    (ChannelGroupEffect3DSequenceItem.PropertyRoll);

                _target = string.IsNullOrWhiteSpace(targetGuidString) ? Guid.Empty : Guid.Parse(targetGuidString);

                // Forces the channel selection to be rebuilt at the next stage update.
                _processed = false;
            }
        }

        /// <summary>
        /// Position, size, pan, tilt and roll changes each clear _processed, so the next
        /// OnUpdateStage re-selects channels.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Description == ChannelGroupEffect3DSequenceItem.PropertyPosition)
            {
                _targetPosition = ((RuntimeProperty<Vector3D>)property).Value;
                _processed = false;
            }
            else if (property.Description == ChannelGroupEffect3DSequenceItem.PropertySize)
            {
                _targetSize = ((RuntimeProperty<Vector3D>)property).Value;
                _processed = false;
            }
            else if (property.Description == ChannelGroupEffect3DSequenceItem.PropertyPan)
            {
                _pan = ((RuntimeProperty<double>)property).Value;
                _processed = false;
            }
            else if (property.Description == ChannelGroupEffect3DSequenceItem.PropertyTilt)
            {
                _tilt = ((RuntimeProperty<double>)property).Value;
                _processed = false;
            }
            else if (property.Description == ChannelGroupEffect3DSequenceItem.PropertyRoll)
            {
                _roll = ((RuntimeProperty<double>)property).Value;
                _processed = false;
            }
        }

        /// <summary>
        /// Same flow as the 2D stage update, but with a 3D transform effect and channels selected
        /// by the rotated box.
        /// </summary>
        protected override void OnUpdateStage(Torverex.OldRenderEngine.Sequencer.Engine.Sequencer sequencer, IStageState stageState, long time, float blend)
        {
            lock (_lock)
            {
                GenericChannelsManager<T> channelsManager = sequencer.GetChannelManager<T>();
                ChannelsValues<T> channelValues =
                    stageState.FindDetail(channelsManager.Key) as ChannelsValues<T>;

                if (channelValues == null)
                {
                    return;
                }

                ITransformEffect<Vector3D, T> effect =
                    FindPropertyByIdentifier(ChannelGroupEffectSequenceItem.PropertyEffect).Value as
                        ITransformEffect<Vector3D, T>;

                if (effect == null)
                {
                    return;
                }

                // Size and normalised positions reach the effect only when the selection was
                // rebuilt.
                if (MapDataFrom3D(channelsManager, channelValues))
                {
                    effect.UpdateSize(_targetSize);
                    effect.UpdateTargetPositions(_channelPositions);

                    if (_channelIds != null && _channelIds.Length != 0 && _extendedMultiThreading)
                    {
                        // Same block sizing as the 2D version: about _cpuCount blocks, clamped to the
                        // min and max block size.
                        _bufferSize = (_channelIds.Length + _cpuCount) / _cpuCount;

                        if (_bufferSize < _minBufferSize)
                        {
                            _bufferSize = _minBufferSize;
                        }
                        else if (_bufferSize > _maxBufferSize)
                        {
                            _bufferSize = _maxBufferSize;
                        }
                    }
                    else
                    {
                        // Without extended multithreading, or with no channels, blocks use the
                        // maximum size.
                        _bufferSize = _maxBufferSize;
                    }
                }

                if (_channelIds != null && _channelIds.Length != 0)
                {
                    long position = time + Offset;

                    using (TaskHost parentTaskHost = _taskPool.CreateTask(new PrepareTask(
                        effect, position, Length), null))
                    {
                        TaskHost[] parent = { parentTaskHost };
                        List<TaskHost> taskHosts = new List<TaskHost>();

                        int copyIndex = 0;
                        int amount = _channelIds.Length;
                        int step = _bufferSize;

                        // Consecutive blocks of at most step channels, with the remainder in the
                        // last block, as in the 2D version.
                        while (copyIndex < amount)
                        {
                            int delta = amount - copyIndex;
                            int count = (delta > step) ? step : delta;

                            taskHosts.Add(_taskPool.CreateTask(new TransformTask<Vector3D, T>(this, effect,
                                position, Length, copyIndex, count, channelValues.Values,
                                _channelIds, blend), parent));

                            copyIndex += count;
                        }

                        // All blocks must finish before AfterUpdate is called on the effect.
                        foreach (TaskHost taskHost in taskHosts)
                        {
                            taskHost.WaitFor();
                            taskHost.Dispose();
                        }

                        effect.AfterUpdate();
                    }
                }

                // Released even when the box selects no channels.
                effect.Release();
            }
        }

        /// <summary>
        /// Calculate which Channel Positions lay in the defined recipient cube
        /// </summary>
        /// <param name="ids">Channel IDs</param>
        /// <param name="allPositions">All Channel Positions</param>
        /// <param name="cube">Recipient Cube</param>
        protected virtual Tuple<int[], Vector3D[]> ZY(int[] ids, Vector3D[] allPositions, RotatedCube cube)
        {
            int count = Math.Min(allPositions.Length, ids.Length);

            List<Vector3D> positionsList = new List<Vector3D>(count);
            List<int> idsList = new List<int>(count);

            for (int index = 0; index < count; index++)
            {
                Vector3D relativePosition = cube.NormalizePosition(allPositions[index]);

                // As in the 2D selection, but all three normalised coordinates must lie in [0,1],
                // edges included.
                if ((0.0 <= relativePosition.X && relativePosition.X <= 1.0) &&
                    (0.0 <= relativePosition.Y && relativePosition.Y <= 1.0) &&
                    (0.0 <= relativePosition.Z && relativePosition.Z <= 1.0))
                {
                    positionsList.Add(relativePosition);
                    idsList.Add(ids[index]);
                }
            }

            return Tuple.Create(idsList.ToArray(), positionsList.ToArray());
        }

        /// <summary>
        /// Returns false when the group data is the same as last time and the geometry did not
        /// change; otherwise it rebuilds and returns true. Missing data gives an empty selection.
        /// </summary>
        private bool MapDataFrom3D(GenericChannelsManager<T> manager, ChannelsValues<T> values)
        {
            ChannelGroupData<Vector3D> settings = values.FindGroupData3D(manager.FindGroup3D(_target));

            if (settings == _data && _processed)
            {
                return false;
            }

            _data = settings;

            Tuple<int[], Vector3D[]> mapped =
                Tuple.Create(new int[0], new Vector3D[0]);

            if (settings?.Positions != null && settings.ChannelIDs != null)
            {
                // Built from the current position, size, pan, tilt and roll each time the
                // selection is rebuilt.
                RotatedCube cube = new RotatedCube(_targetPosition, _targetSize, _pan, _tilt, _roll);

                mapped = ZY(settings.ChannelIDs, settings.Positions, cube);
            }

            _channelIds = mapped.Item1;
            _channelPositions = mapped.Item2;
            _processed = true;

            return true;
        }
    }
}
