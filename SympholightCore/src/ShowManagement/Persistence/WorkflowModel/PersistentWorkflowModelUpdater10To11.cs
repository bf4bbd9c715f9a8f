/*
 * Migrates a workflow model from version 10 to 11 in place. UpdateModel walks the blocks once:
 * each old ApButtonAdvancedBlock is rebound from a button to the action pad desktop holding that
 * button's tab, found through the content model in allModels, and is then either merged into an
 * existing page-navigation block for that desktop or converted in place. Property-access blocks
 * get renamed action pad property names. Merged blocks are collected and removed only after the
 * walk.
 */
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using log4net;
using SympholightCore.ShowManagement.Persistence.ContentModel;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using System.Collections.Generic;
using System.Linq;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    public sealed class PersistentWorkflowModelUpdater10To11 : IPersistentModelUpdater
    {
        /// <summary>
        /// Type identifier of the old blocks; TryToRepairActionPadNavigationConnections also checks
        /// it to make sure its first block is still unconverted.
        /// </summary>
        private const string ApPageNavigationBlockId = "ApButtonAdvancedBlock";
        private const string ApPageNavigationGotoPagePortId = "GoToPage";
        private readonly ILog _log = LogManager.GetLogger("Notify", "Sympholight");
        /// <summary>
        /// Maps old action pad property display names to new ones; filled per updater instance in
        /// the constructor and read by UpdateActionPadContentObjectDisplayNames.
        /// </summary>
        private readonly Dictionary<string, string> _actionPadDisplayNamesDictionary = new Dictionary<string, string>();

        public PersistentWorkflowModelUpdater10To11()
        {
            _actionPadDisplayNamesDictionary["Button Text"] = "Text";
            _actionPadDisplayNamesDictionary["Active Button Text"] = "Is Pressed Text";
            _actionPadDisplayNamesDictionary["Active Background Color"] = "Is Pressed Background Color";
            _actionPadDisplayNamesDictionary["Inactive Background Color"] = "Background Color";
            _actionPadDisplayNamesDictionary["Page Name Color Hover"] = "Page Name Background Color Hover";
            _actionPadDisplayNamesDictionary["Active Text Color"] = "Is Pressed Text Color";
            _actionPadDisplayNamesDictionary["Inactive Text Color"] = "Text Color";
        }

        public System.Type GetPersistentModelType()
        {
            return typeof(PersistentWorkflowModel);
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            var supportedVersions = new List<int>
            {
                10
            };
            return supportedVersions.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, System.Collections.Generic.IList<IPersistentModel> allModels)
        {
            // Any other model type or version is returned unchanged.
            if (!(previousModel is PersistentWorkflowModel workflowModel) || previousModel.Version != 10)
            {
                return previousModel;
            }
            // The version is raised before any block is touched, and the same instance is changed
            // and returned.
            workflowModel.Version = 11;
            // Merged blocks cannot be removed inside the foreach, because changing a List while
            // enumerating it makes the enumerator throw; they are collected here and removed
            // afterwards.
            List<PersistentWorkflowBlock> blocksToRemove = new List<PersistentWorkflowBlock>();

            foreach (var block in workflowModel.Blocks)
            {
                // 1. Replace the old action pad button navigation block by the newly created action pad page navigation block.
                if (block.Type.Equals(ApPageNavigationBlockId))
                {
                    // First throws when allModels holds no PersistentContentModel, so a content
                    // model must be supplied whenever a version 10 workflow contains such a block.
                    var contentModel = allModels.First(x => x is PersistentContentModel) as PersistentContentModel;
                    ReplacePageNavigationBlock(workflowModel, block, contentModel, ref blocksToRemove);
                }
                // 2: Update the display names of action pad properties
                else if (block.Type.Equals("FetchObjectProperty") || block.Type.Equals(SympholightCore.Workflow.Blocks.ContentModel.Model.SetObjectPropertyBlock.Type.Identifier) || block.Type.Equals(SympholightCore.Workflow.Blocks.ContentModel.Model.CheckObjectPropertyBlock.Type.Identifier))
                {
                    UpdateActionPadContentObjectDisplayNames(block);
                }
            }
            // 3. Remove the old action pad page navigation blocks
            foreach (var b in blocksToRemove)
            {
                workflowModel.Blocks.Remove(b);
            }
            return workflowModel;
        }

        /// <summary>
        /// Rebinds the block to the desktop found for its button. If another page-navigation block
        /// already targets that desktop and connection repair succeeds, this block is queued for
        /// removal; otherwise it is converted in place. Example: two old blocks for buttons on one
        /// desktop and no existing new block: the first finds no duplicate and is converted; the
        /// second finds the first as duplicate, moves its connections to it and is removed.
        /// </summary>
        private void ReplacePageNavigationBlock(PersistentWorkflowModel workflowModel, PersistentWorkflowBlock pageNavigationButtonBlock, PersistentContentModel persistentContentModel, ref List<PersistentWorkflowBlock> blocksToRemove)
        {
            // Update the id property of the navigation block that binds it to a specific action pad desktop.
            var actionPadId = FindApTargetDesktopFromButtonId(persistentContentModel, pageNavigationButtonBlock.TargetId);
            // TargetId is overwritten even when no desktop was found, which leaves it empty.
            pageNavigationButtonBlock.TargetId = actionPadId;
            PersistentWorkflowBlock duplicateBlock = null;
            bool success = false;
            if (!string.IsNullOrEmpty(actionPadId))
            {
                // Blocks converted earlier in this same migration already carry the new type and
                // desktop id, so they are found here as well.
                duplicateBlock = workflowModel.Blocks.FirstOrDefault(b => 
                    b.Id != pageNavigationButtonBlock.Id 
                    && b.TargetId == actionPadId 
                    && b.Type == ApPageNavigationBlock.Type.Identifier);

                if (duplicateBlock != null)
                {
                    success = TryToRepairActionPadNavigationConnections(workflowModel, pageNavigationButtonBlock, duplicateBlock);
                }
            }
            if (!success)
            {
                // The target action pad is already bound to another block, so the TargetId is cleared.
                if (duplicateBlock != null)
                {
                    // Clearing TargetId keeps this block from sharing the desktop with the block
                    // found above.
                    pageNavigationButtonBlock.TargetId = string.Empty;
                    _log.Info($"Could not automatically update the page navigation block {pageNavigationButtonBlock.Id} to a matching action pad instance.\nThe target action pad is already bound to block {duplicateBlock.Id}.\n\nPlease check the block manually.");
                }
                // Remove the properties
                pageNavigationButtonBlock.Properties.Clear();
                // Change the type
                pageNavigationButtonBlock.Type = ApPageNavigationBlock.Type.Identifier;
                // Remove the input port
                for (int index = 0; index < pageNavigationButtonBlock.Ports.Count; index++)
                {
                    // Only the first port with this identifier is removed; break ends the loop
                    // right after RemoveAt shifts later ports down.
                    if (pageNavigationButtonBlock.Ports[index].Identifier == ApPageNavigationGotoPagePortId)
                    {
                        pageNavigationButtonBlock.Ports.RemoveAt(index);
                        break;
                    }
                }
            }
            // Cleanup
            else
            {
                // Only a successful merge removes the block; its incoming connections already
                // point at the duplicate.
                blocksToRemove.Add(pageNavigationButtonBlock);
            }
        }

        /// <summary>
        /// Moves every connection whose InBlockId is the old block to the new block, but only if
        /// all are compatible: an old connection is compatible when the new block has no connection
        /// on the same in-port, or has one with matching SignalFlagIdSpecified. Example: old block
        /// has inputs on ports A and B, new block one on A; if both A connections agree, 2 of 2 are
        /// compatible and both move; if they differ, 1 of 2 is compatible and nothing moves.
        /// </summary>
        private static bool TryToRepairActionPadNavigationConnections(PersistentWorkflowModel workflowModel, PersistentWorkflowBlock oldBlock, PersistentWorkflowBlock newBlock)
        {
            if (newBlock == null || newBlock.Type != ApPageNavigationBlock.Type.Identifier || oldBlock.Type != ApPageNavigationBlockId)
            {
                return false;
            }

            bool success;
            List<PersistentWorkflowConnection> oldConnections =
                workflowModel.Connections.FindAll(c => c.InBlockId == oldBlock.Id);
            List<PersistentWorkflowConnection> newConnections =
                workflowModel.Connections.FindAll(c => c.InBlockId == newBlock.Id);
            List<PersistentWorkflowConnection> compatibleConnections = new List<PersistentWorkflowConnection>(oldConnections.Count);
            foreach (var oldConnection in oldConnections)
            {
                var newConnection = newConnections.Find(x => x.InPortIdentifier == oldConnection.InPortIdentifier);
                if (newConnection == null || newConnection.SignalFlagIdSpecified == oldConnection.SignalFlagIdSpecified)
                {
                    compatibleConnections.Add(oldConnection);
                }
            }

            // No complex cases => update ids
            if (compatibleConnections.Count == oldConnections.Count)
            {
                // With no incoming connections both counts are 0, so the merge succeeds with
                // nothing to move.
                foreach (var oldConnection in oldConnections)
                {
                    oldConnection.InBlockId = newBlock.Id;
                }
                success = true;
            }
            else
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Follows button to its ActionPadParent value, taken as tab id, then to the first
        /// ActionPad whose Items values contain that id, and returns that desktop's ID as a string.
        /// An empty string comes back when buttonId is empty or not a Guid, the content model is
        /// null, no ActionPadButtonControl has that ID, the button lacks ActionPadParent, or no
        /// desktop lists the tab.
        /// </summary>
        private static string FindApTargetDesktopFromButtonId(PersistentContentModel persistentContentModel, string buttonId)
        {
            System.Guid buttonGuid;
            if (string.IsNullOrEmpty(buttonId) || persistentContentModel == null)
            {
                return string.Empty;
            }
            string actionPadItemId = string.Empty;
            if (System.Guid.TryParse(buttonId, out buttonGuid))
            {
                var button = persistentContentModel.ContentObjects.Find(obj => obj.ID == buttonGuid && obj.Type == "ActionPadButtonControl");
                var tabProperty = button?.Properties.Find(prop => prop.Name == "ActionPadParent");
                if (tabProperty != null)
                {
                    var actionPadTabId = tabProperty.Value;
                    var actionPadDesktops = persistentContentModel.ContentObjects.FindAll(obj => obj.Type == "ActionPad");
                    for (int index = 0; index < actionPadDesktops.Count; index++)
                    {
                        var actionPadDesktop = actionPadDesktops[index];
                        var containsTab = actionPadDesktop.Properties.Exists(prop => prop.Name == "Items" && prop.Values.Exists(item => item == actionPadTabId));
                        if (containsTab)
                        {
                            actionPadItemId = actionPadDesktop.ID.ToString();
                            break;
                        }
                    }
                }
            }
            return actionPadItemId;
        }

        /// <summary>
        /// Renames the value of the block's TargetProperty property through the map, e.g. "Inactive
        /// Background Color" becomes "Background Color"; a missing property or an unmapped value
        /// leaves the block unchanged.
        /// </summary>
        private void UpdateActionPadContentObjectDisplayNames(PersistentWorkflowBlock block)
        {
            var property = block.Properties.Find(prop => prop.Identifier == "TargetProperty");
            if (property != null && _actionPadDisplayNamesDictionary.TryGetValue(property.Value, out var dName))
            {
                property.Value = dName;
            }
        }
    }
}
