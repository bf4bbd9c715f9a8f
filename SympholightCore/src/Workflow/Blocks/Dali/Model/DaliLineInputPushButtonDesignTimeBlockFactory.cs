/*
 * Factory that builds design-time push-button line blocks and keeps the workflow model's list of
 * target instances in step with the DALI lines known to the ExternalDaliManager. It subscribes to
 * line-added and line-removed events in its constructor and drops them in Dispose. Each added line
 * becomes a TargetInstance keyed by the string form of its LineId. A per-line PropertyChanged
 * handler keeps that instance's display name and tree hierarchy current, and it is detached again
 * when the line is removed.
 */
using System;
using System.Collections.Generic;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
  public class DaliLineInputPushButtonDesignTimeBlockFactory : DesignTimeBlockFactory, IDisposable
  {
    /// <summary>
    /// Template hierarchy entry. Each added line gets a copy of it with the line's own DisplayName,
    /// and the template itself is never changed.
    /// </summary>
    private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("DALI", "Button Line", 90, 7,
        string.Empty, "Use this block to control DALI push button inputs of a line in the direct way " +
                      "by input address and instance number.");

    private readonly IDesignTimeWorkflowModel _workflowModel;
    private readonly ExternalDaliManager _externalDaliManager;

    internal DaliLineInputPushButtonDesignTimeBlockFactory(IDesignTimeWorkflowModel workflowModel, ExternalDaliManager externalDaliManager)
      : base(DaliLineInputPushButtonBlock.Type, _hierarchyElement)
    {
      _workflowModel = workflowModel;
      _externalDaliManager = externalDaliManager;
      // Registration happens in the constructor, so only lines added after the factory exists
      // raise these handlers.
      _externalDaliManager.DaliLineRemoved += ExternalDaliManagerOnDaliLineRemoved;
      _externalDaliManager.DaliLineAdded += ExternalDaliManagerOnDaliLineAdded;
    }

    /// <summary>
    /// Unsubscribes the manager-level handlers so the manager no longer holds a reference to this
    /// factory.
    /// </summary>
    public void Dispose()
    {
      _externalDaliManager.DaliLineRemoved -= ExternalDaliManagerOnDaliLineRemoved;
      _externalDaliManager.DaliLineAdded -= ExternalDaliManagerOnDaliLineAdded;
    }

    public override bool CreatesInstanceBasedBlocks
    {
      get { return true; }
    }

    /// <summary>
    /// Ignores the factory's own type field and always passes DaliLineInputPushButtonBlock.Type.
    /// </summary>
    internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId,
        double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode,
        Guid scheduleInstance)
    {
      return new DaliLineInputPushButtonDesignTimeBlock(owner, DaliLineInputPushButtonBlock.Type, targetId, posX, posY,
          tabView, blockId, scheduleMode, scheduleInstance);
    }

    private void ExternalDaliManagerOnDaliLineAdded(object sender, ExternalDaliLineEngineEventArgs eventArgs)
    {
      var hierarchy = new HierarchyElement(_hierarchyElement)
      {
        DisplayName = eventArgs.ExternalLineEngine.DisplayName
      };

      // The id LineId.ToString() is the key used both for the match in the property-change handler
      // and for removal. For example, a LineId of 3 gives the id "3".
      var instance = new TargetInstance(eventArgs.ExternalLineEngine.LineId.ToString(),
          eventArgs.ExternalLineEngine.DisplayName, "DaliLine", ManufacturedType, hierarchy, default);

      _workflowModel.AddTargetInstance(ManufacturedType, instance);
      // Subscribing here means each line added later gets exactly one handler, and it is removed
      // in the line-removed handler.
      eventArgs.ExternalLineEngine.PropertyChanged += ExternalLineEngineOnPropertyChanged;
    }

    private void ExternalLineEngineOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
    {
      // Only DisplayName changes are handled. Any other property change is ignored.
      if (propertyChangedEventArgs.PropertyName == nameof(ExternalDaliLine.DisplayName))
      {
        var daliDevice = (ExternalDaliLine)sender;
        if (daliDevice != null && _workflowModel.AvailableTargetInstances.TryGetValue(ManufacturedType, out List<TargetInstance> childs))
        {
          for (var i = 0; i < childs.Count; i++)
          {
            var child = childs[i];
            // Children are matched by comparing the string form of LineId with child.Id, the same
            // conversion used when the instance was added.
            if (daliDevice.LineId.ToString() == child.Id)
            {
              // A null display name is shown as "<unnamed line>" here. The line-added path copies
              // DisplayName as it is.
              var name = daliDevice.DisplayName ?? "<unnamed line>";
              // Builds a new HierarchyElement from the existing one instead of changing it in
              // place, then replaces TreeHierarchy with it.
              var hierarchy = new HierarchyElement(child.TreeHierarchy)
              {
                DisplayName = name
              };

              child.DisplayName = name;
              child.TreeHierarchy = hierarchy;

              // Stops at the first match, so if several children share an id, only the first is
              // renamed.
              break;
            }
          }
        }
      }
    }

    private void ExternalDaliManagerOnDaliLineRemoved(object sender, ExternalDaliLineEngineEventArgs eventArgs)
    {
      // Unsubscribes before removing the target instance, so a later rename of this line object no
      // longer reaches the model.
      eventArgs.ExternalLineEngine.PropertyChanged -= ExternalLineEngineOnPropertyChanged;

      _workflowModel.RemoveTargetInstance(ManufacturedType, eventArgs.ExternalLineEngine.LineId.ToString());
    }
  }
}
