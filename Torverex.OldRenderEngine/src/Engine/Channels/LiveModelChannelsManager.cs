using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Engine.Channels
{
  #region Class LiveModelChannelsManager

  /// <summary>
  /// Keeps a channels manager of one value type in step with the channel specs (the device
  /// functions of one function class) and the channel group specs: the value of a function is
  /// stored at the function's index in the specs manager's channel array, and every group spec of
  /// the function class becomes an engine channel group with the same id.
  /// </summary>
  /// <typeparam name="TValueType">the type of the channel values</typeparam>
  public sealed class LiveModelChannelsManager<TValueType> : IEngineModuleConfigUpdater
  {
    #region Private Fields

    private readonly ChannelSpecsManager m_specsManager;
    private readonly GenericChannelsManager<TValueType> m_channelsManager;

    /// <summary>
    /// The channel array that was applied last; compared by reference with the specs manager's
    /// cached array to detect changes.
    /// </summary>
    private IDeviceFunction[] m_channels;

    /// <summary>
    /// Replaced as a whole after each change, so GetChannelIndex may run on other threads.
    /// </summary>
    private volatile Dictionary<IDeviceFunction, int> m_channelIndexes = new Dictionary<IDeviceFunction, int>();

    /// <summary>
    /// 1 when a group spec changed since the last update; set from the group events.
    /// </summary>
    private int m_groupsChanged = 1;

    #endregion

    #region Constructors

    public LiveModelChannelsManager(ChannelSpecsManager specsManager, GenericChannelsManager<TValueType> channelsManager)
    {
      if (specsManager == null) throw new ArgumentNullException("specsManager");
      if (channelsManager == null) throw new ArgumentNullException("channelsManager");

      m_specsManager = specsManager;
      m_channelsManager = channelsManager;

      m_specsManager.GroupsManager.GroupCreated += GroupsManager_Changed;
      m_specsManager.GroupsManager.GroupDeleted += GroupsManager_Changed;
      m_specsManager.GroupsManager.GroupChannelsChanged += GroupsManager_Changed;
    }

    #endregion

    #region Public Methods

    public ChannelSpecsManager SpecsManager
    {
      get { return m_specsManager; }
    }

    public GenericChannelsManager<TValueType> ChannelsManager
    {
      get { return m_channelsManager; }
    }

    /// <summary>
    /// Index of the function's value in the channel values array, or -1 when the function is
    /// not (yet) part of the channels.
    /// </summary>
    public int GetChannelIndex(IDeviceFunction deviceFunction)
    {
      int index;
      if (deviceFunction != null && m_channelIndexes.TryGetValue(deviceFunction, out index))
      {
        return index;
      }
      return -1;
    }

    #endregion

    #region IEngineModuleConfigUpdater Members

    public void LockConfiguration()
    {
      m_specsManager.Lock();
    }

    public void UnlockConfiguration()
    {
      m_specsManager.Unlock();
    }

    public void UpdateEntities()
    {
      bool groupsChanged = Interlocked.Exchange(ref m_groupsChanged, 0) == 1;
      IDeviceFunction[] channels = m_specsManager.GetChannels();

      if (channels != m_channels)
      {
        var indexes = new Dictionary<IDeviceFunction, int>(channels.Length);
        for (int i = 0; i < channels.Length; i++)
        {
          indexes[channels[i]] = i;
        }

        m_channels = channels;
        m_channelIndexes = indexes;
        m_channelsManager.Count = channels.Length;
        groupsChanged = true;
      }

      if (groupsChanged)
      {
        UpdateGroups();
      }
    }

    public void UpdateReferences()
    {
    }

    #endregion

    #region Private Helpers

    private void UpdateGroups()
    {
      var groupIds2D = new HashSet<Guid>();
      var groupIds3D = new HashSet<Guid>();

      foreach (ChannelGroupSpec groupSpec in m_specsManager.GroupsManager.Groups)
      {
        if (groupSpec.FunctionClass != m_specsManager.FunctionClass)
        {
          continue;
        }

        var spec2D = groupSpec as ChannelGroup2DSpec;
        if (spec2D != null)
        {
          int[] ids;
          Vector2D[] positions;
          MapGroup(spec2D, out ids, out positions);
          ChannelGroup<TValueType, Vector2D> group = m_channelsManager.FindGroup2D(groupSpec.Id);
          if (group == null)
          {
            m_channelsManager.CreateGroup2D(groupSpec.Id, groupSpec.IsWildcard, ids, positions);
          }
          else
          {
            group.SetData(ids, positions, groupSpec.IsWildcard);
          }
          groupIds2D.Add(groupSpec.Id);
          continue;
        }

        var spec3D = groupSpec as ChannelGroup3DSpec;
        if (spec3D != null)
        {
          int[] ids;
          Vector3D[] positions;
          MapGroup(spec3D, out ids, out positions);
          ChannelGroup<TValueType, Vector3D> group = m_channelsManager.FindGroup3D(groupSpec.Id);
          if (group == null)
          {
            m_channelsManager.CreateGroup3D(groupSpec.Id, groupSpec.IsWildcard, ids, positions);
          }
          else
          {
            group.SetData(ids, positions, groupSpec.IsWildcard);
          }
          groupIds3D.Add(groupSpec.Id);
        }
      }

      // Engine groups whose spec is gone are deleted.
      foreach (ChannelGroup<TValueType, Vector2D> group in new List<ChannelGroup<TValueType, Vector2D>>(m_channelsManager.Groups2D))
      {
        if (!groupIds2D.Contains(group.Id))
        {
          m_channelsManager.DeleteGroup2D(group);
        }
      }
      foreach (ChannelGroup<TValueType, Vector3D> group in new List<ChannelGroup<TValueType, Vector3D>>(m_channelsManager.Groups3D))
      {
        if (!groupIds3D.Contains(group.Id))
        {
          m_channelsManager.DeleteGroup3D(group);
        }
      }
    }

    /// <summary>
    /// Turns the functions of a group spec into channel indexes; functions that are not channels
    /// of the specs manager are skipped together with their positions.
    /// </summary>
    private void MapGroup<TPositionType>(ChannelGroupSpec<TPositionType> spec, out int[] ids, out TPositionType[] positions)
    {
      IDeviceFunction[] items;
      TPositionType[] itemPositions;
      spec.GetData(out items, out itemPositions);

      var idList = new List<int>(items.Length);
      var positionList = new List<TPositionType>(items.Length);
      for (int i = 0; i < items.Length; i++)
      {
        int index = GetChannelIndex(items[i]);
        if (index >= 0)
        {
          idList.Add(index);
          positionList.Add(itemPositions[i]);
        }
      }

      ids = idList.ToArray();
      positions = positionList.ToArray();
    }

    private void GroupsManager_Changed(object sender, ChannelGroupEventArgs e)
    {
      Interlocked.Exchange(ref m_groupsChanged, 1);
    }

    #endregion
  }

  #endregion
}
