/*
 * Holds one snapshot of a channel group: its channel IDs, the group's Guid, a wildcard flag and,
 * in the generic subclass, positions matched to the IDs by index. ChannelGroup builds a new
 * snapshot for every change instead of altering one, so a reader holding a snapshot sees IDs and
 * positions that belong together.
 */
using System;

namespace Torverex.OldRenderEngine.Engine.Channels
{
  public abstract class ChannelGroupData
  {
    #region Private Fields

    private readonly int[] m_channelIDs;
    private readonly bool m_isWildcard;
    private readonly Guid m_groupId;

    #endregion

    protected ChannelGroupData(int[] channelIDs, Guid groupId, bool isWildcard)
    {
      m_channelIDs = channelIDs;
      m_isWildcard = isWildcard;
      m_groupId = groupId;
    }

    public int[] ChannelIDs
    {
      get { return m_channelIDs; }
    }

    public bool IsWildcard
    {
      get { return m_isWildcard; }
    }

    public Guid ID
    {
      get { return m_groupId; }
    }
  }

  public class ChannelGroupData<TPositionType> : ChannelGroupData
  {
    #region Private Fields

    private readonly TPositionType[] m_positions;

    #endregion

    /// <summary>
    /// The arrays are stored as passed, without a copy.
    /// </summary>
    internal ChannelGroupData(int[] channelIDs, TPositionType[] positions, Guid groupId, bool isWildcard)
      : base(channelIDs, groupId, isWildcard)
    {
      m_positions = positions;
    }
    public TPositionType[] Positions
    {
      get { return m_positions; }
    }


  }

}
