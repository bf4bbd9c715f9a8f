/*
 * Owns the 2D and 3D channel groups of one channel type and the channel count, and sets up the
 * per-state value containers from them. Group creation, lookup, deletion, updates and Clear all go
 * through one lock object. BeginStateDetailInit takes that lock and EndStateDetailInit releases
 * it, so InitStageStateDetail, called between them, rebuilds a ChannelsValues mapping while no
 * group can change. ChannelsValues.ChangeMapping copies each group's current data snapshot and
 * sizes its values to Count, then the subclass resets those values through ClearChannelValues.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Torverex.Devices.Configuration;
using Torverex.Scripting.Compatibility;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Contracts.Internal.Engine;

namespace Torverex.OldRenderEngine.Engine.Channels
{
  #region Class GenericChannelsManager

  public abstract class GenericChannelsManager<TValueType> : ChannelsManager
  {
    #region Private Fields

    private readonly object m_locker;
    private readonly List<ChannelGroup<TValueType, Vector2D>> m_groups2D;
    private readonly List<ChannelGroup<TValueType, Vector3D>> m_groups3D;
    private volatile int m_count;
    /// <summary>
    /// These are read-only views over the live lists, not copies, so they show groups that are
    /// added or removed later.
    /// </summary>
    private readonly ReadOnlyCollection<ChannelGroup<TValueType, Vector2D>> m_groups2DReadOnly;
    private readonly ReadOnlyCollection<ChannelGroup<TValueType, Vector3D>> m_groups3DReadOnly;


    #endregion

    #region Protected Fields

    /// <summary>
    /// Called after each mapping rebuild to give a state's values their starting value; the
    /// subclass decides what that value is.
    /// </summary>
    protected abstract void ClearChannelValues(ChannelsValues<TValueType> values);
    #endregion

    #region Constructors

    protected GenericChannelsManager(string name, DeviceFunctionClass funcClass)
      : base(name, funcClass)
    {
      m_locker = new Object();
      m_groups2D = new List<ChannelGroup<TValueType, Vector2D>>();
      m_groups3D = new List<ChannelGroup<TValueType, Vector3D>>();
      m_groups2DReadOnly = new ReadOnlyCollection<ChannelGroup<TValueType, Vector2D>>(m_groups2D);
      m_groups3DReadOnly = new ReadOnlyCollection<ChannelGroup<TValueType, Vector3D>>(m_groups3D);
    }
    #endregion

    #region Public Methods

    #region Properties

    /// <summary>
    /// the number of values of this channel manager
    /// </summary>
    public override int Count
    {
      get { return m_count; }
      set
      {
        lock (m_locker)
        {
          m_count = value;
        }
      }

    }

    public ReadOnlyCollection<ChannelGroup<TValueType, Vector2D>> Groups2D
    {
      get { return m_groups2DReadOnly; }
    }

    public ReadOnlyCollection<ChannelGroup<TValueType, Vector3D>> Groups3D
    {
      get { return m_groups3DReadOnly; }
    } 
    #endregion

    #region Misc
    /// <summary>
    /// Drops all groups and sets the count to zero; group objects already handed out still refer to
    /// this manager.
    /// </summary>
    public override void Clear()
    {
      lock (m_locker)
      {
        m_groups2D.Clear();
        m_groups3D.Clear();
        m_count = 0;
      }
    }


    /// <summary>
    /// The group is built outside the lock and only the list insertion is guarded; a duplicate id
    /// is not rejected.
    /// </summary>
    public ChannelGroup<TValueType, Vector2D> CreateGroup2D(Guid id, bool isWildcardGroup, int[] channelIDs = null, Vector2D[] positions = null)
    {
      ChannelGroup<TValueType, Vector2D> group = new ChannelGroup<TValueType, Vector2D>(this, id, channelIDs, positions, isWildcardGroup);
      lock (m_locker)
      {
        m_groups2D.Add(group);
      }
      return group;
    }

    public ChannelGroup<TValueType, Vector3D> CreateGroup3D(Guid id, bool isWildcardGroup, int[] channelIDs = null, Vector3D[] positions = null)
    {
      ChannelGroup<TValueType, Vector3D> group = new ChannelGroup<TValueType, Vector3D>(this, id, channelIDs, positions, isWildcardGroup);
      lock (m_locker)
      {
        m_groups3D.Add(group);
      }
      return group;
    }

    /// <summary>
    /// Linear search by Id that returns the first match, or null when no group has that id.
    /// </summary>
    public ChannelGroup<TValueType, Vector2D> FindGroup2D(Guid id)
    {
      lock (m_locker)
      {
        for (int i = 0; i < m_groups2D.Count; i++)
        {
          ChannelGroup<TValueType, Vector2D> group = m_groups2D[i];
          if (group.Id == id)
          {
            return group;
          }
        }
      }
      return null;
    }

    public ChannelGroup<TValueType, Vector3D> FindGroup3D(Guid id)
    {
      lock (m_locker)
      {
        for (int i = 0; i < m_groups3D.Count; i++)
        {
          ChannelGroup<TValueType, Vector3D> group = m_groups3D[i];
          if (group.Id == id)
          {
            return group;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Returns false when the group was not in the list.
    /// </summary>
    public bool DeleteGroup2D(ChannelGroup<TValueType, Vector2D> group)
    {
      lock (m_locker)
      {
        return m_groups2D.Remove(group);
      }
    }

    public bool DeleteGroup3D(ChannelGroup<TValueType, Vector3D> group)
    {
      lock (m_locker)
      {
        return m_groups3D.Remove(group);
      }
    }

    public override IStageStateDetail CreateStageStateDetail()
    {
      lock (m_locker)
      {
        return new ChannelsValues<TValueType>(this);
      }
    }

    /// <summary>
    /// Holds the manager lock until EndStateDetailInit. Both calls must be made on the same thread,
    /// since Monitor.Exit needs the owning thread, and every Begin needs a matching End or the lock
    /// stays held.
    /// </summary>
    public override void BeginStateDetailInit()
    {
      System.Threading.Monitor.Enter(m_locker);
    }

    /// <summary>
    /// The state's detail is looked up by this manager's Key; when it is missing or of another
    /// type, nothing happens.
    /// </summary>
    public override void InitStageStateDetail(IStageState state)
    {
      ChannelsValues<TValueType> chanValues = state.FindDetail(this.Key) as ChannelsValues<TValueType>;
      if (chanValues != null)
      {
        chanValues.ChangeMapping();
        this.ClearChannelValues(chanValues);
      }
    }

    public override void EndStateDetailInit()
    {
      System.Threading.Monitor.Exit(m_locker);
    }

    public override void Initialize()
    {
    }

    public override void UpdateStage(IStageState state)
    {
    }

    public override void RenderOutput(IStageState state)
    {
    }

    public override void DispatchOutput(long outputTime, IStageState state)
    {
    }


    #endregion
    #endregion

    #region Internal Methods
    
    /// <summary>
    /// Swaps in a fresh group data snapshot under the manager lock, so the swap cannot land in the
    /// middle of a mapping rebuild done between BeginStateDetailInit and EndStateDetailInit.
    /// </summary>
    internal void UpdateChannelGroup<TGroupPositionType>(ChannelGroup<TValueType, TGroupPositionType> group, int[] channelIDs, TGroupPositionType[] positions, bool isWildcard)
    {
      lock (m_locker)
      {
        group.SetGroupData(channelIDs, positions, isWildcard);
      }
    }

    #endregion

  }
  #endregion
}
