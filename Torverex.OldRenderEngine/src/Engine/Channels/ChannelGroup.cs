using System;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Engine.Channels
{
  /// <summary>
  /// A group of channels used uses an array of indexes to find the positions of the channels.
  /// Once the index is looked up we take the position to find the value in the channel values struct.
  /// the reason for this approach is that when constructing the script and the state channel groups would 
  /// be different if channels are added or removed at runtime.
  /// if we create the new channel positions etc with no reference to the scripting object this is not a problem
  /// </summary>
  public sealed class ChannelGroup<TValueType, TPositionType>
  {
    #region Private Fields

    /// <summary>
    /// Replaced as a whole rather than mutated, so readers always see matching ID and position
    /// arrays.
    /// </summary>
    private readonly GenericChannelsManager<TValueType> m_mgr;
    private volatile ChannelGroupData<TPositionType> m_groupData;
    private readonly Guid m_id;

    #endregion

    #region Constructors

    internal ChannelGroup(GenericChannelsManager<TValueType> mgr, Guid id, int[] channelIDs, TPositionType[] positions, bool isWildcard)
    {
      m_mgr = mgr;
	    m_id = id;
      SetGroupData(channelIDs, positions, isWildcard);
    }

    #endregion

    #region Public Methods

    #region Properties

    public int[] ChannelIDs
    {
      get { return m_groupData.ChannelIDs; }
      // Setting one array keeps the other, so both must have the same length afterwards.
      set { SetData(value, m_groupData.Positions, m_groupData.IsWildcard); }
    }

    public TPositionType[] Positions
    {
      get { return m_groupData.Positions; }
      set { SetData(m_groupData.ChannelIDs, value, m_groupData.IsWildcard); }
    }

    public Guid Id
    {
      get { return m_id; }
    } 
    #endregion

    #endregion

    #region Internal Methods

    #region Misc

    internal ChannelGroupData<TPositionType> GroupData
    {
      get { return m_groupData; }
    }

    public void SetData(int[] channelIDs, TPositionType[] positions, bool isWildcard)
    {
      // Goes through the manager so the swap happens under the manager lock.
      m_mgr.UpdateChannelGroup(this, channelIDs, positions, isWildcard);
    }

    internal void SetGroupData(int[] channelIDs, TPositionType[] positions, bool isWildCard)
    {
      m_groupData = new ChannelGroupData<TPositionType>(channelIDs, positions, Id, isWildCard);
    }
    
    internal void AdjustGroupMapping(int[] indexMapping)
    {
      // Maps each old channel index through indexMapping; a negative result removes that channel
      // and its position.
      int[] oldGroupIndices = m_groupData.ChannelIDs;
      if (oldGroupIndices != null && oldGroupIndices.Length > 0)
      {
        //NOTE: assume old and new indices/positions array are of the same size for efficiency
        int len1 = oldGroupIndices.Length;
        int[] newGroupIndices = new int[len1];
        Array.Copy(oldGroupIndices, newGroupIndices, len1);
        TPositionType[] groupPositions = m_groupData.Positions;
        TPositionType[] newGroupPositions = new TPositionType[len1];
        Array.Copy(groupPositions, newGroupPositions, len1);

        int i = 0;
        int j = 0;
        // Compacts in place. For example old indices [0,1,2] with mapping [0,-1,1] give [0,1] with
        // positions 0 and 2.
        for (; i < len1; i++)
        {
          // Every stored index must be inside indexMapping, or this throws.
          int newIdx = indexMapping[newGroupIndices[i]];
          if (newIdx >= 0)
          {
            //NOTE: we assume new channel indices are always <= to the oldChannelIndex
            newGroupIndices[j] = newIdx;
            newGroupPositions[j] = newGroupPositions[i];
            j++;
          }
        }
        // When no channel was removed the copied arrays are used as they are, since indices may
        // still have changed.
        if (i != j)
        {
          int len2 = j;
          int[] trimmedChannelIndices = new int[len2];
          TPositionType[] trimmedGroupPositions = new TPositionType[len2];
          Array.Copy(newGroupIndices, trimmedChannelIndices, len2);
          Array.Copy(newGroupPositions, trimmedGroupPositions, len2);

          m_groupData = new ChannelGroupData<TPositionType>(trimmedChannelIndices, trimmedGroupPositions, m_id, m_groupData.IsWildcard);
        }
        else
        {
          m_groupData = new ChannelGroupData<TPositionType>(newGroupIndices, newGroupPositions, m_id, m_groupData.IsWildcard);
        }
      }
    }
    #endregion
    #endregion

  }
}
