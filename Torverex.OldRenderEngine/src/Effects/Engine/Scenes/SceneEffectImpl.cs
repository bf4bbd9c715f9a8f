/*
 * Fills output channels with values taken from a linked content scene. Each target position is
 * mapped to a scene value index, either by the geometry test of the derived class or, failing
 * that, by position order. Prepare rebuilds the mapping whenever the target positions, the scene
 * or its geometry have changed. DoRender then copies the mapped scene values into the buffer. A
 * lock guards the scene reference, target positions, mapping and validity flag.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Scenes
{
  internal abstract class SceneEffectImpl<TPositionType, TValueType>: RenderEffectImpl<TPositionType, TValueType>
  {
    /// <summary>
    /// Lock object shared by Prepare, DoRender, the change handlers and DoUpdateTargetPositions.
    /// </summary>
    private readonly object _access = new object();
    /// <summary>
    /// Never assigned here, so it holds default(TValueType) and fills channels whose mapping has no
    /// scene value.
    /// </summary>
    private readonly TValueType _defaultValue;
    /// <summary>
    /// One entry per target position: the scene value index, or -1 for none.
    /// </summary>
    private int[] _channelMapping;
    private bool _channelMappingValid;

    protected ContentSceneImpl<TValueType> _contentScene;
    private TPositionType[] _targetPositions;

    protected SceneEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator)
      :base(owner, type, id, bufferManager, designTimeObjectIdentificator)
    {
    }

    public override void Prepare(long time, long length)
    {
      base.Prepare(time, length);

      lock(_access)
      {
        // Rebuilt only after a target position, scene or scene geometry change has cleared the
        // flag, and only once target positions exist.
        if (!_channelMappingValid && _targetPositions != null)
        {
          int[] channelMapping;

          // The derived class's geometric mapping takes precedence, and the index mapping is used
          // only when it declines.
          if (GetChannelMapping(_targetPositions, out channelMapping))
            _channelMapping = channelMapping;
          else
          {
            GetChannelIds(_targetPositions, out channelMapping);
            _channelMapping = channelMapping;
          }

          _channelMappingValid = true;
        }
      }
    }

    protected override void OnInitializing(DesignTimeContentObject specification)
    {
      base.OnInitializing(specification);
      // Unsubscribing from the previous scene first keeps a re-initialisation from attaching a
      // second handler.
      if (_contentScene != null)
        _contentScene.ScenePropertyChanged -= HandleContentSceneScenePropertyChanged;

      _contentScene = FindPropertyByIdentifier(SceneEffect.PropertyNameScene).Value as ContentSceneImpl<TValueType>;
      _channelMappingValid = false;

      if (_contentScene != null)
        _contentScene.ScenePropertyChanged += HandleContentSceneScenePropertyChanged;
    }

    protected override void OnPropertyChanged(RuntimeProperty property)
    {
      base.OnPropertyChanged(property);
      if (property.Description.Identifier == SceneEffect.PropertyNameScene)
      {
        if (_contentScene != null)
          _contentScene.ScenePropertyChanged -= HandleContentSceneScenePropertyChanged;

        lock(_access)
        {
          // Swapped together with clearing the flag under the lock, so DoRender returns false
          // instead of pairing the new scene with the old mapping.
          _contentScene = property.Value as ContentSceneImpl<TValueType>;
          _channelMappingValid = false;
        }

        if (_contentScene != null)
          _contentScene.ScenePropertyChanged += HandleContentSceneScenePropertyChanged;
      }
    }

    protected override void DoUpdateTargetPositions(TPositionType[] positions)
    {
      base.DoUpdateTargetPositions(positions);

      lock(_access)
      {
        // Only the reference is kept; the mapping itself is rebuilt at the next Prepare.
        _targetPositions = positions;
        _channelMappingValid = false;
      }
    }

    protected override bool DoRender(long position, long length, int startChannel, IValueBuffer<TValueType> values)
    {
      int[] localChannelMapping;
      TValueType[] localValues;
      lock (_access)
      {
        // Returning false signals that nothing was rendered, for example before the first Prepare
        // after a change.
        if (!_channelMappingValid || _contentScene == null || _targetPositions == null || _contentScene.Values == null)
          return false;

        // References are taken under the lock and used outside it, so a concurrent update cannot
        // swap arrays partway through the loop.
        localChannelMapping = _channelMapping;
        localValues = _contentScene.Values;
      }

      int sceneCount    = localValues.Length;
      TValueType[] data = values.Data;
      for (int i = 0, size = Math.Min(localChannelMapping.Length, values.Length); i < size; i++)
      {
        // The mapping is read at i + startChannel, so buffer slot 0 corresponds to channel
        // startChannel.
        int mappedChannel = localChannelMapping[i + startChannel];
        // Entries of -1, or at or beyond the current scene value count, fall back to the default
        // value.
        if ((mappedChannel >= 0) && (mappedChannel < sceneCount))
          data[i] = localValues[mappedChannel];
        else
          data[i] = _defaultValue;
      }
      return true;
    }
    protected abstract bool GetChannelMapping(TPositionType[] positions, out int[] channelMapping);

    private void HandleContentSceneScenePropertyChanged(object sender, EventArgs e)
    {
      lock (_access)
      {
        // Only clears the flag; the rebuild waits for the next Prepare.
        _channelMappingValid = false;
      }
    }

    /// <summary>
    /// Maps position i to scene value i: with 3 values and 5 positions, the result is 0, 1, 2, -1,
    /// -1.
    /// </summary>
    private void GetChannelIds(TPositionType[] positions, out int[] channelIds)
    {
      int sceneCount = _contentScene?.Values != null ? _contentScene.Values.Length : 0;
      channelIds = new int[positions.Length];
      for (int i = Math.Min(sceneCount, positions.Length) - 1; i >= 0; i--)
        channelIds[i] = i;

      // Starts at the scene count, so when there are at least as many values as positions, nothing
      // is marked -1.
      for (int i = sceneCount; i < positions.Length; i++)
        channelIds[i] = -1;
    }
  }
}
