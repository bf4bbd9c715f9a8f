/*
 * Represents one device line group: its id, line, protocol, short address and color type, plus the
 * DaliGroups it belongs to. The color type decides the sub group type, which the group commands
 * check to choose between device levels for luminance and stored group percentages for the
 * emulated channels. Groups are added only when the manager knows them, and two counters let
 * callers tell whether the groups configuration changed.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali.Groups.Internal
{
  internal sealed class DaliLineGroup
  {
    public readonly Dictionary<Guid, DaliGroup> Groups;
    public readonly DaliGroupManager GroupManager;
    public readonly Guid Id;
    public bool IsDirty;

    private DaliBallastColorType _colorType;
    private Guid _lineId;
    private string _displayName;
    private DaliProtocolType _protocolType;
    private byte _shortAddress;
    private uint _currentMemberInGroupsConfig;
    private uint _lastMemberInGroupsConfig;
    private DaliSubGroupType _subGroupType;

    /// <summary>
    /// ColorType is set through its setter, so SubGroupType is derived here too. If colorType
    /// equals the field's default value, the setter returns early and SubGroupType keeps its own
    /// default.
    /// </summary>
    public DaliLineGroup(Guid id, Guid lineId, DaliBallastColorType colorType, DaliProtocolType protocolType,
        byte shortAddress, DaliGroupManager groupManager, string displayName = "")
    {
      Id = id;
      LineId = lineId;
      ColorType = colorType;
      GroupManager = groupManager;
      ProtocolType = protocolType;
      ShortAddress = shortAddress;
      DisplayName = displayName;
      Groups = new Dictionary<Guid, DaliGroup>();
      CurrentMemberInGroupsConfig = 0;
      LastMemberInGroupsConfig = 0;
      IsDirty = false;
    }

    public Guid LineId
    {
      get => _lineId;
      set => _lineId = value;
    }

    public string DisplayName
    {
      get => _displayName;
      set => _displayName = value;
    }

    public DaliProtocolType ProtocolType
    {
      get => _protocolType;
      set => _protocolType = value;
    }

    public byte ShortAddress
    {
      get => _shortAddress;
      set => _shortAddress = value;
    }

    public uint CurrentMemberInGroupsConfig
    {
      get => _currentMemberInGroupsConfig;
      set => _currentMemberInGroupsConfig = value;
    }

    public uint LastMemberInGroupsConfig
    {
      get => _lastMemberInGroupsConfig;
      set => _lastMemberInGroupsConfig = value;
    }

    public DaliSubGroupType SubGroupType
    {
      get => _subGroupType;
      private set => _subGroupType = value;
    }

    /// <summary>
    /// Equal values are ignored, and any change recomputes SubGroupType. SubGroupType has no public
    /// setter, so changing the color type is the only way to change it.
    /// </summary>
    public DaliBallastColorType ColorType
    {
      get => _colorType;
      set
      {
        if (_colorType == value)
        {
          return;
        }
        _colorType = value;
        SubGroupType = GetSubGroupType(_colorType);
      }
    }

    public bool IsLuminance()
    {
      return SubGroupType == DaliSubGroupType.Luminance;
    }

    /// <summary>
    /// Plain, temperature and color types, and any unlisted value, map to Luminance. Only the warm,
    /// cold, red, green and blue channel types map to their emulated sub group types; for example,
    /// TemperatureWarm gives EmulateTemperatureWarm.
    /// </summary>
    public static DaliSubGroupType GetSubGroupType(DaliBallastColorType colorType)
    {
      switch (colorType)
      {
        case DaliBallastColorType.None:
        case DaliBallastColorType.Luminance:
        case DaliBallastColorType.Temperature:
        case DaliBallastColorType.Color:
          return DaliSubGroupType.Luminance;
        case DaliBallastColorType.TemperatureWarm:
          return DaliSubGroupType.EmulateTemperatureWarm;
        case DaliBallastColorType.TemperatureCold:
          return DaliSubGroupType.EmulateTemperatureCold;
        case DaliBallastColorType.ColorRed:
          return DaliSubGroupType.EmulateColorRed;
        case DaliBallastColorType.ColorGreen:
          return DaliSubGroupType.EmulateColorGreen;
        case DaliBallastColorType.ColorBlue:
          return DaliSubGroupType.EmulateColorBlue;
        default:
          return DaliSubGroupType.Luminance;
      }
    }

    public DaliGroup GetGroup(Guid groupId)
    {
      Groups.TryGetValue(groupId, out var group);
      return group;
    }

    /// <summary>
    /// Takes the group instance from the manager, so both hold the same object. Returns false only
    /// when the manager has no such group, and true when the group is added or was already present.
    /// </summary>
    public bool AddGroup(Guid groupId)
    {
      var group = GroupManager.GetGroupByGroupId(groupId);
      if (group == null)
      {
        return false;
      }

      if (GetGroup(groupId) != null)
      {
        return true;
      }

      Groups.Add(groupId, group);
      return true;
    }

    public bool RemoveGroup(Guid groupId)
    {
      return Groups.Remove(groupId);
    }

    /// <summary>
    /// True whenever the two counters differ, in either direction.
    /// </summary>
    public bool HasGroupsConfigChanged()
    {
      return !(CurrentMemberInGroupsConfig == LastMemberInGroupsConfig);
    }
  }
}
