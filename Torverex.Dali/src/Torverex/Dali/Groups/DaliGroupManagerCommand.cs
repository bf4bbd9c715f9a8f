/*
 * Base class for group commands that a group manager runs: each subclass keeps the ids it needs
 * and does its work in TriggerTransmission. The three HandleCommandErrors helpers are layered, and
 * each calls the one before it and adds a step: first find the group, then the line group and
 * query device, then check that the device is ready. On failure each helper returns false with a
 * message and a log level, which the caller passes to LogCommand.
 */
using System;
using Torverex.Dali.Groups.Internal;
using log4net;

namespace Torverex.Dali.Groups
{
  public abstract class DaliGroupManagerCommand : IDisposable
  {
    internal readonly Guid GroupId;

    public enum GroupCommandLogLevel
    {
      None,
      Info,
      Warning,
      Error
    }

    protected static readonly ILog _logbook = LogManager.GetLogger(DaliLogRepositories.Ensure("txlog"), "DaliGroupEngine");
    protected static readonly ILog _notify = LogManager.GetLogger(DaliLogRepositories.Ensure("notify"), "DaliGroupEngine");

    public readonly string CommandDisplayName;
    private DaliGroupManager _grpMgr;

    /// <summary>
    /// Drops the manager reference; the helpers dereference GroupManager, so TriggerTransmission
    /// must not run after disposal.
    /// </summary>
    void IDisposable.Dispose()
    {
      GroupManager = null;
    }

    internal abstract void TriggerTransmission();

    internal DaliGroupManager GroupManager
    {
      get => _grpMgr;
      private set => _grpMgr = value;
    }

    internal DaliGroupManagerCommand(DaliGroupManager daliManager, Guid groupId, string commandDisplayName)
    {
      GroupManager = daliManager;
      GroupId = groupId;
      CommandDisplayName = commandDisplayName;
    }

    /// <summary>
    /// None writes nothing, and any value outside the enum throws ArgumentOutOfRangeException.
    /// </summary>
    internal void LogCommand(string message, GroupCommandLogLevel level)
    {
      switch (level)
      {
        case GroupCommandLogLevel.None:
          return;
        case GroupCommandLogLevel.Info:
          _logbook.Info(message);
          break;
        case GroupCommandLogLevel.Warning:
          _logbook.Warn(message);
          break;
        case GroupCommandLogLevel.Error:
          _logbook.Error(message);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(level), level, null);
      }
    }

    /// <summary>
    /// Null counts as not ready, so callers can pass the result of a failed lookup directly.
    /// </summary>
    internal static bool IsDaliDeviceReady(DaliDevice queryDevice)
    {
      if (queryDevice == null) {  return false;  }
      return (queryDevice.OperatingState == DaliOperatingState.Ready);
    }

    /// <summary>
    /// Looks up the group by this command's own GroupId. A missing group is reported as Error when
    /// controlBallastId is Guid.Empty and as Warning otherwise.
    /// </summary>
    internal bool HandleCommandErrorsAndRetrieveLineAndGroup(
        out string msg,
        out GroupCommandLogLevel logLevel,
        Guid controlBallastId,
        out DaliGroup group)
    {
      msg = string.Empty;
      group = GroupManager.GetGroupByGroupId(GroupId);
      if (group == null)
      {
        msg = $"DALI command {CommandDisplayName}: cannot find a line with control ballast {GroupId}.";
        logLevel = (controlBallastId == Guid.Empty) ? GroupCommandLogLevel.Error : GroupCommandLogLevel.Warning;
        return false;
      }
      logLevel = GroupCommandLogLevel.None;
      return true;
    }

    /// <summary>
    /// The line group and the query device are both looked up by deviceId. A missing line group
    /// flags the group for deletion and a found one clears that flag, so the flag follows the
    /// latest lookup. queryDevice is only assigned after a line group was found, so a non-null
    /// device implies a non-null line group. Both outs start as null so callers can test them after
    /// a failure.
    /// </summary>
    internal bool HandleCommandErrorsAndRetrieveLineAndGroupAndDaliDevice(
        out string msg,
        out GroupCommandLogLevel logLevel,
        Guid controlBallastId,
        Guid deviceId,
        out DaliGroup group,
        out DaliLineGroup lineGroup,
        out DaliDevice queryDevice)
    {
      lineGroup = null;
      queryDevice = null;

      if (!HandleCommandErrorsAndRetrieveLineAndGroup(out msg, out logLevel, controlBallastId, out group))
      {
        return false;
      }

      lineGroup = GroupManager.GetLineGroupByDeviceId(deviceId);
      if (lineGroup == null)
      {
        msg = $"DALI command {CommandDisplayName}: for line {group.DisplayName} cannot find a group with group id {deviceId}.";
        logLevel = (deviceId == Guid.Empty) ? GroupCommandLogLevel.Error : GroupCommandLogLevel.Warning;
        group.MarkForDeletion = true;
        return false;
      }
      group.MarkForDeletion = false;

      queryDevice = GroupManager.GetDaliDeviceByQueryDaliDeviceId(deviceId);
      if (queryDevice == null)
      {
        msg = $"DALI command {CommandDisplayName}: for line {group.DisplayName} and group {lineGroup.DisplayName} cannot find a query device.";
        logLevel = (group.MarkForDeletion) ?
            GroupCommandLogLevel.None : GroupCommandLogLevel.Error;
        return false;
      }

      logLevel = GroupCommandLogLevel.None;
      return true;
    }

    /// <summary>
    /// Adds the ready check on top of the lookups. A device that was found but is not ready returns
    /// false at Info level while all three outs stay set, so callers can log and still proceed.
    /// </summary>
    internal bool HandleCommandErrorsAndRetrieveLineAndGroupAndDaliDeviceIfOk(
        out string msg,
        out GroupCommandLogLevel logLevel,
        Guid controlBallastId,
        Guid deviceId,
        out DaliGroup group,
        out DaliLineGroup lineGroup,
        out DaliDevice queryDevice)
    {
      if (!HandleCommandErrorsAndRetrieveLineAndGroupAndDaliDevice(out msg, out logLevel,
          controlBallastId, deviceId, out group, out lineGroup, out queryDevice))
      {
        return false;
      }

      if (!IsDaliDeviceReady(queryDevice))
      {
        msg = $"DALI command {CommandDisplayName}: for line {group.DisplayName} and group {lineGroup.DisplayName} cannot control a device that is not operative.";
        logLevel = GroupCommandLogLevel.Info;
        return false;
      }

      logLevel = GroupCommandLogLevel.None;
      return true;
    }
  }
}
