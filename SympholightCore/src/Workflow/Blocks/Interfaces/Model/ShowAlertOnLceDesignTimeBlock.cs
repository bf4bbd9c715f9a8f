/*
 * Provides the design-time block for the ShowAlertOnLce type and the factory that creates it. The
 * block passes its target, hardware id, position, tab, schedule settings and the
 * ShowAlertOnLceBlock.Type to TargetBasedDesignTimeBlock and adds no behaviour of its own. The
 * factory registers a static hierarchy element under "Device" and, for each request, looks up the
 * hardware id of the chosen target before creating the block.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Interfaces;
using Torverex.Sympholight.Engine.Management;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
  #region Design Time Block
  internal sealed class ShowAlertOnLceDesignTimeBlock : TargetBasedDesignTimeBlock
  {
    #region Object Lifecycle
    public ShowAlertOnLceDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, string hardwareId,
      double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
      : base(owner, ShowAlertOnLceBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
    { }

    #endregion
  }
  #endregion

  #region Design Time Block Factory
  internal sealed class ShowAlertOnLceDesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
  {
    /// <summary>
    /// A single static hierarchy element is shared by every factory instance and is handed to the
    /// base constructor.
    /// </summary>
    private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Device", "LCE Display", 100, 16, String.Empty, "Use this block to show a specific message on the display of the e:cue Lighting Control Engine 2 device.", true, true, false);

    public ShowAlertOnLceDesignTimeBlockFactory(IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver,
      IEnumerable<ISystemDeviceType> deviceTypes, IDesignTimeWorkflowModel workflowModel, ISynchronizationTarget synchronizationTarget)
      : base(ShowAlertOnLceBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
    { }

    /// <summary>
    /// The hardware id comes from the target id at creation time, so the block records the hardware
    /// that belongs to its target when it is made.
    /// </summary>
    protected override IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner,
      string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
    {
      return new ShowAlertOnLceDesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
    }
  }
  #endregion
}
