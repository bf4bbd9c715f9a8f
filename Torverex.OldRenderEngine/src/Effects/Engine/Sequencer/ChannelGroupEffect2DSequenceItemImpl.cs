/*
 * Applies a transform effect to the channels of a 2D channel group that fall inside a rotated
 * rectangle given by position, size and angle. Each stage update looks up the group data, rebuilds
 * the list of covered channels only when the group data or the rectangle has changed, and hands
 * the effect its size and normalized positions. It then runs one prepare task, followed by
 * transform tasks over blocks of channels that wait on it. The lock serializes initialization and
 * updates, and the cached channel IDs, positions and block size carry over between updates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.Base.Data.Arrangement;
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Content.Model;
using Torverex.Content.Model.Sequencer;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal abstract class ChannelGroupEffect2DSequenceItemImpl<TValueType> : SequenceItemImpl<TValueType>
  {
    private readonly TaskPool _pool;
    private readonly bool _extendedMultiThreading;
    private readonly int _minBufferSize;
    private readonly int _maxBufferSize;
    /// <summary>
    /// Number of channels per transform task; it is recomputed only when the affected channels are
    /// rebuilt and is otherwise reused.
    /// </summary>
    private int _currentBlockSize;

    private readonly object _accessLock = new object();
    private double _angle;

    private int[] _channelIDs;
    private Vector2D[] _finalPositions;
    private ChannelGroupData<Vector2D> _lastChannelData;
    private Vector2D _position;
    /// <summary>
    /// Cleared whenever position, size, angle or the spec changes, which forces
    /// FindAffectedChannels to rebuild the channel list on the next update.
    /// </summary>
    private bool _rectValid;
    private Vector2D _size;
    private Guid _targetGroupId;

    protected ChannelGroupEffect2DSequenceItemImpl(RuntimeContent owner, ContentObjectType type, Guid id,
      IValueBufferManager<TValueType> bufferManager, TaskPool pool, bool extendedMultiThreading,
      int minBufferSize, int maxBufferSize, object designTimeObjectIdentificator)
      : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
    {
      _pool = pool;
      _extendedMultiThreading = extendedMultiThreading;
      _minBufferSize = minBufferSize;
      _maxBufferSize = maxBufferSize;
    }

    protected override void OnInitializing(DesignTimeContentObject spec)
    {
      base.OnInitializing(spec);
      lock (_accessLock)
      {
        string targetGroupId = spec.GetPropertyValue(ChannelGroupEffectSequenceItem.PropertyTarget);
        _position = spec.GetPropertyValue(ChannelGroupEffect2DSequenceItem.PropertyPosition);
        _size = spec.GetPropertyValue(ChannelGroupEffect2DSequenceItem.PropertySize);
        _angle = spec.GetPropertyValue(ChannelGroupEffect2DSequenceItem.PropertyAngle);
        // A blank target leaves the ID as Guid.Empty, while any other text must parse as a GUID,
        // or Guid.Parse throws FormatException.
        _targetGroupId = string.IsNullOrWhiteSpace(targetGroupId)
                           ? Guid.Empty
                           : Guid.Parse(targetGroupId);
        _rectValid = false;
      }
    }
  
    /// <summary>
    /// Each geometry property change only stores the new value and invalidates the rectangle; the
    /// actual recomputation happens on the next stage update.
    /// </summary>
    protected override void OnPropertyChanged(RuntimeProperty property)
    {
      base.OnPropertyChanged(property);
      if (property.Description == ChannelGroupEffect2DSequenceItem.PropertyPosition)
      {
        _position = ((RuntimeProperty<Vector2D>)property).Value;
        _rectValid = false;
      }
      else if (property.Description == ChannelGroupEffect2DSequenceItem.PropertySize)
      {
        _size = ((RuntimeProperty<Vector2D>)property).Value;
        _rectValid = false;
      }
      else if (property.Description == ChannelGroupEffect2DSequenceItem.PropertyAngle)
      {
        _angle = ((RuntimeProperty<double>)property).Value;
        _rectValid = false;
      }
    }

    protected override void OnUpdateStage(Torverex.OldRenderEngine.Sequencer.Engine.Sequencer sequencer, IStageState stageState,
      long time, float opacity)
    {
      lock (_accessLock)
      {
        GenericChannelsManager<TValueType> channelManager = sequencer.GetChannelManager<TValueType>();
        if (stageState.FindDetail(channelManager.Key) is ChannelsValues<TValueType> currentState)
        {
          RuntimeProperty effectProperty = FindPropertyByIdentifier(
            ChannelGroupEffectSequenceItem.PropertyEffect);
          if (effectProperty.Value is ITransformEffect<Vector2D, TValueType> effect)
          {
            // Size and positions are pushed to the effect only when the channel set was rebuilt,
            // so an unchanged setup does not trigger UpdateTargetPositions on every frame.
            if (FindAffectedChannels(channelManager, currentState))
            {
              effect.UpdateSize(_size);
              effect.UpdateTargetPositions(_finalPositions);

              if ((_channelIDs != null) && (_channelIDs.Length > 0) && _extendedMultiThreading)
              {
                // The channels are split roughly evenly over the CPUs and then clamped to the
                // configured range; for example, 100 channels on 4 CPUs gives (100 + 4) / 4 = 26,
                // unless the minimum or maximum overrides it.
                _currentBlockSize = (_channelIDs.Length + _cpuCount)/_cpuCount;
                if (_currentBlockSize < _minBufferSize)
                {
                  _currentBlockSize = _minBufferSize;
                }
                else if (_currentBlockSize > _maxBufferSize)
                {
                  _currentBlockSize = _maxBufferSize;
                }
              }
              else
              {
                _currentBlockSize = _maxBufferSize;
              }
            }

            if ((_channelIDs != null) && (_channelIDs.Length > 0))
            {
              long effectPos = time + Offset;
              // The prepare task has no dependencies, and every transform task lists it as a
              // dependency, so preparation runs before any block is transformed.
              using (TaskHost prepareTask = _pool.CreateTask(new PrepareTask(effect, effectPos, Length), null))
              {
                var dependencies = new[] {prepareTask};
                var tasks = new List<TaskHost>();
                // This loop walks the channel array in block-sized steps, with a shorter last
                // block; 100 channels with a block size of 26 give starts 0, 26, 52 and 78 and
                // counts 26, 26, 26 and 22.
                for (int i = 0; i < _channelIDs.Length; i += _currentBlockSize)
                {
                  int count = _channelIDs.Length - i;
                  if (count > _currentBlockSize)
                  {
                    count = _currentBlockSize;
                  }

                  TaskHost task =
                    _pool.CreateTask(
                      new TransformTask<Vector2D, TValueType>(this, effect, effectPos, Length, i, count,
                        currentState.Values, _channelIDs, opacity), dependencies);
                  tasks.Add(task);
                }

                // All blocks must finish before AfterUpdate runs and before the using block
                // disposes the prepare task.
                foreach (TaskHost task in tasks)
                {
                  task.WaitFor();
                  task.Dispose();
                }

                effect.AfterUpdate();
              }
            }
            // Release is called whenever the effect was obtained, even if no channels were
            // affected and no tasks ran.
            effect.Release();
          }
        }
      }
    }

    /// <summary>
    /// Only channels whose normalized position lies inside the rectangle (both coordinates within 0
    /// to 1, inclusive) are kept, with IDs and positions staying paired by index; if the two input
    /// arrays differ in length, the extra entries are ignored.
    /// </summary>
    protected virtual Tuple<int[], Vector2D[]> NormalizePositions(int[] groupChannelIDs,
      Vector2D[] groupPositions, RotatedRect effectRect)
    {
      int maxNumChannels = Math.Min(groupPositions.Length, groupChannelIDs.Length);
      var positions = new List<Vector2D>(maxNumChannels);
      var channels = new List<int>(maxNumChannels);
      for (int i = 0; i < maxNumChannels; i++)
      {
        Vector2D pos = effectRect.NormalizePosition(groupPositions[i]);
        if ((0.0 <= pos.X) && (pos.X <= 1.0) && (0.0 <= pos.Y) && (pos.Y <= 1.0))
        {
          positions.Add(pos);
          channels.Add(groupChannelIDs[i]);
        }
      }
      return Tuple.Create(channels.ToArray(), positions.ToArray());
    }

    private bool FindAffectedChannels(GenericChannelsManager<TValueType> channelManager,
      ChannelsValues<TValueType> currentState)
    {
      ChannelGroupData<Vector2D> result = currentState.FindGroupData2D(channelManager.FindGroup2D(_targetGroupId));
      // The cached result is reused only when the same group data object comes back and the
      // rectangle is still valid.
      if (ReferenceEquals(result, _lastChannelData) && _rectValid)
      {
        return false;
      }

      _lastChannelData = result;

      // A missing group, or one without positions or channel IDs, results in empty arrays, which
      // still count as a valid rebuilt state, so the method returns true.
      Tuple<int[], Vector2D[]> rawResult = Tuple.Create(new int[0], new Vector2D[0]);
      Vector2D[] groupPositions = result?.Positions;
      if (groupPositions != null)
      {
        int[] groupChannelIDs = result.ChannelIDs;
        if (groupChannelIDs != null)
        {
          var effectCube = new RotatedRect(_position, _size, _angle);
          rawResult = NormalizePositions(groupChannelIDs, groupPositions, effectCube);
        }
      }
      _channelIDs = rawResult.Item1;
      _finalPositions = rawResult.Item2;
      _rectValid = true;

      return true;
    }
  }
}
