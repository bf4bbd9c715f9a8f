/*
 * Offers the generic input line block in the designer, with one target instance per DALI line
 * known to ExternalDaliManager. The constructor subscribes to the manager's line-added and
 * line-removed events. Each added line is registered with the workflow model under the id
 * LineId.ToString(), and the factory watches that line for renames. A rename updates the display
 * name and tree entry of the matching target instance. A removal stops watching the line and drops
 * its instance by the same id string, so the add, rename and remove paths must all build the id
 * the same way.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Model;

#endregion

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
   #region design time block factory

   /// <summary>
   /// will create a specific design time block
   /// </summary>
   public sealed class DaliLineInputGenericDesignTimeBlockFactory : DesignTimeBlockFactory, IDisposable
   {
      #region const, static, events

      /// <summary>
      /// Template tree entry; each added line gets a copy of it with only DisplayName replaced.
      /// </summary>
      private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
         "DALI", 
         "Generic Input Line", 
         090, 
         006, 
         string.Empty, 
         "Use this block to control DALI inputs of a line in the direct way by input address, instance number and instance type.", 
         true, 
         true, 
         false);
      #endregion

      #region variables

      private readonly IDesignTimeWorkflowModel _workflowModel;
      // manager
      private readonly ExternalDaliManager _externalDaliManager;
      #endregion

      #region constructor, destructor

      /// <summary>
      /// Calls the base with DaliLineInputGenericBlock.Type, which runs that class's static
      /// constructor if it has not already run.
      /// </summary>
      internal DaliLineInputGenericDesignTimeBlockFactory(IDesignTimeWorkflowModel workflowModel, ExternalDaliManager externalDaliManager)
         : base(DaliLineInputGenericBlock.Type, _hierarchyElement)
      {
         _workflowModel = workflowModel;
         _externalDaliManager = externalDaliManager;

         // handle manager events.
         _externalDaliManager.DaliLineRemoved += ExternalDaliManagerOnDaliLineRemoved;
         _externalDaliManager.DaliLineAdded += ExternalDaliManagerOnDaliLineAdded;
      }

      /// <summary>
      /// Removes the two manager subscriptions made in the constructor.
      /// </summary>
      public void Dispose()
      {
         // remove events
         _externalDaliManager.DaliLineRemoved -= ExternalDaliManagerOnDaliLineRemoved;
         _externalDaliManager.DaliLineAdded -= ExternalDaliManagerOnDaliLineAdded;
      }

      #endregion 

      #region properties

      /// <summary>
      /// Reports true, matching the per-line target instances this factory registers with the
      /// workflow model.
      /// </summary>
      public override bool CreatesInstanceBasedBlocks
      {
         get { return true; }
      }
      #endregion

      #region methods

      /// <summary>
      /// Always uses the generic input block type, whatever targetId is passed in.
      /// </summary>
      internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
      {
         return new DaliLineInputGenericDesignTimeBlock(owner, DaliLineInputGenericBlock.Type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
      }

      /// <summary>
      /// Invoked on a new dali line.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="eventArgs"></param>
      private void ExternalDaliManagerOnDaliLineAdded(object sender, ExternalDaliLineEngineEventArgs eventArgs)
      {
         // Copies the template rather than changing it, so every line's tree entry is separate and
         // the static template keeps its original name.
         var hierarchy = new HierarchyElement(_hierarchyElement) { DisplayName = eventArgs.ExternalLineEngine.DisplayName };
         // The id LineId.ToString() is the key that the rename handler and the removal handler
         // match against later. The line's DisplayName is passed through here unchanged, even if
         // it is null.
         _workflowModel.AddTargetInstance(ManufacturedType, new TargetInstance(eventArgs.ExternalLineEngine.LineId.ToString(), eventArgs.ExternalLineEngine.DisplayName, "DaliLine", ManufacturedType, hierarchy));
         // Subscribes this factory's handler to the line itself so that later renames reach the
         // registered target instance.
         eventArgs.ExternalLineEngine.PropertyChanged += ExternalLineEngineOnPropertyChanged;
      }

      /// <summary>
      /// Invoked by display name changes.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="propertyChangedEventArgs"></param>
      private void ExternalLineEngineOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
      {
         // Only DisplayName changes are acted on; notifications for any other property are
         // ignored.
         if (propertyChangedEventArgs.PropertyName == "DisplayName")
         {
            var eventSender = (ExternalDaliLine)sender;
            if (eventSender != null)
            {
               List<TargetInstance> targetInstances;
               // If the model holds no list for this block type, the rename is dropped.
               if (_workflowModel.AvailableTargetInstances.TryGetValue(ManufacturedType, out targetInstances))
               {
                  for (int i = 0; i < targetInstances.Count; i++)
                  {
                     TargetInstance targetInstance = targetInstances[i];
                     if (eventSender.LineId.ToString() == targetInstance.Id)
                     {
                        // update
                        var displayName = eventSender.DisplayName ?? "<unnamed line>";
                        // Builds a new tree entry from the old one and assigns it, instead of
                        // editing the existing element in place. A null display name has already
                        // been replaced by "<unnamed line>".
                        var newTreeHierarchy = new HierarchyElement(targetInstance.TreeHierarchy)
                                          {
                                             DisplayName = displayName,
                                          };

                        targetInstance.DisplayName = displayName;
                        targetInstance.TreeHierarchy = newTreeHierarchy;

                        // Stops at the first instance whose id matches, so only that one instance
                        // is updated.
                        break;
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Invoked on a removed dali line.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="eventArgs"></param>
      private void ExternalDaliManagerOnDaliLineRemoved(object sender, ExternalDaliLineEngineEventArgs eventArgs)
      {
         // remove event
         eventArgs.ExternalLineEngine.PropertyChanged -= ExternalLineEngineOnPropertyChanged;
         // Unsubscribes before removing, then removes by the same LineId.ToString() key that was
         // used when the line was added.
         _workflowModel.RemoveTargetInstance(ManufacturedType, eventArgs.ExternalLineEngine.LineId.ToString());
      }

      #endregion
   }

   #endregion
}
