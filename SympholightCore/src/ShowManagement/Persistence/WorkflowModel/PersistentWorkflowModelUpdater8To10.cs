/*
 * Upgrades a version 8 workflow model straight to version 10 in place. For five ActionPad block
 * types, UpdateModel makes sure the property OutPortFollowsOnlyUserInteraction exists and is
 * false. CheckForProperty resets an existing entry, and AddProperty appends a missing one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// Updates Persistence.WorkflowModel content
    /// </summary>
    internal class PersistentWorkflowModelUpdater8To10 : IPersistentModelUpdater
    {
        /// <summary>
        /// Only version 8 is accepted, and the result is stamped as version 10, so such a model
        /// never passes through the 9-to-10 updater.
        /// </summary>
        private const int PreviousModelVersion = 8;

        public Type GetPersistentModelType()
        {
            return typeof(PersistentWorkflowModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> {PreviousModelVersion}.AsReadOnly();
        }

        /// <summary>
        /// Converts a v8 to v10 PersistentWorkflowModel.
        /// </summary>
        /// <param name="previousModel">the persistent workflow model of version 8 to update.</param>
        /// <param name="allModels">not used.</param>
        /// <returns>the persistent model of version 10.</returns>
        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            // Models of another type or version are returned unchanged.
            if (previousModel is PersistentWorkflowModel workflowModel && previousModel.Version == 8)
            {
                workflowModel.Version = 10;

                // Each type check is a separate if, and each one ends with the block holding the
                // user-interaction property set to false.
                foreach (var block in workflowModel.Blocks)
                {
                    if (block.Type.Equals(ApSliderBlock.Type.Identifier))
                    {
                        CheckForProperty(block, ApSliderBlock.OutPortFollowsOnlyUserInteraction.Identifier, out var propFound);
                        if (!propFound)
                        {
                            AddProperty(block, ApSliderBlock.OutPortFollowsOnlyUserInteraction);
                        }
                    }
                    if (block.Type.Equals(ApToggleButtonBlock.Type.Identifier))
                    {
                        CheckForProperty(block, ApToggleButtonBlock.OutPortFollowsOnlyUserInteraction.Identifier, out var propFound);
                        if (!propFound)
                        {
                            AddProperty(block, ApToggleButtonBlock.OutPortFollowsOnlyUserInteraction);
                        }
                    }
                    if (block.Type.Equals(ApButtonBlock.Type.Identifier))
                    {
                        CheckForProperty(block, ApButtonBlock.OutPortFollowsOnlyUserInteraction.Identifier, out var propFound);
                        if (!propFound)
                        {
                            AddProperty(block, ApButtonBlock.OutPortFollowsOnlyUserInteraction);
                        }
                    }
                    if (block.Type.Equals(ApColorPickerBoxBlock.Type.Identifier))
                    {
                        CheckForProperty(block, ApColorPickerBoxBlock.OutPortFollowsOnlyUserInteraction.Identifier, out var propFound);
                        if (!propFound)
                        {
                            AddProperty(block, ApColorPickerBoxBlock.OutPortFollowsOnlyUserInteraction);
                        }
                    }
                    if (block.Type.Equals(ApColorPickerWheelBlock.Type.Identifier))
                    {
                        CheckForProperty(block, ApColorPickerWheelBlock.OutPortFollowsOnlyUserInteraction.Identifier, out var propFound);
                        if (!propFound)
                        {
                            AddProperty(block, ApColorPickerWheelBlock.OutPortFollowsOnlyUserInteraction);
                        }
                    }
                }

                return workflowModel;
            }
            return previousModel;
        }

        /// <summary>
        /// Appends a property with the value bool.FalseString and a ValueType taken from the
        /// descriptor's Type.ToString(). A null descriptor adds nothing.
        /// </summary>
        private static void AddProperty(PersistentWorkflowBlock block,
            BoolBlockPropertyDescriptor boolBlockPropertyDescriptor)
        {
            if (boolBlockPropertyDescriptor != null)
            {
                var newProperty = new PersistentWorkflowProperty
                {
                    ValueType = boolBlockPropertyDescriptor.Type.ToString(),
                    Identifier = boolBlockPropertyDescriptor.Identifier,
                    Value = bool.FalseString,
                };
                block.Properties.Add(newProperty);
            }
        }

        /// <summary>
        /// Only the first property with an exactly equal identifier is reset to false, and the
        /// search stops there. propFound tells the caller whether to append a new property.
        /// </summary>
        private static void CheckForProperty(PersistentWorkflowBlock block, string propertyTypeIdentifier, out bool propFound)
        {
            propFound = false;
            for (var i = 0; i < block.Properties.Count; i++)
            {
                if (block.Properties[i].Identifier.Equals((propertyTypeIdentifier)))
                {
                    block.Properties[i].Value = "false";
                    propFound = true;
                    return;
                }
            }
        }
    }
}
