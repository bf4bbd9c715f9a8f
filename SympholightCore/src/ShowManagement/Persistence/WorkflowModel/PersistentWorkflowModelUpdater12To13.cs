/*
 * Migrates a workflow model from version 12 to 13: after raising the version,
 * PersistentWorkflowContentUpdater12To13 updates the block, connection and signal flag lists, then
 * every ApSliderBlock is checked for the ReactOnlyOnInValueChanges property. A slider that has it
 * gets its value reset to "false"; one without it gets the property added with bool.FalseString,
 * so both paths leave a false value.
 */
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.Workflow;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System.Collections.Generic;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    public sealed class PersistentWorkflowModelUpdater12To13 : IPersistentModelUpdater
    {
        public System.Type GetPersistentModelType()
        {
            return typeof(PersistentWorkflowModel);
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            var supportedVersions = new List<int>
            {
                12
            };
            return supportedVersions.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, System.Collections.Generic.IList<IPersistentModel> allModels)
        {
            if (!(previousModel is PersistentWorkflowModel workflowModel) || previousModel.Version != 12)
            {
                return previousModel;
            }
            workflowModel.Version = 13;
            // 1. Replace blocks / ports / properties (use name mapping)
            IPersistentWorkflowContentUpdater updater = new PersistentWorkflowContentUpdater12To13();
            // Runs before the slider loop, so the loop sees block types as the content update left
            // them.
            updater.UpdateContent(ref workflowModel.Blocks, ref workflowModel.Connections, ref workflowModel.SignalFlags);

            //new block attributes
            foreach (var block in workflowModel.Blocks)
            {
                if (block.Type.Equals(ApSliderBlock.Type.Identifier))
                {
                    bool propFound;
                    CheckForProperty(block, ApSliderBlock.ReactOnlyOnInValueChanges.Identifier, out propFound);
                    if (!propFound)
                    {
                        AddProperty(block, ApSliderBlock.ReactOnlyOnInValueChanges, false);
                    }
                }
            }

            return workflowModel;
        }

        /// <summary>
        /// Builds the property from the descriptor's identifier and type name and appends it to the
        /// block; a null descriptor adds nothing.
        /// </summary>
        private static void AddProperty(PersistentWorkflowBlock block, BoolBlockPropertyDescriptor boolBlockPropertyDescriptor, bool defaultValue)
        {
            if (boolBlockPropertyDescriptor != null)
            {
                var prop = new PersistentWorkflowProperty
                {
                    ValueType = boolBlockPropertyDescriptor.Type.ToString(),
                    Identifier = boolBlockPropertyDescriptor.Identifier,
                    Value = defaultValue ? bool.TrueString : bool.FalseString
                };
                block.Properties.Add(prop);
            }
        }

        /// <summary>
        /// Beyond reporting presence, this changes the block: the first property with the matching
        /// identifier has its value overwritten with "false" before the loop stops.
        /// </summary>
        private static void CheckForProperty(PersistentWorkflowBlock block, string propertyTypeIdentifier, out bool propFound)
        {
            propFound = false;
            for (int index = 0; index < block.Properties.Count; index++)
            {
                if (block.Properties[index].Identifier.Equals(propertyTypeIdentifier))
                {
                    block.Properties[index].Value = "false";
                    propFound = true;
                    break;
                }
            }
        }
    }
}
