/*
 * Upgrades a version 6 workflow model to version 7 in place. UpdateModel removes the
 * HoverButtonText input from button blocks. It rewrites the number part of time/value pair entries
 * in human-centric lighting blocks so that the rightmost separator becomes a decimal point.
 * Finally, it deletes every connection into a port named HoverButtonText.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// Updates Persistence.WorkflowModel content
    /// </summary>
    public sealed class PersistentWorkflowModelUpdater6To7 : IPersistentModelUpdater
    {
        /// <summary>
        /// Shared by the input removal and the connection removal below, so both always target the
        /// same identifier.
        /// </summary>
        private const string HoverPortName = "HoverButtonText";
        public Type GetPersistentModelType()
        {
            return typeof(PersistentWorkflowModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> {6}.AsReadOnly();
        }

        /// <summary>
        /// Converts a v6 to v7 PersistentWorkflowModel.
        /// </summary>
        /// <param name="previousModel">the persistent workflow model of version 6 to update.</param>
        /// <param name="allModels">not used.</param>
        /// <returns>the persistent model of version 7.</returns>
        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            // Models of another type or version are returned unchanged.
            if (previousModel is PersistentWorkflowModel workflowModel && previousModel.Version == 6)
            {
                workflowModel.Version = 7;

                foreach (var block in workflowModel.Blocks)
                {
                    if (block.Type.Equals(ApButtonBlock.Type.Identifier))
                    {
                        // Remove interchangeable input HoverText
                        PersistentWorkflowInterchangeableInput inputToRemove = null;

                        // Only the first matching input is removed, and inputs without a Port are
                        // skipped.
                        for (int j = 0; j < block.InterchangeableInputs.Count; j++)
                        {
                            PersistentWorkflowInterchangeableInput inputDescriptor = block.InterchangeableInputs[j];
                            if (inputDescriptor.Port != null && inputDescriptor.Port.Identifier == HoverPortName)
                            {
                                inputToRemove = inputDescriptor;
                                break;
                            }
                        }

                        if (inputToRemove != null)
                        {
                            block.InterchangeableInputs.Remove(inputToRemove);
                        }
                    }
                    else if (block.Type.Equals(HumanCentricLightingBlock.Type.Identifier))
                    {
                        // Update input of type TimeValueArray pair with the correct color format
                        foreach (var p in block.Properties)
                        {
                            // Only properties whose value type is the time/value pair array type
                            // and whose Values list is not null are rewritten.
                            if (p.ValueType == TimeValuePairArrayDataType.Instance.Name && p.Values != null)
                            {
                                for (int i = 0; i < p.Values.Count; i++)
                                {
                                    var value = p.Values[i];
                                    var values = value.Split('#');
                                    // Entries that '#' does not split into exactly two parts are
                                    // left untouched.
                                    if (values.Length == 2)
                                    {
                                        var secondValueIndex = 1;
                                        var found = false;
                                        // Scans the second part from right to left. The rightmost
                                        // character that is neither a digit nor '-' has all of its
                                        // occurrences replaced by '.', and any such characters
                                        // further left, including those new dots, are removed. For
                                        // example, "1.234,5" becomes "1234.5", and "0,75" becomes
                                        // "0.75".
                                        for (int j = values[secondValueIndex].Length - 1; j >= 0; j--)
                                        {
                                            var c = values[secondValueIndex][j];
                                            if (!char.IsDigit(c) && c != '-')
                                            {
                                                if (!found)
                                                {
                                                    found = true;
                                                    values[secondValueIndex] = values[secondValueIndex].Replace(values[secondValueIndex][j], '.');
                                                }
                                                else
                                                {
                                                    values[secondValueIndex] = values[secondValueIndex].Remove(j, 1);
                                                }
                                            }
                                        }
                                        // Writes the entry back into the same list position with
                                        // its first part unchanged.
                                        p.Values[i] = values[0] + "#" + values[secondValueIndex];
                                    }
                                }
                            }
                        }
                    }
                }

                // Remove connections to removed ports
                List<PersistentWorkflowConnection> connectionsToRemove = new List<PersistentWorkflowConnection>();
                // Matches by port identifier alone, so connections into HoverButtonText on any
                // block are removed. They are collected first so that the collection being
                // enumerated is not changed during the foreach.
                foreach (var connection in workflowModel.Connections)
                {
                    if (connection.InPortIdentifier == HoverPortName)
                    {
                        connectionsToRemove.Add(connection);
                    }
                }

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
    }
}
