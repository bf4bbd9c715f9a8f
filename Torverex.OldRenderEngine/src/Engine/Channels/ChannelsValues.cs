using System.Collections.Generic;
using System.Linq;

using Torverex.Scripting.Compatibility;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Contracts.Internal.Engine;

namespace Torverex.OldRenderEngine.Engine.Channels
{
  #region Class ChannelsValues

  /// <summary>
  /// A container for the values of channels
  /// </summary>
  /// <typeparam name="TValueType">the type of the channel values</typeparam>
  public sealed partial class ChannelsValues<TValueType> : StageStateDetail
  {
    #region Private Fields
    private readonly Dictionary<ChannelGroup<TValueType, Vector2D>, ChannelGroupData<Vector2D>> m_groups2D;
    private readonly Dictionary<ChannelGroup<TValueType, Vector3D>, ChannelGroupData<Vector3D>> m_groups3D;
    private readonly GenericChannelsManager<TValueType> m_mgr;
    /// <summary>
    /// Replaced on size change; the array length follows the manager count only after
    /// ChangeMapping.
    /// </summary>
    private volatile TValueType[] m_values;

    #endregion

    #region Public Methods

    #region Properties

    /// <summary>
    /// the group data used by the value manager group indices to store the
    /// values in
    /// </summary>
    public ChannelGroupData<Vector2D>[] Groups2D
    {
      // Returns a new array on each call.
      get { return m_groups2D.Values.ToArray(); }
    }

    /// <summary>
    /// the group data used by the value manager group indices to store the
    /// values in
    /// </summary>
    public ChannelGroupData<Vector3D>[] Groups3D
    {
      get { return m_groups3D.Values.ToArray(); }
    }


    /// <summary>
    /// returns the actual values of the output channels as a value type for a faster copy.
    /// </summary>
    public TValueType[] Values
    {
      get { return m_values; }
    }
    #endregion

    /// <summary>
    /// sets all values to a specific value
    /// </summary>
    /// <param name="value"></param>
    public void Clear(TValueType value)
    {
      // Throws if ChangeMapping has not yet created the values array.
      for (int i = 0; i < m_values.Length; i++)
      {
        m_values[i] = value;
      }
    }

    /// <summary>
    /// Finds the group data for a channel group
    /// </summary>
    /// <param name="group"></param>
    /// <returns></returns>
    public ChannelGroupData<Vector2D> FindGroupData2D(ChannelGroup<TValueType, Vector2D> group)
    {
      ChannelGroupData<Vector2D> result;
      // A null group yields null instead of an exception from the dictionary.
      if (group != null && m_groups2D.TryGetValue(group, out result))
        return result;
      return null;
    }

    /// <summary>
    /// Finds the group data for a channel group
    /// </summary>
    /// <param name="group"></param>
    /// <returns></returns>
    public ChannelGroupData<Vector3D> FindGroupData3D(ChannelGroup<TValueType, Vector3D> group)
    {
      ChannelGroupData<Vector3D> result;
      if (group != null && m_groups3D.TryGetValue(group, out result))
        return result;
      return null;
    }

    #endregion

    #region Internal Methods
    /// <summary>
    /// Must run under the manager lock, as InitStageStateDetail does, so count and groups match.
    /// </summary>
    internal void ChangeMapping()
    {
      int count = m_mgr.Count;
      // The existing array is reused if the size is unchanged, so old values remain until cleared.
      if (m_values == null || m_values.Length != count)
      {
        m_values = new TValueType[count];
      }

      m_groups2D.Clear();

      var groups2D = m_mgr.Groups2D;
      for (int i = 0; i < groups2D.Count; i++)
      {
        ChannelGroup<TValueType, Vector2D> group = groups2D[i];
        m_groups2D[group] = group.GroupData;
      }

      m_groups3D.Clear();

      var groups3D = m_mgr.Groups3D;
      for (int i = 0; i < groups3D.Count; i++)
      {
        ChannelGroup<TValueType, Vector3D> group = groups3D[i];
        m_groups3D[group] = group.GroupData;
      }
    }

    #endregion
  }

  #endregion
}
