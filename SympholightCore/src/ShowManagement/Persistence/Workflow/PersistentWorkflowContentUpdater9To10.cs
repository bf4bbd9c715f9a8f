/*
 * Migrates workflow content from format 9 to 10 in place. Each block is handled by its type: page
 * navigation blocks lose their PageNumber input, script blocks get a Function property set to Run,
 * periodic triggers store their interval as Double, and generic RDM blocks become RDM observer
 * blocks. Afterwards every connection into a port named PageNumber is dropped, whatever block it
 * enters, so no link points at the removed input.
 */
namespace SympholightCore.ShowManagement.Persistence.Workflow;

using System.Collections.Generic;

using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.Misc;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Blocks.Rdm.Model;

public class PersistentWorkflowContentUpdater9To10 : IPersistentWorkflowContentUpdater
{
    /// <summary>
    /// Shared by the input removal and the connection removal; both match this exact identifier.
    /// </summary>
    private const string PageNumberId = "PageNumber";

    public void UpdateContent(ref List<PersistentWorkflowBlock> blocks, ref List<PersistentWorkflowConnection> connections, ref List<PersistentWorkflowSignalFlag> signalFlags)
    {
        foreach (PersistentWorkflowBlock block in blocks)
        {
            if (block.Type.Equals(ApPageNavigationBlock.Type.Identifier))
            {
                // Only the first input whose port or property is named PageNumber is removed; a
                // second matching input would remain.
                PersistentWorkflowInterchangeableInput inputToRemove = null;

                for (int i = 0; i < block.InterchangeableInputs.Count; i++)
                {
                    PersistentWorkflowInterchangeableInput wcifInput = block.InterchangeableInputs[i];
                    if (wcifInput.Port != null && wcifInput.Port.Identifier == PageNumberId)
                    {
                        inputToRemove = wcifInput;
                        break;
                    }
                    else if (wcifInput.Property != null && wcifInput.Property.Identifier == PageNumberId)
                    {
                        inputToRemove = wcifInput;
                        break;
                    }
                }

                if (inputToRemove != null)
                {
                    block.InterchangeableInputs.Remove(inputToRemove);
                }
            }
            else if (block.Type.Equals(ScriptBlock.Type.Identifier))
            {
                // Set function as run
                block.Properties.Add(new PersistentWorkflowProperty()
                {
                    Identifier = "Function",
                    Value = "Run",
                    ValueType = "String"
                });
            }
            else if (block.Type.Equals(PeriodicTriggerBlock.Type.Identifier))
            {
                for (int i = 0; i < block.Properties.Count; i++)
                {
                    // Only the value type changes and the stored value text is kept; only the
                    // first Interval property is touched.
                    if (block.Properties[i].Identifier.Equals(PeriodicTriggerBlock.Interval.Identifier))
                    {
                        // Store the interval as a double value
                        block.Properties[i].ValueType = "Double";
                        break;
                    }
                }
            }
            else if (block.Type.Equals("RdmGenericBlock"))
            {
                // This case matches a literal name because the helper replaces the type with
                // RdmObserverBlock's identifier.
                UpdateRdmObserverBlock(block);
            }
        }

        //Remove connections that point to the old Action pad's PageNumber ports.
        var removedConnections = new List<PersistentWorkflowConnection>();
        // Matches are collected first and removed afterwards, because removing from connections
        // while a foreach enumerates it would throw.
        foreach (PersistentWorkflowConnection connection in connections)
        {
            if (connection.InPortIdentifier == PageNumberId)
            {
                removedConnections.Add(connection);
                continue;
            }
        }
        if (removedConnections.Count > 0)
        {
            for (int i = 0; i < removedConnections.Count; i++)
            {
                connections.Remove(removedConnections[i]);
            }

            removedConnections.Clear();
        }
    }

    private static void UpdateRdmObserverBlock(PersistentWorkflowBlock block)
    {
        block.Type = RdmObserverBlock.Type.Identifier;

        foreach (var block_property in block.Properties)
        {
            // The target property takes the name of PropertyTargetOfBlock's type. Other properties
            // keep their value type unless their identifier contains "ValueSource " with its
            // trailing space, as "ValueSource 1" would.
            if (block_property.Identifier.Equals(RdmObserverBlock.PropertyTargetOfBlock.Identifier))
            {
                block_property.ValueType = RdmObserverBlock.PropertyTargetOfBlock.Type.Name;
            }
            else if (block_property.Identifier.Contains("ValueSource "))
            {
                block_property.ValueType = "RdmObserverValueSource";
            }
        }
    }
}
