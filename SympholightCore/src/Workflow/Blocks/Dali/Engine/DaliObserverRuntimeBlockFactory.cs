using System;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
  /// <summary>
  /// Represents the <see cref="RuntimeBlockFactory"/> of a DALI Observer block.
  /// </summary>
  internal sealed class DaliObserverRuntimeBlockFactory : RuntimeBlockFactory
  {
    #region Fields

    /// <summary>
    /// The manager and both models are handed unchanged to every block this factory creates, so all
    /// observer blocks built here share the same instances.
    /// </summary>
    private readonly ExternalDaliManager _daliManager;
    private readonly Torverex.Devices.Arrangement.LayoutModel _layoutModel;
    private readonly Torverex.Devices.Contracts.Internal.Configuration.ISystemModel _systemModel;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of <see cref="DaliObserverRuntimeBlockFactory"/>.
    /// </summary>
    /// <param name="daliManager">The DALI manager to use.</param>
    /// <param name="layoutModel">The layout model of the device arrangement to use.</param>
    /// <param name="systemModel">The system model to use.</param>
    public DaliObserverRuntimeBlockFactory(ExternalDaliManager daliManager, Torverex.Devices.Arrangement.LayoutModel layoutModel, Torverex.Devices.Contracts.Internal.Configuration.ISystemModel systemModel)
      : base(DaliObserverBlock.Type)
    {
      // The checks run before any field is assigned, so a factory that exists always holds
      // non-null dependencies and CreateRuntimeBlock needs no checks of its own.
      if (daliManager == null)
      {
        throw new ArgumentNullException("daliManager");
      }

      if (layoutModel == null)
      {
        throw new ArgumentNullException("layoutModel");
      }

      if (systemModel == null)
      {
        throw new ArgumentNullException("systemModel");
      }

      _daliManager = daliManager;
      _layoutModel = layoutModel;
      _systemModel = systemModel;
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
      // The block type passed here is the same one given to the base constructor, keeping the
      // factory's registered type and the type of the blocks it creates in step.
      return new DaliObserverRuntimeBlock(owner, notifyInitialized, DaliObserverBlock.Type, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, _daliManager, _layoutModel, _systemModel);
    }

    #endregion
  }
}
