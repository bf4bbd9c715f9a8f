/*
 * Defines the static ShowAlertOnLce block type: one passive string input that carries the alert
 * text, and a Timeout property in seconds with a default of 5, both registered with a
 * DeviceBasedBlockType that does not allow multiple instances.
 */
using System;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Interfaces;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
  #region Model
  internal static class ShowAlertOnLceBlock
  {
    public static readonly IBlockType Type;

    public static readonly StringPortDescriptor AlertText;

    public static readonly DoubleBlockPropertyDescriptor Timeout;

    /// <summary>
    /// The descriptors are created before Type because its constructor takes the port and property
    /// arrays built from them.
    /// </summary>
    static ShowAlertOnLceBlock()
    {
      AlertText = new StringPortDescriptor("AlertText", "Alert Text", PortDirection.In, AllowedPortModes.Passive);
      // Per its description, the default timeout is 5 seconds, and the property can be read at
      // design time and at runtime.
      Timeout = new DoubleBlockPropertyDescriptor("Timeout", "Timeout", 5, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Timeout of the alert in seconds");

      IPortDescriptor[] blockPortDescriptors = new IPortDescriptor[] { AlertText };
      BlockPropertyDescriptor[] blockPropertyDescriptors = new BlockPropertyDescriptor[] { Timeout };

      Type = new DeviceBasedBlockType("ShowAlertOnLce", // Type
        "LCE Display", // Caption
        false, // AllowMultipleInstanced
        blockPortDescriptors,
        blockPropertyDescriptors);
    }
  }
  #endregion
}
