/*
 * Upgrades a version 5 workflow model to version 6 in place. For four block types, UpdateModel
 * turns a named trigger input into the shared RunEvent event port and rewires the connections that
 * fed it. It then makes sure an IsEventBased property exists. When that property is True, all of
 * the block's inputs are made active. Only the mail-sending block forces the property on when it
 * is newly created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Blocks.Misc;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// Updates Persistence.WorkflowModel content
    /// </summary>
    public sealed class PersistentWorkflowModelUpdater5To6 : IPersistentModelUpdater
    {
        public Type GetPersistentModelType()
        {
            return typeof(PersistentWorkflowModel);
        }

        /// <summary>
        /// Only version 5 is accepted.
        /// </summary>
        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> {5}.AsReadOnly();
        }

        /// <summary>
        /// Converts a v5 to v6 PersistentWorkflowModel.
        /// </summary>
        /// <param name="previousModel">the persistent workflow model of version 5 to update.</param>
        /// <param name="allModels">not used.</param>
        /// <returns>the persistent model of version 6.</returns>
        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            // Models of another type or version are returned unchanged.
            if (previousModel is PersistentWorkflowModel workflowModel && previousModel.Version == 5)
            {
                workflowModel.Version = 6;
                
                // Each call passes the old trigger input identifier and the display name for the
                // new event port.
                foreach (var persistentWorkflowBlock in workflowModel.Blocks)
                {
                    if (persistentWorkflowBlock.Type.Equals(SendMailBlock.Type.Identifier))
                    {
                        UpdateInputPortToIsEventBasedRunPort(workflowModel, persistentWorkflowBlock, "SendMail", "Send", true);
                    }
                    else if(persistentWorkflowBlock.Type.Equals(CheckConditionBlock.Type.Identifier))
                    {
                        UpdateInputPortToIsEventBasedRunPort(workflowModel, persistentWorkflowBlock, "PerformCheck", "Perform Check");
                    }
                    else if (persistentWorkflowBlock.Type.Equals(CheckObjectPropertyBlock.Type.Identifier))
                    {
                        UpdateInputPortToIsEventBasedRunPort(workflowModel, persistentWorkflowBlock, "PerformCheck", "Perform Check");
                    }
                    else if (persistentWorkflowBlock.Type.Equals(ScriptBlock.Type.Identifier))
                    {
                        UpdateInputPortToIsEventBasedRunPort(workflowModel, persistentWorkflowBlock, "RunScript", "Run Script");
                    }
                }

                return workflowModel;
            }
            return previousModel;
        }

        /// <summary>
        /// Converts an input port to an equivalent RunEventPort.
        /// </summary>
        /// <param name="workflowModel">the PersistentWorkFlowModel where the block in question is included.</param>
        /// <param name="block">the block from the workFlowModel that contains the input port</param>
        /// <param name="inputPortToReplaceIdentifier">the identifier of the input port to be replaced</param>
        /// <param name="portDisplayName">the displayName of the new ISEvent port created(RunEvent)</param>
        /// <param name="forceIsEventbasedEnabled">force to add the isEventbasedProperty enabled</param>
        private static void UpdateInputPortToIsEventBasedRunPort(PersistentWorkflowModel workflowModel, PersistentWorkflowBlock block, string inputPortToReplaceIdentifier, string portDisplayName = null, bool forceIsEventbasedEnabled = false)
        {
            // Only the first input port with an exactly matching identifier is converted; if there
            // is none, the block is left entirely unchanged, including its properties.
            PersistentWorkflowPort sendPort = block.Ports.Find(x => x.Direction == PortDirection.In && x.Identifier.Equals(inputPortToReplaceIdentifier));
            if (sendPort != null)
            {
                // The port object is changed in place into an active event port under the RunEvent
                // identifier.
                sendPort.Identifier = EventTriggeredBlock.RunEvent.Identifier;
                sendPort.Mode = PortMode.Active;
                sendPort.Type = PortClass.EventPort;
                sendPort.DisplayName = portDisplayName;

                // Any connection into the old input is retargeted to RunEvent, and finding such a
                // connection makes a newly created IsEventBased property start as True.
                foreach (var connection in workflowModel.Connections)
                {
                    if (connection.InBlockId == block.Id && connection.InPortIdentifier.Equals(inputPortToReplaceIdentifier))
                    {
                        connection.InPortIdentifier = EventTriggeredBlock.RunEvent.Identifier;
                        forceIsEventbasedEnabled = true;
                    }
                }
                                
                // A match needs both the identifier and the value type name. A property that
                // already exists keeps its value, even when the trigger is connected.
                PersistentWorkflowProperty isEventBasedProperty = block.Properties.Find(x => x.Identifier.Equals(EventTriggeredBlock.IsEventBased.Identifier) && x.ValueType == EventTriggeredBlock.IsEventBased.Type.Name);

                if (isEventBasedProperty == null)
                {
                    // If there is a passive input port, enable IsEventBased property so the block doesn't run always
                    bool hasPassivePorts = block.Ports.Exists(port => port.Direction == PortDirection.In && port.Mode == PortMode.Passive)
                        || block.InterchangeableInputs.Exists(input => input.Type == InterchangeableInputType.Port && input.Port.Mode == PortMode.Passive);

                    // Inserted at index 0 with the value True when forced or when no input port or
                    // port-type interchangeable input is passive. For example, an unconnected
                    // check block with a passive input gets False.
                    block.Properties.Insert(0, new PersistentWorkflowProperty { Identifier = EventTriggeredBlock.IsEventBased.Identifier, ValueType = EventTriggeredBlock.IsEventBased.Type.Name, Value = forceIsEventbasedEnabled || !hasPassivePorts ? bool.TrueString : bool.FalseString });
                    isEventBasedProperty = block.Properties[0];
                }

                // Compared exactly with "True". When it matches, every port whose Direction
                // includes the In flag, and every port-type interchangeable input, becomes Active;
                // null entries are skipped.
                if (isEventBasedProperty.Value.Equals(bool.TrueString))
                {
                    foreach (PersistentWorkflowPort prop in block.Ports)
                    {
                        if (prop != null)
                        {
                            if ((prop.Direction & PortDirection.In) == PortDirection.In)
                            {
                                prop.Mode = PortMode.Active;
                            }
                        }
                    }

                    foreach (PersistentWorkflowInterchangeableInput prop in block.InterchangeableInputs)
                    {
                        if (prop.Type == InterchangeableInputType.Port)
                        {
                            PersistentWorkflowPort inputPortProp = prop.Port;
                            if (inputPortProp != null)
                            {
                                inputPortProp.Mode = PortMode.Active;
                            }
                        }
                    }
                }
            }
        }
    }
}
