/*
 * Offers the presence sensor line block in the designer, keeping one target instance per DALI line
 * reported by ExternalDaliManager. Manager events add or remove the line's instance, keyed by
 * LineId.ToString(), under this factory's ManufacturedType. A rename of a line updates the
 * matching instance's display name and tree entry. This factory subscribes independently of the
 * generic input factory, so each line gets a separate instance in each factory's list.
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
   public class DaliLineInputOccupancyDesignTimeBlockFactory : DesignTimeBlockFactory, IDisposable
   {
      #region const, static, events

      /// <summary>
      /// Template tree entry; copies of it, each carrying the line's name, become the per-line
      /// entries.
      /// </summary>
      private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
         "DALI", 
         "Presense Sensor Line", 
         090, 
         008, 
         string.Empty, 
         "Use this block to control DALI occupancy inputs of a line in the direct way by input address and instance number.", 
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
      /// The base call reads DaliLineInputOccupancyBlock.Type, which in turn forces the generic
      /// block's static constructor because the occupancy type reuses its descriptors.
      /// </summary>
      internal DaliLineInputOccupancyDesignTimeBlockFactory(IDesignTimeWorkflowModel workflowModel, ExternalDaliManager externalDaliManager)
         : base(DaliLineInputOccupancyBlock.Type, _hierarchyElement)
      {
         _workflowModel = workflowModel;
         _externalDaliManager = externalDaliManager;

         // handle manager events.
         _externalDaliManager.DaliLineRemoved += ExternalDaliManagerOnDaliLineRemoved;
         _externalDaliManager.DaliLineAdded += ExternalDaliManagerOnDaliLineAdded;
      }

      /// <summary>
      /// Removes only the two manager subscriptions made in the constructor.
      /// </summary>
      public void Dispose()
      {
         // remove events
         _externalDaliManager.DaliLineRemoved -= ExternalDaliManagerOnDaliLineRemoved;
         _externalDaliManager.DaliLineAdded -= ExternalDaliManagerOnDaliLineAdded;
      }

      #endregion 

      #region properties

      public override bool CreatesInstanceBasedBlocks
      {
         get { return true; }
      }
      #endregion

      #region methods

      /// <summary>
      /// Always uses the presence sensor block type for the new design-time block.
      /// </summary>
      internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
      {
         return new DaliLineInputOccupancyDesignTimeBlock(owner, DaliLineInputOccupancyBlock.Type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
      }

      /// <summary>
      /// Invoked on a new dali line.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="eventArgs"></param>
      private void ExternalDaliManagerOnDaliLineAdded(object sender, ExternalDaliLineEngineEventArgs eventArgs)
      {
         // Copies the template so the shared static element keeps its own display name.
         var hierarchy = new HierarchyElement(_hierarchyElement) { DisplayName = eventArgs.ExternalLineEngine.DisplayName };
         // The same LineId.ToString() string is used later to find this instance on rename and to
         // remove it.
         _workflowModel.AddTargetInstance(ManufacturedType, new TargetInstance(eventArgs.ExternalLineEngine.LineId.ToString(), eventArgs.ExternalLineEngine.DisplayName, "DaliLine", ManufacturedType, hierarchy));
         // Watches the line so that a rename reaches this factory's target instance.
         eventArgs.ExternalLineEngine.PropertyChanged += ExternalLineEngineOnPropertyChanged;
      }

      /// <summary>
      /// Invoked by display name changes.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="propertyChangedEventArgs"></param>
      private void ExternalLineEngineOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
      {
         // Only DisplayName notifications lead to an update.
         if (propertyChangedEventArgs.PropertyName == "DisplayName")
         {
            var eventSender = (ExternalDaliLine)sender;
            if (eventSender != null)
            {
               List<TargetInstance> targetInstances;
               // With no list stored for this block type, nothing is changed.
               if (_workflowModel.AvailableTargetInstances.TryGetValue(ManufacturedType, out targetInstances))
               {
                  for (int i = 0; i < targetInstances.Count; i++)
                  {
                     TargetInstance targetInstance = targetInstances[i];
                     if (eventSender.LineId.ToString() == targetInstance.Id)
                     {
                        // update
                        var displayName = eventSender.DisplayName ?? "<unnamed line>";
                        // A fresh tree entry replaces the old one; null names become "<unnamed
                        // line>" first.
                        var newTreeHierarchy = new HierarchyElement(targetInstance.TreeHierarchy)
                        {
                           DisplayName = displayName,
                        };

                        targetInstance.DisplayName = displayName;
                        targetInstance.TreeHierarchy = newTreeHierarchy;

                        // Only the first instance with a matching id is updated.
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
         // Removes by the id string built from LineId, after unsubscribing from the line.
         _workflowModel.RemoveTargetInstance(ManufacturedType, eventArgs.ExternalLineEngine.LineId.ToString());
      }

      #endregion
   }

   #endregion
}
