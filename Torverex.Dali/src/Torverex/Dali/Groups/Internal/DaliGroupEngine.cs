/*
 * Holds the group configuration as nested dictionaries. Each config, stored under a Guid key,
 * carries a line id and one address type per sub group type. Each address type keys group members
 * by group id, and each member records its protocol, address type and short address. The engine
 * owns only the top dictionary and empties it when DataStoreToBeUpdated is called.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Groups.Internal
{
  internal sealed class DaliGroupEngine
  {
    public DaliGroupManager GroupManager;
    public readonly Dictionary<Guid, DaliGroupsConfig> DaliGroupsConfigs;

    public DaliGroupEngine(DaliGroupManager groupManager)
    {
      GroupManager = groupManager;
      DaliGroupsConfigs = new Dictionary<Guid, DaliGroupsConfig>();
    }

    /// <summary>
    /// Clears every config at once and rebuilds nothing, so lookups find nothing until the
    /// dictionary is filled again.
    /// </summary>
    public void DataStoreToBeUpdated()
    {
      DaliGroupsConfigs.Clear();
    }
  }

  internal sealed class DaliGroupsConfig
  {
    public readonly Guid LineId;

    /// <summary>
    /// Keyed by sub group type; each DaliGroupAddressType also repeats that type in its own field.
    /// </summary>
    public readonly Dictionary<DaliSubGroupType, DaliGroupAddressType> DaliGroupsAddresses =
        new Dictionary<DaliSubGroupType, DaliGroupAddressType>();

    public DaliGroupsConfig(Guid lineId)
    {
      LineId = lineId;
    }
  }

  internal sealed class DaliGroupAddressType
  {
    public readonly DaliSubGroupType DaliSubGroupType;
    public readonly Dictionary<Guid, DaliGroupMembers> GroupMembers = new Dictionary<Guid, DaliGroupMembers>();

    public DaliGroupAddressType(DaliSubGroupType subGroupType)
    {
      DaliSubGroupType = subGroupType;
    }
  }

  internal sealed class DaliGroupMembers
  {
    public readonly Guid GroupId;
    public readonly List<DaliGroupMember> Members = new List<DaliGroupMember>();

    public DaliGroupMembers(Guid groupId)
    {
      GroupId = groupId;
    }
  }

  internal sealed class DaliGroupMember
  {
    public readonly Guid GroupMemberId;
    public readonly DaliProtocolType DaliProtocolType;
    public readonly DaliAddressType DaliAddressType;
    public readonly byte ShortAddress;

    public DaliGroupMember(Guid groupMemberId, DaliProtocolType daliProtocolType,
        DaliAddressType daliAddressType, byte shortAddress)
    {
      GroupMemberId = groupMemberId;
      DaliProtocolType = daliProtocolType;
      DaliAddressType = daliAddressType;
      ShortAddress = shortAddress;
    }
  }
}
