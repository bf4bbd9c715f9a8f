using System;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
  /// <summary>
  /// Represents the <see cref="RuntimeBlockFactory"/> of a DALI Presence block.
  /// </summary>
  internal sealed class DaliPresenceRuntimeBlockFactory : RuntimeBlockFactory
  {
    #region Fields

    private readonly IDevicesManager _devicesManager;
    private readonly IDesignTimeWorkflowModel _designTimeWorkflow;
    private readonly ExternalDaliManager _externalDaliManager;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of <see cref="DaliPresenceRuntimeBlockFactory"/>.
    /// </summary>
    /// <param name="devicesManager">The device manager to use.</param>
    /// <param name="designTimeWorkflow">The design time workflow model to use.</param>
    /// <param name="externalDaliManager">The DALI manager to use.</param>
    public DaliPresenceRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, ExternalDaliManager externalDaliManager) : base(DaliPresenceBlock.Type)
    {
      // Each dependency is checked before any is stored, so a factory that exists never holds a
      // null dependency.
      if (devicesManager == null)
      {
        throw new ArgumentNullException(nameof(devicesManager));
      }

      if (designTimeWorkflow == null)
      {
        throw new ArgumentNullException(nameof(designTimeWorkflow));
      }

      if (externalDaliManager == null)
      {
        throw new ArgumentNullException(nameof(externalDaliManager));
      }

      _devicesManager = devicesManager;
      _designTimeWorkflow = designTimeWorkflow;
      _externalDaliManager = externalDaliManager;
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Creates a new runtime block from the current factory.
    /// </summary>
    /// <param name="owner">The runtime workflow model which owns the new runtime block.</param>
    /// <param name="notifyInitialized">The <see cref="INotifyInitialized"/> to use.</param>
    /// <param name="blockId">The block identifier the new runtime block.</param>
    /// <param name="designTimeBlockIdentificator">The design time block identificator.</param>
    /// <param name="scheduleMode">The schedule mode of the new runtime block.</param>
    /// <param name="scheduleInstance">The schedule instance of the new runtime block.</param>
    /// <returns>The new runtime block.</returns>
    internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
    {
      DaliPresenceRuntimeBlock result = null;

      // The target id lives only on the design-time block, so it is looked up by block id; the
      // factory has no other source for it.
      var designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId) as DaliPresenceDesignTimeBlock;

      // If no matching design-time block is found, no runtime block is built and null is returned,
      // so the caller has to handle a null result.
      if (designTimeBlock != null)
      {
        // An empty or null target id becomes Guid.Empty. Any other text that is not a valid Guid
        // makes the Guid constructor throw a FormatException.
        Guid targetId = string.IsNullOrEmpty(designTimeBlock.TargetId) ? Guid.Empty : new Guid(designTimeBlock.TargetId);
        result = new DaliPresenceRuntimeBlock(owner, notifyInitialized, _devicesManager, _externalDaliManager, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId);
      }

      return result;
    }

    #endregion
  }
}
