/*
 * Creates design-time DALI ballast line blocks and keeps the workflow model's target instances in
 * step with the external DALI lines. The constructor subscribes to the line added and line removed
 * events of ExternalDaliManager. Each added line becomes a TargetInstance whose id is its LineId
 * text. The factory also watches that line's PropertyChanged, so that renaming the line renames
 * its target. Removing a line unsubscribes from it and drops its target, and Dispose detaches from
 * the manager.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    internal class DaliLineBallastDesignTimeBlockFactory : DesignTimeBlockFactory, IDisposable
    {
        /// <summary>
        /// Template for the designer tree entry. Each added line gets a copy of it carrying that
        /// line's display name.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
          @"DALI",
          @"Ballast Line",
          90,
          5,
          string.Empty,
          @"Use this block to control DALI ballasts of a line in the direct way by ballast address, group address and BROADCAST.",
          true,
          true,
          false);

        private readonly IDesignTimeWorkflowModel _workflowModel;
        private readonly ExternalDaliManager _externaldaliManager;

        /// <summary>
        /// Both handlers are attached from construction on; Dispose is where they are removed
        /// again.
        /// </summary>
        internal DaliLineBallastDesignTimeBlockFactory(IDesignTimeWorkflowModel workflowModel, ExternalDaliManager externalDaliManager)
            : base(
                  DaliLineBallastBlock.Type,
                  _hierarchyElement)
        {
            _workflowModel = workflowModel;
            _externaldaliManager = externalDaliManager;

            _externaldaliManager.DaliLineRemoved += ExternalDaliManagerOnDaliLineRemoved;



            _externaldaliManager.DaliLineAdded += ExternalDaliManagerOnDaliLineAdded;
        }

        /// <summary>
        /// Blocks from this factory are tied to target instances, which the line events below add
        /// and remove.
        /// </summary>
        public override bool CreatesInstanceBasedBlocks
        {
            get { return true; }
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            string targetId,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        {
            // The target id is used as given; no hardware id is looked up, unlike the light sensor
            // factory.
            return new DaliLineBallastDesignTimeBlock(
                owner,
                DaliLineBallastBlock.Type,
                targetId,  
                posX, 
                posY, 
                tabView, 
                blockId, 
                scheduleMode,
                scheduleInstance
            );
        }

        private void ExternalDaliManagerOnDaliLineAdded(object sender, ExternalDaliLineEngineEventArgs eventArgs)
        {
            var hierarchyElement = new HierarchyElement(_hierarchyElement) {DisplayName = eventArgs.ExternalLineEngine.DisplayName};
            // The id is LineId.ToString(), the same text that the rename and remove handlers
            // compare against.
            TargetInstance targetInstance = new TargetInstance(eventArgs.ExternalLineEngine.LineId.ToString(), eventArgs.ExternalLineEngine.DisplayName, "DaliLine", ManufacturedType, hierarchyElement, default(Guid));
            _workflowModel.AddTargetInstance(ManufacturedType, targetInstance);

            // Each added line is watched for renames; the removed handler undoes this
            // subscription.
            eventArgs.ExternalLineEngine.PropertyChanged += ExternalLineEngineOnPropertyChanged;
        }

        private void ExternalLineEngineOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only DisplayName changes matter. The target is found by comparing its Id with the
            // LineId text, and only the first match is updated. If there is no list for this block
            // type or no id matches, nothing changes.
            if (propertyChangedEventArgs.PropertyName == nameof(ExternalDaliLine.DisplayName))
            {
                var externalDaliLine = (ExternalDaliLine)sender;
                if (externalDaliLine != null)
                {
                    // Update target's name
                    if (_workflowModel.AvailableTargetInstances.TryGetValue(ManufacturedType, out var instances))
                    {
                        for (int i = 0; i < instances.Count; i++)
                        {
                            var instance = instances[i];
                            if (externalDaliLine.LineId.ToString() == instance.Id)
                            {
                                // A null display name becomes "<unnamed line>". A new
                                // HierarchyElement copy is assigned in place of the old one rather
                                // than editing it.
                                string displayName = externalDaliLine.DisplayName ?? "<unnamed line>";
                                var hierarchyElement = new HierarchyElement(instance.TreeHierarchy) {DisplayName = displayName};
                                instance.DisplayName = displayName;
                                instance.TreeHierarchy = hierarchyElement;
                                return;
                            }
                        }
                    }
                }
            }
        }

        private void ExternalDaliManagerOnDaliLineRemoved(object sender, ExternalDaliLineEngineEventArgs eventArgs)
        {
            // Unsubscribing before the removal stops later renames of the removed line from
            // reaching the model.
            eventArgs.ExternalLineEngine.PropertyChanged -= ExternalLineEngineOnPropertyChanged;
            _workflowModel.RemoveTargetInstance(ManufacturedType, eventArgs.ExternalLineEngine.LineId.ToString());
        }

        /// <summary>
        /// Only the manager events are detached here; PropertyChanged handlers on lines that are
        /// still present stay attached.
        /// </summary>
        public void Dispose()
        {
            _externaldaliManager.DaliLineRemoved -= ExternalDaliManagerOnDaliLineRemoved;
            _externaldaliManager.DaliLineAdded -= ExternalDaliManagerOnDaliLineAdded;
        }
    }
}
