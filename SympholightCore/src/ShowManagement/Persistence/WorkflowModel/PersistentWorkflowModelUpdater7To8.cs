/*
 * Upgrades a version 7 persistent workflow model to version 8 by changing the same object in place
 * and returning it; any other model type or version is returned unchanged. UpdateModel walks every
 * block once and applies a change for each block type. Page navigation blocks lose their first
 * PageNumber interchangeable input, script blocks gain a Function property, periodic triggers have
 * their interval retyped, and RdmGenericBlock blocks are renamed and retyped by
 * UpdateRdmObserverBlock. After the block pass, every connection into a port named PageNumber is
 * removed so none points at the dropped input. The allModels list is never read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.Misc;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Blocks.Rdm.Model;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// Updates Persistence.WorkflowModel content
    /// </summary>
    public sealed class PersistentWorkflowModelUpdater7To8 : IPersistentModelUpdater
    {
        /// <summary>
        /// The input removal and the connection cleanup both use this name, so they stay in step
        /// only while they share it.
        /// </summary>
        private const string PageNumberId = "PageNumber";
        public Type GetPersistentModelType()
        {
            return typeof(PersistentWorkflowModel);
        }

        /// <summary>
        /// Only version 7 is listed, and UpdateModel checks the version again before changing
        /// anything.
        /// </summary>
        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> {7}.AsReadOnly();
        }

        /// <summary>
        /// Converts a v7 to v8 PersistentWorkflowModel.
        /// </summary>
        /// <param name="previousModel">the persistent workflow model of version 7 to update.</param>
        /// <param name="allModels">not used.</param>
        /// <returns>the persistent model of version 8.</returns>
        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            // Because the version is raised to 8 below, a second call on the same model fails this
            // check and returns it untouched.
            if (previousModel is PersistentWorkflowModel workflowModel && previousModel.Version == 7)
            {
                // The same instance is changed and returned rather than copied, so the caller's
                // previousModel reference sees every edit.
                workflowModel.Version = 8;

                foreach (var block in workflowModel.Blocks)
                {
                    // Block types are matched with string Equals against each block type's
                    // identifier, which is an ordinal, case-sensitive comparison.
                    if (block.Type.Equals(ApPageNavigationBlock.Type.Identifier))
                    {
                        // Remove interchangeable input PageNumber
                        PersistentWorkflowInterchangeableInput inputToRemove = null;

                        // Only the first PageNumber input is removed, whether it is held as a port
                        // or as a property.
                        for (int j = 0; j < block.InterchangeableInputs.Count; j++)
                        {
                            PersistentWorkflowInterchangeableInput inputDescriptor = block.InterchangeableInputs[j];
                            // A descriptor matches if either its port or its property is named
                            // PageNumber, and the port is checked first.
                            if (inputDescriptor.Port != null && inputDescriptor.Port.Identifier == PageNumberId)
                            {
                                inputToRemove = inputDescriptor;
                                break;
                            }
                            if (inputDescriptor.Property != null && inputDescriptor.Property.Identifier == PageNumberId)
                            {
                                inputToRemove = inputDescriptor;
                                break;
                            }
                        }

                        if (inputToRemove != null)
                        {
                            // The input is removed only after the loop has ended, so the list is
                            // not changed while it is being indexed.
                            block.InterchangeableInputs.Remove(inputToRemove);
                        }
                    }
                    else if (block.Type.Equals(ScriptBlock.Type.Identifier))
                    {
                        // The Function property is always added. Running this updater twice on the
                        // same model would create a duplicate.
                        block.Properties.Add(new PersistentWorkflowProperty()
                        {
                            Identifier = "Function",
                            Value = "Run",
                            ValueType = "String"
                        });
                    }
                    else if (block.Type.Equals(PeriodicTriggerBlock.Type.Identifier))
                    {
                        // Only the first property with the Interval identifier is retyped, because
                        // of the break below.
                        for (int j = 0; j < block.Properties.Count; j++)
                        {
                            if (block.Properties[j].Identifier.Equals(PeriodicTriggerBlock.Interval.Identifier))
                            {
                                // The stored interval value is kept and only retyped. Its text
                                // must therefore parse as a Double.
                                block.Properties[j].ValueType = "Double";
                                break;
                            }
                        }
                    } else if (block.Type.Equals("RdmGenericBlock"))
                    {
                        // The literal type name is needed here because UpdateRdmObserverBlock
                        // overwrites block.Type with the observer identifier.
                        UpdateRdmObserverBlock(block);
                    }
                }

                // Remove connections to removed ports
                List<PersistentWorkflowConnection> connectionsToRemove = new List<PersistentWorkflowConnection>();
                // Matches are gathered into a separate list and removed after this loop, so the
                // collection being enumerated is not changed during iteration.
                foreach (var connection in workflowModel.Connections)
                {
                    // Connections are matched by port name only, across all block types.
                    if (connection.InPortIdentifier == PageNumberId)
                    {
                        connectionsToRemove.Add(connection);
                    }
                }

                // The Count check only skips the removal when nothing matched. Clear empties the
                // local list and has no effect on the model.
                if (connectionsToRemove.Count > 0)
                {
                    for (int i = 0; i < connectionsToRemove.Count; i++)
                    {
                        workflowModel.Connections.Remove(connectionsToRemove[i]);
                    }
                    connectionsToRemove.Clear();
                }

                return workflowModel;
            }
            return previousModel;
        }

        /// <summary>
        /// Only types are changed here: the block's type string and its property value types are
        /// rewritten, while the property values are kept.
        /// </summary>
        private void UpdateRdmObserverBlock(PersistentWorkflowBlock block)
        {
            block.Type = RdmObserverBlock.Type.Identifier;
            foreach (PersistentWorkflowProperty blockProperty in block.Properties)
            {
                // The target property takes its type name from the observer block's descriptor.
                // Identifiers containing "ValueSource " with its trailing space, such as
                // "ValueSource 2", become RdmObserverValueSource, and every other property keeps
                // its type.
                if (blockProperty.Identifier.Equals(RdmObserverBlock.PropertyTargetOfBlock.Identifier))
                {
                    blockProperty.ValueType = RdmObserverBlock.PropertyTargetOfBlock.Type.Name;
                }
                else if (blockProperty.Identifier.Contains("ValueSource ")) //there could be more than one
                {
                    blockProperty.ValueType = "RdmObserverValueSource";
                }
            }
        }
    }
}
